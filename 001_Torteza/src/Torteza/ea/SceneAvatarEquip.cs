/*
 * Runs the avatar equipment screen as a mode-by-mode state machine that advances one step per
 * OnProcess call. It first asks the avatar API for equipment setup data. If the reply carries an
 * "intercept" field, it shows a notice: an app page, a layout, or an info URL. Otherwise it goes
 * straight to loading the equip atlas. It then instantiates the preview prefab and waits until the
 * preview ends or fails. After a fade-out it destroys the preview and changes scene according to
 * the preview's exit choice. The layout manager, API, fade script and `infoUrl` are shared across
 * the modes.
 */
using UnityEngine;
using Torteza.Scene;

namespace Torteza.ea
{
	public class SceneAvatarEquip : SceneEaBase
	{
		enum Modes
		{
			Init=0,
			Notice,
			DownloadAtlas,
			PlayingPreview,
			FadeOut,
			Exit,
			End
		}
		
		/// <summary>
		/// Read on every Init. It sets the API debug mode and is passed to the preview and the
		/// parts-box scene; when true, Init also resets the avatar equip time.
		/// </summary>
		public static bool IsDebugApi = false;
		
		
		
		ProcessStateTransition<Modes> processes = null;
		EaNGUIManager.AtlasLoader	  atlasLoader = null;
		AvatarEquipPreview		  	  previewComponent = null;
		AvatarEquipPreview.Exit		  previewExit;
		/// <summary>
		/// Saved only in OnStart and restored in OnEnd, so a resume does not overwrite the mask
		/// captured at scene start.
		/// </summary>
		int							  backupMainCameraCullingMask;
		
		/// <summary>
		/// Stays empty unless the notice reply has a "url" but no layout to open. In that case the
		/// URL is kept here and handed to the preview.
		/// </summary>
		string  					  infoUrl = string.Empty;
		
		Gui.LayoutManager 			  lm;
		AvatarApi					  api;
		EaNGUIFade					  fadeScript;
		/// <summary>
		/// True while the notice mode has the indicator open, so ModeNoticeProcess opens and closes
		/// it in pairs.
		/// </summary>
		bool						  isNoticeIndicator;
		bool						  isOpenedInfoView;
		
		public override  void OnStart()
		{
			Init();
			
			// 背景を表示されると困るので消しておく
			backupMainCameraCullingMask = Camera.main.cullingMask;
			// A culling mask of 0 makes the main camera render no layers.
			Camera.main.cullingMask = 0;
			
			EaAvatarPartsIconBase.StartParams( AvatarInfo.Param.Def );
		}
		
		public override void OnResume()
		{
			Init();
		}
		
		public override void OnSuspend()
		{
		}
		
		/// <summary>
		/// Every resource is null-checked because the scene can end before the mode that creates it
		/// has run.
		/// </summary>
		public override void OnEnd()
		{
			Camera.main.cullingMask = backupMainCameraCullingMask;
			
			EaAvatarPartsIconBase.StopParams();
			
			if( previewComponent != null )
			{
				previewComponent.Destroy();
				previewComponent = null;
			}
			
			if( fadeScript != null )
			{
				fadeScript.Destroy();
				fadeScript = null;
			}
			
			if( atlasLoader != null )
			{
				atlasLoader.Release();
				atlasLoader = null;
			}
		}
		
		public override void OnDraw()
		{
		}
		
		public override void OnProcess()
		{
			processes.Process();
			// Runs after the state step on every frame, between StartParams in OnStart and
			// StopParams in OnEnd.
			EaAvatarPartsIconBase.UpdateParams();
		}
		
