/*
 * Plays the avatar show sequence as a state machine with the modes Init, Load, Playing, Idling and
 * Error. Init asks the avatar API for show-animation data for ViewTheme and ViewGroup. Load builds
 * an avatar that keeps the player's face and hair and takes its other parts from the reply, and it
 * waits for the avatar, a stage model and a UI atlas. Playing runs a camera clip under a skybox
 * with a sound effect, then opens a layout and the complete UI before idling. clearAnimation,
 * called from OnEnd and when Idling ends, releases these objects and resets the camera, field of
 * view and sky.
 */
using Gui;
using Web;
using UnityEngine;
using Torteza.Scene;

namespace Torteza.ea
{
	/// <summary>
	/// シーン: フィッティング.
	/// </summary>
	public class SceneAvatarShowAnimation : SceneEaBase
	{
		// アバター情報
		const string AVATAR_INFO_KEY = "avatarInfo";

		/// <summary>
		/// シーンの状態.
		/// </summary>
		enum Modes
		{
			Init,
			Load,
			Playing,
			Idling,
			Error,
			End,
		}
	
		// ------------------------------------------------
		// Member
		// ------------------------------------------------
		
		/// <summary>
		/// プロセス.
		/// </summary>
		ProcessStateTransition<Modes> processes;

		AvatarEquipPreview previewComponent;

		/// <summary>
		/// カメラ描画設定バックアップ.
		/// </summary>
		int backupMainCameraCullingMask;
		
		/// <summary>
		/// LayoutManager.
		/// </summary>
		LayoutManager lm;
		
		AvatarApi api;

		EaNGUIFade fadeScript;
		
		// 遷移前のカメラ位置と角度.
		Vector3 cameraPos = new Vector3(20f,5f,-100f);
		/// <summary>
		/// Together with cameraPos, this pose is applied to the main camera when Init starts and
		/// again in clearAnimation.
		/// </summary>
		Quaternion cameraAngle = new Quaternion(0f,0f,0f,0f);

		/// <summary>
		/// False until ModePlayingProcess has opened the interface layout; after that, each pass
		/// waits for layout loading to finish.
		/// </summary>
		bool openInterface;

		// Theme名
		const string THEME_KEY = "themeName";
		/// <summary>
		/// Read from the reply in ModeLoadStart and passed to the complete UI when it opens; empty
		/// if the key is absent.
		/// </summary>
		string themeName = string.Empty;

		// お披露目UI.
		EaAvatarCompleteUI completeUi;
		// アトラスロード.
		EaNGUIManager.AtlasLoader uiAtlas;

		AvatarObject avatarObj;
		/// <summary>
		/// Makes the avatar hide in ModeLoadProcess happen only once, on the first frame the avatar
		/// reports loaded.
		/// </summary>
		bool isAnimeAvatarDone = false;
		/// <summary>
		/// Stage model loaded in ModeLoadStart, created hidden in ModeLoadEnd and shown while the
		/// camera clip plays.
		/// </summary>
		MonsterObject newClothStage;
		
		/// <summary>
		/// Cached in OnStart; clearAnimation and the mode handlers use it instead of looking up
		/// Camera.main again.
		/// </summary>
		Camera mainCamera;

		/// <summary>
		/// Sky state saved in ModePlayingStart before it is switched to the skybox; clearAnimation
		/// writes both values back.
		/// </summary>
		private CameraClearFlags clearFlagPrev;
		private SkyManager.Types typePrev;

		// 商品ページへのURL.
		string mainUrl;

		string infoUrl = string.Empty;
		
		// ------------------------------------------------
		// Public
		// ------------------------------------------------

		/// <summary>
		/// アバターAPIのデバッグ用フラグ.
		/// </summary>
		public static bool IsDebugApi = false;
		
		/// <summary>
		/// テーマ表示テスト用.
		/// テーマIDで指定.
		/// </summary>
		public static int ViewTheme = 1;
		
		/// <summary>
		/// ガチャ表示テスト用.
		/// ガチャグループIDで指定.
		/// </summary>
		public static int ViewGroup = -1;

		// ------------------------------------------------
		// Method - Private
		// ------------------------------------------------
		
		void Init()
		{
			// 取得.
			this.lm = LayoutManager.GetInstance();
			this.api = AvatarApi.GetInstance();
			this.api.SetDebugMode(IsDebugApi);

			// プロセスの設定.
			this.processes = new ProcessStateTransition<Modes>();
			// Idling has no start handler and Error has no per-frame handler, so each of those
			// modes only acts on one side of the transition.
			this.processes.Add(Modes.Init, this.ModeStartInit, this.ModeProcessInit);
			this.processes.Add(Modes.Load, this.ModeLoadStart, this.ModeLoadProcess, this.ModeLoadEnd);
			this.processes.Add(Modes.Playing, this.ModePlayingStart, this.ModePlayingProcess, this.ModePlayingEnd);
			this.processes.Add(Modes.Idling, null, this.ModeIdlingProcess, this.ModeIdlingEnd);
			this.processes.Add(Modes.Error, this.ModeErrorStart, null);
			this.processes.Add(Modes.End, this.ModeEndProcess);
			this.processes.Change(Modes.Init, 0);
		}
		
