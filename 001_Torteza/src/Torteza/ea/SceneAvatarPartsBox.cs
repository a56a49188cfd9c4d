/*
 * Runs the avatar parts box scene as a state machine that OnProcess steps once per frame. Init
 * sends a box request to the avatar API, and the reply either diverts to the Notice branch or goes
 * on to load two UI atlases. A fade-in then creates the main UI prefab, and play continues until
 * the UI reports an end or error view. The exit value read from the UI picks the next scene.
 * OnStart blanks the main camera and starts the icon parameters; OnEnd restores the camera and
 * releases the fade, the UI and both atlas loaders.
 */
using Gui;
using UnityEngine;
using Torteza.Scene;

namespace Torteza.ea
{
	/// <summary>
	/// シーン: ボックス
	/// </summary>
	public class SceneAvatarPartsBox : SceneEaBase
	{
		/// <summary>
		/// シーンの状態.
		/// </summary>
		private enum Modes
		{
			Init,
			Notice,
			AtlasLoading,
			FadeIn,
			Playing,
			Exit,
			End,
		}
	
		// ------------------------------------------------
		// Member
		// ------------------------------------------------
		
		/// <summary>
		/// プロセス.
		/// </summary>
		ProcessStateTransition<Modes> processes;
		
		/// <summary>
		/// シーンメインクラス.
		/// </summary>
		EaAvatarPartsBoxMainUI mainUI;
		
		/// <summary>
		/// Read from the main UI just before it is destroyed; ModeExitStart switches on it, and any
		/// value other than Home, Shop or Equipment leads to the title scene.
		/// </summary>
		EaAvatarPartsBoxMainUI.Exit exit;

		/// <summary>
		/// カメラ描画設定バックアップ.
		/// </summary>
		int backupMainCameraCullingMask;
		
		/// <summary>
		/// LayoutManager.
		/// </summary>
		LayoutManager lm;
		
		AvatarApi api;
		
		// アトラスローダー.
		EaNGUIManager.AtlasLoader uiAtlasLoader;
		EaNGUIManager.AtlasLoader bgAtlasLoader;

		/// <summary>
		/// True while the Notice mode has the indicator open, so ModeNoticeProcess opens or closes
		/// it only once each time the layout loading state flips.
		/// </summary>
		bool isNoticeIndicator;
		bool isVisibleDelayIndicator;
		/// <summary>
		/// Set once the info view has been seen visible during Notice, so that its later
		/// disappearance sends the scene back to Init; ModeNoticeEnd clears it.
		/// </summary>
		bool isOpenedInfoView;

		/// <summary>
		/// Built only when null in Init, so it survives OnResume and is destroyed only in OnEnd.
		/// </summary>
		EaNGUIFade fadeScript;

		/// <summary>
		/// Notice URL handed to the main UI in ModeFadeInProcess; it stays empty unless the notice
		/// came with layout 0.
		/// </summary>
		string infoUrl = string.Empty;
		
		// ------------------------------------------------
		// Public
		// ------------------------------------------------

		/// <summary>
		/// アバターAPIのデバッグ用フラグ.
		/// </summary>
		public static bool IsDebugApi = false;

		// ------------------------------------------------
		// Method - Private
		// ------------------------------------------------
		
		void Init()
		{
			// 取得.
			this.lm = LayoutManager.GetInstance();
			this.api = AvatarApi.GetInstance();
			// Debug mode is taken from the static flag on every Init, so changing IsDebugApi takes
			// effect on the next start or resume.
			this.api.SetDebugMode(IsDebugApi);

			// フェード作成など.
			if (this.fadeScript == null) {
				// フェードの作成.
				GameObject nguiFadeRoot = EaNGUIManager.Create("NGUIFade", null);
				this.fadeScript = nguiFadeRoot.GetComponent<EaNGUIFade>();
				// The fade starts fully faded out, so the PlayFadeIn in ModeFadeInStart reveals
				// the new UI from a covered screen.
				this.fadeScript.FadeOutNow();
			}
			
			// A new transition table is built on every Init, so a resume restarts from Init and
			// sends the box request again.
			this.processes = new ProcessStateTransition<Modes>();
			this.processes.Add(Modes.Init, this.ModeStartInit, this.ModeProcessInit);
			this.processes.Add(Modes.Notice, this.ModeNoticeStart, this.ModeNoticeProcess, this.ModeNoticeEnd);
			this.processes.Add(Modes.AtlasLoading, this.ModeAtlasStart, this.ModeAtlasProcess);
			this.processes.Add(Modes.FadeIn, this.ModeFadeInStart, this.ModeFadeInProcess);	
			this.processes.Add(Modes.Playing, this.ModeStartPlaying, this.ModeProcessPlaying);
			this.processes.Add(Modes.Exit, this.ModeExitStart, this.ModeExitProcess);	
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

			this.backupMainCameraCullingMask = Camera.main.cullingMask;
			// A culling mask of 0 makes the main camera draw no layers while this scene's UI is
			// up; the saved mask is written back in OnEnd.
			Camera.main.cullingMask = 0;

			// Started here, updated each frame by OnProcess and stopped in OnEnd.
			EaAvatarPartsIconBase.StartParams(AvatarInfo.Param.Sale);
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

			EaAvatarPartsIconBase.StopParams();
			
			// Each resource is null-checked and then cleared, so OnEnd still works when the scene
			// ended before the atlases or the UI were created.
			if (this.fadeScript != null) {
				this.fadeScript.Destroy();
				this.fadeScript = null;
			}
			
			if (this.mainUI != null) {
				this.mainUI.Destroy();
				this.mainUI = null;
			}
			
			if (this.uiAtlasLoader != null) {
				this.uiAtlasLoader.Release();
				this.uiAtlasLoader = null;
			}
			
			if (this.bgAtlasLoader != null) {
				this.bgAtlasLoader.Release();
				this.bgAtlasLoader = null;
			}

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
			// プロセス実行.
			this.processes.Process();

			// Runs after the mode step, so icon parameters see any state the current mode just
			// changed.
			EaAvatarPartsIconBase.UpdateParams();
		}
		
