/*
 * Drives the boot camp home screen: StartUI fills each assigned sub-menu from a BootCampHomeInfo,
 * shows the player's own avatar, and starts a coroutine that builds the ranking, member info and
 * preview windows. Each frame, Update streams in the other members' avatars and steps an intro
 * sequence behind a touch lock: rule page, quest animation, optional ranking rank-in, then adv
 * playback. It also tracks web view loading and closing, and finishes party comment and system
 * help requests. Button handlers record an Exit value and optional exitParams, which the owner
 * polls through IsEndUI, GetExit and GetExitParams before calling DestroyUI.
 */
using System.Collections;
using UnityEngine;

public class BootCampHomeUI : MonoBehaviour
{

    private const float AVATAR_LOAD_SPAN = 3.0f;
    private const int AVATAR_MEMBER_MAX = 10;

    private const string MAIN_MENU_OPEN_ANIME = "bootcamp_main_menu_open";

    public BootCampModelManager modelManager;
    public HomeAdvSystem advSystem;
    public BootCampTopMenu topMenu;
    public BootCampFlickMenu flickMenu;
    public BootCampQuestMenu questMenu;
    public BootCampMissonMenu missionMenu;
    public BootCampPartyMenu partyMenu;
    public BootCampPreviewMenu previewMenu;
    /// <summary>
    /// Shown while the intro runs or a load indicator is open, and hidden again when they finish;
    /// only SetTouchLock changes it.
    /// </summary>
    public GameObject touchLockObj;

    private BootCampRankingWindow rankingWindow;

    private bool isLoadingAvatar = false;
    /// <summary>
    /// Next member index to stream in. -1 keeps UpdateLoadAvatar idle until StartMembersUI sets it,
    /// and a value equal to the member count means every member has been attached.
    /// </summary>
    private int avatarLoadIndex = -1;
    /// <summary>
    /// Seconds left before the next avatar step; it is set to 3 after each avatar that had to wait
    /// for an update, which spaces those avatars at least 3 seconds apart.
    /// </summary>
    private float delayLoadAvatarTime;

    /// <summary>
    /// isLoadingSubMain and isLoadingInfo stay true from opening a web view until the layout
    /// reports its load finished; isOpenedSubMain then stays true until the sub-main layer is no
    /// longer visible.
    /// </summary>
    private bool isLoadingSubMain;
    private bool isOpenedSubMain;
    private bool isLoadingInfo;
    /// <summary>
    /// Run once when the open sub-main view is detected closed, then cleared.
    /// </summary>
    private System.Action callbackCloseSubmainView;

    private BootCampMemberInfoWindow memberInfoWindow;

    /// <summary>
    /// Set in Start and cleared in OnDestroy, so GetInstance returns null before Start has run or
    /// after destruction.
    /// </summary>
    private static BootCampHomeUI instance = null;

    private BootCampHomeInfo info;
    /// <summary>
    /// None until a handler or an adv error picks a destination; any other value makes IsEndUI
    /// true.
    /// </summary>
    private Exit exit = Exit.None;
    private object exitParams = null;

    private AnimationState animeState;
    /// <summary>
    /// Seconds to wait before the next intro step runs; UpdateWaitAnimation counts it down and runs
    /// no step while it is above zero.
    /// </summary>
    private double animeWaitTime;

    /// <summary>
    /// Tracks party comment and system help requests separately from the intro sequence.
    /// </summary>
    private ViewState viewState;

    public static BootCampHomeUI GetInstance()
    {
        return instance;
    }

    public Exit GetExit()
    {
        return exit;
    }

    public object GetExitParams()
    {
        return exitParams;
    }

    public bool IsEndUI()
    {
        return (exit != Exit.None);
    }

