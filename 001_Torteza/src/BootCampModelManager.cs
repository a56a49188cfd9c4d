/*
 * Home model manager for boot camp, reachable through a static instance. It switches the home
 * menus for preview and routes touch gestures from the preview menu and the member info window to
 * its preview handlers. The instance is set by Initilize and cleared by Destroy, so GetInstance
 * returns null outside that span. Turning preview off also resets camera zoom and height.
 */
using UnityEngine;

public class BootCampModelManager : BaseHomeModelManager
{
    protected const int FRONT_AVATAR_MAX = 3;
    /// <summary>
    /// Marks can show only for controllers at zero-based positions 1 to 2 in ctrlList.
    /// </summary>
    protected const int MARK_VISIBLE_START_INDEX = 1;
    protected const int MARK_VISIBLE_END_INDEX = 2;

    protected BootCampPreviewMenu previewMenu;

    private static BootCampModelManager instance = null;
    public static BootCampModelManager GetInstance()
    {
        return instance;
    }


    public override void Initilize(int presetNumber)
    {
        base.Initilize(presetNumber);

        instance = this;

        if(modelCamera != null)
        {
            modelCamera.SetManager(this);
        }
    }

    public override void Destroy()
    {
        base.Destroy();

        instance = null;
    }

    public override void SetEnabledPreview(bool _enabled)
    {
        // プレビュー用UI
        var ui = BootCampHomeUI.GetInstance();
        ui.SetVisibleMainMenu(!_enabled);
        ui.SetVisibleTopMenu(!_enabled);
        ui.SetVisiblePreviewMenu(_enabled);

        if(!_enabled)
        {
            modelCamera.SetZoom(0f);
            modelCamera.ResetMoveY();
        }
    }

    public void SetPreviewMenu(BootCampPreviewMenu menu)
    {
        previewMenu = menu;
        if(previewMenu != null)
        {
            var touch = previewMenu.touchView;

            touch.OnRotateModel = OnRotateOfPreview;
            touch.OnZoom = OnZoomOfPreview;
            touch.OnMoveCameraY = OnMoveYOfPreview;
            touch.OnClickTargetAvatar = OnClickModelOfPreview;

            // The touch view starts inactive right after its callbacks are wired.
            touch.gameObject.SetActive(false);
        }
    }

    public override void SetPreviewTarget(AvatarObject _obj, Camera _camera)
    {
        if(previewMenu != null)
        {
            previewMenu.SetTargetAvatar(_obj, _camera);
        }
    }

    public virtual bool IsEnabledPreview()
    {
        if(previewMenu != null)
        {
            return previewMenu.IsVisible();
        }

        return false;
    }

    public void SetMemberInfoWindow(BootCampMemberInfoWindow window)
    {
        if(window != null)
        {
            var touch = window.touchView;

            // The member info window gets zoom and camera height gestures, but no rotation or
            // avatar click.
            touch.OnRotateModel = null;
            touch.OnZoom = OnZoomOfPreview;
            touch.OnMoveCameraY = OnMoveYOfPreview;
            touch.OnClickTargetAvatar = null;
        }
    }

    public override BaseHomeModelController AddAvatarObjectWithMemberInfo(AvatarObject obj, HomeMemberInfo memberInfo)
    {
        var ctrl = base.AddAvatarObjectWithMemberInfo(obj, memberInfo);
        // count is the zero-based position of the controller just added; for a member with
        // assisted info, positions 1 and 2 show a mark, while position 0 and positions 3 and above
        // do not.
        int count = ctrlList.Count - 1;
        if(memberInfo.HasAssistedInfo() && MARK_VISIBLE_START_INDEX <= count && count <= MARK_VISIBLE_END_INDEX)
        {
            ctrl.SetEnabledMark(true);
        }
        else
        {
            ctrl.SetEnabledMark(false);
        }

        return ctrl;
    }

    protected override BaseHomeModelController AddController(AvatarObject obj)
    {
        // Every avatar gets a BootCampModelController, so boot camp avatars use its preview
        // transitions.
        var ctrl = obj.gameObj.AddComponent<BootCampModelController>();
        
        return ctrl;
    }
}
