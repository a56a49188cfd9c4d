/*
 * An error scene shown after an API failure. It closes open layout parts, the background, the
 * loading screen and the indicator, and logs the failed API name and details. It then opens the
 * local API error alert once IsLoadFinish(8) is true. The name and details are read from receive
 * parameters in Init, which runs on both start and resume and resets them first. HOME and the
 * alert callback do nothing, so the scene stays on the alert.
 */
using System;

namespace Torteza.ea
{
	public class SceneApiError : SceneEaBase
	{
		//! シーン内の動作モード
		private enum Modes
		{
			MODE_INIT,
			MODE_HOME,
			MODE_EXIT,
		}

		private Gui.LayoutManager lm;
		
		private Torteza.Scene.ProcessStateTransition<Modes> Processes;

		private string 			 apiName    = string.Empty;
		private string 			 apiDetails = string.Empty;
		
		public SceneApiError(){ }
		
		private void Init ()
		{
			lm = Gui.LayoutManager.GetInstance();
			apiName    = string.Empty;
			apiDetails = string.Empty;

			Processes = new Torteza.Scene.ProcessStateTransition<Modes>();
			
			//! 各動作状態の動作
			Processes.Add ( Modes.MODE_INIT,    ModeInitStart,    ModeInitProcess,    ModeInitEnd   );
			Processes.Add ( Modes.MODE_HOME,    ModeHomeStart,    ModeHomeProcess,    ModeHomeEnd   );
			
			Processes.Change(Modes.MODE_INIT);

			object arg = GetReceiveParam("apiName");
			if (arg != null) {
				// The configured domain is removed, so a value made of the domain plus
				// "/quest/list" is stored as "/quest/list".
				apiName = arg.ToString ().Replace (AppConfig.GetDomain (), string.Empty);
			}
			object details = GetReceiveParam("apiDetails");
			if (details != null) {
				apiDetails = details.ToString ();
			}
		}
		
		public override void OnStart() { Init(); }
		public override void OnResume(){ Init(); }
		public override void OnSuspend(){}
		public override void OnEnd()   {}
		
		public override void OnProcess()
		{
			Processes.Process();
		}

		public override void OnDraw()
		{
		}
		

		//-----------------
		// 状態遷移ごとの処理
		private void	ModeInitStart()
		{
			lm.ClosePartsAll("SceneApiError.ModeInitStart");
			lm.SetBgGUITexture(null);
			Loading.end();
			lm.CloseIndicator("SceneApiError.ModeInitProcess.2");
			Main.SendErrorLog ("ApiError : " + apiName + "\n Details :" + apiDetails, true);
		}
		
		private void	ModeInitProcess()
		{
			// Polled on every Process call. The alert opens and HOME is entered in the same call,
			// so the alert opens only once.
			if(lm.IsLoadFinish(8))
			{
				string url = Web.LocalUrl.GetLocalUrl(Web.LayoutUrl.PARTS_URL.API_ERROR);
				lm.OpenAlert( url , finishedAlertView );
				Processes.Change(Modes.MODE_HOME,0.0f);
			}
		}
		
		private void	ModeInitEnd()
		{
		}

		private void	ModeHomeStart()
		{
		}
		
		private void	ModeHomeProcess()
		{
		}
		
		private void	ModeHomeEnd()
		{
		}



		/// <summary>
		/// The alert's close callback does nothing, so closing the alert does not change the
		/// scene's state.
		/// </summary>
		private void finishedAlertView()
		{
		}
	}
}
