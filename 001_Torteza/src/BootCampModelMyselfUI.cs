/*
 * For the player's own avatar, the mark works as a first-time hint: it shows in default view until
 * focus view has been entered once, which sets a stored local flag.
 */
using UnityEngine;

public class BootCampModelMyselfUI : BaseHomeModelUI
{
    public override void ChangeViewMode(ViewMode _viewMode)
    {
        base.ChangeViewMode(_viewMode);

        bool isOpenedPreview = Torteza.GameSetting.GetLocalFlag("boot-camp-opened-myself-menu");

        switch (_viewMode)
        {
            case ViewMode.Default:
                SetActiveName(true);
                SetActiveMark(!isOpenedPreview);

                // The arrow animation plays only when both the left and right root objects exist.
                if(HasLeftAndRightRootObj())
                {
                    PlayArrowAnimation();
                }
                break;
            case ViewMode.Focus:
                if (!isOpenedPreview)
                {
                    Torteza.GameSetting.SetLocalFlag("boot-camp-opened-myself-menu", true);
                }

                SetActiveName(false);
                SetActiveMark(false);
                break;
        }
    }
}
