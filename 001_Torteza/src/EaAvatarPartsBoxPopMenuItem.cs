/*
 * Turns press and release into a tap for one pop menu row: a press sets a flag, any drag clears
 * it, and a release reports itemIndex only if the flag survived, so a scroll never selects.
 */
using UnityEngine;
using System;

// ドラッグしている時は選択を解除しておいて、ドラッグをしていない時離すと処理させる

public class EaAvatarPartsBoxPopMenuItem : MonoBehaviour
{
	public int itemIndex;
	public UILabel itemNameLabel;
	public UILabel countLabel;
	private Action<int/*割り振られたインデックス*/> callbackSelected = null;
	private bool isSelected = false;

	public void SetCallbackSelected(Action<int> callback) { callbackSelected = callback; }

	private void OnDrag(Vector2 delta)
	{
		isSelected = false;
	}

	/// <summary>
	/// 触った時は触ったタイミング情報をtrueにしておく
	/// </summary>
	public void OnPressedItem()
	{
		isSelected = true;
	}

	/// <summary>
	/// 離した時にフラグがtrueならば、コールバックを呼ぶ
	/// </summary>
	public void OnReleaseItem()
	{
		if (isSelected)
		{
			if (callbackSelected != null)
			{
				callbackSelected(itemIndex);
			}

			// The flag is cleared so a single press cannot report the row twice.
			isSelected = false;
		}
	}
}
