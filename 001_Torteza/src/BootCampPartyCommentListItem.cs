/*
 * Fills an inherited comment row from a party comment: the user icon by id, the name, the text,
 * and the time formatted as month/day with a 12-hour clock.
 */
using UnityEngine;


public class BootCampPartyCommentListItem : EaBaseCommentListitem
{
    public BootCampPartyCommentListItem ()
    {
    }

    public void SetInfo (EaPartyCommentInfo info)
    {
        userIcon.Load (info.userId);
        nameLabel.text = info.userName;
        commentLabel.text = info.text;
        timeLabel.text = info.time.ToString ("MM/dd hh:mm");
    }

    public override void Destroy()
    {
        base.Destroy ();
    }
}
