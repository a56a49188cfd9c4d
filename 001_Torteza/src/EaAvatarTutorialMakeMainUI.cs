/*
 * Runs the tutorial avatar-creation screen as a small state machine. StartUI starts the menu at
 * the Sex step and moves to WaitMenu. Update then waits for the menu to reach End, starts the
 * preview's icon capture, and waits until the preview reports its playing state. At that point it
 * saves the avatar and marks the screen finished. The owner polls IsEndView and GetExit, and calls
 * Destroy to tear everything down.
 */
using UnityEngine;

public class EaAvatarTutorialMakeMainUI : MonoBehaviour
{
    private enum State
    {
		Start,
		WaitMenu,
		WaitCaptureIcon,
		WaitSaveToLocal,
		End
    }

	public enum Exit
	{
		TutorialQuest,
		Home,
	}

	public EaAvatarTutorialMakeMenu menu;

	private Exit exit;
	private State state;
	private EaAvatarTutorialMakePreview preview;


	/// <summary>
	/// Until this runs the state stays at its default Start, so Update does nothing.
	/// </summary>
	public void StartUI(bool isDebugApi = false)
	{
		this.menu.StartMenu(isDebugApi);
        ChangeMenuProgress(EaAvatarTutorialMakeMenu.Progress.Sex);
		
        preview = menu.GetPreview();
        state = State.WaitMenu;
	}
	
	/// <summary>
	/// Tears down the preview and the menu before destroying this GameObject, and clears both
	/// references so that a second call skips them.
	/// </summary>
	public void Destroy()
	{
        if (preview != null) {
	        this.preview.Destroy();
	        preview = null;
	    }
        if (menu != null) {
	        this.menu.Destroy();
	        menu = null;
	    }
	    Destroy(gameObject);
	}

	public bool IsEndView()
	{
		if (state == State.End) return true;
		return false;
	}
	
	public Exit GetExit()
	{
		return exit;
	}

	private void ChangeMenuProgress(EaAvatarTutorialMakeMenu.Progress _progress)
	{
		menu.ChangeProgress(_progress);
	}

	/// <summary>
	/// Saves player avatar 0 locally and copies its job and sex into the tutorial data. Nothing
	/// happens when that avatar is absent.
	/// </summary>
	private void SaveAvatarInfo()
	{
		AvatarObject avatarObj = Torteza.ea.GameVariables.GetPlayerAvatarObjectAt(0);
		if (avatarObj != null) {
			AvatarInfo info = avatarObj.GetInfo();
			info.SaveLocal();

			Torteza.ea.GameVariables.tutorialData.JobId = info.GetJob();
			Torteza.ea.GameVariables.tutorialData.Gender = info.GetSex();
		}
	}

	private void Update()
	{
		switch (state) {
            case State.WaitMenu: {
                if (menu.IsEndMenu()) {
	                preview.PlayCaptureIcon();
	                state = State.WaitCaptureIcon;
	            }
	            break;
	        }
            case State.WaitCaptureIcon: {
                // The capture is treated as finished once the preview is back in its playing
                // state.
                if (preview.IsPlayingState()) {
	                this.SaveAvatarInfo();
                    state = State.End;
	            }
                break;
            }
        }
    }

	private void OnChangeProgress(EaAvatarTutorialMakeMenu.Progress _progress)
	{
		this.ChangeMenuProgress(_progress);
	}
}
