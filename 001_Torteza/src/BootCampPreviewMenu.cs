/*
 * The player's own preview menu. It shows the first member's stats and a row of tabs, each opening
 * one info panel. Selecting the open tab again closes it and brings back the parameter block.
 * SetVisible resets the tabs, plays the open animation, and shows or hides the avatar touch view
 * with the menu. The click handlers forward to BootCampHomeUI or BootCampModelManager when those
 * instances exist.
 */
using UnityEngine;


public class BootCampPreviewMenu : MonoBehaviour
{
    public EaAvatarTouchView touchView;
    public EaTabButtonGroup buttonGroup;
    
    public BootCampBaseInfoPanel[] panelList;

    public UILabel panelDescriptionLabel;

    public GameObject parameterObj;
    public UILabel playerNameLabel;
    public UILabel playerLevelLabel;
    public UILabel playerJobLabel;
    public UILabel playerAtkLabel;
    public UILabel playerDefLabel;
    public UILabel playerTotalLabel;
    public UILabel playerCodeLabel;

    /// <summary>
    /// The index of the panel opened last, or -1 for none. OnSelectedMenuGroup compares against it
    /// so the same tab toggles.
    /// </summary>
    private int beforeMenuIndex = -1;

    private const string OPEN_ANIME_NAME = "bootcamp_myself_menu_open";


    //------------------------------------------------------------------
    
    public BootCampPreviewMenu ()
    {
    }

    void Start ()
    {
        // The menu starts hidden after registering its tab callback. The touch view is deactivated
        // along with it.
        this.SetVisible (false);

        if (this.touchView != null)
        {
            this.touchView.isEnabledHitUI = true;
        }
        
        if (this.buttonGroup != null)
        {
            this.buttonGroup.SetCallbackSelected (this.OnSelectedMenuGroup);
        }

        SetVisibleMenuViewAt (-1, true);
    }

    void Update ()
    {
    }

    public void Destroy ()
    {
        foreach (BootCampBaseInfoPanel panel in this.panelList)
        {
            panel.Destroy ();
        }
    }

    public void SetInfo (BootCampHomeInfo info)
    {
        // The first member is taken as the player, so memberInfoList must hold at least one entry.
        HomeMemberInfo member = info.memberInfoList [0];

        this.playerNameLabel.text = member.userName;
        this.playerLevelLabel.text = member.userLevel.ToString ();
        // The job name key is built from jobId, so jobId 3 looks up "job_name_3".
        this.playerJobLabel.text = Torteza.Localize.GetWord ("job_name_" + member.jobId);
        this.playerAtkLabel.text = member.atklTotal.ToString ();
        this.playerDefLabel.text = member.defTotal.ToString ();
        this.playerTotalLabel.text = member.paramsTotal.ToString ();
        this.playerCodeLabel.text = member.userCode;
        
        foreach (BootCampBaseInfoPanel panel in this.panelList)
        {
            panel.SetInfo (info);
        }
    }

    public void SetVisible (bool _visible)
    {
        // Activating the GameObject comes first, so the reset and animation below run on an active
        // menu.
        this.gameObject.SetActive (_visible);
        
        if (_visible)
        {
            // SE
            CntlAudio.GetInstance ().PlaySeBasicOn ();
                 
            // 初期化
            this.buttonGroup.SetSelectedIndex (-1);
            // Each time the menu opens, it starts with no tab selected and the parameters shown.
            this.SetVisibleMenuViewAt (-1, true);
        
            // アニメーションで開く
            animation.Play (OPEN_ANIME_NAME);
        }
        
        // The avatar touch view is shown and hidden together with the menu.
        if (this.touchView != null)
        {
            this.touchView.gameObject.SetActive (_visible);
        }
    }

    public bool IsVisible ()
    {
        return this.gameObject.activeSelf;
    }

    public void SetTargetAvatar (AvatarObject obj, Camera _camera)
    {
        if (this.touchView != null)
        {
            this.touchView.SetTargetAvatarObject (obj, _camera);
        }
    }

