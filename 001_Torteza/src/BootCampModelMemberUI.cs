/*
 * For other members' avatars, focus view shows the name and hides the mark; default view hides the
 * name and shows the mark only if it is enabled.
 */
using UnityEngine;

public class BootCampModelMemberUI : BaseHomeModelUI
{
    public override void ChangeViewMode(ViewMode _viewMode)
    {
        base.ChangeViewMode(_viewMode);

        switch (_viewMode)
        {
            case ViewMode.Default:
                SetActiveName(false);
                SetActiveMark(isEnabledMark);
                break;
            case ViewMode.Focus:
                SetActiveName(true);
                SetActiveMark(false);
                break;
        }
    }

}
