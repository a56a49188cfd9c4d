/*
 * Guides the player through the tutorial avatar steps of sex, creation mode, hair, face, job and
 * confirmation. StartMenu builds four lists indexed by the Progress value, mapping each step to a
 * mark sprite, an icon group, an optional tab group and a button group. StartMenu must run before
 * any ChangeProgress call. ChangeProgress hides everything, then ChangeProgressBase shows that
 * step's set and resizes the touch collider. A step-specific handler then sets help text, camera
 * and icons. Button presses go through OnSelectedButton, which steps backward or forward.
 * Confirm's forward button sets End, which the main UI polls through IsEndMenu.
 */
using UnityEngine;
using System.Collections.Generic;


public class EaAvatarTutorialMakeMenu : EaAvatarBaseEquipMenu
{
    /// <summary>
    /// The touch area is made shorter when a tab row is shown.
    /// </summary>
    private const float TOUCH_VIEW_HEIGHT_TAB_ON = 530f;
    private const float TOUCH_VIEW_HEIGHT_TAB_OFF = 555f;

    public enum Progress
    {
        /// <summary>
        /// Start is an alias of Sex (0); values 0 to 5 index the step lists, and End (6) has no
        /// entry in them.
        /// </summary>
        Start = Sex,
        Sex = 0,
        MakeMode,
        Hair,
        Face,
        Job,
        Confirm,
        End
    }

    public enum MakeMode
    {
        None = 0,
        Auto,
        Manual
    }

    public enum ButtonGroup
    {
        Mode = 0,
        Edit,
        Fix
    }

	public EaAvatarTutorialMakeHelpUI helpUI;
	public EaAvatarTouchView touchView;
    public UISprite[] progressMarkSprites;
    public EaAVatarTutorialButtonGroup[] buttonMenuGroups;
    public EaAvatarTutorialMakeIconScrollUI iconScrollUI;
    public GameObject[] iconGroupObjs;
    public EaTabButtonGroup[] tabGroups;
	public EaAvatarTutorialHelpLabelScroll helpScroll;

	private static EaAvatarTutorialMakeMenu instance;

    /// <summary>
    /// Step that was active before the last ChangeProgress; the handlers use it to decide camera
    /// moves and the remake button.
    /// </summary>
    private Progress beforeProgress;
	private Progress currentProgress;
    private EaAvatarTutorialMakePreview preview;
    private EaAvatarTutorialMakeFixInfoUI fixUI;
    private List<UISprite> markSpriteList = new List<UISprite>();
    private List<GameObject> iconGroupList = new List<GameObject>();
    private List<EaTabButtonGroup> tabGroupList = new List<EaTabButtonGroup>();
    private List<EaAVatarTutorialButtonGroup> buttonGroupList = new List<EaAVatarTutorialButtonGroup>();
    private UISprite currentMarkSprite;
    private GameObject currentIconGroup;
    private EaTabButtonGroup currentTabGroup;
    private EaAVatarTutorialButtonGroup currentButtonGroup;
    
	private EaAvatarInfoIcon[] infoIcons;


