/*
 * Shows the maintenance page through a small state machine. Init closes any open layout; the first
 * frame moves from MODE_INIT to MODE_HOME. On entering MODE_HOME the maintenance layout opens in
 * slot 4, and leaving MODE_HOME closes layouts again. Start and resume both rebuild the machine
 * from MODE_INIT.
 */
using UnityEngine;
using System.Collections;
using Gui;
using Web;
using System.Collections.Generic;
using Torteza.Net;
using Torteza.Scene;

namespace Torteza.ea
{
	public class SceneMaintenance : SceneEaBase
	{
		private enum Modes
		{
			MODE_INIT,
			MODE_HOME,
			MODE_EXIT
		}
		
		ProcessStateTransition<Modes> Processes;
        
        LayoutManager lm = LayoutManager.GetInstance();

		public SceneMaintenance()
		{
			
		}

		private void Init()
		{
			Processes = new ProcessStateTransition<Modes>();
			Processes.Add( Modes.MODE_INIT,ModeInitStart,ModeInitProcess,ModeInitEnd );
			Processes.Add( Modes.MODE_HOME,ModeHomeStart,ModeHomeProcess,ModeHomeEnd );
			Processes.Add( Modes.MODE_EXIT, null, ModeExit, null );
			
			// モードは初期化から始める
			Processes.Change( Modes.MODE_INIT );

            // Runs after the mode is set, so layouts are closed before the first OnProcess opens
            // the maintenance page.
            lm.CloseLayout(null, "SceneMaintenance:Init", false);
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
			// モードによって処理を分ける
			Processes.Process();
		}

		public override void OnDraw()
		{
		}

		public override void OnSuspend()
		{
		}

		public override void OnEnd()
		{
		}
		
		
		/// <summary>
        /// 初期化
        /// </summary>
        private void ModeInitStart()
        {
        }

        private void ModeInitProcess()
        {
			// The switch happens on the first processed frame.
			Processes.Change( Modes.MODE_HOME );
        }

        private void ModeInitEnd()
        {
        }
        
        /// <summary>
        /// 開始・メインメニュー表示
        /// </summary>
        private void ModeHomeStart()
        {
        	//メンテナンスレイアウトを開く
            lm.OpenLayout(
                4,
                LayoutUrl.GetUrl( LayoutUrl.PARTS_URL.MAINTENANCE ),
                false,
                (IDictionary)null
            );
        }

        private void ModeHomeProcess()
        {
        }

        private void ModeHomeEnd()
        {
			// Closing here removes the maintenance page whenever MODE_HOME is left.
			lm.CloseLayout( null, "SceneMaintenance:ModeHomeEnd", false );
        }
        
        private void ModeExit()
        {
        }
	}
}
