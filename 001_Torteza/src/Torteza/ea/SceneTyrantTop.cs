/*
 * Runs a frame-driven state machine for a scene that requests the TYRANT_TOP API and shows either
 * a notice or the tyrant top layout. OnStart and OnResume rebuild the machine in MODE_INIT, and
 * OnProcess steps it once per call. The intercept mode keeps the raw response in NoticeJsonStr so
 * the notice mode can read it. A notice can send the flow back to the intercept mode, which
 * requests again. Otherwise the layout is loaded behind an indicator, and the home mode falls back
 * to loading whenever a new layout load starts.
 */
using System.Collections;
using UnityEngine;
using Torteza.Net;
using Torteza.Scene;
using Gui;
using Web;



using MiniJSON;

namespace Torteza.ea
{
	public class SceneTyrantTop : SceneEaBase
	{

		private enum Modes
		{
			MODE_INIT,
			MODE_INTERCEPT,
			MODE_NOTICE,
			MODE_LOADING,
			MODE_HOME,
			MODE_EXIT,
		};
		
		private LayoutManager lm = LayoutManager.GetInstance();
		private ProcessStateTransition<Modes> Processes;
		private ApiConnect con = new ApiConnect();
		/// <summary>
		/// Response JSON from the intercept mode, parsed again by ModeNoticeStart.
		/// </summary>
		private string NoticeJsonStr;
		/// <summary>
		/// Whether the notice mode currently holds an indicator open, so it is opened and closed
		/// only once per load.
		/// </summary>
		private bool isNoticeIndicator = false;
		/// <summary>
		/// Set when the notice opened an info view; the notice mode watches it to know when that
		/// view is dismissed.
		/// </summary>
		private bool openedInfoView = false;
		
		public SceneTyrantTop()
		{
			
		}
		
		private void Init()
		{
			
			// A new machine is built on every call, so resuming the scene restarts at MODE_INIT
			// and requests the API again.
			Processes = new ProcessStateTransition<Modes>();
			Processes.Add(Modes.MODE_INIT      , ModeInitStart      , ModeInitProcess      , ModeInitEnd      );
			Processes.Add(Modes.MODE_INTERCEPT , ModeInterceptStart , ModeInterceptProcess , ModeInterceptEnd );
			Processes.Add(Modes.MODE_NOTICE    , ModeNoticeStart    , ModeNoticeProcess    , ModeNoticeEnd    );
			Processes.Add(Modes.MODE_LOADING   , ModeLoadingStart   , ModeLoadingProcess   , ModeLoadingEnd   );
			Processes.Add(Modes.MODE_HOME      , ModeHomeStart      , ModeHomeProcess      , ModeHomeEnd      );
			// The exit mode has an empty process handler and no start or end handler, so it parks
			// the machine while the title scene change runs.
			Processes.Add(Modes.MODE_EXIT      , null               , ModeExit             , null               );
			Processes.Change(Modes.MODE_INIT     );
			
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
			lm.CloseLayout(null,"SceneTyrantTop:OnEnd",false);
		}
		//----------------
		
		void ModeInitStart()
		{
			lm.OpenIndicator();
		}
	
		void ModeInitProcess()
		{
			Processes.Change(Modes.MODE_INTERCEPT);
		}
	
		void ModeInitEnd()
		{
			
		}
		//----------------
		
		void ModeInterceptStart()
		{
			// Runs on every entry to this mode, including the returns from the notice mode.
			Resources.UnloadUnusedAssets();
			
			con.Init(ApiUrl.API_ID.TYRANT_TOP,true,true,false);
			con.Start();
		}
	
		void ModeInterceptProcess()
		{
			con.Process();
			if(con.IsDone)
			{
				if(con.State == ApiConnect.STATE_SUCCESS)
				{
					string resStr = con.ResponseJson;
					
	                IDictionary resD = (IDictionary)Json.Deserialize(resStr);
	                int resultCode = JsonAccessor.TryGetValueJ(resD,"resultCode",0);
					int intercept = JsonAccessor.TryGetValueJ(resD,"intercept",0);
					
	                // Any resultCode other than 1 sends the player back to the title scene.
	                if(resultCode == 1)
	                {
						if(intercept == 1)
	                	{
	                		// The notice mode does its own parsing of this string.
	                		NoticeJsonStr = resStr;
	                		Processes.Change(Modes.MODE_NOTICE);
	                	}
	                	else
	                	{
		                    // The layout is opened before the switch to MODE_LOADING, so the
		                    // loading mode waits for it to finish.
		                    lm.OpenLayout(1,LayoutUrl.GetUrl(LayoutUrl.PARTS_URL.TYRANT_TOP),false);
							
							Processes.Change(Modes.MODE_LOADING);
							
							CntlAudio audio = CntlAudio.GetInstance();
							audio.setBgmNo(CntlAudio.BGM_ID.TYRANT);
							audio.playBgm(true);
						}
	                }
	                else
	                {
	                    lm.ChangeSceneTitle();
	                    Processes.Change(Modes.MODE_EXIT);
	                }
				}
				else
				{
					// A failed connection also leads to the title scene.
					lm.ChangeSceneTitle();
				}
				
			}
			
		}
	