    public void StartMenu(bool isDebugApi)
    {
        this.Initilize();

        preview = this.GetComponent<EaAvatarTutorialMakePreview>();
	    if ( preview != null ) {
            preview.SetDebugApi(isDebugApi);
	        preview.StartPreview();
	    }

        AvatarEquipData.SortCategory = EaAvatarBaseUtility.SortCategoryType.None;

		infoIcons = this.gameObject.GetComponentsInChildren<EaAvatarInfoIcon>();
        // The fourth icon group is the one used for Confirm, and it also carries the fix-info UI.
        fixUI = iconGroupObjs[3].GetComponent<EaAvatarTutorialMakeFixInfoUI>();
        iconScrollUI.SetEquipmentMenu( this );

		foreach (var group in buttonMenuGroups) {
        	group.SetSelectedCallback( this.OnSelectedButton );
        }
        foreach (var group in tabGroups) {
        	group.SetCallbackSelected( this.OnSelectedTab );
        }

		// Each list is indexed by the Progress value: Sex and MakeMode share mark 0 and icon group
		// 1; Hair and Face share mark 1 and icon group 0; Job uses mark 2 and Confirm uses mark 3.
		// The inspector arrays need at least 4 marks, 4 icon groups, 2 tab groups and 3 button
		// groups.
		markSpriteList.Add(progressMarkSprites[0]);
		markSpriteList.Add(progressMarkSprites[0]);
		markSpriteList.Add(progressMarkSprites[1]);
		markSpriteList.Add(progressMarkSprites[1]);
		markSpriteList.Add(progressMarkSprites[2]);
		markSpriteList.Add(progressMarkSprites[3]);

		iconGroupList.Add(iconGroupObjs[1]);
		iconGroupList.Add(iconGroupObjs[1]);
		iconGroupList.Add(iconGroupObjs[0]);
		iconGroupList.Add(iconGroupObjs[0]);
		iconGroupList.Add(iconGroupObjs[2]);
        iconGroupList.Add(iconGroupObjs[3]);

        // Null marks a step with no tab row; ChangeProgressBase uses that to pick the collider
        // height.
        tabGroupList.Add(null);
        tabGroupList.Add(null);
		tabGroupList.Add(tabGroups[0]);
		tabGroupList.Add(tabGroups[1]);
		tabGroupList.Add(null);
		tabGroupList.Add(null);

		buttonGroupList.Add(buttonMenuGroups[0]);
		buttonGroupList.Add(buttonMenuGroups[0]);
		buttonGroupList.Add(buttonMenuGroups[1]);
		buttonGroupList.Add(buttonMenuGroups[1]);
		buttonGroupList.Add(buttonMenuGroups[1]);
		buttonGroupList.Add(buttonMenuGroups[2]);
    }

    public EaAvatarTutorialMakePreview GetPreview()
    {
        return preview;
    }

    public bool IsEndMenu()
    {
        if (currentProgress == Progress.End) return true;
        return false;
    }

    public bool IsEndLoadAvatar()
    {
        if (preview != null) {
            return preview.IsEndLoadAvatar();
        }
        return false;
    }

	public void ChangeProgress(Progress progress)
	{
		// Hiding everything first leaves only the new step's objects visible.
		MenuAllOff();

        beforeProgress = currentProgress;
		currentProgress = progress;
		switch (currentProgress) {
		case Progress.Sex: ChangeProgressSex(); break;
		case Progress.MakeMode: ChangeProgressMakeMode(); break;
		case Progress.Hair: ChangeProgressHair(); break;
		case Progress.Face: ChangeProgressFace(); break;
		case Progress.Job: ChangeProgressJob(); break;
		case Progress.Confirm: ChangeProgressConfirm(); break;
		}

		if (helpScroll != null) {
			helpScroll.ChangeProgress(currentProgress);
		}
	}

	private void ChangeProgressBase(Progress progress)
	{
		// Expects a step from 0 to 5; End has no list entry.
		int n = (int)progress;
        currentMarkSprite = markSpriteList[n];
        currentIconGroup = iconGroupList[n];
        currentTabGroup = tabGroupList[n];
        currentButtonGroup = buttonGroupList[n];
        
        currentMarkSprite.gameObject.SetActive(true);
        currentIconGroup.SetActive(true);
        currentButtonGroup.gameObject.SetActive(true);
        // Both buttons start enabled; the Sex step disables them and the Job step may disable the
        // second one.
        currentButtonGroup.SetEnabledAt(0, true);
        currentButtonGroup.SetEnabledAt(1, true);

        // タッチ範囲のサイズ
        BoxCollider touchBoxCollider = touchView.GetComponent<BoxCollider>();
        Vector3 boxSize = touchBoxCollider.size;
        // The extra screen height is added to the chosen touch height.
        float iphone5Height = EaNGUIIphone5PositionScript.ScreenDiffHeight;
        if (currentTabGroup != null) {
            tabGroupList[n].gameObject.SetActive(true);
            boxSize.y = TOUCH_VIEW_HEIGHT_TAB_ON;
        }
        else {
            boxSize.y = TOUCH_VIEW_HEIGHT_TAB_OFF;
        }
        boxSize.y += iphone5Height;
        touchBoxCollider.size = boxSize;
	}
	
	private void ChangeProgressSex()
	{
		this.ChangeProgressBase(Progress.Sex);
        // The Sex step has no usable buttons; Update leaves it automatically once the avatar has
        // loaded.
        currentButtonGroup.SetEnabledAt(0, false);
        currentButtonGroup.SetEnabledAt(1, false);
		
		helpUI.SetVisibleTextField(true);
        helpUI.SetText(Torteza.Localize.GetWord ("avatar_tutorial_help_text_message_sex"));
		helpUI.OpenWindow(Torteza.Localize.GetWord ("avatar_tutorial_help_window_message_0"), 0.5f);
		this.UpdateIconUI();
	}

