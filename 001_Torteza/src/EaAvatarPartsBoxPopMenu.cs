/*
 * Provides a vertical picker in a UIScrollView, with rows spaced one item height apart, taken from
 * UICenterOnChild.nextPageThreshold on the item parent. The caller must call StartCustomMenuItem,
 * then AddMenuItem once per entry, then FixCustomMenuItem, then Open, which leaves a blank padding
 * row at each end so real entries sit at positions 1 through Count-2. The selection is computed
 * from the scroll position rather than stored per tap. Close reports that position through the
 * callback and destroys every row.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class EaAvatarPartsBoxPopMenu : MonoBehaviour
{
	// UI
	public UIScrollView textScrollView;
	public GameObject itemParentGameObj;
	public EaAvatarPartsBoxPopMenuItem baseItem;

	public BoxCollider upBoxCollider;
	public BoxCollider bottomBoxCollider;

	private Action<int /*選択されたインデックス*/> callbackClose = null; // Close時のコールバック
	/// <summary>
	/// Defaults to 1, the first real row after the top blank; Close overwrites it.
	/// </summary>
	private int selectedIndex = 1; // 選ばれているアイテムインデックス
	private List<EaAvatarPartsBoxPopMenuItem> itemList = new List<EaAvatarPartsBoxPopMenuItem>(); // アイテム取得用リスト

	/// <summary>
	/// -1 means no neighbour move is pending.
	/// </summary>
	private int moveItemIndex = -1; // 移動しているアイテムのインデックス

	//=========================================================
	// MonoBehaviour
	//=========================================================

	// Use this for initialization
	void Start()
	{
		// baseItemは隠しておく
		if (baseItem != null)
		{
			baseItem.gameObject.SetActive(false);
		}

		// The template is hidden so only clones appear, and the menu starts closed.
		ClearMenuItem();

		// menuは非表示にしておく
		gameObject.SetActive(false);
	}

	//=========================================================
	// パブリックメソッド
	//=========================================================
	/// <summary>
	/// Close時のコールバックを設定する
	/// </summary>
	/// <param name="callback"></param>
	public void SetCallbackedClose(Action<int> callback)
	{
		callbackClose = callback;
	}

	/// <summary>
	/// 項目を追加する
	/// </summary>
	public void AddMenuItem(string itemName, string countText)
	{
		// Each row goes below the previous one: with a height of 60 and three rows already listed,
		// the new row sits at y = -180. Its itemIndex equals its list position.
		if (baseItem != null)
		{
			// アイテムの高さを取得して、リストサイズから次のスタート位置を決める
			float itemHeight = GetItemHeight() * itemList.Count * -1;

			// アイテムを複製する
			GameObject itemObj = Instantiate(baseItem.gameObject) as GameObject;
			itemObj.transform.parent = itemParentGameObj.transform;
			itemObj.transform.localPosition = new Vector3(0, itemHeight, 0);
			itemObj.transform.localScale = Vector3.one;
			itemObj.SetActive(true);
			EaAvatarPartsBoxPopMenuItem itemScript = itemObj.GetComponent<EaAvatarPartsBoxPopMenuItem>();
			itemScript.itemIndex = itemList.Count;
			itemScript.itemNameLabel.text = itemName;
			// 個数を設定する;
			itemScript.countLabel.text = countText;

			// Only rows added here report taps; blank rows get no callback.
			itemScript.SetCallbackSelected(OnSelectedPopItem);
			itemList.Add(itemScript);
		}
	}

	/// <summary>
	/// ポップメニューの表示開始前に行う
	/// </summary>
	public void StartCustomMenuItem()
	{
		AddBlankItem();
	}

	/// <summary>
	/// ポップメニューを開く前、カスタムメニューアイテムの最後に行う
	/// </summary>
	public void FixCustomMenuItem()
	{
		AddBlankItem();
	}

	/// <summary>
	/// 選択肢を初期化する
	/// </summary>
	public void ClearMenuItem()
	{
		foreach (var item in itemList)
		{
			// Destroy takes effect at the end of the frame, but the list is emptied at once, so
			// the next row starts again at y = 0.
			Destroy(item.gameObject);
		}
		itemList.Clear();
	}

	/// <summary>
	/// ポップメニュー開く
	/// </summary>
	public void Open(int _itemIndex = 0)
	{
		// 渡されてきた情報があるならば、それを採用する
		if (_itemIndex > 0)
		{
			// Zero or a negative value keeps the previous selectedIndex, so a plain Open returns
			// to the last closed position.
			selectedIndex = _itemIndex;
		}

		gameObject.SetActive(true);

		// いったんスクロールビューを初期位置に戻す
		textScrollView.ResetPosition();

		// 選択してるアイテム位置に直す
		float scrollValue = (selectedIndex-1) * GetItemHeight();
		// With selectedIndex 3 and a height of 60, the view resets and then moves up 120, centring
		// row 3.
		textScrollView.MoveRelative(new Vector3(0, scrollValue, 0));
	}

	/// <summary>
	/// ポップメニューを閉じる
	/// </summary>
	public void Close()
	{
		// 選択されているアイテム番号を取得しておく
		selectedIndex = GetSelectedItemIndex();

		// callbackを呼ぶ
		if (callbackClose != null)
		{
			callbackClose(selectedIndex);
		}

		ClearMenuItem();
		gameObject.SetActive(false);
	}

	/// <summary>
	/// 開かれているかどうかを取得する
	/// </summary>
	/// <returns></returns>
	public bool IsOpened()
	{
		// activeSelf is true only between Open and Close.
		return gameObject.activeSelf;
	}

	/// <summary>
	/// 項目自体の高さを取得する
	/// </summary>
	/// <returns></returns>
	float GetItemHeight()
	{
		if (itemParentGameObj != null)
		{
			UICenterOnChild uiCenterOnChild = itemParentGameObj.GetComponent<UICenterOnChild>();
			// The parent must carry a UICenterOnChild component; the height is 0 when no parent
			// object is set.
			return uiCenterOnChild.nextPageThreshold;
		}

		return 0;
	}

	void AddBlankItem()
	{
		float itemHeight = GetItemHeight() * itemList.Count * -1;
		// Blank rows copy the template's itemIndex and get no callback, so they can never be
		// chosen.
		GameObject itemObj = Instantiate(baseItem.gameObject) as GameObject;
		itemObj.transform.parent = itemParentGameObj.transform;
		itemObj.transform.localPosition = new Vector3(0, itemHeight, 0);
		itemObj.transform.localScale = Vector3.one;
		itemObj.SetActive(true);
		EaAvatarPartsBoxPopMenuItem itemScript = itemObj.GetComponent<EaAvatarPartsBoxPopMenuItem>();
		itemScript.itemNameLabel.text = string.Empty;
		itemScript.countLabel.text = string.Empty;
		itemList.Add(itemScript);
	}

	/// <summary>
	/// 選択アイテムインデックスを設定する
	/// </summary>
	/// <param name="index"></param>
	public void SetSelectedItemIndex( int index )
	{
		// Positions below 1, such as the top blank row, are ignored.
		if (index < 1) { return;}

		int selectedIndex = GetSelectedItemIndex();
		// The scroll moves by the difference in rows: going from row 3 to row 2 at a height of 60
		// moves the view by -60.
		float itemHeight = GetItemHeight() * (index - selectedIndex);
		Vector3 pos = Vector3.zero;
		pos.y = itemHeight;
		textScrollView.MoveRelative(pos);
	}

	/// <summary>
	/// 選択されているアイテムインデックスを取得する
	/// </summary>
	/// <returns></returns>
	public int GetSelectedItemIndex()
	{
		float itemHeight = GetItemHeight();
		int selectedIndex = 1;

		// 位置から探索する
		float nowScrollPos = textScrollView.transform.localPosition.y;

		// Only real rows are tested. With a height of 60 and a scroll y of 80, row 1 spans -30..30
		// and row 2 spans 30..90, so row 2 is chosen; a position outside every band falls back to
		// 1.
		for (int i = 1; i < itemList.Count-1; ++i)
		{
			float heightWith = itemHeight * (i - 1) - itemHeight / 2f;
			float heightTo = itemHeight * i - itemHeight / 2f;
			if (nowScrollPos >= heightWith && nowScrollPos <= heightTo)
			{
				selectedIndex = i;
				break;
			}
		}

		return selectedIndex;
	}

	//=========================================================
	// コールバック
	//=========================================================

	/// <summary>
	/// 選択された時のコールバック
	/// </summary>
	/// <param name="itemIndex"></param>
	public void OnSelectedPopItem( int itemIndex )
	{
		// Any earlier pending move is dropped before the tap is judged.
		moveItemIndex = -1;

		// 選択されているアイテムと同じならば、閉じる動作を行う
		int selected = GetSelectedItemIndex();

		// 動作中は選択させない
		if (textScrollView.isDragging)
		{
			// A release that ends a drag is ignored, so scrolling never selects a row.
			return;
		}

		if (itemIndex == selected)
		{
			// Tapping the row already centred confirms it and closes the menu, which reports the
			// row through the close callback.
			CntlAudio.GetInstance().PlaySeBasicOn();
			Close();
		}
		// 一つ上のアイテムをタップした時は、一つ前にスクロールする
		else if ( itemIndex == selected - 1)
		{
			// Records the row above only if it is a real row, not the top blank.
			if (selected > 1)
			{
				moveItemIndex = selected - 1;
			}
		}
		// 一つ下のアイテムをタップした時は、一つ後ろにスクロールする
		else if ( itemIndex == selected + 1)
		{
			// Records the row below only if it stays inside Count-2, the last real row.
			if (selected < itemList.Count - 2)
			{
				moveItemIndex = selected + 1;
			}
		}
	}

	public void OnClickArrowUp()
	{
		int selected = GetSelectedItemIndex();
		// Row 1 is the top limit, so the up arrow does nothing there.
		if (selected > 1)
		{
			int toItemIndex = selected - 1;
			SetSelectedItemIndex(toItemIndex);
		}
	}

	public void OnClickArrowDown()
	{
		int selected = GetSelectedItemIndex();
		// Count-2 is the last real row, so the down arrow stops there.
		if (selected < itemList.Count - 2)
		{
			moveItemIndex = selected + 1;
			SetSelectedItemIndex(moveItemIndex);
		}
	}
}