    /// <summary>
    /// Opens the panel at index and closes all others. An index outside the array, such as -1,
    /// closes every panel, shows the parameter block and clears the tab selection.
    /// </summary>
    private void SetVisibleMenuViewAt (int index, bool visible)
    {
        for (int i = 0; i < this.panelList.Length; ++i)
        {
            if (i == index)
            {
                this.panelList [i].Open ();
            }
            else
            {
                this.panelList [i].Close ();
            }
        }

        bool visibleParams = (index < 0 || index >= this.panelList.Length) ? true : false;

        this.parameterObj.SetActive (visibleParams);
            
        if (visibleParams)
        {
            this.buttonGroup.SetSelectedIndex (-1);
        }
        
        this.touchView.isEnabledHitUI = true;
        
        // A negative index uses the "none" text. Any other index builds a numbered key, so 2 gives
        // "boot_camp_player_menu_2".
        if (index < 0)
        {
            this.panelDescriptionLabel.text = Torteza.Localize.GetWord ("boot_camp_player_menu_none");
        }
        else
        {
            this.panelDescriptionLabel.text = Torteza.Localize.GetWord ("boot_camp_player_menu_" + index);
        }
            
        this.beforeMenuIndex = index;
    }


    //--------------------------------------------------
    // イベントリスナ
    //--------------------------------------------------

    // 戻る
    public void OnBack ()
    {
        // SE
        CntlAudio.GetInstance ().PlaySeBasicOn ();
        
        BootCampModelManager modelManager = BootCampModelManager.GetInstance ();
        
        if (modelManager != null)
        {
            BaseHomeModelController myself = modelManager.GetMyselfController ();
            // Assumes the model manager always returns a controller for the player.
            myself.ToDefaultMode ();
        }
    }

    public void OnProfile ()
    {
        BootCampHomeUI ui = BootCampHomeUI.GetInstance ();
        BootCampModelManager modelManager = BootCampModelManager.GetInstance ();
        
        if (ui != null && modelManager != null)
        {
            BaseHomeModelController myself = modelManager.GetMyselfController ();
            
            ui.OnClickToProfile (myself.GetMemberInfo ().userId);
        }
    }

    // プレイヤーメニュークリック時
    public void OnSelectedMenuGroup (EaTabButtonGroup group, int index)
    {
        // SE
        CntlAudio.GetInstance ().PlaySeBasicOn ();
        
        // Clicking the tab already open passes -1, closing it. With tab 1 open, clicking tab 1
        // closes every panel and shows the parameters.
        if (index == this.beforeMenuIndex)
        {
            index = -1;
        }

        this.SetVisibleMenuViewAt (index, true);
    }

    // プレミアムガチャ
    public void OnClickToPremiumGacha ()
    {
        // This handler and the ones below only forward to BootCampHomeUI, and do nothing when no
        // instance exists.
        BootCampHomeUI ui = BootCampHomeUI.GetInstance ();
        if (ui != null)
        {
            ui.OnClickToPremiumGacha ();
        }
    }

    // 装備へ
    public void OnClickToEquipment ()
    {
        BootCampHomeUI ui = BootCampHomeUI.GetInstance ();
        if (ui != null)
        {
            ui.OnClickToEquipment ();
        }
    }
    
    // ブーストへ
    public void OnClickToBoost ()
    {
        BootCampHomeUI ui = BootCampHomeUI.GetInstance ();
        if (ui != null)
        {
            ui.OnClickToBoost ();
        }
    }
    
    // 転職へ
    public void OnClickToJobChange ()
    {
        BootCampHomeUI ui = BootCampHomeUI.GetInstance ();
        if (ui != null)
        {
            ui.OnClickToJobChange ();
        }
    }

    // アバター装備へ
    public void OnClickToAvatarEquipment ()
    {
        BootCampHomeUI ui = BootCampHomeUI.GetInstance ();
        if (ui != null)
        {
            ui.OnClickToAvatarEquipment ();
        }
    }

    // ドレスへ
    public void OnClickToAvatarCloset ()
    {
        BootCampHomeUI ui = BootCampHomeUI.GetInstance ();
        if (ui != null)
        {
            ui.OnClickToAvatarCloset ();
        }
    }

    // アバターガチャへ
    public void OnClickToAvatarGacha ()
    {
        BootCampHomeUI ui = BootCampHomeUI.GetInstance ();
        if (ui != null)
        {
            ui.OnClickToAvatarGacha ();
        }
    }
}