		// モードの処理.
		/// <summary>
		/// モード：開始.
		/// </summary>
		void ModeStartInit()
		{
			// BGMの設定.
			CntlAudio.GetInstance().setBgmNo(CntlAudio.BGM_ID.MYPAGE);
			CntlAudio.GetInstance().playBgm(true);
			
			// インジケーターがある状態で開始したらLayoutManagerを初期化する.
			this.lm.SetBgGUITextureActive(false);
			// The indicator stays open until ModeNoticeStart or ModeFadeInProcess closes it.
			this.lm.OpenIndicator();
			
			// API.
			this.api.RequestBoxInit();
		}
		
		/// <summary>
		/// モード：初期化.
		/// </summary>
		void ModeProcessInit()
		{
			// Polled each frame until the box request finishes.
			if (this.api.IsDone()) {
				var json = this.api.GetJsonObject();
				// An intercept field in the reply sends the scene to Notice; without it the scene
				// goes straight to atlas loading.
				if (json.HasField("intercept")) {
					this.processes.Change(Modes.Notice, 0);
				} else {
					this.processes.Change(Modes.AtlasLoading, 0);
				}
			}
		}

		/// <summary>
		/// モード：お知らせ表示開始.
		/// </summary>
		void ModeNoticeStart()
		{
			this.lm.CloseIndicator("ModeNoticeStart");
			
			var data = new JSONObjectWrapper(this.api.GetJsonObject());
			if (data != null) {
				if (data.ContainsKey("page")) {
					// 指定ページへ強制遷移.
					var pageName = data.GetString("page");
					// An empty page name goes back to Init, which repeats the box request.
					if (string.IsNullOrEmpty(pageName)) {
						// API不正対応で空文字列.
						// 通常のTOPページに戻す.
						this.processes.Change(Modes.Init, 0);
					}
					else {
						var url = "appcommand://page=" + pageName;
						var command = new AppCommand(url);
						command.Execute();
						this.processes.Change(Modes.End, 0);
					}
				}
				else {
					// お知らせ表示.
					var layout = 0;
					if (data.ContainsKey("layout")) {
						layout = this.lm.GetLayoutTypeForString(data.GetString("layout"));
					}
					
					if (data.ContainsKey("url")) {
						// The indicator is opened again while the notice content loads, and
						// ModeNoticeProcess then tracks it.
						this.isNoticeIndicator = true;
						this.lm.OpenIndicator();
						this.isVisibleDelayIndicator = false;
						
						var url = Web.LayoutUrl.GetUrl(data.GetString("url"));
	
						// Layout 0 keeps the URL for the main UI and continues to atlas loading;
						// layout 1 switches to the web scene; any other code opens that layout and
						// stays in Notice until the info view closes.
						if (layout != 0) {
							if (layout == 1) {
								// ウェブ画面は元のシーンの機能を使用するため特別に書く.
								this.lm.ChangeSceneWebmain(url);
							} else {
								this.lm.OpenLayout(layout,
									url,
									false,
									null);
							}
						} else {
							this.infoUrl = url;
							this.processes.Change(Modes.AtlasLoading, 0);
						}
					}
					else {
						// URLがない場合は処理しない.
						this.processes.Change(Modes.Init, 0);
					}
				}
			}
		}

		/// <summary>
		/// モード：お知らせ表示中.
		/// </summary>
		void ModeNoticeProcess()
		{
			var lm = LayoutManager.GetInstance();
			
			// ローディング中インジケーターを表示させる.
			if (this.isNoticeIndicator && lm.IsLoadFinishedAll()) {
				// The indicator closes once every layout load has finished, and unused assets are
				// freed at that point.
				lm.CloseIndicator("ModeNoticeProcess");
				this.isNoticeIndicator = false;

				// リソース開放.
				Resources.UnloadUnusedAssets();
			}
			
			// If loading starts again after the indicator was closed, it is reopened.
			if (!this.isNoticeIndicator && !lm.IsLoadFinishedAll()) {
				lm.OpenIndicator();
				this.isNoticeIndicator = true;
				this.isVisibleDelayIndicator = false;
			}
			
			// お知らせ表示後は先頭モードに復帰する.
			if (this.isOpenedInfoView){
				// This is a two-step check: the view must first be seen visible and then become
				// hidden before the scene returns to Init.
				if(!lm.IsInfoVisibility()) {
					this.processes.Change(Modes.Init, 0);
				}
			} else if (lm.IsInfoVisibility()) {
				this.isOpenedInfoView = true;
			}
		}

