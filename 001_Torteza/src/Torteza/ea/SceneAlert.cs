/*
 * An alert scene driven by a ProcessStateTransition. INIT opens the main page layout, LOADING
 * shows an indicator until every layout has loaded, and HOME allows going back to the previous
 * scene. HOME drops back to LOADING whenever a layout is still loading, and leaving HOME disables
 * going back. Start and resume both rebuild the state machine from INIT.
 */
namespace Torteza.ea
{
	public class SceneAlert : SceneEaBase
	{
		//! シーン内の動作モード
		private enum Modes
		{
			MODE_INIT,
			MODE_LOADING,
			MODE_HOME,
			MODE_EXIT,
		}
		
		private Torteza.Scene.ProcessStateTransition<Modes> Processes;

		
		/// <summary>
		/// Fetched once, when the scene object is constructed.
		/// </summary>
		private Gui.LayoutManager lm = Gui.LayoutManager.GetInstance();
		
		public SceneAlert(){ }
		
		private void Init ()
		{
			Processes = new Torteza.Scene.ProcessStateTransition<Modes>();
			
			//! 各動作状態の動作
			Processes.Add ( Modes.MODE_INIT,    ModeInitStart,    ModeInitProcess,    ModeInitEnd   );
			Processes.Add ( Modes.MODE_LOADING, ModeLoadingStart, ModeLoadingProcess, ModeLoadingEnd   );
			Processes.Add ( Modes.MODE_HOME,    ModeHomeStart,    ModeHomeProcess,    ModeHomeEnd   );
			Processes.Add ( Modes.MODE_EXIT,    ModeExit   );
			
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
		private void	ModeInitStart()
		{
			// A DIRECT page id means the URL comes from mainPageUrl itself rather than being
			// resolved from the id.
			if(lm.mainPageUrlID == Web.LayoutUrl.PARTS_URL.DIRECT)
			{
				lm.OpenLayout(4, Web.LayoutUrl.GetUrl(lm.mainPageUrl), false);
			}
			else
			{
				lm.OpenLayout(4, Web.LayoutUrl.GetUrl(lm.mainPageUrlID), false);
			}
		}
		
		private void	ModeInitProcess()
		{
			// INIT lasts a single Process call; the layout it requested is then waited on in
			// LOADING.
			Processes.Change(Modes.MODE_LOADING,0.0f);
		}
		
		private void	ModeInitEnd()
		{
		}
		
		private void	ModeLoadingStart()
		{
    		lm.OpenIndicator();
		}
		
		private void  ModeLoadingProcess()
		{
			if (lm.IsLoadFinishedAll()) {
				Processes.Change(Modes.MODE_HOME,0.0f);
			}
		}
		
		private void	ModeLoadingEnd()
		{
			// The indicator closes every time LOADING is left, including re-entries from HOME.
			lm.CloseIndicator("SceneAlert.ModeLoadingEnd");
		}

		private void	ModeHomeStart()
		{
			// Going back is allowed only while in HOME; ModeHomeEnd turns it off again.
			SetEnabledBackScene(true);
		}
		
		private void	ModeHomeProcess()
		{
			if (!lm.IsLoadFinishedAll()) {
				Processes.Change(Modes.MODE_LOADING,0.0f);
			}
		}
		
		private void	ModeHomeEnd()
		{
			SetEnabledBackScene(false);
		}

		private void	ModeExit()
		{
		}
	}
}
