/*
 * Popup listing the selected special items so the player can adjust their counts while a result
 * preview updates. Open builds one BoostSpecialItemUI row per entry from BoostPlayerItemData and
 * registers OnChangeValue as each row's callback. That method applies limits, changes the shared
 * item's count and refreshes resultItemUi. Close destroys the rows, hides the window and fires the
 * close callback once.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/** 特殊アイテムウィンドウ */
public class BoostSpecialItemWindow : MonoBehaviour {

	// アイテムの高さ
	private const int ITEM_HEIGHT = 120;
	// 一覧に表示するアイテム数
	private const int ONE_VIEW_ITEM_COUNT = 3;

	/** 合成結果 */
	public BoostBaseItemUI resultItemUi = null;
	/** タイトル */
	public UILabel titleLabel = null;

	/** アイテム親TRANS */
	public Transform itemRoot = null;
	/** スクロールビュー */
	public UIScrollView scrollView = null;
	/** 矢印 */
	public GameObject arrowObj = null;

	/** 選択UI */
	private List<BoostSpecialItemUI> itemUiList = new List<BoostSpecialItemUI>();

	/** 終了時コールバック */
	private Action callbackClose= null;

	/** 削除 */
	public void Destroy() {
		// 特殊アイテムの削除
		foreach (BoostSpecialItemUI itemUi in this.itemUiList) {
			itemUi.Destroy();
		}
		this.itemUiList.Clear();

		UnityEngine.GameObject.Destroy(this.gameObject);
	}

	/** オープン */
	public void Open(Action callback= null) {
		// Open does not remove rows from an earlier Open, so Close should run between two opens to
		// keep itemUiList and the scroll content in step.
		this.gameObject.SetActive(true);
		this.callbackClose = callback;
		BoostPlayerItemData playerItemData = BoostPlayerItemData.GetInstance();
		
		// 結果リフレッシュ
		if (this.resultItemUi != null) {
			// Open passes (true, false) while UpdateResultInfo passes (false, true); what the
			// flags select is decided in BoostBaseItemUI.
			this.resultItemUi.UpdateInfo(true, false);
		}
			
		if (this.itemRoot != null) {
			// アイテム一覧
			List<EaSpecialItemInfo> messageList = playerItemData.GetSelectedSpecialItems();
			for (int i = 0 ; i < messageList.Count; ++i) {
				GameObject obj = PrefabTools.Instantiate("boost/BoostSpecialItemView",
				                                         this.itemRoot, true);
				// Rows stack downward 120 units apart, so the third row (i = 2) sits at y = -240.
				obj.transform.localPosition = new Vector3(0, i * (-ITEM_HEIGHT), 0);

				BoostSpecialItemUI itemUi = obj.GetComponent<BoostSpecialItemUI>();
				itemUi.SetInfo(messageList[i]);
				itemUi.SetCallbackChange(this.OnChangeValue);
				this.itemUiList.Add(itemUi);
			}
			// 矢印の表示
			if (messageList.Count > ONE_VIEW_ITEM_COUNT) {
				// Three rows fit in view, so the scroll hint arrow appears from four items on.
				this.arrowObj.SetActive(true);
			}
			else {
				this.arrowObj.SetActive(false);
			}
		}
		// タイトル
		this.UpdateTitleLabels();

		// スクロールバー位置リセット
		this.scrollView.ResetPosition();
	}

	/** クローズ */
	public void Close() {
		// 特殊アイテムの削除
		foreach (BoostSpecialItemUI itemUi in this.itemUiList) {
			itemUi.Destroy();
		}
		this.itemUiList.Clear();
		
		this.gameObject.SetActive(false);
		// The callback is cleared after it runs so a repeated Close does not fire it twice.
		if (this.callbackClose != null) {
			this.callbackClose();
			this.callbackClose = null;
		}
	}

	/** クローズ */
	public void OnClose() {
		this.Close();
	}


	/** 変更通知 */
	private bool OnChangeValue(EaSpecialItemInfo itemInfo, int addCount) {
		// Wizard stones and other items check different upper limits, but only for increases; a
		// decrease is always applied. Returning true tells the row to redisplay the new count.
		BoostPlayerItemData playerItemData = BoostPlayerItemData.GetInstance();
		// 魔法石は別処理
		if (itemInfo.IsWizardStone()) {
			// 加算チェック
			if (addCount > 0) {
				if (playerItemData.IsLimitUpperWizardStone()) {
					return false;
				}
			}
			// 反映
			itemInfo.count += addCount;
			// 結果変更
			this.UpdateResultInfo();

			return	 true;
		}
		// チェック
		if (addCount > 0) {
			if (playerItemData.IsLimitUpperBaseItemResult()) {
				return false;
			}
		}
		// 反映
		itemInfo.count += addCount;
		// 結果変更
		this.UpdateResultInfo();

		return	 true;
	}

	/** 結果変更 */
	private void UpdateResultInfo() {
		// 結果変更
		if (this.resultItemUi != null) {
			this.resultItemUi.UpdateInfo(false, true);
		}
	}

	/** タイトル更新 */
	private void UpdateTitleLabels() {
		BoostPlayerItemData playerItemData = BoostPlayerItemData.GetInstance();
		switch (playerItemData.GetViewMode()) {
		case BoostMainUI.ViewMode.BuildUp:
			if (playerItemData.baseItemInfo == null) {
				titleLabel.text = Torteza.Localize.GetWord("boost_special_material_default_select");
			}
			else if (playerItemData.baseItemInfo.itemType == EaItemInfo.ITEM_WEAPON) {
				titleLabel.text = Torteza.Localize.GetWord("boost_special_material_weapon_select");
			}
			else {
				titleLabel.text = Torteza.Localize.GetWord("boost_special_material_ability_select");

			}
			break;
		case BoostMainUI.ViewMode.Evolution:
			titleLabel.text = Torteza.Localize.GetWord("boost_special_material_evolution_select");
			break;
		default:
			break;
		}
	}
}
