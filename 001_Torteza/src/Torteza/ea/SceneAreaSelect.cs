/*
 * An area selection scene. INIT calls the quest area intercept API, then either plays an intercept
 * through ExecuteIntercept or goes straight to LOADING. LOADING opens the area layout, an optional
 * submain page and the my-page BGM. Once all layouts have loaded, AreaSelectBehaviour starts and
 * the scene idles in HOME; OnEnd and OnCloseLayout end that behaviour. A failed call or a
 * resultCode other than 1 opens the API error alert.
 */
using Torteza.Net;
using Torteza.Scene;

namespace Torteza.ea
{
	public class SceneAreaSelect : SceneEaBase
	{
		private enum Modes
		{
			MODE_INIT,
			MODE_INTERCEPT,
			MODE_LOADING,
			MODE_HOME,
			MODE_ERROR,
			MODE_EXIT,
		}
		
		/// <summary>
		/// Static, so other code can request a submain page before this scene loads. It is cleared
		/// after LOADING opens the page and again in OnEnd.
		/// </summary>
		private static string subMainUrl = null;
		public static void SetSubMainUrl(string url)
		{
			subMainUrl = url;
		}
		
		private Gui.LayoutManager lm = Gui.LayoutManager.GetInstance();
		
		private ApiConnect api;
		/// <summary>
		/// Holds the full response JSON, kept only to pass to ExecuteIntercept.
		/// </summary>
		private JSONObject interceptData;
		
		private ProcessStateTransition<Modes> Processes;
		
		public SceneAreaSelect(){ }
		
		private void Init ()
		{
			Processes = new ProcessStateTransition<Modes>();
			
			// A null handler means the state does nothing in that phase. ERROR and EXIT have only
			// a start handler.
			Processes.Add ( Modes.MODE_INIT,		ModeInitStart, 		ModeInitProcess, 		null	);
			Processes.Add ( Modes.MODE_INTERCEPT,	ModeInterceptStart, ModeInterceptProcess, 	null	);
			Processes.Add ( Modes.MODE_LOADING,		ModeLoadingStart, 	ModeLoadingProcess, 	null	);
			Processes.Add ( Modes.MODE_HOME,		ModeHomeStart, 		ModeHomeProcess, 		ModeHomeEnd	);
			Processes.Add ( Modes.MODE_ERROR,		ModeErrorStart, 	null, 					null	);
			Processes.Add ( Modes.MODE_EXIT,		ModeExitStart, 		null, 					null	);
			
			Processes.Change(Modes.MODE_INIT);
		}
		
		private void Delete ()
		{
			subMainUrl = null;
		}
		
		public override void OnStart()
		{
			Init();
		}
		
		public override void OnResume()
		{
			Init();
		}
		
		public override void OnProcess()
		{
			Processes.Process ();
		}
		
		public override void OnDraw()
		{}
		
		public override void OnSuspend()
		{}
		
		public override void OnEnd()
		{
			Delete ();
			AreaSelectBehaviour.End ();
		}
		
		public override void OnCloseLayout()
		{
			AreaSelectBehaviour.End();
		}
		
		
		private void ModeInitStart ()
		{
			api = new ApiConnect();
			api.Init(Web.ApiUrl.API_ID.QUEST_AREA_INTERCEPT_API, true, true, false);
			api.Start();
			
			lm.OpenIndicator();
		}
		
		private void ModeInitProcess ()
		{
			// Polled on every Process call until IsDone; the code after that runs once, on
			// completion.
			api.Process();
			if (!api.IsDone) return;
			
			// STATE_SUCCESS means a usable response; any other state goes to the error alert.
			if (api.State == ApiConnect.STATE_SUCCESS)
			{
				string        responceString = api.ResponseJson;
				JSONObject    json           = new JSONObject(responceString);
				JSONObjectWrapper wrapper        = new JSONObjectWrapper(json);
				
				int resultCode = wrapper.GetInt("resultCode");
				// A missing intercept field defaults to 0, which is read as "no intercept".
				int intercept  = wrapper.GetInt("intercept", 0);
				
				if (resultCode == 1)
				{
					// レベルアップによる全画面オープンの際は最初にレベルアップ演出を再生する
					if (intercept == 1) {
						// resultCode 1 with intercept 1 plays the intercept. resultCode 1 with any
						// other intercept value goes straight to loading.
						interceptData = json;
						Processes.Change(Modes.MODE_INTERCEPT);
					}
					else {
						Processes.Change(Modes.MODE_LOADING);
					}
				}
				else
				{
					Processes.Change(Modes.MODE_ERROR);
				}
			}
			else
			{
				Processes.Change(Modes.MODE_ERROR);
			}
		}
		
		private void ModeInterceptStart ()
		{
			var result = ExecuteIntercept(interceptData);
			switch (result) {
			case Torteza.ea.SceneEaBase.InterceptResult.None:
				// None restarts INIT, which calls the intercept API again.
				Processes.Change(Modes.MODE_INIT);
				break;
				
			case Torteza.ea.SceneEaBase.InterceptResult.Continue:
			case Torteza.ea.SceneEaBase.InterceptResult.OpenInfo:
				Processes.Change(Modes.MODE_LOADING);
				break;
				
			case Torteza.ea.SceneEaBase.InterceptResult.ExitScene:
				Processes.Change(Modes.MODE_EXIT);
				break;
			// Any other result is handled like Continue.
			default:
				Processes.Change(Modes.MODE_LOADING);
				break;
			}
		}
		
		private void ModeInterceptProcess ()
		{
		}
		
		private void ModeLoadingStart ()
		{
			lm.OpenLayout(30);
			// Used once: the URL is cleared after opening, so reopening this scene will not show
			// the page again unless it is set anew.
			if (!(string.IsNullOrEmpty (subMainUrl))) {
				lm.OpenSubmain (Web.LayoutUrl.GetUrl (subMainUrl), 200);
				subMainUrl = null;
			}
			CntlAudio.GetInstance().setBgmNo (CntlAudio.BGM_ID.MYPAGE );
			CntlAudio.GetInstance().playBgm(true);
		}
		
		private void ModeLoadingProcess ()
		{
			if (lm.IsLoadFinishedAll())
			{
				// Begin receives this scene and is paired with End in OnEnd and OnCloseLayout.
				AreaSelectBehaviour.Begin(this);
				Processes.Change(Modes.MODE_HOME);
			}
		}
		
		private void ModeHomeStart ()
		{}
		
		private void ModeHomeProcess ()
		{}
		
		private void ModeHomeEnd ()
		{}
		
		private void ModeErrorStart()
		{
			lm.OpenAlert(Web.LayoutUrl.GetUrl(Web.LayoutUrl.PARTS_URL.API_ERROR), null);
			// Releases the close lock and the footer lock while the error alert is shown.
			lm.IsCloseLock = false;
			lm.FooterTouchUnLock();
		}
		
		private void ModeExitStart()
		{}
	}
}