		/// <summary>
		/// Called from both OnStart and OnResume. The fade object is created only once and is
		/// reused on resume, but the state machine is rebuilt each time, so a resume restarts at
		/// Init and asks the server again.
		/// </summary>
		void Init()
		{
			lm = Gui.LayoutManager.GetInstance();
			api = AvatarApi.GetInstance();
			api.SetDebugMode( IsDebugApi);

			if( IsDebugApi  )
			{
				GameSetting.ResetAvatarEquipTime();
			}
			
			if( fadeScript == null )
			{
				GameObject fadeObj = EaNGUIManager.Create("NGUIFade");
				fadeScript = fadeObj.GetComponent<EaNGUIFade>();
				fadeScript.FadeOutNow();
			}
			
			processes = new ProcessStateTransition<Modes>();
			
			processes.Add( Modes.Init, ModeStartInit, ModeProcessInit);
			processes.Add( Modes.Notice, ModeNoticeStart, ModeNoticeProcess, ModeNoticeEnd);
			processes.Add( Modes.DownloadAtlas, ModeDownloadAtlasStart, ModeDownloadAtlasProcess);
			processes.Add( Modes.PlayingPreview, ModeStartPlayingPreview, ModeProcessPlayingPreview);
			processes.Add( Modes.FadeOut, ModeFadeOutStart, ModeFadeOutProcess);
			processes.Add( Modes.Exit, ModeExitStart, ModeExitProcess);
			processes.Add( Modes.End, ModeEndProcess);
			
			processes.Change( Modes.Init);
		}
		
		
		#region 初期化

		void ModeStartInit()
		{
			lm.OpenIndicator();
			
			api.RequestEquipmentInit();
		}
		
		void ModeProcessInit()
		{
			if( api.IsDone() )
			{
				lm.CloseIndicator();
				
				JSONObject resultJson = api.GetJsonObject();
				
				// Only the presence of "intercept" is tested; its value is not read here.
				if( resultJson.HasField("intercept") )
				{
					processes.Change( Modes.Notice);
				}
				else
				{
					processes.Change( Modes.DownloadAtlas );
				}
			}
		}
		
		#endregion
		
		#region お知らせ
		
		void ModeNoticeStart()
		{
			lm.CloseIndicator("ModeNoticeStart");
			
			JSONObjectWrapper wrapper = new JSONObjectWrapper(api.GetJsonObject());
			if( wrapper != null )
			{
				if( wrapper.ContainsKey("page") )
				{
					string pageName = wrapper.GetString("page");
					if( string.IsNullOrEmpty(pageName) == false )
					{
						string url = string.Format("appcommand://page={0}", pageName);
						Gui.AppCommand cmd = new Gui.AppCommand( url);
						cmd.Execute();
						
						processes.Change( Modes.End);
					}
					else
					{
						processes.Change( Modes.Init);
					}
				}
				else
				{
					// If there is no "layout" key, nextMode stays 0.
					int nextMode = 0;
					if( wrapper.ContainsKey("layout") )
					{
						nextMode = lm.GetLayoutTypeForString( wrapper.GetString("layout") );
					}
					
					if( wrapper.ContainsKey("url") )
					{
						isNoticeIndicator = true;
						lm.OpenIndicator();
						
						string infoUrlPath = wrapper.GetString("url");
						
						// When a layout is given, the notice stays open in this mode and
						// ModeNoticeProcess waits for it to close. The WEBMAIN layout instead
						// changes the whole scene.
						if( nextMode != (int)Web.LayoutUrl.LAYOUT.NONE)
						{
							if(nextMode == (int)Web.LayoutUrl.LAYOUT.WEBMAIN )
							{
								lm.ChangeSceneWebmain( Web.LayoutUrl.GetUrl(infoUrlPath) );
							}
							else
							{
								lm.OpenLayout(nextMode, Web.LayoutUrl.GetUrl(infoUrlPath), false, null);
							}
						}
						else
						{
							this.infoUrl = Web.LayoutUrl.GetUrl( infoUrlPath );
							processes.Change( Modes.DownloadAtlas);
						}
					}
					else
					{
						// With neither "page" nor "url", the scene goes back to Init, which sends
						// the request again.
						processes.Change( Modes.Init);
					}
				}
			}
		}
		
		void ModeNoticeProcess()
		{
			Gui.LayoutManager lm = Gui.LayoutManager.GetInstance();
			// Each frame keeps the indicator matched to the layout manager's loading state. Unused
			// assets are unloaded once loading finishes.
			if( isNoticeIndicator && lm.IsLoadFinishedAll() )
			{
				lm.CloseIndicator("ModeNoticeProcess");
				isNoticeIndicator = false;
				Resources.UnloadUnusedAssets();
			}
			
			if( isNoticeIndicator == false && lm.IsLoadFinishedAll() == false)
			{
				lm.OpenIndicator();
				isNoticeIndicator = true;
			}
			
			// isOpenedInfoView is set once the info view shows, and cleared when it closes.
			if( isOpenedInfoView == false && lm.IsInfoVisibility() )
			{
				isOpenedInfoView = true;
			}
			
			// Restarting only on the open-to-closed edge keeps a view that has not appeared yet
			// from ending the notice at once.
			if( isOpenedInfoView == true && lm.IsInfoVisibility() == false )
			{
				isOpenedInfoView = false;
				processes.Change( Modes.Init);
			}
			
		}
		