    /// <summary>
    /// Must run before the first Update reads info; index 0 of info.memberInfoList is attached
    /// right away, so the list needs at least one entry.
    /// </summary>
    public void StartUI(BootCampHomeInfo _info, bool isDebug)
    {
        info = _info;
        if (modelManager != null)
        {
            modelManager.Initilize(1);
            modelManager.SetMode(BaseHomeModelManager.Mode.Slide);
            modelManager.SetPreviewMenu(previewMenu);
        }
        if (advSystem != null && _info.advPattern > 0)
        {
            advSystem.Load(info.advPattern, false);
        }
        if (topMenu != null)
        {
            topMenu.SetInfo(info);
        }
        if (flickMenu != null)
        {
            flickMenu.SetInfo(info);
        }
        if (questMenu != null)
        {
            questMenu.SetQuestInfo(info.questInfo);
        }
        if (missionMenu != null)
        {
            missionMenu.SetMissionInfoList(info.missionInfoList);
        }
        if (partyMenu != null)
        {
            partyMenu.SetPartyInfo(info.partyInfo);
        }
        if (previewMenu != null)
        {
            previewMenu.SetInfo(info);
        }

        // The intro's first step waits one second, and touch stays locked until the sequence
        // reaches Last.
        animeState = AnimationState.Start;
        animeWaitTime = 1.0f;
        SetTouchLock(true);

        // 「あなた」のキャラを表示
        var avatarObj = Torteza.ea.GameVariables.GetPlayerAvatarObjectAt(0);
        // The player's avatar is attached while animeState is Start, so IsVisibleStateMember is
        // false and its collider starts disabled; it is still shown because index 0 is always
        // visible.
        AddAvatarObjectToScene(avatarObj, 0);

        StartCoroutine(StartUIDelay());
    }

    /// <summary>
    /// Creates each window 0.1 seconds after the previous one, each only if its field is still
    /// null, so a second run adds nothing. The ranking window is created inactive with its buttons
    /// wired to the RankingDetail and BonusList exits; the member info window and any created
    /// preview window are handed to modelManager.
    /// </summary>
    public IEnumerator StartUIDelay()
    {
        // ランキングウィンドウの生成
        yield return new WaitForSeconds(0.1f);
        if (rankingWindow == null)
        {
            var windowObj = PrefabTools.Instantiate("boot-camp/BootCampRankingWindow", transform, true);
            rankingWindow = windowObj.GetComponent<BootCampRankingWindow>();
            rankingWindow.SetInfo(info);
            rankingWindow.SetCallbackDetailPage(OnClickRankingDetail); // 詳細ページを開く
            rankingWindow.SetCallbackBonusListPage(OnClickBonusList); // ボーナス達成状況ページを開く
            windowObj.SetActive(false);
        }

        // メンバー情報ウィンドウの生成
        yield return new WaitForSeconds(0.1f);
        if (memberInfoWindow == null)
        {
            var infoObj = PrefabTools.Instantiate("boot-camp/BootCampMemberInfoPanel", transform, true);
            memberInfoWindow = infoObj.GetComponent<BootCampMemberInfoWindow>();
            if (modelManager != null)
            {
                modelManager.SetMemberInfoWindow(memberInfoWindow);
            }
        }

        // プレビューウィンドウの生成
        yield return new WaitForSeconds(0.1f);
        // A preview menu assigned in the Inspector was already set up in StartUI, so only a
        // missing one is instantiated here.
        if (previewMenu == null)
        {
            var previewObj = PrefabTools.Instantiate("boot-camp/BootCampMyselfPreviewWindow", transform, true);
            previewMenu = previewObj.GetComponent<BootCampPreviewMenu>();
            previewMenu.SetInfo(info);
            if (modelManager != null)
            {
                modelManager.SetPreviewMenu(previewMenu);
            }
        }
    }