		/// <summary>
		/// モード：お知らせ表示終了.
		/// </summary>
		void ModeNoticeEnd()
		{
			this.isOpenedInfoView = false;
		}
		
		/// <summary>
		/// モード：アトラス読み込みの開始.
		/// </summary>
		private void ModeAtlasStart()
		{
			// アトラスロードなど.
			this.uiAtlasLoader = EaNGUIManager.LoadAtlas(
				"avatar/closet/AvatarClosetUI", 
				"avatar-closet-ui");
		
			// Both atlases are requested in the same frame, and ModeAtlasProcess waits for both of
			// them.
			this.bgAtlasLoader = EaNGUIManager.LoadAtlas(
				"avatar/closet/AvatarClosetBg", 
				"avatar-closet-bg");
		}

		/// <summary>
		/// モード：アトラスのロード処理.
		/// </summary>
		private void ModeAtlasProcess()
		{
			// Only completion is checked here; an atlas that never reports done keeps the scene in
			// this mode.
			if (this.uiAtlasLoader.IsDone() && this.bgAtlasLoader.IsDone()) {
				this.processes.Change(Modes.FadeIn, 0);
			}
		}
		
		/// <summary>
		/// モード：フェードインの開始.
		/// </summary>
		void ModeFadeInStart()
		{
			// 本編.
			this.fadeScript.PlayFadeIn(false, 1f);
			this.lm.OpenLayout(30);
			
			// 本体生成.
			if (this.mainUI != null) {
				// Any earlier UI is destroyed first, so repeated entries into FadeIn leave only
				// one UI root.
				this.mainUI.Destroy();
				this.mainUI = null;
			}
			GameObject newUiRootObj = GameObject.Instantiate(Resources.Load("prefabs/avatar/box/AvatarPartsBoxUI")) as GameObject;
			this.mainUI = newUiRootObj.GetComponent<EaAvatarPartsBoxMainUI>();
			// The UI is parented to the default attach transform, and its local position and scale
			// are reset so it sits at that origin at unit size.
			newUiRootObj.transform.parent = WLNGUITools.GetDefaultAttachTransform();
			newUiRootObj.transform.localPosition = Vector3.zero;
			newUiRootObj.transform.localScale = Vector3.one;
		}

		/// <summary>
		/// モード：フェードインの処理.
		/// </summary>
		void ModeFadeInProcess()
		{
			// The UI is started only after the fade ends, at which point the indicator opened in
			// ModeStartInit is closed.
			if(!this.fadeScript.IsPlaying()){
				lm.CloseIndicator(string.Empty);
				this.mainUI.StartUI(this.infoUrl);
				this.processes.Change(Modes.Playing, 0);
			}
		}
		
		/// <summary>
		/// モード：開始.
		/// </summary>
		void ModeStartPlaying()
		{
		}

		/// <summary>
		/// モード：プレイ中.
		/// </summary>
		void ModeProcessPlaying()
		{
			// An end view and an error view take the same route; the exit value is read before
			// Destroy because the UI is gone afterwards.
			if (this.mainUI.IsEndView() || this.mainUI.IsErrorView()) {
				this.exit = this.mainUI.GetExit();
				this.mainUI.Destroy();
				this.mainUI = null;
				this.processes.Change(Modes.Exit, 0);
			}
		}
		
		// 開始.
		void ModeExitStart()
		{
			var lm = LayoutManager.GetInstance();
			switch (this.exit) {
				case EaAvatarPartsBoxMainUI.Exit.Home:
					lm.ChangeSceneMypage();
					break;
				case EaAvatarPartsBoxMainUI.Exit.Shop:
					// The Shop exit opens the web scene at the coin-exchange page.
					lm.ChangeSceneWebmain(Web.LayoutUrl.GetUrl("coin-exchange"));
					break;
				case EaAvatarPartsBoxMainUI.Exit.Equipment:
					lm.ChangeSceneAvatarEquip(IsDebugApi);
					break;
				default:
					// The title scene is reached with a fade-out and fade-in transition.
					SceneManager.Change(
						"SceneTitle",
						TransitionEffectTypes.TYPE_FADEOUT,
						TransitionEffectTypes.TYPE_FADEIN);
					break;
			}
		}
		
		/// <summary>
		/// Exit and End do no per-frame work; the scene change requested on entry takes over.
		/// </summary>
		void ModeExitProcess()
		{
		}

		void ModeEndProcess()
		{
		}
	}
}
