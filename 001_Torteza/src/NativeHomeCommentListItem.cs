/*
 * Fills one comment row with the user's icon, name, text and the time formatted as month/day
 * hour:minute.
 */
using UnityEngine;

using Gui;

/// <summary>
/// Native Home コメントリストアイテム
/// </summary>
public class NativeHomeCommentListItem : EaBaseCommentListitem
{
	public void SetInfo( EaPartyCommentInfo info )
	{
        userIcon.Load (info.userId, -1);
        
		nameLabel.text = info.userName;
		commentLabel.text = info.text;
		timeLabel.text = info.time.ToString ("MM/dd hh:mm");
	}

	public override void Destroy()
	{
		base.Destroy();
	}
}
