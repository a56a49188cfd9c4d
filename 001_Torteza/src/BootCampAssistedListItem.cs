/*
 * Fills an inherited assisted-list row with the user's icon by ID, the boss icon and the user
 * name; Destroy only defers to the base.
 */
using UnityEngine;

/** 手助けリストアイテム */
public class BootCampAssistedListItem : EaBaseAssistedListItem {
	/** 情報初期化＆設定 */
	public void SetInfo(EaAssistedInfo info) {
		this.userIcon.Load(info.userId);
		this.bossIcon.Load(info.bossIconPattern, info.bossIconFileName);
		this.nameLabel.text = info.userName;
	}
	
	/** 破棄 */
	public override void Destroy() {
		base.Destroy();
	}
}
