/*
 * Fills an assisted-list row from an EaAssistedInfo: the user icon by user id, the boss icon by
 * pattern and file name, and the user name.
 */
using UnityEngine;

public class NativeHomeAssistedListItem : EaBaseAssistedListItem {
	public void SetInfo(EaAssistedInfo info) {
		this.userIcon.Load (info.userId);
		this.bossIcon.Load (info.bossIconPattern, info.bossIconFileName);
		this.nameLabel.text = info.userName;
	}
	
	public override void Destroy() {
		base.Destroy();
	}
}
