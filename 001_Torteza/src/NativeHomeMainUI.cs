/*
 * Runs the native home screen. StartUI passes the shared info to the sub-menus, loads an optional
 * ad sequence and locks touch. A coroutine then creates the member info window and, two seconds
 * later, requests member data. Every frame, Update polls in turn the avatar loader, the intro
 * animation state machine, the web views, any pending view request, and the mission and member
 * requests. Member data is applied only after the player's own avatar (slot 0) is placed. Its
 * avatars then load one at a time with a pause between them, and the mission request starts after
 * it. Most click handlers play a sound and set exit and sometimes exitParams, which GetExit,
 * GetExitParams and IsEndUI expose.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using AppDebug;

public class NativeHomeMainUI : MonoBehaviour
{
	/// <summary>
	/// Pause in seconds before the next avatar load when updateSharedAvatarInfo reported a change
	/// for the avatar just loaded.
	/// </summary>
	private const float DEFAULT_LOAD_SPAN = 2.0f;
	/// <summary>
	/// Shorter pause used when updateSharedAvatarInfo returned NONE for the avatar just loaded, so
	/// unchanged avatars follow faster.
	/// </summary>
	private const float UPDATE_NONE_LOAD_SPAN = 1.0f;
	private const int AVATAR_MEMBER_MAX = 10;

	private const string MAIN_MENU_OPEN_ANIME = "bootcamp_main_menu_open";

	/// <summary>
	/// Offset of the pedestal from the player's avatar root, applied in LoadPedestalModel.
	/// </summary>
	private static Vector3 PDESTAL_LOCAL_POSITION = new Vector3(-2.0f, -1.0f, -2.0f);

	// MainUI.
	public enum Exit {
		None,
		Home,						/**< ホーム. */
		Quest,						/**< クエスト. */
		Assisted,					/**< フレンドのアシストがいないクエストへ. */
		AssistedSerial,				/**< シリアル指定のアシストクエストへ. */
		Party,						/**< パーティ. */
		RaidBoss,					/**< レイドボス. */
		PresentBox,					/**< プレゼントボックス. */
		BoxGacha,					/**< ウィークリーチケットボックスガチャ. */
		PremiumGacha,				/**< プレミアムチケットボックスガチャ. */
		Equipment,					/**< 装備. */
		Boost,						/**< ブースト. */
		Evolution,					/**< 進化. */
		Job,						/**< ジョブ. */
		AvatarEquipment,			/**< アバターの装備. */
		AvatarCloset,				/**< アバターのクローゼット. */
		AvatarGacha,				/**< アバターガチャ. */
		Profile,					/**< プロフィール. */
		Comment,					/**< コメント. */
		CommentEdit,				/**< コメント編集. */
		DailyMatch,					/**< デイリーマッチ. */
		Shop,						/**< ショップ. */
		Fairy,						/**< 妖精. */
		Promoter,					/**< 特化解放. */
		Egg,						/**< たまご. */
		EggExchange,				/**< たまごと交換所作成. */
		ApRecover,					/**< AP回復. */
		Error,						/**< エラー. */
	}

	/// <summary>
	/// Which pending NativeHomeApi response UpdateViewState is polling for; Default means none, and
	/// each case returns to Default once handled.
	/// </summary>
	private enum ViewState {
		Default,
		PartyComment,
		UserMenu,
		Ranking,
	}

	/// <summary>
	/// Non-null only while isLoadingMission is true; UpdateMissionLoad drives it with Process()
	/// each frame and drops it when done.
	/// </summary>
	private Torteza.Net.ApiConnect missionRequest = null;
	/// <summary>
	/// Non-null only while isLoadingMember is true; UpdateMemberLoad drives and drops it.
	/// </summary>
	private Torteza.Net.ApiConnect memberRequest = null;
	public NativeHomeModelManager modelManager = null;
	public HomeAdvSystem advSystem = null;
	public NativeHomeFlickMenuList flickMenu = null;
	public GameObject touchLockObj = null;

	// 上部メニュー.
	public NativeHomeTopMenu topMenu = null;
	// フレンドメニュー.
	public NativeHomeCommandMenu commandMenu = null;
	// デイリーマッチメニュー.
	public NativeHomeDailyMatchMenu dailyMatchMenu = null;
	// パーティメニュー.
	public NativeHomePartyMenu partyMenu = null;
	// ミッションメニュー.
	public NativeHomeMissionMenu missionMenu = null;
	// 背景コントローラ.
	public NativeHomeBgController bgCtrl = null;

	// ランキングウィンドウ.
	private NativeHomeRankingWindow rankingWindow = null;
	// メンバー情報ウィンドウ.
	private NativeHomeMemberInfoWindow memberInfoWindow = null;
	// ユーザーメニュー.
	private NativeHomeUserMenuUI userMenuUI = null;

	// アバターロード中か？
	private bool isLoadingAvatar = false;
	// 次のアバターロードまでの待ち時間.
	private float delayLoadAvatarTime = 0f;
	// メインURLローディング中か？
	private bool isLoadingSubMain = false;
	// メインURL表示されたか？(閉じたメッセージをだすため）.
	private bool isOpenedSubMain = false;
	// INFOのWEBページローディング中か？
	private bool isLoadingInfo = false;
	// サブメインビューを閉じた時のコールバック.
	private System.Action callbackCloseSubmainView = null;
	// ミッションロード中か？.
	private bool isLoadingMission = false;
	// メンバーロード中か？.
	private bool isLoadingMember = false;
	// アバターロードを開始したか？.
	private bool isStartedAvatar = false;

	/// <summary>
	/// Slot being loaded (or next to load) in an inclusive range ending at avatarLoadEndIndex; -1
	/// means no range.
	/// </summary>
	private int avatarLoadCurrentIndex = -1;
	private int avatarLoadEndIndex = -1;
	/// <summary>
	/// Last slot whose avatar was placed in the scene; -1 before any. StartLoadMemberAvatar resumes
	/// from the slot after it.
	/// </summary>
	private int avatarFinishedIndex = -1;
	/// <summary>
	/// Queued follow-up range requested while a load was running. Both ends are -1 when nothing is
	/// queued, and UpdateLoadAvatar adopts the range once the current one ends.
	/// </summary>
	private int avatarLoadNextStartIndex = -1;
	private int avatarLoadNextEndIndex = -1;
	/// <summary>
	/// Set when each load starts and applied as delayLoadAvatarTime after that avatar is placed.
	/// </summary>
	private float avatarLoadSpan = DEFAULT_LOAD_SPAN;

	private Torteza.ea.FixObject3d pedestalModelObj = null;

	/// <summary>
	/// Set in Start and cleared in OnDestroy, so GetInstance returns null before Start and after
	/// destruction.
	/// </summary>
	private static NativeHomeMainUI instance = null;


	private NativeHomeMainInfo info = null;
	private Gui.LayoutManager lm = null;
	/// <summary>
	/// Becomes true once slot 0 is placed; until then UpdateMemberLoad does not process the member
	/// request at all.
	/// </summary>
	private bool isEnabledMember = false;

	private Exit exit = Exit.None;
	/// <summary>
	/// Not reset when exit changes, so it keeps the last value assigned by a handler that set one.
	/// </summary>
	private object exitParams = null;

	/// <summary>
	/// Intro sequence: Start, then optionally StartAdv and PlayingAdv, then Last and End. Last
	/// releases the touch lock, and only End lets newly added avatars appear.
	/// </summary>
	private enum AnimationState {
		Default,
		Start,
		StartAdv,
		PlayingAdv,
		Last,
		End,
	}
		
	private AnimationState animeState = AnimationState.Default;
	/// <summary>
	/// Seconds UpdateWaitAnimation waits before the next state step; each step that sets it delays
	/// the following one.
	/// </summary>
	private double animeWaitTime = 0.0f;

	private ViewState viewState = ViewState.Default;
	private NativeHomeApiLoading apiLoading = null;

	public static NativeHomeMainUI GetInstance()
	{
		return instance;
	}

	public NativeHomeMainInfo GetInfo()
	{
		return info;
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
		return exit != Exit.None;
	}

	/*
	 * UI開始.
	 */
	public void StartUI(NativeHomeMainInfo _info, bool isDebug)
	{
		info = _info;
		lm = Gui.LayoutManager.GetInstance();

		// ModelManager.
		if (modelManager != null) {
			// The integer overload of Random.Range excludes its maximum, so bgIndex is 1 or 2.
			int bgIndex = Random.Range( 1, 3);
			modelManager.Initilize( bgIndex);
			modelManager.SetMode( BaseHomeModelManager.Mode.Slide);
		}

		// Adv.
		if( advSystem != null &&
			_info.advPattern > 0) {
			advSystem.SetJsonDirecitoryPath( "json/native-home");
			advSystem.Load( info.advPattern, false);
		}

		// 上部メニュー.
		if (topMenu != null) {
			topMenu.SetInfo(info);
		}
		// フレンドメニュー.
		if (commandMenu != null) {
			commandMenu.SetInfo(info);
		}
		// デイリーマッチメニュー.
		if (dailyMatchMenu != null) {
			dailyMatchMenu.SetInfo(info);
		}
		// パーティメニュー.
		if (partyMenu != null) {
			partyMenu.SetInfo(info);
		}

		// The state machine takes its first step after one second of waiting.
		animeState = AnimationState.Start;
		animeWaitTime = 1.0f;

		// StartUIが呼ばれたときにタップロックする.
		SetTouchLock( true);

		// MemberInfoWindowが無ければ生成する.
		StartCoroutine( StartUIDelay());
	}

	/// <summary>
	/// Creates the member info window once and hands it to the model manager. After two seconds it
	/// starts the member request, which is still held back until the own avatar is placed.
	/// </summary>
	public IEnumerator StartUIDelay()
	{
		if (memberInfoWindow == null) {
			var infoObj = PrefabTools.Instantiate(
				"native-home/sub/FullNativeHomeMemberInfoWindow", transform);
			memberInfoWindow = infoObj.GetComponent<NativeHomeMemberInfoWindow>();
			if (modelManager != null) {
				modelManager.SetMemberInfoWindow( memberInfoWindow);
			}
		}

		yield return new WaitForSeconds( 2.0f);

		// メンバー情報取得開始.
		LoadMemberInfo();
		yield break;
	}

	/// <summary>
	/// Tears down the owned parts and the GameObject. PopParams undoes the sky parameters pushed in
	/// SetMapObject.
	/// </summary>
	public void DestroyUI()
	{
		DestroyPedestalModel();

		if (modelManager != null) {
			modelManager.Destroy();
			modelManager = null;
		}

		if (advSystem != null) {
			advSystem.Destroy();
			advSystem = null;
		}

		if (rankingWindow != null) {
			rankingWindow.Destroy();
			rankingWindow = null;
		}

		if (userMenuUI != null)
		{
			userMenuUI.Destroy();
			userMenuUI = null;
		}

		GameObject.Destroy(gameObject);
	
		// 解除する.
		Torteza.ea.SkyManager.PopParams();
		Torteza.ea.SkyManager.Disable();
	}

	/// <summary>
	/// Does nothing without a model manager and map root. Otherwise it parents the map with an
	/// identity local transform, puts it on the avatar layer and pushes its sky settings, which
	/// DestroyUI pops.
	/// </summary>
	public void SetMapObject(Torteza.ea.MapObject mapObj)
	{
		if (modelManager != null &&
		    modelManager.mapModelRootObj != null) {

			mapObj.transform.parent = modelManager.mapModelRootObj.transform;
			mapObj.transform.localPosition = Vector3.zero;
			mapObj.transform.localRotation = Quaternion.Euler(Vector3.zero);
			mapObj.transform.localScale = Vector3.one;
			mapObj.SetLayer(LayerMask.NameToLayer(EaUtility.LAYER_AVATAR));
			mapObj.SetVisible(true);
			mapObj.obj.name = "NativeHomeMap";

			// MapのSKYの設定を反映させる.
			Torteza.ea.SkyManager.PushParams();
			Torteza.ea.SkyManager.clearFlags = mapObj.clearFlags;
			Torteza.ea.SkyManager.Type = mapObj.SkyType;
			Torteza.ea.SkyManager.Enable();
		}
	}

	/// <summary>
	/// Needs info from StartUI. If slot 0 is already loaded, it is placed at once and member
	/// processing is unblocked. Otherwise the load range is set to 0..0 and UpdateLoadAvatar loads
	/// just the own avatar.
	/// </summary>
	public void StartLoadMyselfAvatar()
	{
		AvatarInfo avatarInfo = info.GetMyselfAvatarInfo();
		if (avatarInfo != null) {
			if (Torteza.ea.GameVariables.isDoneSharedPlayer( 0)) {
				var avatarObj = Torteza.ea.GameVariables.GetPlayerAvatarObjectAt(0);
				var ctrl = AddAvatarObjectToScene( avatarObj, 0);

				avatarObj.SetVisibleWeapon( true);

				isEnabledMember = true;
				avatarFinishedIndex = 0;
			} else {
				isStartedAvatar = true;
				isLoadingAvatar = false;

				avatarLoadCurrentIndex = 0;
				avatarLoadEndIndex = 0;	// 自分のアバター情報だけロードさせる.
			}
		}
	}

	/// <summary>
	/// Called after member info is parsed; it acts only when there are other members. For example,
	/// with memberModelMax 4 and slot 0 finished, it loads 1..3. If a load is running over 0..0,
	/// 1..3 is queued instead.
	/// </summary>
	public void StartLoadMemberAvatar()
	{
		if (info.memberModelMax > 1) {
			if (isStartedAvatar) {
				// ロード中に来たら、次のロード情報を確保.
				avatarLoadNextStartIndex = avatarLoadEndIndex + 1;
				avatarLoadNextEndIndex = info.memberModelMax - 1;
			} else {
				// ロードしてなければ情報を更新する.
				if (avatarFinishedIndex < info.memberModelMax - 1) {
					// 終わった情報以降にメンバー情報があったらロードする.
					isStartedAvatar = true;
					isLoadingAvatar = false;

					avatarLoadCurrentIndex = avatarFinishedIndex + 1;
					avatarLoadEndIndex = info.memberModelMax - 1;
				}
			}
		}
	}

	/*
	 * メインメニューの表示を切り替える.
	 */
	public void SetVisibleMainMenu( bool _visible)
	{
		// Also hides the pedestal under the player's avatar along with the menus.
		if( flickMenu != null) {
			flickMenu.SetVisible( _visible);
		}
		if (topMenu != null) {
			topMenu.SetVisible( _visible);
		}
		if (pedestalModelObj != null) {
			pedestalModelObj.SetVisible( _visible);
		}
	}

	/*
	 * トップメニューの表示を切り替える.
	 */
	public void SetVisibleTopMenu( bool _visible)
	{
		if (topMenu != null) {
			topMenu.SetVisible( _visible);
		}
	}

	/*
	 * プレビューメニューの表示を切り替える.
	 */
	public void SetVisiblePreviewMenu( bool _visible)
	{
	}

	/*
	 * メンバー情報を表示できる状態か？
	 */
	private bool IsVisibleStateMember()
	{
		// True only after the intro sequence ends. Avatars added earlier stay hidden until
		// PlayAvatarModelAnimation shows the party.
		if (animeState == AnimationState.End) {
			return true;
		}
		return false;
	}

	public void SetTouchLock( bool _lock)
	{
		if( touchLockObj != null) {
			touchLockObj.SetActive( _lock);
		}
	}

	/// <summary>
	/// Creates the API loading window once before publishing the instance.
	/// </summary>
	void Start()
	{
		if (apiLoading == null) {
			var apiLoadObj = PrefabTools.Instantiate(
				"native-home/sub/FullNativeHomeApiLoading", transform);
			apiLoading = apiLoadObj.GetComponent<NativeHomeApiLoading>();
		}

		instance = this;
	}

	/// <summary>
	/// Called every frame. Requests started inside one step, such as LoadMissionInfo from
	/// UpdateMemberLoad, are first processed on the next frame.
	/// </summary>
	void Update()
	{
		UpdateLoadAvatar();
		UpdateWaitAnimation();
		UpdateWebView();
		UpdateViewState();
		UpdateMissionLoad();
		UpdateMemberLoad();
	}

	void OnDestroy()
	{
		instance = null;
	}

	/*
	 * アバターロード更新.
	 */
	private void UpdateLoadAvatar()
	{
		if (!isStartedAvatar) {
			return;
		}

		// 同じメンバー情報を何度もロードしない.
		if (delayLoadAvatarTime > 0f) {
			delayLoadAvatarTime -= Time.deltaTime;
			if (delayLoadAvatarTime <= 0f) {
				delayLoadAvatarTime = 0f;
			}
			return;
		}

		if (isLoadingAvatar) {
			// 読み込んだアバターのロード完了を待つ.
			if (Torteza.ea.GameVariables.isDoneSharedPlayer( avatarLoadCurrentIndex)) {
				avatarFinishedIndex = avatarLoadCurrentIndex;

				var avatarObj = Torteza.ea.GameVariables.GetPlayerAvatarObjectAt(avatarLoadCurrentIndex);
				var ctrl = AddAvatarObjectToScene( avatarObj, avatarLoadCurrentIndex);
				if (avatarFinishedIndex == 0) {
					avatarObj.SetVisibleWeapon( true);
					isEnabledMember = true;
				}
				// Avatars finished while the model manager is inactive are added but hidden.
				if( !modelManager.IsActive()) {
					ctrl.SetVisible( false);
				}

				++ avatarLoadCurrentIndex;
				isLoadingAvatar = false;
				// Past the end of the range, a queued range is adopted after the usual pause; with
				// none queued, loading stops.
				if (avatarLoadCurrentIndex > avatarLoadEndIndex) {
					// 追加のローディングがあったら読み込み開始.
					if (avatarLoadNextStartIndex >= 0 &&
						avatarLoadNextEndIndex >= 0) {
						avatarLoadCurrentIndex = avatarLoadNextStartIndex;
						avatarLoadEndIndex = avatarLoadNextEndIndex;

						avatarLoadNextStartIndex = -1;
						avatarLoadNextEndIndex = -1;

						delayLoadAvatarTime = avatarLoadSpan;
					} else {
						isStartedAvatar = false;
					}
				} else {
					// 次のアバターロードは間を開ける.
					delayLoadAvatarTime = avatarLoadSpan;
				}
			}

		} else {
			// アバターのロード開始を確認.
			if (avatarLoadCurrentIndex >= 0 &&
				avatarLoadCurrentIndex <= avatarLoadEndIndex) {

				// Requires memberInfoList to hold at least avatarLoadEndIndex + 1 entries.
				var avatarInfo = info.memberInfoList[avatarLoadCurrentIndex].avatarInfo;
				var result = Torteza.ea.GameVariables.updateSharedAvatarInfo( avatarInfo, avatarLoadCurrentIndex);
				if (result == Torteza.ea.GameVariables.UpdateInfo.NONE) {
					avatarLoadSpan = UPDATE_NONE_LOAD_SPAN;
				} else {
					avatarLoadSpan = DEFAULT_LOAD_SPAN;
				}
				isLoadingAvatar = true;

			} else {
				// An empty or unset range (index -1) ends loading without doing anything.
				isStartedAvatar = false;
			}
		}
	}

	/*
	 * ウエイトアニメーションの更新.
	 */
	private void UpdateWaitAnimation()
	{
		if (advSystem == null ||
				modelManager == null) {
			return;
		}

		// ウエイトする.
		if (animeWaitTime > 0.0f) {
		  animeWaitTime -= Time.deltaTime;
			if (animeWaitTime < 0.0f) {
				animeWaitTime = 0.0f;
			}
			return;
		}

		switch (animeState) {
    case AnimationState.Default:
		  break;
		case AnimationState.Start:
			ChangeAdvAnimeState();
			break;
		case AnimationState.StartAdv:
			PlayAdv();
			// PlayingAdv then waits for advSystem to stop playing before showing the party.
			animeState = AnimationState.PlayingAdv;
			break;
		case AnimationState.PlayingAdv:
			if (!advSystem.IsPlaying()) {
				PlayAvatarModelAnimation();
				animeState = AnimationState.Last;
			}
			break;
		case AnimationState.Last:
			// Tap lock消す.
			SetTouchLock( false);
			animeState = AnimationState.End;
			break;
		case AnimationState.End:
			break;
		}
	}

	/*
	 * Webの状態を更新.
	 */
	private void UpdateWebView()
	{
		Gui.LayoutManager lm = Gui.LayoutManager.GetInstance();
		if (isOpenedSubMain && !lm.IsSubMainVisibility()) {
			// サブメインを閉じたら、コールバック呼び出す.
			if (callbackCloseSubmainView != null) {
				callbackCloseSubmainView();
				callbackCloseSubmainView = null;
			}
			isOpenedSubMain = false;
		}

		if (isLoadingSubMain) {
			// サブメインの読み込み待ち.
			bool isFinish = lm.IsLoadFinish( 5);
			if (isFinish) {
				lm.CloseIndicator();
				isLoadingSubMain = false;
				isOpenedSubMain = true;
			}
		} else if (isLoadingInfo) {
			bool isFinish = lm.IsLoadFinish( 7);
			if( isFinish) {
				lm.CloseIndicator();
				isLoadingInfo = false;
			}
		}
	}

	/*
	 * 画面状態を更新.
	 */
	private void UpdateViewState()
	{
		if (viewState == ViewState.Default) {
			return;
		}
		var api = NativeHomeApi.GetInstance();
		switch (viewState) {
		case ViewState.PartyComment:
		{
			if (api.IsDone()) {
				info.partyInfo.ParseComment( api.GetJsonObject());
				if (partyMenu != null) {
					partyMenu.SetInfo( info);
				}
				CloseLoadIndicator();
				viewState = ViewState.Default;
			}
		}
		break;
		case ViewState.UserMenu:
		{
			if (api.IsDone() &&
				WeaponNameTable.IsDone() &&
				AbilityNameTable.IsDone()) {
				CloseApiLoadingWindow();

				info.ParseUserMenuInfo( api.GetJsonObject());
				userMenuUI = CreateUserMenu();

				bgCtrl.PlayToUserMenu();

				viewState = ViewState.Default;
			}
		}
		break;
		case ViewState.Ranking:
		{
			if (api.IsDone()) {
				CloseApiLoadingWindow();
				info.ParseRankingInfo( api.GetJsonObject());
				CreateRankingWindow();
				viewState = ViewState.Default;
			}
		}
		break;
		}
	}

	/*
	 * ミッション情報のロード状態を更新する.
	 */
	private void UpdateMissionLoad()
	{
		if (isLoadingMission) {
			missionRequest.Process();
			if (missionRequest.IsDone) {
				var json = new JSONObject(missionRequest.ResponseJson);
				if (info != null) {
					info.ParseMission( json);
					if (missionMenu != null) {
						missionMenu.SetInfo( info);
					}
				}

				missionRequest = null;
				isLoadingMission = false;
			}
		}
	}

	/*
	 * メンバー情報のロード状態を更新する.
	 */
	private void UpdateMemberLoad()
	{
		if (isLoadingMember && isEnabledMember) {
			memberRequest.Process();
			if (memberRequest.IsDone) {
				var json = new JSONObject(memberRequest.ResponseJson);
				if (info != null) {
					info.ParseMemberInfo( json);
					StartLoadMemberAvatar();
					if (partyMenu != null) {
						partyMenu.LoadMember();
					}
				}

				memberRequest = null;
				isLoadingMember = false;

				// ミッションのロード開始.
				LoadMissionInfo();
			}
		}
	}

	/*
	 * 宣伝のアニメーション状態を変更.
	 * 宣伝を表示しない場合は、pk4の情報を読む.
	 */
	private void ChangeAdvAnimeState( float advWaitTime = 1.0f)
	{
		if( advSystem.IsError()) {
			exit = Exit.Error;
			exitParams = "Native Home AdvError " + info.advPattern;
			animeState = AnimationState.Last;
		} else if( info.advPattern > 0) {
			animeWaitTime = advWaitTime;
			animeState = AnimationState.StartAdv;
		} else {
			// 本プレイヤーのアバターを表示する.
			PlayAvatarModelAnimation();
			animeState = AnimationState.Last;
		}
	}

	/*
	 * 宣伝の再生状態を変更.
	 */
	private void PlayAdv()
	{
		if (advSystem != null) {
			if (advSystem.IsDone()) {
				advSystem.Play();
			}
		}
	}

	/*
	 * アバターモデルのアニメーションを再生する.
	 */
	private void PlayAvatarModelAnimation()
	{
		modelManager.SetVisiblePartyMember( true, 0.5f);
		modelManager.SetEnabledCollider( true);
	}

	/*
	 * アバターオブジェクト追加.
	 */
	private BaseHomeModelController AddAvatarObjectToScene( AvatarObject loadAvatarObj, int index)
	{
		BaseHomeModelController addController = null;
		if (modelManager != null) {
			// 同じアバターオブジェクトが入っていないか確認する.
			if( modelManager.HasAvatarObject( loadAvatarObj)) {
				addController = loadAvatarObj.gameObj.GetComponent<BaseHomeModelController>(); 
				Log.Warning( "[NativeHomeMainUI] Has Same AvatarObject - " + addController);
				return addController;
			}

			// アバター情報(メンバー情報).
			var addAvatarInfo = info.memberInfoList[index];
			addController = modelManager.AddAvatarObjectWithMemberInfo( loadAvatarObj, addAvatarInfo);

			var isEnabled = IsVisibleStateMember();
			if (index == 0) {
				// エントリー位置に自信を表示.
				loadAvatarObj.SetVisibleToAlpha( true, 0.1f);
				loadAvatarObj.SetEnabledCollider( isEnabled);

				addController.SetEnabledUI( true);
				addController.ChangeViewModeUI( BaseHomeModelUI.ViewMode.Default);

				var selfTf = loadAvatarObj.GetRootGameObject().transform;
				LoadPedestalModel( selfTf);
			} else {
				System.Action completeAction = null;
				// Only guests get a fade-completion callback, which turns on their mark and UI.
				if (addAvatarInfo.IsGuest()) {
					completeAction = OnEndGuestVisible;
				}
				if (isEnabled) {
					loadAvatarObj.SetVisibleToAlpha( isEnabled, 0.5f, completeAction);
				} else {
					loadAvatarObj.SetVisible( isEnabled);
				}
				loadAvatarObj.SetEnabledCollider( isEnabled);

				if (isEnabled) {
					addController.SetEnabledUI( true);
					addController.ChangeViewModeUI( BaseHomeModelUI.ViewMode.Default);
				}
			}
		}
		return addController;
	}

	/// <summary>
	/// Builds the pedestal as a child of the given root at PDESTAL_LOCAL_POSITION on the avatar
	/// layer and keeps the result for DestroyPedestalModel and SetVisibleMainMenu.
	/// </summary>
	private void LoadPedestalModel(Transform parentTf)
	{
		var addModelObj = new Torteza.ea.FixObject3dInfo();
		addModelObj.modelId = info.pedestalModelId;
		addModelObj.parent = parentTf;
		addModelObj.localPosition = PDESTAL_LOCAL_POSITION;
		addModelObj.isAutoCreate = true;	// ここはtrueでないといけない.
		addModelObj.layerName = AvatarObject.LAYER_NAME;

		pedestalModelObj = addModelObj.Load();
	}

	/// <summary>
	/// Safe to call twice; the second call finds null and does nothing.
	/// </summary>
	private void DestroyPedestalModel()
	{
		if (pedestalModelObj != null) {
			pedestalModelObj.Clear();
			pedestalModelObj = null;
		}
	}

	/*
	 * WebViewを開く.
	 *  callbackClose - nullは指定可能.
	 */
	public void OpenSubWebView( string url, System.Action callbackClose = null)
	{
		Gui.LayoutManager lm = Gui.LayoutManager.GetInstance();
		string openURL = Web.LayoutUrl.GetUrl( url);
		lm.OpenSubmain( openURL, 0);
		lm.OpenIndicator();
		isLoadingSubMain = true;
		callbackCloseSubmainView = callbackClose;
	}
		
	/// <summary>
	/// Uses the lm cached in StartUI and a fixed on-screen rectangle; UpdateWebView tracks it like
	/// OpenSubWebView.
	/// </summary>
	private void OpenTopMenuWebView(string url)
	{
		lm.OpenSubmainWithSize(
			Web.LayoutUrl.GetUrl( url), 
			10, 
			60, 
			380, 
			580);
		lm.OpenIndicator();
		isLoadingSubMain = true;
	}

	/*
	 * InfoメニューでWebViewを開く.
	 */
	public void OpenInfoWebView( string url)
	{
		Gui.LayoutManager lm = Gui.LayoutManager.GetInstance();
		string openURL = Web.LayoutUrl.GetUrl( url);
		lm.OpenInfo( openURL);
		lm.OpenIndicator();
		isLoadingInfo = true;
	}

	/// <summary>
	/// Pairs the indicator with the touch lock; CloseLoadIndicator releases both when the party
	/// comment arrives.
	/// </summary>
	private void OpenLoadIndicator()
	{
		Gui.LayoutManager lm = Gui.LayoutManager.GetInstance();
		lm.OpenIndicator();
		SetTouchLock( true);
	}

	private void CloseLoadIndicator()
	{
		Gui.LayoutManager lm = Gui.LayoutManager.GetInstance();
		lm.CloseIndicator( "[NativeHomeMainUI] CloseIndicator");
		SetTouchLock( false);
	}

	/*
	 * パーティbbsを閉じるとき遅延する.
	 */
	private IEnumerator CloseDelayPartyBbs()
	{
		yield return new WaitForSeconds( 0.2f);
		OnClosePartyBbs();
	}

	/// <summary>
	/// Started by UpdateMemberLoad once member data has been applied.
	/// </summary>
	private void LoadMissionInfo()
	{
		var api = NativeHomeApi.GetInstance();
		missionRequest = api.RequestHomeMission();

		isLoadingMission = true;
	}

	private void LoadMemberInfo()
	{
		var api = NativeHomeApi.GetInstance();
		memberRequest = api.RequestHomeMember();

		isLoadingMember = true;
	}

	public void OpenApiLoadingWindow()
	{
		if (apiLoading != null) {
			apiLoading.Open();
		}
	}

	public void CloseApiLoadingWindow()
	{
		if (apiLoading != null) {
			apiLoading.Close();
		}
	}

	/*
	 * ユーザーメニューの情報をロードする.
	 */
	private IEnumerator LoadUserMenu()
	{
		// パーティに必要な情報.
		WeaponNameTable.GetInstance().Load();
		AbilityNameTable.GetInstance().Load();

		OpenApiLoadingWindow();

		yield return new WaitForSeconds( 0.2f);

		var api = NativeHomeApi.GetInstance();
		api.RequestHomeUserMenu();
		viewState = ViewState.UserMenu;
	}

	/// <summary>
	/// Created once and registered with the background controller; DestroyUI destroys it
	/// explicitly.
	/// </summary>
	private NativeHomeUserMenuUI CreateUserMenu()
	{
		if (userMenuUI == null) {
			var userMenuObj = PrefabTools.Instantiate(
				"native-home/FullNativeUserMenu");
			userMenuUI = userMenuObj.GetComponent<NativeHomeUserMenuUI>();
			userMenuUI.SetupInfo();
			bgCtrl.SetUserMenu( userMenuUI);
		}

		return userMenuUI;
	}

	/// <summary>
	/// The ranking window is built by UpdateViewState when the response arrives.
	/// </summary>
	private void LoadRankingWindow()
	{
		var api = NativeHomeApi.GetInstance();
		api.RequestHomeRanking();
		OpenApiLoadingWindow();
		viewState = ViewState.Ranking;
	}

	private void CreateRankingWindow()
	{
		if (rankingWindow == null) {
			var rankingObj = PrefabTools.Instantiate(
				"native-home/sub/FullNativeHomeRankingWindow", transform);
			rankingWindow = rankingObj.GetComponent<NativeHomeRankingWindow>();
			rankingWindow.SetInfo( info);
		}
	}

	//
	// 上部メニューUIタップ処理系.
	//

	public void OnClickToQuest()
	{
		// Handlers like this only record the destination; a later click overwrites exit, while
		// exitParams keeps its old value unless reassigned.
		CntlAudio.GetInstance().PlaySeBasicOn();
		exit = Exit.Quest;
	}

	public void OnClickToBoss()
	{
		CntlAudio.GetInstance().PlaySeBasicOn();
		exit = Exit.RaidBoss;
	}

	public void OnClickToAssisted()
	{
		CntlAudio.GetInstance().PlaySeBasicOn();
		exit = Exit.Assisted;
	}

	public void OnClickToAssistedOfSerial( string serial)
	{
		CntlAudio.GetInstance().PlaySeBasicOn();
		exit = Exit.AssistedSerial;
		exitParams = serial;
	}

	public void OnClickToParty()
	{
		CntlAudio.GetInstance().PlaySeBasicOn();
		exit = Exit.Party;
	}

	public void OnClickToPresentBox()
	{
		CntlAudio.GetInstance().PlaySeBasicOn();
		exit = Exit.PresentBox;
	}

	/// <summary>
	/// Opens the news page in the top-menu web view and hides the news count badge.
	/// </summary>
	public void OnClickHomeInfo()
	{
		CntlAudio.GetInstance().PlaySeBasicOn();
		OpenTopMenuWebView( "native-mypage_top/submain-news");
		topMenu.SetVisibleNewsCount( false);
	}

	public void OnClickToBoxGacha()
	{
		CntlAudio.GetInstance().PlaySeBasicOn();
		exit = Exit.BoxGacha;
	}

	public void OnClickToPremiumGacha()
	{
		CntlAudio.GetInstance().PlaySeBasicOn();
		exit = Exit.PremiumGacha;
	}

	public void OnClickToEquipment()
	{
		CntlAudio.GetInstance().PlaySeBasicOn();
		exit = Exit.Equipment;
	}

	public void OnClickToEquipmentWithUrl( string url = null)
	{
		CntlAudio.GetInstance().PlaySeBasicOn();
		exit = Exit.Equipment;
		exitParams = url;
	}

	/// <summary>
	/// Same as choosing weapon boost, so exitParams becomes "weapon".
	/// </summary>
	public void OnClickToBoost()
	{
		OnClickToBoostWeapon();
	}

	public void OnClickToBoostWeapon()
	{
		CntlAudio.GetInstance().PlaySeBasicOn();
		exit = Exit.Boost;
		exitParams = "weapon";
	}

	public void OnClickToBoostAbility()
	{
		CntlAudio.GetInstance().PlaySeBasicOn();
		exit = Exit.Boost;
		exitParams = "ability";
	}

	public void OnClickToJobChange()
	{
		CntlAudio.GetInstance().PlaySeBasicOn();
		exit = Exit.Job;
	}

	public void OnClickToAvatarEquipment()
	{
		CntlAudio.GetInstance().PlaySeBasicOn();
		exit = Exit.AvatarEquipment;
	}

	public void OnClickToAvatarCloset()
	{
		CntlAudio.GetInstance().PlaySeBasicOn();
		exit = Exit.AvatarCloset;
	}

	public void OnClickToAvatarGacha()
	{
		CntlAudio.GetInstance().PlaySeBasicOn();
		exit = Exit.AvatarGacha;
	}

	public void OnClickToProfile( string userId)
	{
		CntlAudio.GetInstance().PlaySeBasicOn();
		exit = Exit.Profile;
		exitParams = userId;
	}

	public void OnClickToComment( string userId)
	{
		CntlAudio.GetInstance().PlaySeBasicOn();
		exit = Exit.Comment;
		exitParams = userId;
	}

	public void OnClickToCommentEdit()
	{
		CntlAudio.GetInstance().PlaySeBasicOn();
		exit = Exit.CommentEdit;
	}

	public void OnClickToDailyMatch()
	{
		CntlAudio.GetInstance().PlaySeBasicOn();
		exit = Exit.DailyMatch;
	}

	/// <summary>
	/// Plays the present effect with the mission menu's update as its completion callback, then
	/// refreshes the flick menu.
	/// </summary>
	public void OnReceivedMissionBonusItem( Vector3[] itemWorldPos, EaMissionInfo info, int presentBoxCount)
	{
		if (topMenu != null) {
			topMenu.PlayPresentGetEffect( itemWorldPos, info, presentBoxCount, missionMenu.OnUpdateMissionInfo);
		}
		if (flickMenu != null) {
			flickMenu.UpdateInfo();
		}
	}

	// ランキングボタン.
	public void OnClickRanking()
	{
		CntlAudio.GetInstance().PlaySeBasicOn();
		if (rankingWindow == null) {
			LoadRankingWindow();
		} else {
			rankingWindow.PlayOpen();
		}
	}

	// パーティのBBSを開く.
	public void OnClickPartyBbs()
	{
		OpenSubWebView( "/native-mypage_top/submain-bbs", OnClosePartyBbs);
		CntlAudio.GetInstance().PlaySeBasicOn();
	}

	// パーティのBBSを閉じた時の処理.
	public void OnClosePartyBbs()
	{
		CntlAudio.GetInstance().PlaySeBasicOn();
		var nativeHomeApi = NativeHomeApi.GetInstance();
		nativeHomeApi.RequestPartyComment();
		viewState = ViewState.PartyComment;
		OpenLoadIndicator();
	}

	public void OnClickToFairy()
	{
		CntlAudio.GetInstance().PlaySeBasicOn();
		exit = Exit.Fairy;
	}

	// ゲームのニュールを開く.
	public void OnClickGameNews()
	{
		OpenInfoWebView( "mypage/news");
	}

	public void OnClickToShop()
	{
		CntlAudio.GetInstance().PlaySeBasicOn();
		exit = Exit.Shop;
	}

	public void OnClickToEvolution()
	{
		OnClickToEvolutionWeapon();
	}

	public void OnClickToEvolutionWeapon()
	{
		CntlAudio.GetInstance().PlaySeBasicOn();
		exit = Exit.Evolution;
		exitParams = "weapon";
	}

	public void OnClickToEvolutionAbility()
	{
		CntlAudio.GetInstance().PlaySeBasicOn();
		exit = Exit.Evolution;
		exitParams = "ability";
	}

	public void OnClickToPromoterWeapon()
	{
		CntlAudio.GetInstance().PlaySeBasicOn();
		exit = Exit.Promoter;
		exitParams = "weapon";
	}

	public void OnClickToPromoterAbility()
	{
		CntlAudio.GetInstance().PlaySeBasicOn();
		exit = Exit.Promoter;
		exitParams = "ability";
	}

	public void OnClickToEgg()
	{
		CntlAudio.GetInstance().PlaySeBasicOn();
		exit = Exit.Egg;
	}

	public void OnClickToEggExchange()
	{
		CntlAudio.GetInstance().PlaySeBasicOn();
		exit = Exit.EggExchange;
	}

	public void OnClickToApRecover()
	{
		CntlAudio.GetInstance().PlaySeBasicOn();
		exit = Exit.ApRecover;
	}

	//
	// ユーザーメニューボタンタップ状態.
	//

	public void OnClickUserMenu()
	{
		if (bgCtrl != null) {
			CntlAudio.GetInstance().PlaySeBasicOn();
			if (userMenuUI== null) {
				StartCoroutine( LoadUserMenu());
			} else {
				bgCtrl.PlayToUserMenu();
			}
		}
	}

	/// <summary>
	/// Checks only the controller in slot 1, and only if it is a guest.
	/// </summary>
	private void OnEndGuestVisible()
	{
		var ctrl = modelManager.GetControllerAt(1);
		if (ctrl != null && ctrl.IsGuest()) {
			ctrl.SetEnabledMark( true);
			ctrl.SetEnabledUI( true);
		}
	}
}