	private void ChangeProgressMakeMode()
    {
		this.ChangeProgressBase(Progress.MakeMode);
        currentButtonGroup.SetEnabledAt(0, true);
        currentButtonGroup.SetEnabledAt(1, true);

		helpUI.SetVisibleTextField(true);
		helpUI.SetText(Torteza.Localize.GetWord ("avatar_tutorial_help_text_message_mode"));

        // The camera returns to default only when coming back from a face-focused step.
        if (beforeProgress == Progress.Hair || beforeProgress == Progress.Face) {
            preview.SetCameraPositionToDefault();
        }
	}

	private void ChangeProgressHair()
    {
		this.ChangeProgressBase(Progress.Hair);

		if (currentTabGroup != null) {
            // Re-applies the tab already selected: the tab index is added to FaceTab.Hair, so
            // index 1 gives Hair + 1.
            var tab = EaAvatarBaseUtility.GetTabInfo(EaAvatarBaseUtility.MainTabCategory.Face, EaAvatarBaseUtility.FaceTab.Hair + currentTabGroup.GetSelectedIndex());
            iconScrollUI.SetSelectedTab( tab );
        }

        // Hair and Face share the face camera, so switching between them moves nothing.
        if (beforeProgress != Progress.Face) {
            preview.SetCameraPositionToFace();
        }
	}

	private void ChangeProgressFace()
    {
		this.ChangeProgressBase(Progress.Face);

		if (currentTabGroup != null) {
            var tab = EaAvatarBaseUtility.GetTabInfo(EaAvatarBaseUtility.MainTabCategory.Face, EaAvatarBaseUtility.FaceTab.Type + currentTabGroup.GetSelectedIndex());
            iconScrollUI.SetSelectedTab( tab );
        }
        if (beforeProgress != Progress.Hair) {
            preview.SetCameraPositionToFace();
        }
	}
	
	private void ChangeProgressJob()
	{
		this.ChangeProgressBase(Progress.Job);
		this.UpdateIconUI();
		this.UpdateJobUI();

        preview.SetCameraPositionToDefault();
	}

	private void ChangeProgressConfirm()
	{
		this.ChangeProgressBase(Progress.Confirm);

        // The remake button appears only when the player reached Confirm through the auto mode.
        if (beforeProgress == Progress.MakeMode) {
            helpUI.SetVisibleRemakeButton(true);
        }
        if (fixUI != null) {
        	AvatarInfo info = AvatarEquipData.GetEditAvatarInfo();
            fixUI.SetInfo(info);
        }
	}

    private void MenuAllOff()
    {
		foreach (var markSprite in progressMarkSprites) {
			markSprite.gameObject.SetActive( false );
		}
		foreach (var menuObj in buttonMenuGroups) {
            menuObj.gameObject.SetActive(false);
        }
		foreach (var iconGroupObj in iconGroupObjs) {
            iconGroupObj.SetActive(false);
        }
		foreach (var group in tabGroups) {
			group.gameObject.SetActive(false);
		}
	    if (helpUI != null) {
			helpUI.SetVisibleAll( false );
	    }
    }

    private void CreateRandomAvatar()
    {
        AvatarInfo avatarInfo = AvatarEquipData.GetEditAvatarInfo();
        // Random.Range with integers excludes the upper bound, so the job value is 1 to 4.
        Torteza.ea.CharInfo.Jobs job = (Torteza.ea.CharInfo.Jobs)Random.Range(1,5);

        var list = GetRandomPartsInfo();
		// Job parts are applied before the random face and hair list replaces those parts.
		avatarInfo.OverrideDefaultJobParts( job );
        avatarInfo.ReplacePartsInfoList(list, false);
		preview.ReloadAvatar( false );
        if (fixUI != null) {
            fixUI.SetInfo(avatarInfo);
        }
    }

    /// <summary>
    /// Picks one random part each for face up, face down, hair type and hair color.
    /// </summary>
    private List<AvatarInfo.PartsInfo> GetRandomPartsInfo()
    {
        List<AvatarInfo.PartsInfo> list = new List<AvatarInfo.PartsInfo>();
        var faceUp = AvatarEquipData.GetRandomPartsInfoByCategory(AvatarInfo.PartsCategory.FaceUp);
        var faceDown = AvatarEquipData.GetRandomPartsInfoByCategory(AvatarInfo.PartsCategory.FaceDown);
        var hairType = AvatarEquipData.GetRandomPartsInfoByCategory(AvatarInfo.PartsCategory.HairType);
        var hairColor = AvatarEquipData.GetRandomPartsInfoByCategory(AvatarInfo.PartsCategory.HairColor);
        list.Add(faceUp);
        list.Add(faceDown);
        list.Add(hairType);
        list.Add(hairColor);

        return list;
    }

