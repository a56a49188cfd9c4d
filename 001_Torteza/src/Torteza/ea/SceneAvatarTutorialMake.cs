/*
 * Runs the tutorial avatar-creation scene as a state machine that OnProcess steps once per frame:
 * Init, AtlasLoading, FadeIn, Playing, Exit. Init saves the tutorial step unless debugging and
 * starts the music, then moves straight to loading the single UI atlas. Once the atlas is done,
 * the UI prefab is created and started while the fade plays, and the indicator closes after the
 * fade. When the UI reports its end view, its exit value sends the player to my page or to the
 * quest tutorial. OnStart blanks the main camera and OnEnd restores it and releases the fade, the
 * atlas and the UI.
 */
using Gui;
using UnityEngine;
using Torteza.Scene;

namespace Torteza.ea
{
	/// <summary>
	/// シーン: アバター設定(チュートリアル).
	/// </summary>
	public class SceneAvatarTutorialMake : SceneEaBase
	{
		/// <summary>
		/// シーンの状態.
		/// </summary>
		private enum Modes
		{
			Init,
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
		EaAvatarTutorialMakeMainUI mainUI;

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

		EaNGUIFade fadeScript;

		/// <summary>
		/// Starts as Home, so the home route is also the value when no exit was read from the UI.
		/// </summary>
		EaAvatarTutorialMakeMainUI.Exit exit = EaAvatarTutorialMakeMainUI.Exit.Home;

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
			// Debug mode follows the static flag on every Init, and StartUI receives the same
			// flag.
			this.api.SetDebugMode(IsDebugApi);

			// フェード作成など.
			if (this.fadeScript == null) {
				// フェードの作成.
				GameObject nguiFadeRoot = EaNGUIManager.Create("NGUIFade", null);
				this.fadeScript = nguiFadeRoot.GetComponent<EaNGUIFade>();
				this.fadeScript.FadeOutNow();
			}
			
			// A new table on each Init means a resume restarts from Init, which saves the tutorial
			// progress again.
			this.processes = new ProcessStateTransition<Modes>();
			this.processes.Add(Modes.Init, this.ModeStartInit, this.ModeProcessInit);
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
			// A culling mask of 0 stops the main camera from drawing any layer during this scene;
			// OnEnd restores the saved mask.
			Camera.main.cullingMask = 0;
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
			
			if (this.fadeScript != null) {
				this.fadeScript.Destroy();
				this.fadeScript = null;
			}
			
			if (this.uiAtlasLoader != null) {
				this.uiAtlasLoader.Release();
				this.uiAtlasLoader = null;
			}

			if (this.mainUI != null) {
				this.mainUI.Destroy();
				this.mainUI = null;
			}
			
			// The background texture is left inactive after the scene ends.
			this.lm.SetBgGUITextureActive(false);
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
		}
		
		// モードの処理.

		/// <summary>
		/// モード：開始.
		/// </summary>
		void ModeStartInit()
		{
			// チュートリアル進捗情報のセーブ.
			if (!IsDebugApi) {
				// The progress is saved only outside debug mode.
				GameVariables.tutorialData.SaveProgress = "make-avatar";
			}
			
			// インジケーターがある状態で開始したらLayoutManagerを初期化する.
			this.lm.SetBgGUITextureActive(false);
			this.lm.OpenIndicator();

			// BGMの設定.
			CntlAudio.GetInstance().setBgmNo(CntlAudio.BGM_ID.AVATAR_MAKE);
			CntlAudio.GetInstance().playBgm(true);
		}
		
		/// <summary>
		/// モード：初期化.
		/// </summary>
		void ModeProcessInit()
		{
			// Init has nothing to wait for, so the first process call moves on to atlas loading.
			this.processes.Change(Modes.AtlasLoading, 0);
		}

		/// <summary>
		/// モード：アトラス読み込みの開始.
		/// </summary>
		private void ModeAtlasStart()
		{
			this.uiAtlasLoader = EaNGUIManager.LoadAtlas(
				"avatar/tutorialMake/AvatarTutorialMake", 
				"avatar-tutorial-make");
		}

		/// <summary>
		/// モード：アトラスのロード処理.
		/// </summary>
		private void ModeAtlasProcess()
		{
			// Only completion is checked; the scene stays here until the loader reports done.
			if (this.uiAtlasLoader.IsDone()) {
				this.processes.Change(Modes.FadeIn, 0);
			}
		}
		
		/// <summary>
		/// モード：フェードインの開始.
		/// </summary>
		void ModeFadeInStart()
		{
			this.fadeScript.PlayFadeIn(false, 1f);
				
			// 本体生成.
			GameObject newUiRootObj = GameObject.Instantiate(Resources.Load("prefabs/avatar/tutorial/TutorialAvatarMakeUI")) as GameObject;
			// The UI is started before it is attached to the default transform, then placed at
			// that origin at unit scale.
			this.mainUI = newUiRootObj.GetComponent<EaAvatarTutorialMakeMainUI>();
			this.mainUI.StartUI(IsDebugApi);
			newUiRootObj.transform.parent = WLNGUITools.GetDefaultAttachTransform();
			newUiRootObj.transform.localPosition = Vector3.zero;
			newUiRootObj.transform.localScale = Vector3.one;
		}

		/// <summary>
		/// モード：フェードインの処理.
		/// </summary>
		void ModeFadeInProcess()
		{
			// The indicator opened in ModeStartInit closes once the fade has finished.
			if(!this.fadeScript.IsPlaying()){
				lm.CloseIndicator(string.Empty);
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
			// 表示クラスの終了チェック.
			if (this.mainUI.IsEndView()) {
				// The exit is read before the UI is destroyed.
				this.exit = this.mainUI.GetExit();
				this.mainUI.Destroy();
				this.mainUI = null;
				this.processes.Change(Modes.Exit, 0);
			}
		}
		
		/// <summary>
		/// モード：終了の処理.
		/// </summary>
		void ModeExitStart()
		{
			var lm = LayoutManager.GetInstance();
			// Home goes to my page, and every other exit value goes to the quest tutorial scene.
			switch (this.exit) {
				case EaAvatarTutorialMakeMainUI.Exit.Home:
					lm.ChangeSceneMypage();
					break;
				default:
					lm.ChangeSceneQuestTutorial();
						break;
			}
		}
		
		/// <summary>
		/// モード：終了の処理.
		/// </summary>
		void ModeExitProcess()
		{
		}

		/// <summary>
		/// モード：終了での処理.
		/// </summary>
		void ModeEndProcess()
		{
		}
	}
}