		// ------------------------------------------------
		// Method - Override
		// ------------------------------------------------

		/// <summary>
		/// シーン開始.
		/// </summary>
		public override void OnStart()
		{
			this.Init();

			// The main camera is cached before any mode handler runs, because ModeStartInit moves
			// it on the first process call.
			mainCamera = Camera.main;
			
			// The mask is only saved here, not cleared, so this scene draws with the main camera
			// while OnEnd writes the saved value back.
			this.backupMainCameraCullingMask = Camera.main.cullingMask;
			
			// Icon parameters start with the Def setting and are updated each frame by OnProcess.
			EaAvatarPartsIconBase.StartParams(AvatarInfo.Param.Def);
		}

		/// <summary>
		/// シーン再開.
		/// </summary>
		public override void OnResume()
		{
			this.Init();
		}

		/// <summary>
		/// シーン停止中.
		/// </summary>
		public override void OnSuspend()
		{}

		/// <summary>
		/// シーン終了直前.
		/// </summary>
		public override void OnEnd()
		{
			Camera.main.cullingMask = this.backupMainCameraCullingMask;

			this.clearAnimation();
		}

		/// <summary>
		/// シーン描画.
		/// </summary>
		public override void OnDraw()
		{
		}

		/// <summary>
		/// シーン処理.
		/// </summary>
		public override void OnProcess()
		{
			this.processes.Process();

			EaAvatarPartsIconBase.UpdateParams();
		}
		
		/// <summary>
		/// Each object is null-checked before it is released, so running this both when Idling ends
		/// and in OnEnd repeats only the camera and sky resets.
		/// </summary>
		void clearAnimation()
		{
			// アバター情報.
			if (this.avatarObj != null) {
				this.avatarObj.Destroy();
				this.avatarObj = null;
			}

			// お披露目UI終了.
			if (this.completeUi != null) {
				GameObject.Destroy(this.completeUi.gameObject);
				this.completeUi = null;
			}

			// アトラス読み込み終了.
			if (this.uiAtlas != null) {
				this.uiAtlas.Release();
				this.uiAtlas = null;
			}
			
			if (this.newClothStage != null) {
				this.newClothStage.SetVisible(false);
				// The stage is hidden first and then handed by ref to the helper, so the helper
				// can also clear the field.
				ModelObject.safeClear (ref this.newClothStage);
			}
			
			// The camera clip is removed, so ModeLoadEnd adds it again from resources on the next
			// run.
			AnimationClip camAnimation = mainCamera.animation != null ? mainCamera.animation.GetClip("cam_new_cloth") : null;
			if (camAnimation) {
				mainCamera.animation.RemoveClip(camAnimation);
				camAnimation = null;
			}

			// カメラとか関係を戻す.
			mainCamera.transform.position = cameraPos;
			mainCamera.transform.rotation = cameraAngle;
			// The field-of-view change made in ModePlayingStart is undone here.
			GameVariables.cameraManager.revertFov(); 

			SkyManager.Disable ();
			SkyManager.clearFlags = this.clearFlagPrev; 
			SkyManager.Type = this.typePrev; 

			// The sky camera is found by object name and set to clear depth only.
			Camera skyCamera = GameObject.Find("SkyCamera").GetComponentInChildren<Camera>();
			if (skyCamera) {
				skyCamera.clearFlags = CameraClearFlags.Depth;
			}
		}
		
		// モードの処理.
		/// <summary>
		/// モード：開始.
		/// </summary>
		void ModeStartInit()
		{
			// mainUrl is reset each time the scene restarts, so a reply without mainUrl opens the
			// layout with an empty URL.
			this.mainUrl = string.Empty;

			mainCamera.transform.position = cameraPos;
			mainCamera.transform.rotation = cameraAngle;
			
			LayoutManager.GetInstance().SetBgGUITexture (null);

			// インジケーターがある状態で開始したらLayoutManagerを初期化する.
			lm.OpenIndicator();

			// API.
			this.api.RequestShowAniamtionInfo(ViewTheme, ViewGroup);
		}

