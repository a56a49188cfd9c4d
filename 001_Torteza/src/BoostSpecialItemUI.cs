/*
 * One row in the special item window that shows an item's icon, name and upper limit, and turns
 * plus and minus presses into change requests. The row never edits the count itself; it calls the
 * callback set by SetCallbackChange with +1 or -1 and, when that returns true, redisplays
 * itemInfo.count as the callback left it.
 */
using UnityEngine;
using System;

/** 特殊アイテム表示UI */
public class BoostSpecialItemUI : MonoBehaviour {
	/** アイテムアイコン */
	public EaItemIcon icon = null;
	/** アイテム名 */
	public UILabel nameLabel = null;
	/** 限界数値 */
	public UILabel maxLabel = null;
	/** プラス用 */
	public EaPressButton plusButton = null;
	/** マイナス用 */
	public EaPressButton minusButton = null;
	
	/** アイテム情報 */
	private EaSpecialItemInfo itemInfo = null;

	/** 変更通知コールバック specialItemInfo, addValue */
	private Func<EaSpecialItemInfo , int, bool> callbackChange = null;

	/** 開始処理 */
	private void Start() {
		// 加算・減算Button
		if (this.plusButton != null) {
			// Only presses are wired here; OnReleasePlus and OnReleaseMinus are not registered.
			this.plusButton.SetActionPress(this.OnPressPlus);
		}
		if (this.minusButton != null) {
			this.minusButton.SetActionPress(this.OnPressMinus);
		}
	}

	/** 更新処理 */
	private void Update() {
	}

	/** 破棄処理 */
	public void Destroy() {
		if (this.icon != null) {
			this.icon.Destroy();
		}
		UnityEngine.GameObject.Destroy(this.gameObject);
	}

	/** 情報設定 */
	public void SetInfo(EaSpecialItemInfo info) {
		this.itemInfo = info;
		// SetInfo must run before any button press, because both press handlers read itemInfo.
		this.icon.isUsedCrossMark = false;
		this.icon.Load(this.itemInfo.iconPattern, this.itemInfo.fileName, this.itemInfo.count, true);
		this.nameLabel.text = this.itemInfo.itemName;
		this.maxLabel.text = "/ " + info.tempCountMax.ToString();
	}
	/** 元アイテム変更コールバック */
	public void SetCallbackChange(Func<EaSpecialItemInfo , int, bool> callback) {
		this.callbackChange = callback;
	}

	/** +ボタンを押した時 */
	public void OnPressPlus(EaPressButton button) {
		// The row refuses to go past tempCountMax or below 0 before asking the callback, which can
		// still refuse the change.
		if (this.itemInfo.count < this.itemInfo.tempCountMax) {
			if (this.callbackChange != null) {
				int addCount = 1;
				if (this.callbackChange(this.itemInfo, addCount)) {
					// 表示更新
					this.icon.SetCount(this.itemInfo.count);
				}
			}
		}
	}
	/** 離した時 */
	public void OnReleasePlus(EaPressButton button) {
	}

	/** -ボタンを押した時 */
	public void OnPressMinus(EaPressButton button) {
		if (this.itemInfo.count > 0) {
			int addCount = -1;
			if (this.callbackChange(this.itemInfo, addCount)) {
					// 表示更新
					this.icon.SetCount(this.itemInfo.count);
			}
		}
	}
	/** 離した時 */
	public void OnReleaseMinus(EaPressButton button) {
	}
}