    /// <summary>
    /// Takes the first entry (index 0) of the same four categories.
    /// </summary>
    private List<AvatarInfo.PartsInfo> GetDefaultPartsInfo()
    {
        List<AvatarInfo.PartsInfo> list = new List<AvatarInfo.PartsInfo>();
        var faceUp = AvatarEquipData.GetPartsInfoByCategoryAt(AvatarInfo.PartsCategory.FaceUp, 0);
        var faceDown = AvatarEquipData.GetPartsInfoByCategoryAt(AvatarInfo.PartsCategory.FaceDown, 0);
        var hairType = AvatarEquipData.GetPartsInfoByCategoryAt(AvatarInfo.PartsCategory.HairType, 0);
        var hairColor = AvatarEquipData.GetPartsInfoByCategoryAt(AvatarInfo.PartsCategory.HairColor, 0);
        list.Add(faceUp);
        list.Add(faceDown);
        list.Add(hairType);
        list.Add(hairColor);

        return list;
    }

    /// <summary>
    /// Hides the base Update. During Sex it advances to MakeMode as soon as the preview reports
    /// that the avatar has loaded.
    /// </summary>
    new private void Update()
    {
        switch (currentProgress) {
        case Progress.Sex: {
            if (IsEndLoadAvatar()) {
                ChangeProgress(Progress.MakeMode);
            }
            break;
        }
        case Progress.MakeMode: {
            break;
        }
        }
    }

	/// <summary>
	/// The job panel is refreshed only during the Job step; the icons are refreshed on every call.
	/// </summary>
	public override void UpdatePartsInfoUI()
	{
        switch (currentProgress) {
        case Progress.Job: {
            this.UpdateJobUI();
            break;
        }
        }
        
		this.UpdateIconUI();
	}

    private void UpdateIconUI()
	{
		if (iconScrollUI != null) {
			iconScrollUI.UpdateInfo();
		}

		var info = AvatarEquipData.GetEditAvatarInfo();		
		foreach (var icon in infoIcons) {
			icon.SyncAvatarInfo(info);
		}
	}

	private void UpdateJobUI()
	{
        var info = AvatarEquipData.GetEditAvatarInfo();
		// With no job chosen, the forward button stays disabled and a prompt is shown.
		if (info.GetJob() == Torteza.ea.CharInfo.Jobs.None) {
			currentButtonGroup.SetEnabledAt(1, false);
			helpUI.SetVisibleTextField(true);
			helpUI.SetText( Torteza.Localize.GetWord ("avatar_tutorial_help_text_message_job_select") );
		}
		else {
			helpUI.SetVisibleTextField(false);
			helpUI.OpenJobInfo(info);
			currentButtonGroup.SetEnabledAt(1, true);
		}
	}

	public override void ChangeZoomValue( float value )
	{
		if (zoomSlider != null) zoomSlider.SetValue(value);
	}

	/// <summary>
	/// Only the None and NotSameEquipment warnings equip a part, and a part the preview already has
	/// is skipped; any other warning is ignored.
	/// </summary>
	public override void OnEquipAvatarParts( AvatarInfo.PartsInfo partsInfo, EaAvatarPartsIconBase.WarningType warningType )
	{
		switch ( warningType )
		{
		case EaAvatarPartsIconBase.WarningType.None:
		case EaAvatarPartsIconBase.WarningType.NotSameEquipment:
			if (preview.HasSameParts(partsInfo)) return;
			preview.UpdateParts( partsInfo, 0f );
			break;
		}
	}