		/// <summary>
		/// モード：初期化.
		/// </summary>
		void ModeProcessInit()
		{
			// Polled each frame; a reply without avatarInfo goes to Error instead of Load.
			if (this.api.IsDone()) {
				var json = this.api.GetJsonObject();

				var data = new JSONObjectWrapper(json);
				if (data.ContainsKey(AVATAR_INFO_KEY)) {
					this.processes.Change(Modes.Load, 0);
				} else {
					this.processes.Change(Modes.Error, 0);
				}
			}
		}
		
		void ModeLoadStart()
		{
			// The player's own character object is hidden so that only the show avatar is seen.
			CharObject avatar = GameVariables.GetPlayerObjectAt(0);
			if(avatar != null) avatar.SetVisible(false);
			
			// シーン固有処理開始.
			var data = new JSONObjectWrapper(this.api.GetJsonObject());
			AvatarInfo myselfAvatarInfo = GameVariables.GetMyselfAvatarInfo();
			// Falls back to an empty AvatarInfo when there is no player info.
			if(myselfAvatarInfo == null){
				myselfAvatarInfo = new AvatarInfo();
			}
			AvatarInfo nextAvatarInfo = new AvatarInfo(myselfAvatarInfo);
			// The copy keeps only the player's face and hair, while the reply's parts are stripped
			// of face and hair. The merge therefore takes identity from the player and clothing
			// from the reply, and the weapon is removed last.
			nextAvatarInfo.RemovePartsOtherThanFaceAndHair();

			AvatarInfo replacePartsAvatarInfo = null;
			
			// In debug mode the parts come from a bundled test resource instead of the API reply.
			if(IsDebugApi){
				replacePartsAvatarInfo = new AvatarInfo();
				int viewPattern = Random.Range(1, 3);
				viewPattern = 2;
				replacePartsAvatarInfo.LoadFromResources("text/test/avatar-theme-" + viewPattern, false);
			}
			else{
				replacePartsAvatarInfo = new AvatarInfo(data.GetJsonObject(AVATAR_INFO_KEY), true);
			}
			
			replacePartsAvatarInfo.RemovePartsFaceAndHair();
			
			// The sex is taken from the reply's parts, so the player's face and hair are worn on
			// that body.
			nextAvatarInfo.SetSex(replacePartsAvatarInfo.GetSex());
			nextAvatarInfo.ReplacePartsInfoList(replacePartsAvatarInfo.PartsList, false);
			nextAvatarInfo.RemovePartsWeapon();
	
			// アバターを生成.
			this.avatarObj = new AvatarObject();
			// Loading continues over later frames; ModeLoadProcess polls IsLoadDone.
			this.avatarObj.LoadFromInfo(nextAvatarInfo, false, false, true);
			
			
			this.isAnimeAvatarDone = false;
			
			// The complete UI is created now but opened only at the end of Playing.
			GameObject completeUiRoot = PrefabTools.Instantiate("avatar/complete/AvatarCompleteUI", WLNGUITools.GetDefaultAttachTransform(), true);
			this.completeUi = completeUiRoot.GetComponent<EaAvatarCompleteUI>();
			
			themeName = data.GetUnicodeString(THEME_KEY, string.Empty);
			
			// アトラスロードなど.
			this.uiAtlas = EaNGUIManager.LoadAtlas(
				"avatar/complete/AvatarComplete", 
				"avatar-complete-ui");
			
			// パーツロード完了後のニュースペーパー読込み.
			MonsterInfo monsterInfo = new MonsterInfo {
				monsterModelId = 6003,
			};
			
			this.newClothStage = monsterInfo.Load();
			
			// The key is checked first so that mainUrl keeps the empty value set in ModeStartInit
			// when it is absent.
			if(data.ContainsKey("mainUrl")){
				// 商品ページへのURLを生成.
				this.mainUrl = LayoutUrl.GetUrl(data.GetUrlEncodeString("mainUrl", string.Empty));
			}
			
			this.lm.OpenIndicator();
		}
		
		void ModeLoadProcess()
		{
			// Each frame returns early until the avatar has loaded.
			if(!this.isAnimeAvatarDone){
				if(this.avatarObj.IsLoadDone()){
					// モデルのロード完了を待って非表示にする.
					// モデルのロードが主物か、マテリアルのロードが主物か不明だがちらつきが発生したので修正.
					this.avatarObj.SetVisible (false);
					this.isAnimeAvatarDone = true;
				}else{
					return;
				}
			}
			
			// An atlas error switches to Error mode, and a still-loading atlas ends the frame
			// here.
			if(this.uiAtlas != null){
				if(this.uiAtlas.IsError())
				{
					processes.Change(Modes.Error, 0);
				}
				else if(!this.uiAtlas.IsDone())
				{
					return;
				}
			}
			
			// The stage model must also finish loading before Playing starts.
			if(!newClothStage.IsLoadDone){
				return;
			}
			
			this.processes.Change(Modes.Playing, 0);
		}
		
