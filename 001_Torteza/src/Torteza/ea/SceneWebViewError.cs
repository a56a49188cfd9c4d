/*
 * Shows an error alert after a web view failure. It reads the received error text, removing the
 * app domain and the word WebView. The scene then closes all layout parts, clears the background
 * and loading display, and changes to home mode, which opens the local web-view-error alert.
 */
using UnityEngine;
using Gui;
using Torteza.Scene;
using Web;

namespace Torteza.ea
{
	public class SceneWebViewError : SceneEaBase
	{
		private LayoutManager lm;
		private string error = string.Empty;

		enum Modes
		{
			MODE_INIT,
			MODE_HOME,
			MODE_EXIT,
		}
		private ProcessStateTransition<Modes> Processes;

		private void Init ()
		{
			lm = LayoutManager.GetInstance ();
			error = string.Empty;

			Processes = new ProcessStateTransition<Modes> ();
			Processes.Add (Modes.MODE_INIT, ModeInitStart, ModeInitProcess, ModeInitEnd);
			Processes.Add (Modes.MODE_HOME, ModeHomeStart, ModeHomeProcess, ModeHomeEnd);

			Processes.Change (Modes.MODE_INIT);

			// Without an error parameter, the field keeps the empty string set just above.
			object errObj = GetReceiveParam ("error");
			if (errObj != null) {
				error = errObj.ToString().Replace(AppConfig.GetDomain(), string.Empty);
				error = error.Replace("WebView", string.Empty);
			}
		}

		public override void OnStart ()
		{
			Init ();
		}

		public override void OnResume ()
		{
			Init ();
		}

		public override void OnSuspend ()
		{
		}

		public override void OnEnd ()
		{
		}

		public override void OnProcess ()
		{
			Processes.Process ();
		}

		public override void OnDraw ()
		{
		}

		void ModeInitStart ()
		{
			LayoutManager.GetInstance ().ClosePartsAll("SceneWebViewError.ModeInitStart");
			LayoutManager.GetInstance ().SetBgGUITexture (null);
			Loading.end();

			lm.CloseIndicator("SceneWebViewError.ModeInitProcess.2");
			// Change receives 0.5 as a second argument, and ModeHomeStart then opens the alert.
			Processes.Change (Modes.MODE_HOME, 0.5);
		}

		void ModeInitProcess ()
		{
		}

		void ModeInitEnd ()
		{
		}

		void ModeHomeStart ()
		{
			{
				string uri = Web.LocalUrl.GetLocalUrl (LayoutUrl.PARTS_URL.WEBVIEW_ERROR);
				lm.OpenAlert (uri, finishedAlertView, null);
			}
		}

		void ModeHomeProcess ()
		{
		}

		void ModeHomeEnd ()
		{
		}

		/// <summary>
		/// The callback passed to OpenAlert does nothing, so dismissing the alert leaves the scene
		/// in home mode.
		/// </summary>
		private void finishedAlertView ()
		{
		}
	}
}
