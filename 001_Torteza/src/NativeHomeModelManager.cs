/*
 * Manages the home-screen avatar models: after Initilize it becomes the static instance returned
 * by GetInstance, and it adds a NativeHomeModelController to each avatar. It shows, hides, pauses
 * and resumes all controllers together. GetInstance returns null before Initilize finishes and
 * after Destroy.
 */
using UnityEngine;

public class NativeHomeModelManager : BaseHomeModelManager
{
	private static NativeHomeModelManager instance = null;

	public NativeHomeModelManager()
	{
		// A new manager counts as active until SetActive(false) is called.
		isActive = true;
	}

	private bool isActive;

	public static NativeHomeModelManager GetInstance()
	{
		return instance;
	}

	public override void Initilize(int presetNumber)
	{
		// Assigned before the base call, so the base initialisation can read this prefix.
		actionPresetPath = "text/home/action-set-";

		if (modelCamera != null)
			modelCamera.SetManager(this);

		base.Initilize(presetNumber);
		// Published only after base initialisation has finished.
		instance = this;
	}

	public override void Destroy()
	{
		base.Destroy();
		// Cleared after base teardown, so GetInstance returns null from then on.
		instance = null;
	}

	public override void SetEnabledPreview(bool _enabled)
	{
	}

	public void SetPreviewMenu(BootCampPreviewMenu menu)
	{
	}

	public override void SetPreviewTarget(AvatarObject _obj, Camera _camera)
	{
	}

	public virtual bool IsEnabledPreview()
	{
		return false;
	}

	public void SetMemberInfoWindow(NativeHomeMemberInfoWindow window)
	{
		// A null window is ignored.
		if (window != null)
		{
			EaAvatarTouchView touchView = window.touchView;
			// Only zoom and vertical camera moves stay wired; rotation and avatar clicks are
			// cleared.
			touchView.OnRotateModel = null;
			touchView.OnZoom = OnZoomOfPreview;
			touchView.OnMoveCameraY = OnMoveYOfPreview;
			touchView.OnClickTargetAvatar = null;
		}
	}

	public override BaseHomeModelController AddAvatarObjectWithMemberInfo(AvatarObject obj, HomeMemberInfo memberInfo)
	{
		BaseHomeModelController controller = base.AddAvatarObjectWithMemberInfo(obj, memberInfo);
		// Controllers added with member info always have their mark turned off.
		controller.SetEnabledMark(false);

		return controller;
	}

	protected override BaseHomeModelController AddController(AvatarObject obj)
	{
		NativeHomeModelController controller = obj.gameObj.AddComponent<NativeHomeModelController>();
		return controller;
	}

	public void SetEnabledUI(bool _enabled)
	{
		foreach ( BaseHomeModelController controller in ctrlList )
			controller.SetEnabledUI(_enabled);
	}

	public void SetActive(bool _active)
	{
		if (_active)
		{
			// Showing resumes each controller's state, and hiding puts each controller to sleep;
			// isActive is updated after either loop.
			foreach (BaseHomeModelController controller in ctrlList)
			{
				controller.SetVisible(_active);
				controller.RestartState();
			}

		}
		else
		{
			foreach (BaseHomeModelController controller in ctrlList)
			{
				controller.SetVisible(_active);
				controller.SleepState();
			}

		}

		isActive = _active;
	}

	public bool IsActive()
	{
		return isActive;
	}
}