		void ModeLoadEnd()
		{
			// When the scene leaves Load, the stage is created hidden and the camera gets an
			// Animation component that holds the cam_new_cloth clip.
			newClothStage.Create();
			newClothStage.SetVisible(false);
			
			Animation cameraAnimation = this.mainCamera.GetComponent<Animation>();
			if(cameraAnimation == null)
			{
				cameraAnimation = this.mainCamera.gameObject.AddComponent<Animation>();
			}
			
			cameraAnimation.playAutomatically = false;
			
			// The clip is added only when it is missing, so it is not added twice.
			if(cameraAnimation.GetClip("cam_new_cloth") == null)
			{
				var anim = Resources.Load("camera/anim/cam_new_cloth", typeof(AnimationClip)) as AnimationClip;
				mainCamera.animation.AddClip(anim, "cam_new_cloth");
			}
		}
		
		void ModePlayingStart()
		{
			avatarObj.SetVisible (true);
			CharObject charObject = avatarObj.GetBaseBodyObject ();
			// The body is reset to the origin and identity rotation. The pickup motion is played
			// first and the looping idle motion after it.
			charObject.transform.position = Vector3.zero;
			charObject.transform.rotation = Quaternion.identity;
			charObject.Play (CharObject.Motions.ArmorGet, 0f, false, 1f);
			charObject.Play (CharObject.Motions.ArmorGetIdle, 0f, true, 1f);

			// カメラとか背景とか用意して演出スタート.
			newClothStage.SetVisible(true);
			newClothStage.SetVisibleShadow (false);

			newClothStage.PlayAttack1(0.0f, 1f);

			// The field of view is set to 30; clearAnimation reverts it.
			GameVariables.cameraManager.setFov(30f, true);             
			
			mainCamera.animation.Play("cam_new_cloth");         

			// The current sky settings are saved before the skybox is switched on, so
			// clearAnimation can restore them.
			this.clearFlagPrev = SkyManager.clearFlags;
			this.typePrev = SkyManager.Type;
			SkyManager.clearFlags = CameraClearFlags.Skybox;
			SkyManager.Type = SkyManager.Types.Type_1;
			SkyManager.Enable();
			
			lm.CloseIndicator("ModeNewClothStart");
			
			// BGMの設定.
			var audioInstance = CntlAudio.GetInstance();
			audioInstance.stopBgm();
			// Background music is stopped and replaced by a one-off sound effect.
			audioInstance.playSe(CntlAudio.SE_ID.WIN_RAID, 1.5f);
			
			this.openInterface = false;
			
			// Enabled here and disabled again in ModeIdlingEnd.
			this.SetEnabledBackScene(true);
		}
		
		void ModePlayingProcess()
		{
			// This waits until the clip stops or is within 3 seconds of its end. For example, a
			// 10-second clip waits while time is below 7.
			if (this.mainCamera.animation.isPlaying && this.mainCamera.animation["cam_new_cloth"].time < this.mainCamera.animation["cam_new_cloth"].length - 3f) {
				// アニメーション再生中.
				return;
			}
			
			// On the first pass the layout opens with mainUrl. On later passes the scene waits for
			// loading, then opens the complete UI and idles.
			if (!this.openInterface) {
				// カメラアニメ終了前にインターフェース表示.
				lm.OpenLayout(70, this.mainUrl, false, null);
				this.openInterface = true;
			}
			else if (lm.IsLoadFinishedAll()) {
				// API受け取り完了.
				// お披露目.
				// お披露目UI開始.
				if (this.completeUi != null) {
					this.completeUi.Open(this.themeName);
				}

				this.processes.Change(Modes.Idling, 0);
			}
		}
		
		void ModePlayingEnd()
		{
		}
		
		/// <summary>
		/// Idling does no per-frame work; it lasts until another mode or the scene end replaces it.
		/// </summary>
		void ModeIdlingProcess()
		{
		}
		
		void ModeIdlingEnd()
		{
			// Leaving Idling tears the show down, stops the music and disables the back scene.
			this.clearAnimation();
			
			// BGMの設定.
			var audioInstance = CntlAudio.GetInstance();
			audioInstance.stopBgm();
			
			this.SetEnabledBackScene(false);
		}
		
		void ModeErrorStart()
		{
			// アラート画面を表示させる.
			lm.OpenAlert(LayoutUrl.GetUrl(LayoutUrl.PARTS_URL.API_ERROR), null, null);
			lm.IsCloseLock = false;
			lm.FooterTouchUnLock();
		}
		
		void ModeEndProcess()
		{
		}
	}
}