    /// <summary>
    /// Calls Destroy on each sub-menu still referenced and clears its field, then destroys this
    /// GameObject, calls SkyManager.PopParams to pair with the PushParams in SetMapObject, disables
    /// the sky and unloads assets no longer referenced.
    /// </summary>
    public void DestroyUI()
    {
        if (modelManager != null)
        {
            modelManager.Destroy();
            modelManager = null;
        }
        if (advSystem != null)
        {
            advSystem.Destroy();
            advSystem = null;
        }
        if (topMenu != null)
        {
            topMenu.Destroy();
            topMenu = null;
        }
        if (questMenu != null)
        {
            questMenu.Destroy();
            questMenu = null;
        }
        if (missionMenu != null)
        {
            missionMenu.Destroy();
            missionMenu = null;
        }
        if (partyMenu != null)
        {
            partyMenu.Destroy();
            partyMenu = null;
        }
        if (memberInfoWindow != null)
        {
            memberInfoWindow.Destroy();
            memberInfoWindow = null;
        }
        if (previewMenu != null)
        {
            previewMenu.Destroy();
            previewMenu = null;
        }
        if (rankingWindow != null)
        {
            rankingWindow.Destroy();
            rankingWindow = null;
        }

        Destroy(gameObject);
        Torteza.ea.SkyManager.PopParams();
        Torteza.ea.SkyManager.Disable();
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Does nothing unless modelManager and its map root exist. Otherwise the map is placed at the
    /// root's origin with no rotation and unit scale, put on the avatar layer and shown, and the
    /// current sky settings are pushed before the map's clear flags and sky type are applied.
    /// </summary>
    public void SetMapObject(Torteza.ea.MapObject mapObj)
    {
        if (modelManager != null && modelManager.mapModelRootObj != null)
        {
            mapObj.transform.parent = modelManager.mapModelRootObj.transform;
            mapObj.transform.localPosition = Vector3.zero;
            mapObj.transform.localRotation = Quaternion.Euler(Vector3.zero);
            mapObj.transform.localScale = Vector3.one;
            mapObj.SetLayer(LayerMask.NameToLayer(EaUtility.LAYER_AVATAR));
            mapObj.SetVisible(true);

            // 天球パラメータ差し替え処理
            Torteza.ea.SkyManager.PushParams();
            Torteza.ea.SkyManager.clearFlags = mapObj.clearFlags;
            Torteza.ea.SkyManager.Type = mapObj.SkyType;
            Torteza.ea.SkyManager.Enable();
        }
    }

    /// <summary>
    /// Index 0 is the player and was attached in StartUI, so streaming starts at 1; with only one
    /// member, 1 is not below the count and UpdateLoadAvatar never starts.
    /// </summary>
    public void StartMembersUI()
    {
        if (info.memberInfoList.Count >= 1)
        {
            // 先頭(「あなた」)以外を更新開始
            avatarLoadIndex = 1;
        }
    }

    /// <summary>
    /// Hiding only passes false to the flick menu; showing also plays the open animation through
    /// the legacy Animation component.
    /// </summary>
    public void SetVisibleMainMenu(bool _visible)
    {
        if (flickMenu != null)
        {
            flickMenu.SetVisible(_visible);
        }
        if (_visible)
        {
            animation.Play(MAIN_MENU_OPEN_ANIME);
        }
    }

    public void SetVisibleTopMenu(bool _visible)
    {
        if(topMenu != null)
        {
            topMenu.gameObject.SetActive(_visible);
        }
    }

    public void SetVisiblePreviewMenu(bool _visible)
    {
        if (previewMenu != null)
        {
            previewMenu.SetVisible(_visible);
        }
    }

    /// <summary>
    /// True only once the intro has reached End and both the preview menu and member info window
    /// exist and are closed; before StartUIDelay creates the member info window it is false.
    /// </summary>
    private bool IsVisibleStateMember()
    {
        if (animeState == AnimationState.End &&
            previewMenu != null && !previewMenu.IsVisible() &&
            memberInfoWindow != null && !memberInfoWindow.IsOpened())
        {
            return true;
        }
        return false;
    }

    public void SetTouchLock(bool _lock)
    {
        if (touchLockObj != null)
        {
            touchLockObj.SetActive(_lock);
        }
    }

    // ---- MonoBehaviour ----

    private void Start()
    {
        instance = this;
    }

    /// <summary>
    /// Avatar streaming, the intro sequence, web view tracking and request states all advance here
    /// each frame, each as a poll that does nothing when it has no pending work.
    /// </summary>
    private void Update()
    {
        UpdateLoadAvatar();
        UpdateWaitAnimation();
        UpdateWebView();

        UpdateViewState();
    }

    private void OnDestroy()
    {
        instance = null;
    }

    // ---- private method ----

    private void UpdateLoadAvatar()
    {
        // Every avatar step pauses while DrateDor.Controller.CheckLogin returns false, including
        // the delay countdown.
        if (DrateDor.Controller.CheckLogin() == false)
        {
            return;
        }
        // When the delay runs out, this frame only clamps it to zero; the next step runs on a
        // later frame.
        if (delayLoadAvatarTime > 0.0f)
        {
            delayLoadAvatarTime -= Time.deltaTime;
            if (delayLoadAvatarTime <= 0.0f)
            {
                delayLoadAvatarTime = 0.0f;
            }
            return;
        }
        // A member whose shared avatar needed an update is waited on here; once isDoneSharedPlayer
        // reports it ready it is attached, the index moves past it and the 3-second delay starts
        // before the scan resumes.
        if (isLoadingAvatar)
        {
            if (Torteza.ea.GameVariables.isDoneSharedPlayer(avatarLoadIndex))
            {
                var avatarObj = Torteza.ea.GameVariables.GetPlayerAvatarObjectAt(avatarLoadIndex);
                AddAvatarObjectToScene(avatarObj, avatarLoadIndex);

                avatarLoadIndex++;
                isLoadingAvatar = false;
                delayLoadAvatarTime = 3.0f;
            }
        }
        else
        {
            // Scans from avatarLoadIndex, attaching each member whose shared avatar info needs no
            // update, and stops at the first that does. Example with 4 members starting at 1:
            // member 1 returns NONE and is attached, member 2 needs an update so the index stays
            // at 2 and loading begins; after it finishes the index is 3, and a later scan attaches
            // member 3 and sets the index to 4, which ends streaming.
            if (avatarLoadIndex >= 0 && avatarLoadIndex < info.memberInfoList.Count)
            {
                // メンバー分のアバター情報を取得
                isLoadingAvatar = false;
                for (int i = avatarLoadIndex; i < info.memberInfoList.Count; i++)
                {
                    var avatarInfo = info.memberInfoList[i].avatarInfo;
                    // 更新
                    var status = Torteza.ea.GameVariables.updateSharedAvatarInfo(avatarInfo, i);
                    if (status != Torteza.ea.GameVariables.UpdateInfo.NONE)
                    {
                        // 更新内容があるならキャンセル
                        avatarLoadIndex = i;
                        isLoadingAvatar = true;
                        break;
                    }
                    else
                    {
                        // アバターモデルをアタッチ
                        var avatarObj = Torteza.ea.GameVariables.GetPlayerAvatarObjectAt(i);
                        AddAvatarObjectToScene(avatarObj, i);
                    }
                }
                if (isLoadingAvatar == false)
                {
                    // 全て読み込みができているなら終わる
                    avatarLoadIndex = info.memberInfoList.Count;
                }
            }
        }
    }

    private void UpdateWaitAnimation()
    {
        // If any of advSystem, questMenu or modelManager is missing the sequence never advances,
        // so the touch lock set in StartUI stays on.
        if (advSystem == null || questMenu == null || modelManager == null)
        {
            return;
        }
        // Steps may set animeWaitTime to pause the sequence; for example, after the quest
        // animation with a ranking rise, 0.7 seconds pass before PlayRankIn runs.
        if (animeWaitTime > 0.0)
        {
            animeWaitTime -= Time.deltaTime;
            if (animeWaitTime < 0.0)
            {
                animeWaitTime = 0.0;
            }
            return;
        }
        switch (animeState)
        {
            case AnimationState.Default:
                break;
            case AnimationState.Start:
                // IsFirstPage is true while the local flag boot-camp-opened-first-page is off.
                if (IsFirstPage())
                {
                    // 初回はルールページ
                    animeState = AnimationState.OpenRulePage;

                }
                else
                {
                    // 前回訪問時が遷移された場所から再開
                    animeState = AnimationState.StartQuestParameter;
                }
                break;
            case AnimationState.OpenRulePage:
                OpenRulePage();
                animeState = AnimationState.PlayingRulePage;
                break;
            case AnimationState.PlayingRulePage:
                // Moves on whenever isOpenedSubMain is false; UpdateWebView sets it true after the
                // rule page finishes loading and false again when the sub-main layer is hidden.
                if (!isOpenedSubMain)
                {
                    animeState = AnimationState.StartQuestParameter;
                }
                break;
            case AnimationState.StartQuestParameter:
                questMenu.PlayAnimation();
                animeState = AnimationState.PlayingQuestParameter;
                break;
            case AnimationState.PlayingQuestParameter:
                // Waits for both the quest animation and the adv load; a ranking rise inserts the
                // rank-in step, otherwise ChangeAdvAnimeState picks adv playback or the final
                // steps with its default 1-second wait.
                if (questMenu.IsEndAnimation() && advSystem.IsDone())
                {
                    if (info.IsUpRankingNumber())
                    {
                        animeWaitTime = 0.7f;
                        animeState = AnimationState.StartRankingWindow;
                    }
                    else
                    {
                        ChangeAdvAnimeState();
                    }
                }
                break;
            case AnimationState.StartRankingWindow:
                // rankingWindow is created by StartUIDelay about 0.1 seconds after StartUI, before
                // the intro's first 1-second wait ends.
                rankingWindow.PlayRankIn();
                animeState = AnimationState.PlayingRankingWindow;
                break;
            case AnimationState.PlayingRankingWindow:
                // Once the ranking window closes, a shorter 0.1-second wait precedes the adv.
                if (!rankingWindow.IsOpened() && advSystem.IsDone())
                {
                    ChangeAdvAnimeState(0.1f);
                }
                break;
            case AnimationState.StartAdv:
                PlayAdv();
                animeState = AnimationState.PlayingAdv;
                break;
            case AnimationState.PlayingAdv:
                // Party members are revealed and given colliders only after the adv stops playing.
                if (!advSystem.IsPlaying())
                {
                    PlayAvatarModelAnimation();
                    animeState = AnimationState.Last;
                }
                break;
            case AnimationState.Last:
                // Last releases the touch lock; End is the resting state that IsVisibleStateMember
                // requires.
                SetTouchLock(false);
                animeState = AnimationState.End;
                break;
            case AnimationState.End:
                break;
        }
    }

    /// <summary>
    /// Polls Gui.LayoutManager: a sub-main view that was open but is no longer visible fires its
    /// close callback once and clears isOpenedSubMain. A pending sub-main load is checked before a
    /// pending info load, so while isLoadingSubMain is true the info load is not checked.
    /// </summary>
    private void UpdateWebView()
    {
        var layout = Gui.LayoutManager.GetInstance();
        if (isOpenedSubMain && !layout.IsSubMainVisibility())
        {
            if (callbackCloseSubmainView != null)
            {
                callbackCloseSubmainView();
                callbackCloseSubmainView = null;
            }
            isOpenedSubMain = false;
        }

        if (isLoadingSubMain)
        {
            // When loading finishes the indicator is closed and the view counts as open, which
            // arms the close detection above.
            if (layout.IsLoadFinish(5))
            {
                layout.CloseIndicator(string.Empty);
                isLoadingSubMain = false;
                isOpenedSubMain = true;
            }
        }
        else if (isLoadingInfo)
        {
            if (layout.IsLoadFinish(7))
            {
                layout.CloseIndicator(string.Empty);
                isLoadingInfo = false;
            }
        }
    }

    /// <summary>
    /// Completes the asynchronous work started by OnClosePartyBbs and OnPlaySystemHelpAdv;
    /// viewState returns to Default only when that work is done, and OnPlaySystemHelpAdv checks for
    /// Default before starting again.
    /// </summary>
    private void UpdateViewState()
    {
        if (viewState == ViewState.Default)
        {
            return;
        }

        switch (viewState)
        {
            case ViewState.PartyComment:
                // Parses the fetched comments into info.partyInfo, refreshes the party menu with
                // it, and releases the indicator and touch lock set by OpenLoadIndicator.
                if (BootCampApi.GetInstance().IsDone())
                {
                    info.partyInfo.ParseComment(BootCampApi.GetInstance().GetJsonObject());
                    partyMenu.SetPartyInfo(info.partyInfo);
                    CloseLoadIndicator();
                    viewState = ViewState.Default;
                }
                break;
            case ViewState.LoadSystemHelpAdv:
                // The system help adv loaded into advSystem is played as soon as it reports ready.
                if (advSystem.IsDone())
                {
                    advSystem.Play();
                    CloseLoadIndicator();
                    viewState = ViewState.PlayingSystemHelpAdv;
                }
                break;
            case ViewState.PlayingSystemHelpAdv:
                if (!advSystem.IsPlaying())
                {
                    viewState = ViewState.Default;
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Chooses the step after the quest or ranking phase. An adv error sets the Error exit with a
    /// message holding the pattern number, e.g. pattern 3 gives "BootCamp AdvError 3", and skips to
    /// Last without showing members; a pattern above 0 schedules StartAdv after advWaitTime
    /// seconds; otherwise members are shown at once.
    /// </summary>
    private void ChangeAdvAnimeState(float advWaitTime = 1.0f)
    {
        if (advSystem.IsError())
        {
            exit = Exit.Error;
            exitParams = "BootCamp AdvError " + info.advPattern;
            animeState = AnimationState.Last;
        }
        else if (info.advPattern > 0)
        {
            animeWaitTime = advWaitTime;
            animeState = AnimationState.StartAdv;
        }
        else
        {
            PlayAvatarModelAnimation();
            animeState = AnimationState.Last;
        }
    }

    private void PlayAdv()
    {
        // Plays only if advSystem reports the adv loaded.
        if (advSystem != null && advSystem.IsDone())
        {
            advSystem.Play();
        }
    }

    private void PlayAvatarModelAnimation()
    {
        // Shows the party member models with a 0.0 argument and enables their colliders.
        modelManager.SetVisiblePartyMember(true, 0.0f);
        modelManager.SetEnabledCollider(true);
    }

    /// <summary>
    /// Registers the avatar with modelManager together with the member info at the same index, so
    /// index must be valid for info.memberInfoList. The player at index 0 is always shown with its
    /// UI in Default view mode; other members stay hidden until IsVisibleStateMember is true, and
    /// then get the same UI. In both cases the collider follows IsVisibleStateMember.
    /// </summary>
    private void AddAvatarObjectToScene(AvatarObject loadAvatarObj, int index)
    {
        if (modelManager != null)
        {
            var ctrl = modelManager.AddAvatarObjectWithMemberInfo(loadAvatarObj, info.memberInfoList[index]);
            bool visible = IsVisibleStateMember();
            if (index == 0)
            {
                // 先頭はあなた
                loadAvatarObj.SetVisible(true);
                loadAvatarObj.SetEnabledCollider(visible);
                ctrl.SetEnabledUI(true);
                ctrl.ChangeViewModeUI(BaseHomeModelUI.ViewMode.Default);
            }
            else
            {
                loadAvatarObj.SetVisible(visible);
                loadAvatarObj.SetEnabledCollider(visible);
                if (visible)
                {
                    ctrl.SetEnabledUI(true);
                    ctrl.ChangeViewModeUI(BaseHomeModelUI.ViewMode.Default);
                }
            }
        }
    }

    /* サブメイン開く */
    public void OpenSubWebView(string url, System.Action callbackClose = null)
    {
        // The relative path is expanded by Web.LayoutUrl.GetUrl, opened in the sub-main layer and
        // covered by the indicator until UpdateWebView sees the load finish. A later call replaces
        // any close callback not yet run.
        var layout = Gui.LayoutManager.GetInstance();
        string fillUrl = Web.LayoutUrl.GetUrl(url);
        layout.OpenSubmain(fillUrl, 0);
        layout.OpenIndicator();

        isLoadingSubMain = true;
        callbackCloseSubmainView = callbackClose;
    }

    /* インフォ開く */
    public void OpenInfoWebView(string url)
    {
        // Same flow as OpenSubWebView but for the info layer, with no close callback.
        var layout = Gui.LayoutManager.GetInstance();
        string fillUrl = Web.LayoutUrl.GetUrl(url);
        layout.OpenInfo(fillUrl);
        layout.OpenIndicator();

        isLoadingInfo = true;
    }

    private void OpenLoadIndicator()
    {
        // OpenLoadIndicator and CloseLoadIndicator pair the layout indicator with the touch lock.
        var layout = Gui.LayoutManager.GetInstance();
        layout.OpenIndicator();
        SetTouchLock(true);
    }

    private void CloseLoadIndicator()
    {
        var layout = Gui.LayoutManager.GetInstance();
        layout.CloseIndicator("[BootCampHomeUI] CloseIndicator");
        SetTouchLock(false);
    }

    private IEnumerator CloseDelayPartyBbs()
    {
        // When run as a coroutine, calls OnClosePartyBbs after 0.2 seconds.
        yield return new WaitForSeconds(0.2f);
        OnClosePartyBbs();
    }

    private bool IsFirstPage()
    {
        // Reads the local flag with this key; the method returns true while the flag is still off.
        string KEY = "boot-camp-opened-first-page";

        return !Torteza.GameSetting.GetLocalFlag(KEY);
    }

    private void OpenRulePage()
    {
        // ルールページ
        OpenSubWebView("/boot-camp_home/rule");
    }

    /* ボスクエストへ移行 */
    public void OnClickToQuest()
    {
        CntlAudio.GetInstance().PlaySeBasicOn();
        // Each navigation handler plays the basic button sound and sets exit; the screen does not
        // leave by itself, the owner reacts when IsEndUI turns true.
        exit = Exit.Quest;
    }

    /* ボスへ移行 */
    public void OnClickToBoss()
    {
        CntlAudio.GetInstance().PlaySeBasicOn();
        exit = Exit.RaidBoss;
    }

    /* サポートへ移行 */
    public void OnClickToAssisted()
    {
        CntlAudio.GetInstance().PlaySeBasicOn();
        exit = Exit.Assisted;
    }

    /* サポート(指定組)へ移行 */
    public void OnClickToAssistedOfSerial(string serial)
    {
        CntlAudio.GetInstance().PlaySeBasicOn();
        exit = Exit.AssistedSerial;
        // The serial travels in exitParams for the caller to read with GetExitParams.
        exitParams = serial;
    }

    /* パーティへ移行 */
    public void OnClickToParty()
    {
        CntlAudio.GetInstance().PlaySeBasicOn();
        exit = Exit.Party;
    }

    /* プレゼントBOXへ移行 */
    public void OnClickToPresentBox()
    {
        CntlAudio.GetInstance().PlaySeBasicOn();
        exit = Exit.PresentBox;
    }

    /* プレミアムガチャへ移行 */
    public void OnClickToPremiumGacha()
    {
        CntlAudio.GetInstance().PlaySeBasicOn();
        exit = Exit.PremiumGacha;
    }

    /* 装備強化へ移行 */
    public void OnClickToEquipment()
    {
        CntlAudio.GetInstance().PlaySeBasicOn();
        exit = Exit.Equipment;
    }

    /* ブーストへ移行 */
    public void OnClickToBoost()
    {
        CntlAudio.GetInstance().PlaySeBasicOn();
        exit = Exit.Boost;
    }

    /* ジョブへ移行 */
    public void OnClickToJobChange()
    {
        CntlAudio.GetInstance().PlaySeBasicOn();
        exit = Exit.Job;
    }

    /* アバター装備へ移行 */
    public void OnClickToAvatarEquipment()
    {
        CntlAudio.GetInstance().PlaySeBasicOn();
        exit = Exit.AvatarEquipment;
    }

    /* アバターコーディネートへ移行 */
    public void OnClickToAvatarCloset()
    {
        CntlAudio.GetInstance().PlaySeBasicOn();
        exit = Exit.AvatarCloset;
    }

    /* アバターガチャへ移行 */
    public void OnClickToAvatarGacha()
    {
        CntlAudio.GetInstance().PlaySeBasicOn();
        exit = Exit.AvatarGacha;
    }

    /* プロフィールへ移行 */
    public void OnClickToProfile(string userId)
    {
        CntlAudio.GetInstance().PlaySeBasicOn();
        exit = Exit.Profile;
        exitParams = userId;
    }

    /* コメントへ移行 */
    public void OnClickToComment(string userId)
    {
        CntlAudio.GetInstance().PlaySeBasicOn();
        exit = Exit.Comment;
        exitParams = userId;
    }

    /// <summary>
    /// Here info is the EaMissionInfo parameter, which hides the BootCampHomeInfo field. The top
    /// menu plays the present effect and is given missionMenu.OnUpdateMissionInfo as its callback,
    /// then the flick menu refreshes.
    /// </summary>
    public void OnReceivedMissionBonusItem(Vector3[] itemWorldPos, EaMissionInfo info, int presentBoxCount)
    {
        if (topMenu != null)
        {
            topMenu.PlayPresentGetEffect(itemWorldPos, info, presentBoxCount, missionMenu.OnUpdateMissionInfo);
        }
        if (flickMenu != null)
        {
            flickMenu.UpdateInfo();
        }
    }

    /* ルールのWEBビュー開く */
    public void OnClickRule()
    {
        CntlAudio.GetInstance().PlaySeBasicOn();
        OpenRulePage();

        // フラグONで、マークOFF
        string KEY = "boot-camp-opened-rule";
        // The first time the rule page is opened by button, the local flag is set and footer mark
        // 0 is hidden; later presses only open the page.
        bool isOpened = Torteza.GameSetting.GetLocalFlag(KEY);
        if (!isOpened)
        {
            Torteza.GameSetting.SetLocalFlag(KEY, true);
            Gui.LayoutManager.GetInstance().SetVisibleFooterButtonMark(0, false);
        }
    }

    /* 今だけチャレンジのWEBビュー開く */
    public void OnClickSpecial()
    {
        OpenSubWebView("/boot-camp_home/special");
        CntlAudio.GetInstance().PlaySeBasicOn();

        // フラグONで、マークOFF
        string KEY = "boot-camp-opened-special";
        // Same one-time flag pattern as OnClickRule, using footer mark 2.
        bool isOpened = Torteza.GameSetting.GetLocalFlag(KEY);
        if (!isOpened)
        {
            Torteza.GameSetting.SetLocalFlag(KEY, true);
            Gui.LayoutManager.GetInstance().SetVisibleFooterButtonMark(2, false);
        }
    }

    /* ランキングWEBビュー開く */
    public void OnClickRanking()
    {
        CntlAudio.GetInstance().PlaySeBasicOn();
        // Opens the ranking window created by StartUIDelay; before it exists the press only plays
        // the sound.
        if (rankingWindow != null)
        {
            rankingWindow.PlayOpen();
        }
    }

    /* ランキング_全員ボタン押下 */
    public void OnClickRankingDetail()
    {
        CntlAudio.GetInstance().PlaySeBasicOn();
        exit = Exit.RankingDetail;
    }

    /* ボーナス達成状況_全員ボタン押下 */
    public void OnClickBonusList()
    {
        CntlAudio.GetInstance().PlaySeBasicOn();
        exit = Exit.BonusList;
    }

    /* パーティ掲示板WEBビュー開く */
    public void OnClickPartyBbs()
    {
        // OnClosePartyBbs is registered as the close callback, so closing the board fetches fresh
        // party comments.
        OpenSubWebView("/boot-camp_home/submain-bbs", OnClosePartyBbs);
        CntlAudio.GetInstance().PlaySeBasicOn();
    }

    /* パーティ掲示板WEBビュー閉じる */
    public void OnClosePartyBbs()
    {
        CntlAudio.GetInstance().PlaySeBasicOn();
        var api = BootCampApi.GetInstance();
        // Requests the party comments and locks touch; UpdateViewState finishes once BootCampApi
        // reports the request done.
        api.RequestPartyComment();
        viewState = ViewState.PartyComment;
        OpenLoadIndicator();
    }

    /* システムヘルプ再生 */
    public void OnPlaySystemHelpAdv()
    {
        // Ignored while another view request is in progress or when there is no help pattern. The
        // help adv is loaded into the same advSystem used by the intro, and its local flag is
        // turned on and the top menu mark hidden only the first time.
        if (viewState == ViewState.Default && info.systemHelpPattern > 0)
        {
            CntlAudio.GetInstance().PlaySeBasicOn();
            advSystem.Load(info.systemHelpPattern, false);
            OpenLoadIndicator();
            viewState = ViewState.LoadSystemHelpAdv;

            string key = topMenu.GetSystemHelpKey(info.systemHelpPattern);
            if (!Torteza.GameSetting.GetLocalFlag(key))
            {
                // OFFにする
                topMenu.SetVisibleSystemHelpMark(false);
                Torteza.GameSetting.SetLocalFlag(key, true);
            }
        }
    }

    // ---- enum ----

    private enum AnimationState
    {
        /// <summary>
        /// Steps of the intro run by UpdateWaitAnimation; Default is the field's value before
        /// StartUI and does nothing.
        /// </summary>
        Default,
        Start,
        OpenRulePage,
        PlayingRulePage,
        StartQuestParameter,
        PlayingQuestParameter,
        StartRankingWindow,
        PlayingRankingWindow,
        StartAdv,
        PlayingAdv,
        Last,
        End
    }

    public enum Exit
    {
        /// <summary>
        /// Result read by the owner through GetExit; None means the screen is still active.
        /// </summary>
        None,
        Home,
        Quest,
        Assisted,
        AssistedSerial,
        Party,
        RaidBoss,
        PresentBox,
        PremiumGacha,
        Equipment,
        Boost,
        Job,
        AvatarEquipment,
        AvatarCloset,
        AvatarGacha,
        Profile,
        Comment,
        RankingDetail,
        BonusList,
        Error
    }

    private enum ViewState
    {
        /// <summary>
        /// Default is required before OnPlaySystemHelpAdv starts a new request.
        /// </summary>
        Default,
        PartyComment,
        LoadSystemHelpAdv, // システムヘルプ読み込み中
        PlayingSystemHelpAdv, // システムヘルプ再生中
    }
}