	/// <summary>
	/// The argument must be a GameObject carrying an EaAvatarInfoIcon; anything else is ignored.
	/// </summary>
	public void OnSelectedSex(object icon)
	{
		if (icon != null) {
			var go = icon as GameObject;
			if (go != null) {
				var infoIcon = go.GetComponent<EaAvatarInfoIcon>();
				if (infoIcon != null) {
					AvatarInfo info = AvatarEquipData.GetEditAvatarInfo();
                    var befSex = info.GetSex();
					info.SetSex(infoIcon.GetInfo().Sex);
                    
					// On the first choice of sex the parts are replaced with the defaults and the
					// help window is closed.
					if (befSex == Torteza.ea.CharInfo.Sexs.None) {
                        // 性別を初めて選択した場合は、初期パーツに置換
                        info.ReplacePartsInfoList(GetDefaultPartsInfo(), false);

                        if (helpUI.IsOpenedWindow()) {
							helpUI.SetVisibleWindow(false);
						}
					}
				}
			}
		}
	}

	public void OnSelectedJob(object icon)
	{
	    if (icon != null) {
	        var go = icon as GameObject;
	        if (go != null) {
	            var infoIcon = go.GetComponent<EaAvatarInfoIcon>();
	            if (infoIcon != null) {
                    AvatarInfo info = AvatarEquipData.GetEditAvatarInfo();
	                info.OverrideDefaultJobParts(infoIcon.GetInfo().Job);
	            }
	        }
	    }
	}
	
	/// <summary>
	/// Maps the tab index onto a FaceTab offset only in the Hair and Face steps; the sound plays in
	/// every case.
	/// </summary>
	public void OnSelectedTab(EaTabButtonGroup group, int tabIndex)
	{
        EaAvatarBaseUtility.TabInfo tab = null;
        switch (currentProgress) {
        case Progress.Hair:
            tab = EaAvatarBaseUtility.GetTabInfo( EaAvatarBaseUtility.MainTabCategory.Face, EaAvatarBaseUtility.FaceTab.Hair + tabIndex );
            break;
        case Progress.Face:
            tab = EaAvatarBaseUtility.GetTabInfo( EaAvatarBaseUtility.MainTabCategory.Face, EaAvatarBaseUtility.FaceTab.Type + tabIndex );
            break;
        }
        
        if (tab != null) {
            iconScrollUI.SetSelectedTab(tab);
        }

		CntlAudio.GetInstance().PlaySeBasicOn();
	}

	public void OnSelectedButton(int index)
	{
        // Neighbouring steps come from enum arithmetic: backward from Hair gives MakeMode, and
        // forward from Job gives Confirm. Index 0 goes back and any other index goes forward.
        Progress beforeProgress = (Progress)((int)currentProgress - 1);
        Progress nextProgress = (Progress)((int)currentProgress + 1);

        CntlAudio.GetInstance().PlaySeBasicOn();

		switch (currentProgress) {
		// Index 0 builds a random avatar and jumps straight to Confirm; the other button starts
		// manual editing at Hair.
		case Progress.MakeMode: {
			if (index == 0) {
                CreateRandomAvatar();
				ChangeProgress(Progress.Confirm);
			}
			else {
				ChangeProgress(Progress.Hair);
			}
			break;
		}
		case Progress.Hair:
		case Progress.Face:
		case Progress.Job: {
			if (index == 0) {
				ChangeProgress(beforeProgress);
			}
			else {
				ChangeProgress(nextProgress);
			}
			break;
		}
		case Progress.Confirm: {
			if (index == 0) {
				ChangeProgress(beforeProgress);
			}
			else {
				// End is set directly without ChangeProgress, so nothing is hidden here; the main
				// UI's Update sees it through IsEndMenu.
				currentProgress = Progress.End;
			}
			break;
		}
		}
	}

    public void OnSelectedProgress(GameObject progressObj)
	{
        // Reads the step number from the mark object's name, so "Mark3" gives 3. A name that fails
        // to parse returns without playing a sound. Values of 0 or less do not jump, and no jump
        // happens while in Sex or End.
        string name = progressObj.name.Replace("Mark", string.Empty);
        int n = -1;
        if (!int.TryParse(name, out n)) {
            return;
        }
        if (n > 0) {
			var progress = (Progress)n;
            AvatarInfo info = AvatarEquipData.GetEditAvatarInfo();
            switch ( currentProgress ) {
            case Progress.Sex: 
            case Progress.End:
                break;
            default: {
                this.ChangeProgress(progress);
                break;
            }
            }
		}

		CntlAudio.GetInstance().PlaySeBasicOn();
	}

    /// <summary>
    /// Rolls another random avatar while on the confirmation step.
    /// </summary>
    public void OnRemakeRandomAvatar()
    {
        CreateRandomAvatar();
		CntlAudio.GetInstance().PlaySeBasicOn();
    }

}
