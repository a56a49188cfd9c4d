/*
 * Popup that shows one party member's details beside their avatar. Open stores the member's model
 * controller and, when that controller allows focus, hides the home main menu, points the model
 * camera at the avatar, fills the labels and makes a tap on that avatar close the window. Close
 * undoes the focus and tap handling and restores the main menu. The three selection handlers read
 * the stored controller's member info, ask BootCampHomeUI to set an exit, and close.
 */
using UnityEngine;

public class BootCampMemberInfoWindow : MonoBehaviour
{
    private const string ANIM_OPEN = "bootcamp_member_menu_open";
    private const string ANIM_CLOSE = "bootcamp_member_menu_close";

    private const int MENU_ASSISTED = 0;
    private const int MENU_PROFILE = 1;
    private const int MENU_COMMENT = 2;

    public GameObject rootGameObj;
    public EaAvatarTouchView touchView;
    public EaSpriteButton assistedButton;
    public GameObject assistedEffectObj;
    public EaUserIcon userIcon;
    public UILabel userNameLabel;
    public UILabel jobLabel;
    public UILabel lvLabel;
    public UILabel atkLabel;
    public UILabel defLabel;

    // 決戦への挑戦権
    public GameObject assistedInfoRootObj;
    public UISprite assistedBossRaritySprite;
    public UILabel assistedBossNameLabel;

    protected BaseHomeModelController modelCtrl;
    protected bool isOpened = false;

    /// <summary>
    /// Set in Start and cleared by Destroy; GetInstance returns null outside that span.
    /// </summary>
    private static BootCampMemberInfoWindow instance = null;

    public static BootCampMemberInfoWindow GetInstance()
    {
        return instance;
    }

    // ---- MonoBehaviour ----

    private void Start()
    {
        // The content root starts inactive until Open plays its animation.
        rootGameObj.SetActive(false);
        instance = this;
    }

    private void Update()
    {
    }

    public void Destroy()
    {
        if (userIcon != null)
        {
            userIcon.Destroy();
        }
        instance = null;
    }

    /// <summary>
    /// The open animation, stored controller and opened flag are applied even when ctrl is null or
    /// does not allow focus; only the focus, tap and label setup depend on it.
    /// </summary>
    public virtual void Open(BaseHomeModelController ctrl)
    {
        OpenAnimation();
        modelCtrl = ctrl;
        isOpened = true;

        if (modelCtrl != null && modelCtrl.EnabledAvatarFocus)
        {
            HomeMemberInfo info = modelCtrl.GetMemberInfo();
            var modelCamera = BaseHomeModelCamera.GetInstance();
            var ui = BootCampHomeUI.GetInstance();
            if(ui != null)
            {
                ui.SetVisibleMainMenu(false);
            }
            
            // 注視対象設定
            modelCamera.SetFocusModelController(modelCtrl);

            // アバタークリック設定
            touchView.SetTargetAvatarObject(modelCtrl.GetAvatarObject(), modelCamera.camera);
            touchView.OnClickTargetAvatar = OnClickAvatar;

            // 情報更新
            SetInfo(info);
            // 音
            CntlAudio.GetInstance().PlaySeBasicOn();
        }
    }

    protected virtual void OpenAnimation()
    {
        animation.Play(ANIM_OPEN);
    }

    public virtual void Close()
    {
        // The main menu comes back even when no focus was set; modelCtrl is cleared at the end, so
        // the selection handlers read it before calling Close.
        var ui = BootCampHomeUI.GetInstance();
        if (ui != null)
        {
            ui.SetVisibleMainMenu(true);
        }
        if (modelCtrl != null && modelCtrl.EnabledAvatarFocus)
        {
            // 注視を外す
            BaseHomeModelCamera camera = modelCtrl.GetModelCamera();
            if (camera != null)
            {
                camera.SetFocusModelController(null);
            }

            // アバタークリック解除
            touchView.OnClickTargetAvatar = null;
        }
        CloseAnimation();
        modelCtrl = null;
        isOpened = false;
    }

    protected virtual void CloseAnimation()
    {
        animation.Play(ANIM_CLOSE);
    }

    public bool IsOpened()
    {
        return isOpened;
    }

    private void SetInfo(HomeMemberInfo memberInfo)
    {
        // The assisted button, its effect and the boss info block all follow HasAssistedInfo.
        // Sprite and word keys are built by appending numbers, e.g. rarity 3 gives "raid_type3"
        // and job 5 gives "job_name_5".
        bool hasAssistedInfo = memberInfo.HasAssistedInfo();

        // 支援を受けられるなら
        assistedButton.SetEnabled(hasAssistedInfo);
        assistedEffectObj.SetActive(hasAssistedInfo);

        // プロフィール
        userIcon.Load(memberInfo.userId);
        userNameLabel.text = memberInfo.userName;
        jobLabel.text = Torteza.Localize.GetWord("job_name_" + memberInfo.jobId);
        lvLabel.text = memberInfo.userLevel.ToString();
        atkLabel.text = memberInfo.atklTotal.ToString();
        defLabel.text = memberInfo.defTotal.ToString();

        // 決戦への挑戦権
        if (hasAssistedInfo)
        {
            assistedInfoRootObj.SetActive(true);
            assistedBossRaritySprite.spriteName = "raid_type" + memberInfo.assistedBossRarity;
            assistedBossNameLabel.text = memberInfo.assistedBossName;
        }
        else
        {
            assistedInfoRootObj.SetActive(false);
        }
    }

    /* 決戦への挑戦権に行く */
    public virtual void OnSelectedAssisted()
    {
        // Needs modelCtrl, set by Open, to still be present. Navigation only happens when the
        // member offers assisted info, but the window closes either way.
        BootCampHomeUI ui = BootCampHomeUI.GetInstance();
        if (ui != null)
        {
            HomeMemberInfo memberInfo = modelCtrl.GetMemberInfo();
            if (memberInfo.HasAssistedInfo() == true)
            {
                ui.OnClickToAssistedOfSerial(memberInfo.assistedSerialId);
            }
        }
        Close();
    }

    /* プロフィールを見る */
    public virtual void OnSelectedProfile()
    {
        BootCampHomeUI ui = BootCampHomeUI.GetInstance();
        if (ui != null)
        {
            HomeMemberInfo memberInfo = modelCtrl.GetMemberInfo();
            ui.OnClickToProfile(memberInfo.userId);
        }
        Close();
    }

    /* コメントのページへ行く */
    public virtual void OnSelectedComment()
    {
        BootCampHomeUI ui = BootCampHomeUI.GetInstance();
        if (ui != null)
        {
            HomeMemberInfo memberInfo = modelCtrl.GetMemberInfo();
            ui.OnClickToComment(memberInfo.userId);
        }
        Close();
    }

    public void OnClose()
    {
        CntlAudio.GetInstance().PlaySeBasicOn();
        Close();
    }

    private void OnClickAvatar(AvatarObject avatarObj)
    {
        // Tapping the focused avatar again closes the window, as OnClose does.
        CntlAudio.GetInstance().PlaySeBasicOn();
        Close();
    }
}