		void ModeInterceptEnd()
		{
			
		}
		//----------------
		
		//注目ダイアログ表示
		void ModeNoticeStart()
		{
			lm.CloseIndicator("SceneTyrantTop.ModeNoticeStart");
			
	        IDictionary jsonData = (IDictionary)Json.Deserialize(NoticeJsonStr);
			
			int layoutType = 0;
			string layoutName = null;
			// The check is a key lookup on the parsed response; layoutType stays 0 when
			// absent, which routes to the info view below.
			if(jsonData.Contains("layout"))
			{
				layoutName = jsonData["layout"].ToString();
				layoutType = lm.GetLayoutTypeForString(layoutName);
			}
			
			if(jsonData.Contains("url"))
			{
		        string targetUrl = jsonData["url"].ToString();
				string layoutPath = LayoutUrl.GetUrl(targetUrl);
				
				//1回目のレイアウトが決め打ちのタイラントTOP★のレイアウトならスルー
				if(layoutPath.CompareTo(LayoutUrl.GetUrl(LayoutUrl.PARTS_URL.TYRANT_TOP)) == 0 )
				{
			        // The loading mode opens its own indicator, so none is opened here.
			        lm.OpenLayout(layoutType,LayoutUrl.GetUrl(targetUrl),false);
					Processes.Change(Modes.MODE_LOADING);
				}
				else
				{
					
					isNoticeIndicator = true;
					lm.OpenIndicator();
					// A layoutType of 0, from a missing "layout" key or from the lookup, opens the
					// url in an info view instead.
					if(layoutType != 0)
	                {
	                    lm.OpenLayout(layoutType,LayoutUrl.GetUrl(targetUrl),false);//1回目のレイアウトロードが終わるまでインジケータ表示
	                }
	                else
	                {
	                    lm.OpenInfo(LayoutUrl.GetUrl(targetUrl));
						openedInfoView = true;
	                }
	            }
	        }
			else
			{
				// With no url nothing is shown, and the API is requested again.
				Processes.Change(Modes.MODE_INTERCEPT);//urlなければネットワーク２回繋ぐ
			}
			
			
			CntlAudio audio = CntlAudio.GetInstance();
			if(jsonData.Contains("sound"))
			{
				string soundName = jsonData["sound"].ToString();
				// "raid" picks the TEAM BGM and "tyrant" picks TYRANT; any other value, or no
				// "sound" key, picks MYPAGE.
				if( soundName.CompareTo("raid") == 0 )
				{
					audio.setBgmNo(CntlAudio.BGM_ID.TEAM);
				}
				else if( soundName.CompareTo("tyrant") == 0 )
				{
					audio.setBgmNo(CntlAudio.BGM_ID.TYRANT);
				}
				else
				{
					audio.setBgmNo(CntlAudio.BGM_ID.MYPAGE);
				}
			}
			else
			{
				audio.setBgmNo(CntlAudio.BGM_ID.MYPAGE);
			}
			audio.playBgm(true);
			
		}
	
		void ModeNoticeProcess()
		{
			// Each frame the indicator follows the load state. It closes once all loads finish and
			// reopens if a new load starts.
			if(isNoticeIndicator && lm.IsLoadFinishedAll())
			{
				lm.CloseIndicator("[SceneTyrantTop] ModeNoticeProcess");
				isNoticeIndicator = false;
			}
			if(!isNoticeIndicator && !lm.IsLoadFinishedAll())
			{
				lm.OpenIndicator();
				isNoticeIndicator = true;
			}
			
			// When the info view has been closed, the API is requested again, which may show
			// another notice or the top layout.
			if(openedInfoView && !lm.IsInfoVisibility())
			{
				openedInfoView = false;
				Processes.Change(Modes.MODE_INTERCEPT);
			}
				
			
		}
	
		void ModeNoticeEnd()
		{
			
		}
		//----------------

		//ローディング
		void ModeLoadingStart()
		{
			lm.OpenIndicator();
		}
	
		void ModeLoadingProcess()
		{
			// The end handler closes the indicator opened at start, so every exit from this mode
			// closes it.
			if(lm.IsLoadFinishedAll())
			{
				Processes.Change(Modes.MODE_HOME);
			}
		}
	
		void ModeLoadingEnd()
		{
			lm.CloseIndicator("SceneTyrantTop.ModeLoadingEnd");
			
		}
		//----------------

		//ホーム表示
		void ModeHomeStart()
		{
			// Going back to the previous scene is allowed only while in MODE_HOME, and ModeHomeEnd
			// turns it off.
			SetEnabledBackScene(true);
		}
	
		void ModeHomeProcess()
		{
			// A layout load started from the home view sends the flow back to loading, which shows
			// the indicator until it finishes.
			if(!lm.IsLoadFinishedAll())
			{
				Processes.Change(Modes.MODE_LOADING);
				return;
			}
		}
	
		void ModeHomeEnd()
		{
			SetEnabledBackScene(false);
		}
		//----------------

		//シーン破棄リクエスト
		void ModeExit()
		{
			
		}
		//----------------
	}
}
