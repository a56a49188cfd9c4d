/*
 * Moves a home avatar between its normal place and a preview pose, and tells the manager to switch
 * the preview UI and party visibility. ToPreviewMode tweens to a fixed pose over 0.5 s and hands
 * the avatar and camera to the preview only once that tween ends. ToDefaultMode tweens back to the
 * transform from GetBeforeTransform over 0.2 s, but only when leaving preview mode, and shows the
 * party again when the tween completes. UI changes apply only to the player's own avatar.
 */
using UnityEngine;

public class BootCampModelController : BaseHomeModelController
{
    private static Vector3 previewPos = new Vector3(-30f, 3f, 0f);
    private static Vector3 previewRot = new Vector3(0f, 130f, 0f);
    private static Vector3 previewScale = new Vector3(1.6f, 1.6f, 1.6f);

    public override void ToPreviewMode()
    {
        ToLocalTransform(previewPos, previewRot, previewScale, 0.5f, OnEndToPreviewMode);

        mgr.SetVisiblePartyMember(false, 0f);
        mgr.SetEnabledPreview(true);

        if(IsMyself())
        {
            SetEnabledUI(false);
            ChangeViewModeUI(BaseHomeModelUI.ViewMode.Focus);
        }

        base.ToPreviewMode();
    }

    public override void ToDefaultMode()
    {
        var beforeTransform = GetBeforeTransform();
        var mode = GetMode();
        if(mode == Mode.Preview && beforeTransform != null)
        {
            ToLocalTransform(beforeTransform.pos, beforeTransform.rot, beforeTransform.scale, 0.2f, OnEndToDefaultMode);
            beforeTransform = null;
        }

        mgr.SetEnabledPreview(false);
        mgr.SetPreviewTarget(null, null);

        if (IsMyself())
        {
            SetEnabledUI(true);
            ChangeViewModeUI(BaseHomeModelUI.ViewMode.Default);
        }

        base.ToDefaultMode();
    }

    public void OnEndToPreviewMode()
    {
        mgr.SetPreviewTarget(avatarObj, avatarCamera);
    }

    public void OnEndToDefaultMode()
    {
        mgr.SetVisiblePartyMember(true, 0f);
    }
}