		void ModeNoticeEnd()
		{
		}
		
		#endregion
		
		#region アトラス読み込み

		void ModeDownloadAtlasStart()
		{
			// The loader is kept in a field so OnEnd can release it.
			atlasLoader = EaNGUIManager.LoadAtlas( "avatar/equip/AvatarEquip", "avatar-equip");
		}
		
		void ModeDownloadAtlasProcess()
		{
			// IsDone is checked before IsError. On error the scene moves to the API error scene,
			// and this mode keeps polling until that happens.
			if( atlasLoader.IsDone() )
			{
				processes.Change(Modes.PlayingPreview);
			}
			else if( atlasLoader.IsError() )
			{
				lm.ChangeSceneApiError(string.Empty, string.Empty);
			}
		}
		#endregion
		
		#region プレビュー
		
		void ModeStartPlayingPreview()
		{
			CntlAudio.GetInstance().setBgmNo(CntlAudio.BGM_ID.MYPAGE);
			CntlAudio.GetInstance().playBgm(true);

			// The preview is configured before it is parented under the default NGUI attach
			// transform at zero position and unit scale.
			GameObject obj = GameObject.Instantiate( Resources.Load("prefabs/avatar/equip/AvatarEquipMain") ) as GameObject;
			
			previewComponent = obj.GetComponent<AvatarEquipPreview>();
			previewComponent.SetFadeScript(fadeScript);
			previewComponent.SetUsedLoadingFullView(true);
			previewComponent.SetDebugApi(IsDebugApi);
			previewComponent.SetInfoUrl( infoUrl );
			
			obj.transform.parent = WLNGUITools.GetDefaultAttachTransform();
			obj.transform.localPosition = Vector3.zero;
			obj.transform.localScale = Vector3.one;
		}
		
		void ModeProcessPlayingPreview()
		{
			// Both a normal end and an error leave through the same fade-out. The exit choice is
			// read only after the fade.
			if( previewComponent.IsEndView() || previewComponent.IsError() )
			{
				processes.Change( Modes.FadeOut);
			}
			
		}
		
		#endregion
		
		#region 遷移
		
		void ModeFadeOutStart()
		{
			fadeScript.PlayFadeOut( true, 1.0f);
		}
		
		void ModeFadeOutProcess()
		{
			if( fadeScript.IsPlaying() == false )
			{
				// The exit must be read before Destroy, because the reference is cleared right
				// after.
				previewExit = previewComponent.GetExit();
				
				previewComponent.Destroy();
				previewComponent = null;
				
				processes.Change( Modes.Exit);
			}
		}
				
		void ModeExitStart()
		{
			Gui.LayoutManager lm = Gui.LayoutManager.GetInstance();
			
			
			// Any exit value other than the three listed sends the player to the title scene.
			switch( previewExit )
			{
			case AvatarEquipPreview.Exit.PreviewServer:
				string webUrl = Web.LayoutUrl.GetUrl( "debug_avatar");
				lm.ChangeSceneWebmain( webUrl );
				break;
				
			case AvatarEquipPreview.Exit.Home:
				lm.ChangeSceneMypage();
				break;
				
			case AvatarEquipPreview.Exit.PartsBox:
				lm.SetBgGUITextureActive(false);
				lm.ChangeSceneAvatarPartsBox(IsDebugApi);
				break;
				
			default:
				SceneManager.Change( "SceneTitle", TransitionEffectTypes.TYPE_FADEOUT, TransitionEffectTypes.TYPE_FADEIN );
				break;
			
			}
		}
		
		/// <summary>
		/// Exit and End do no per-frame work, so the scene idles until the scene change takes over.
		/// </summary>
		void ModeExitProcess()
		{
		}
		
		void ModeEndProcess()
		{
		}
		
		#endregion
	}
}
