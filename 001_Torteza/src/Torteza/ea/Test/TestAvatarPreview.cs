/*
 * A debug scene that loads an avatar equipment preview prefab, lets it run until the prefab
 * reports it has finished, then leaves either to a web view or to the title scene. Init builds a
 * state machine that moves Init → PlayingPreview → Exit, and OnProcess advances it once per scene
 * tick. OnStart sets the main camera's culling mask to 0 while the scene runs, and OnEnd puts the
 * saved mask back. The preview prefab is destroyed either when it finishes or when the scene ends,
 * whichever comes first.
 */
using UnityEngine;
using Torteza.Scene;
using Gui;
using Web;

namespace Torteza.ea.Test
{
	/**
	 * アバターのデバッグシーン
	 */
	public class TestAvatarPreview : SceneBase
	{
		enum Modes
		{
			Init,
			PlayingPreview,
			Exit,
		}

		/// <summary>
		/// Rebuilt by each call to Init, so a resumed scene starts again from ModeInit.
		/// </summary>
		private ProcessStateTransition<Modes> processes;

		private AvatarEquipPreview previewComponent;

		/// <summary>
		/// Read by ModeExitStart after the preview object is gone, so it has to be copied here
		/// before Destroy.
		/// </summary>
		private AvatarEquipPreview.Exit previewExit;

		/// <summary>
		/// Set in OnStart and written back in OnEnd, so the camera only renders nothing while this
		/// scene is alive.
		/// </summary>
		private int backupMainCameraCullingMask;

		/*************************************************************************
		 * Init
		 ************************************************************************/
		private void Init()
		{
			processes = new ProcessStateTransition<Modes>();
			processes.Add(Modes.Init, ModeInit);
			processes.Add(Modes.PlayingPreview, ModeProcessPlayingPreview);
			processes.Add(Modes.Exit, ModeExitStart, ModeExit);
			processes.Change(Modes.Init);
		}

		/*************************************************************************
		 * Scene関連
		 ************************************************************************/
		public override void OnStart ()
		{
			Init();
			// 白バックの無効
			backupMainCameraCullingMask = Camera.main.cullingMask;
			// A mask of 0 means the main camera draws no layers.
			Camera.main.cullingMask = 0;
		}

		public override void OnResume ()
		{
			Init();
		}

		public override void OnSuspend ()
		{
		}

		public override void OnEnd ()
		{
			Camera.main.cullingMask = backupMainCameraCullingMask;
			// PlayingPreview may already have destroyed the preview and set it to null, so this
			// check prevents a second Destroy.
			if(previewComponent != null) {
				previewComponent.Destroy();
				previewComponent = null;
			}
		}

		public override void OnDraw ()
		{
		}

		public override void OnProcess ()
		{
			processes.Process();
		}

		/*************************************************************************
		 * Init
		 ************************************************************************/
		private void ModeInit ()
		{
			// prefabを生成
			GameObject gobj = Object.Instantiate(Resources.Load("prefabs/avatar/debug/AvatarDebugEquipMain")) as GameObject;
			// 生成したプレファブからコンポーネントを参照を保持
			previewComponent = gobj.GetComponent<AvatarEquipPreview>();

			// debugのviewを有効
			previewComponent.SetDebugView(true);
			// 読みこみのAPIの本番と開発サーバ切り替えを無効
			previewComponent.SetDebugApi(true);
			
			// デフォルトのアタッチ先を親に設定する
			gobj.transform.parent = WLNGUITools.GetDefaultAttachTransform();
			
			// 座標0
			gobj.transform.localPosition = Vector3.zero;
			gobj.transform.localScale = Vector3.one;

			// The scene moves on in the same tick as setup, so PlayingPreview only starts polling
			// once the prefab is parented and placed.
			processes.Change(Modes.PlayingPreview);
		}

		/*************************************************************************
		 * Mode
		 ************************************************************************/
		/*
		 * プレビュー再生
		 */
		private void ModeProcessPlayingPreview ()
		{
			if(previewComponent.IsEndView()) {
				// The exit reason must be read before Destroy, because the component is no longer
				// used after that.
				previewExit = previewComponent.GetExit();
				previewComponent.Destroy();
				previewComponent = null;
				processes.Change(Modes.Exit);
			}
		}

		/*
		 * 終了
		 */
		private void ModeExitStart ()
		{
			LayoutManager manager = LayoutManager.GetInstance();

			// Only PreviewServer opens the web view at the "debug_avatar" layout URL. Every other
			// exit value, including the enum's default, fades back to SceneTitle.
			switch(previewExit) {
			case AvatarEquipPreview.Exit.PreviewServer:
				string url = LayoutUrl.GetUrl("debug_avatar");
				// WebViewの読み込み
				manager.ChangeSceneWebmain(url);
				break;
			default:
				SceneManager.Change("SceneTitle", TransitionEffectTypes.TYPE_FADEOUT, TransitionEffectTypes.TYPE_FADEIN);
				break;
			}
		}

		/*
		 * 終了
		 */
		private void ModeExit ()
		{
		}
	}
}
