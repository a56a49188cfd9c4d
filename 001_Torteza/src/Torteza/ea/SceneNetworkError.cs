using Gui;
using Torteza.Scene;

namespace Torteza.ea
{
	/// <summary>
	/// Shown when the server cannot be reached (a download or a request that failed): closes every
	/// part, logs the URL, then shows the network error alert, whose link goes to my page (to the
	/// title in the tutorial).
	/// </summary>
	public class SceneNetworkError : SceneEaBase
	{
		//! シーン内の動作モード
		private enum Modes
		{
			MODE_INIT,
			MODE_HOME,
		}

		private LayoutManager lm;

		private ProcessStateTransition<Modes> Processes;

		/// <summary>
		/// 通信先のURL（ドメインは除く）
		/// </summary>
		private string url = string.Empty;

		/// <summary>
		/// エラー詳細
		/// </summary>
		private string details = string.Empty;

		public SceneNetworkError(){ }

		/// <summary>
		/// Runs on both start and resume, so the received params are read again each time.
		/// </summary>
		private void Init()
		{
			lm = LayoutManager.GetInstance();

			url = string.Empty;
			details = string.Empty;
			object urlObj = GetReceiveParam("url");
			if (urlObj != null)
			{
				// The domain is removed to leave only the path.
				url = urlObj.ToString().Replace(AppConfig.GetDomain(), string.Empty);
			}
			object detailsObj = GetReceiveParam("details");
			if (detailsObj != null)
			{
				details = detailsObj.ToString();
			}

			Processes = new ProcessStateTransition<Modes>();
			Processes.Add(Modes.MODE_INIT, ModeInitStart, ModeInitProcess);
			Processes.Add(Modes.MODE_HOME, ModeHomeProcess);
			Processes.Change(Modes.MODE_INIT);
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
		private void ModeInitStart()
		{
			lm.ClosePartsAll("SceneNetworkError.ModeInitStart");
			lm.SetBgGUITexture(null);
			Loading.end();
			lm.CloseIndicator("SceneNetworkError.ModeInitStart");
			Main.SendErrorLog("NetworkError : " + url + "\n Details :" + details, true);
		}

		private void ModeInitProcess()
		{
			// The alert opens once the alert view has finished loading; the scene then waits in
			// HOME for the alert's link.
			if (lm.IsLoadFinish(8))
			{
				OpenErrorCommonWindow();
				Processes.Change(Modes.MODE_HOME);
			}
		}

		private void ModeHomeProcess()
		{
		}
	}
}
