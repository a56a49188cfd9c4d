using UnityEngine;

/// <summary>
/// Thin wrapper that forwards to the sort window, so callers need not hold the window directly.
/// </summary>
public class EaAvatarEquipSortGroupUI : MonoBehaviour
{
	/// <summary>
	/// ソートウィンドウ
	/// </summary>
	public EaAvatarEquipSortWindow window;

	/// <summary>
	/// 消す
	/// </summary>
	public void Destroy()
	{
		GameObject.Destroy(this.gameObject);
	}

	/// <summary>
	/// 初期選択表示を更新
	/// </summary>
	public void ChangeDefaultSortType(EaAvatarBaseUtility.SortTabType tabType)
	{
		this.window.ChangeDefaultSortType(tabType);
	}

	/// <summary>
	/// 選択後呼び出しを指定する
	/// </summary>
	/// <param name="callback">呼び出し関数</param>
	public void SetCallbackSelected(System.Action<int> callback)
	{
		this.window.SetCallbackSelected(callback);
	}

	/// <summary>
	/// ソートウィンドウを閉じる
	/// </summary>
	/// <param name="isImmediate">即時削除するならtrue、ただのGameObject.SetActiveするならfalse</param>
	public void CloseWindow(bool isImmediate)
	{
		window.Close(isImmediate);
	}

	/// <summary>
	/// ソートウィンドウを開く
	/// </summary>
	private void OnOpenSortWindow()
	{
		// Acts as a toggle: pressing again while the window is open starts the close animation
		// instead of reopening.
		if(window != null)
		{
			if(window.IsOpened())
			{
				window.Close();
			}
			else
			{
				EaAvatarEquipMenu menu = EaAvatarEquipMenu.GetInstance();
				// The window is laid out for the menu's current tab on each open, so labels follow
				// tab changes.
				window.Open( menu.GetCurrentSortTabType() );

				CntlAudio.GetInstance().PlaySeBasicOn();
			}
		}
	}
}
