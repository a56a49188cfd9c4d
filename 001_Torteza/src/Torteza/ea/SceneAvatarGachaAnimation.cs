/*
 * Plays an avatar gacha result as a state machine. It opens the gacha layout, BGM and loading
 * window, loads the UI atlas and waits for the layout. It then sends a gacha-start request for the
 * received `gachaId`. On success it loads both a male and a female base avatar, plus one parts
 * instance per sex for each "partsN" entry in the reply, before building the animation controller
 * and UI. After the intro and remaining animations finish, the avatar for `ViewSex` is shown
 * wearing part 0. UI callbacks can switch the shown part, flip the sex, or replay from the start.
 * The footer and close locks set during loading are released on completion, on error and in
 * Delete.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Gui;

namespace Torteza.ea
{
	public class SceneAvatarGachaAnimation : SceneEaBase
	{
		enum Modes
		{
			MODE_INIT = 0,
			MODE_ATLAS_LOADING,
			MODE_OPEN_LAYOUT,
			MODE_REQUEST_API,
			MODE_LOAD_BASE_AVATAR,
			MODE_LOAD_PARTS,
			MODE_WAIT_IN_ANIMATION,
			MODE_HOME,
			MODE_WAIT_END,
			MODE_ERROR,
			MODE_EXIT,
		} ;
		
		public static bool IsDebugApi = false;
		/// <summary>
		/// Selects both the avatar object and the parts list in use. GetCurrentAvatarObject indexes
		/// `avatarObjList` with `(int)ViewSex - 1`, so the code needs Male to cast to 1 and Female
		/// to 2 to match the load order.
		/// </summary>
		public static CharInfo.Sexs ViewSex = CharInfo.Sexs.Male;
		
		
		LayoutManager lm;
		string		  gachaId;
		AvatarApi	  api;
				
		EaAvatarGachaMainUI			animUI;
		EaAvatarGachaAnimationController	animCtrl;
		EaAvatarEquipLoadingWindow  loadingWindow;
		
		/// <summary>
		/// Filled in load order, male first and then female, which is the order
		/// GetCurrentAvatarObject relies on.
		/// </summary>
		List<AvatarObject>					avatarObjList = new List<AvatarObject>();
		/// <summary>
		/// Each sex gets its own list, built in pairs from the same JSON entries, so both lists
		/// have the same length and order.
		/// </summary>
		Dictionary<CharInfo.Sexs, List<AvatarParts>>	avatarPartsDic = new Dictionary<CharInfo.Sexs, List<AvatarParts>>();
		JSONObjectWrapper					apiJson;
		/// <summary>
		/// A reused buffer: GetCurrentPartsInfoList clears and refills it, so every caller holds
		/// the same list instance, and its contents change on the next call.
		/// </summary>
		List<AvatarInfo.PartsInfo>			workPartsInfoList = new List<AvatarInfo.PartsInfo>();
		/// <summary>
		/// The part currently attached to the visible avatar, or null if none is attached.
		/// </summary>
		AvatarParts							currentParts;
		
		
        // アトラスロード
        EaNGUIManager.AtlasLoader uiAtlasLoader;

        Scene.ProcessStateTransition<Modes> Processes;
		public override void OnStart()
		{
			Init();
		}
		
		public override void OnResume()
		{
			// A resume keeps the running mode, unless the state machine was never built.
			if( Processes == null )
			{
				Init();
			}
		}
		
		public override void OnSuspend()
		{
		}
		
		public override void OnEnd()
		{
			Delete();
		}
		
		public override void OnProcess()
		{
			Processes.Process();
		}
		
		public override void OnDraw()
		{
		}

		
		#region 初期化
        void Init()
		{
			lm = Gui.LayoutManager.GetInstance();
			AvatarInfo myselfInfo = GameVariables.GetMyselfAvatarInfo();
			if( myselfInfo != null )
			{
				ViewSex = myselfInfo.GetSex();
			}
			else
			{
				ViewSex	= CharInfo.Sexs.Male;
			}
			
			// Defaults to the string "0" when the scene was opened without a "gachaId" parameter.
			gachaId = "0";
			if( HasReceiveParam("gachaId"))
			{
				gachaId = GetReceiveParam("gachaId").ToString();
			}
			
			Processes = new Scene.ProcessStateTransition<Modes>();
			Processes.Add( Modes.MODE_INIT, ModeInitStart, ModeInitProcess, ModeInitEnd);
			Processes.Add( Modes.MODE_ATLAS_LOADING, ModeAtlasStart, ModeAtlasProcess);
            Processes.Add( Modes.MODE_OPEN_LAYOUT, ModeOpenLayoutProcess);
			Processes.Add( Modes.MODE_REQUEST_API, ModeRequestApiStart, ModeRequestApiProcess, ModeRequestApiEnd);
			Processes.Add( Modes.MODE_LOAD_BASE_AVATAR, ModeLoadBaseAvatarStart, ModeLoadBaseAvatarProcess);
			Processes.Add( Modes.MODE_LOAD_PARTS, ModeLoadPartsStart, ModeLoadPartsProcess, ModeLoadWeaponsEnd);
			Processes.Add( Modes.MODE_WAIT_IN_ANIMATION, ModeWaitInAnimationStart, ModeWaitInAnimationProcess);
			Processes.Add( Modes.MODE_HOME, ModeHomeStart, ModeHomeProcess, ModeHomeEnd);
			Processes.Add( Modes.MODE_WAIT_END, ModeWaitEndProcess);
			// The error mode has only a start handler, so the scene stays on the alert once it is
			// reached.
			Processes.Add( Modes.MODE_ERROR, ModeErrorStart, null, null);
			
			Processes.Change( Modes.MODE_INIT);
		}
		
		/// <summary>
		/// Clears the footer and close locks, stops the BGM and releases the atlas.
		/// UnloadUnusedAssets runs last so the objects destroyed just before can be freed.
		/// </summary>
		void Delete()
		{
			DestroyAvatarObject();
			DestroyUI();
			DestroyAnimationObject();
			
			lm.FooterTouchUnLock();
			lm.IsCloseLock = false;
			
			CntlAudio.GetInstance().stopBgm();

            if (uiAtlasLoader != null)
            {
                uiAtlasLoader.Release();
                uiAtlasLoader = null;
            }
            Resources.UnloadUnusedAssets();
		}
        #endregion
		
		#region 初期化
		void ModeInitStart()
		{
			lm.ClosePartsAll("SceneAvatarGachaAnimation.ModeInitStart");
			lm.SetBgGUITexture(null);
			lm.OpenLayout(30);
			// The close lock stays on until the home mode finishes or an error is shown.
			lm.IsCloseLock = true;
			
			CntlAudio.GetInstance().setBgmNo(CntlAudio.BGM_ID.GACHA);
			CntlAudio.GetInstance().playBgm(true);
			
			
			GameObject obj = PrefabTools.Instantiate("avatar/gacha/AvatarGachaLoadingWindow"
                , WLNGUITools.GetDefaultAttachTransform()
			);
			loadingWindow = obj.GetComponent<EaAvatarEquipLoadingWindow>();
			loadingWindow.Open("");
			
            // Init moves on by itself from its start handler, so its process and end handlers do
            // nothing.
            Processes.Change(Modes.MODE_ATLAS_LOADING);
		}

        // アトラスロード
        void ModeAtlasStart()
        {
            uiAtlasLoader = EaNGUIManager.LoadAtlas("avatar/gacha/AvatarGacha", "avatar-gacha");
        }

        // アトラスロード
        void ModeAtlasProcess()
        {
            // Only completion is checked here; the mode keeps waiting until the atlas reports
            // done.
            if (uiAtlasLoader.IsDone())
            {
                Processes.Change(Modes.MODE_OPEN_LAYOUT);
            }
        }

        void ModeOpenLayoutProcess()
        {
			// The footer is locked and the request is sent only after every pending layout load
			// has finished.
			if( lm.IsLoadFinishedAll() == true )
			{
				lm.FooterTouchLock();

				Processes.Change( Modes.MODE_REQUEST_API);
			}
        }
		
		void ModeInitProcess()
		{
		}
		
		void ModeInitEnd()
		{
		}
		#endregion
		
		#region API通信
		void ModeRequestApiStart()
		{
			api = AvatarApi.GetInstance();
			api.SetDebugMode( IsDebugApi);
			api.RequestGachaStart(gachaId);
		}
		
		void ModeRequestApiProcess()
		{
			// Waits for both the API reply and the layout loads. A missing "resultCode" defaults
			// to 0, so only an explicit 1 counts as success; every other case, and an API error,
			// goes to MODE_ERROR.
			if( api.IsDone() && lm.IsLoadFinishedAll() )
			{
				if( api.IsError() == false)
				{
					JSONObjectWrapper resultJson = new JSONObjectWrapper( api.GetJsonObject() );
					if( resultJson.GetInt( "resultCode", 0) == 1 )
					{
						apiJson = resultJson;
						Processes.Change( Modes.MODE_LOAD_BASE_AVATAR);
					}
					else
					{
						Processes.Change( Modes.MODE_ERROR);
					}
					
				}
				else
				{
					Processes.Change( Modes.MODE_ERROR);
				}
			}
		}
		
		void ModeRequestApiEnd()
		{
			
		}
		#endregion
		
		#region アバターのモデル読み込み
		void ModeLoadBaseAvatarStart()
		{
			// Both sexes are loaded up front so OnChangeSex can switch models without loading.
			// Male is added first, so it sits at index 0.
			AvatarInfo avatarInfo = new AvatarInfo();
			avatarInfo.SetSex( CharInfo.Sexs.Male);
			AvatarObject avatarObj = new AvatarObject();
			avatarObj.gameObj.name = "AvatarMale";
			avatarObj.LoadFromInfo( avatarInfo, false, false, true);
			avatarObjList.Add( avatarObj);
			
			avatarInfo = new AvatarInfo();
			avatarInfo.SetSex( CharInfo.Sexs.Female);
			avatarObj = new AvatarObject();
			avatarObj.gameObj.name = "AvatarFemale";
			avatarObj.LoadFromInfo( avatarInfo, false, false, true);
			avatarObjList.Add( avatarObj);
		}
		
		void ModeLoadBaseAvatarProcess()
		{
			bool load_done = true;
			// Stops checking at the first avatar that is not loaded and tries again next frame.
			foreach( AvatarObject avatarObj in avatarObjList )
			{
				if( avatarObj.IsLoadDone() == false )
				{
					load_done = false;
					break;
				}
			}
			
			if( load_done == true )
			{
				foreach( AvatarObject avatarObj in avatarObjList )
				{
					// Both stay hidden until the home mode shows the one for ViewSex.
					avatarObj.SetVisible( false);
				}
				Processes.Change( Modes.MODE_LOAD_PARTS);
			}
		}
		#endregion
		
		#region アバターのパーツ読み込み
		void ModeLoadPartsStart()
		{
			int index = 0;
			// Entries are read as "parts0", "parts1" and so on until the first missing key. For
			// example, keys parts0, parts1 and parts3 yield only two parts. Without "partsList",
			// no lists are added.
			JSONObjectWrapper partsJson = apiJson.GetJsonWrapper("partsList");
			if( partsJson != null )
			{
				List<AvatarParts> maleList = new List<AvatarParts>();
				List<AvatarParts> femaleList = new List<AvatarParts>();
				while(true)
				{
					JSONObject pInfo = partsJson.GetJsonObject( "parts" + index);
					if( pInfo != null )
					{
						// Each sex gets its own freshly parsed PartsInfo instead of sharing one
						// instance.
						AvatarInfo.PartsInfo parts = new AvatarInfo.PartsInfo();
						parts.Parse( pInfo);
						AvatarParts avatarParts = new AvatarParts( null, parts, CharInfo.Sexs.Male);
						avatarParts.Load();
						avatarParts.IsReferenceOnly = true;
						maleList.Add( avatarParts);
						
						parts = new AvatarInfo.PartsInfo();
						parts.Parse( pInfo);
						avatarParts = new AvatarParts( null, parts, CharInfo.Sexs.Female);
						avatarParts.Load();
						avatarParts.IsReferenceOnly = true;
						femaleList.Add( avatarParts);
					}
					else
					{
						break;
					}
					index += 1;
				}
				
				// These Add calls can run again after a reset only because OnResetAnimation clears
				// the dictionary, since Dictionary.Add throws on a duplicate key.
				avatarPartsDic.Add( CharInfo.Sexs.Male, maleList);
				avatarPartsDic.Add( CharInfo.Sexs.Female, femaleList);
			}

		}
		
		void ModeLoadPartsProcess()
		{
			bool load_done = true;
			foreach( KeyValuePair<CharInfo.Sexs, List<AvatarParts>> kvp in avatarPartsDic )
			{
				List<AvatarParts> list = kvp.Value;
				foreach( AvatarParts parts in list )
				{
					if( parts.IsDone() == false )
					{
						load_done = false;
						// This break leaves only the inner loop, but `load_done` stays false, so
						// the mode waits another frame.
						break;
					}
				}
			}
			
			if( load_done == true )
			{
				// Setup creates `animCtrl` and `animUI`, which the next mode's start handler uses,
				// so it must run before the change.
				Setup();
				Processes.Change( Modes.MODE_WAIT_IN_ANIMATION);
			}
		}
		
		void ModeLoadWeaponsEnd()
		{
		}
		#endregion
		
		#region アニメーション
		void ModeWaitInAnimationStart()
		{
			loadingWindow.Close();
			
			animCtrl.SetVisible( true);
			animCtrl.PlayInAnimation();
		}
		
		void ModeWaitInAnimationProcess()
		{
			if( animCtrl.IsEndInAnimation() )
			{
				animUI.SetVisible( true);
				animUI.SetVisibleStartUI( true);
				Processes.Change( Modes.MODE_HOME);
			}
		}
		#endregion
		
		#region ホーム
		void ModeHomeStart()
		{
		}
		
		void ModeHomeProcess()
		{
			// Once all animations have ended, the select UI opens at index 0 and the avatar for
			// ViewSex is shown wearing part 0. Only then are the close and footer locks released.
			if( animCtrl.IsEndAnimationAll() )
			{
				animUI.SetVisibleSelectUI( true );
				animUI.SetSelectedIndex( 0 );
				
				animUI.PlayInCircleAnimation();
				
				SetVisibleCurrentAvatarModel( true );
				
				ChangeParts( 0 );

				animCtrl.OffAnimeObjects();

				lm.IsCloseLock = false;
				lm.FooterTouchUnLock();
			
				Processes.Change( Modes.MODE_WAIT_END);
			}
		}
		
		void ModeHomeEnd()
		{
		}
		#endregion
		
		void ModeWaitEndProcess()
		{
		}
		
		#region エラー
		void ModeErrorStart()
		{
			// The locks are released so the player can leave from the alert.
			lm.OpenAlert( Web.LayoutUrl.GetUrl(Web.LayoutUrl.PARTS_URL.API_ERROR), null, null );
			
			lm.IsCloseLock = false;
			lm.FooterTouchUnLock();
		}
		#endregion
		
		/// <summary>
		/// InitializeObject runs first because it creates the controller and UI configured below.
		/// The parts maximum is the current sex's list count, which equals the other sex's count.
		/// </summary>
		void Setup()
		{
			InitializeObject();
			
			List<AvatarInfo.PartsInfo> list = GetCurrentPartsInfoList();
			
			animUI.SetInfo( apiJson );
			animUI.SetPartsInfoList( list);
			animCtrl.SetAvatarObjectList( avatarObjList );
			animCtrl.SetPartsMax( list.Count );
        }
		
		#region オブジェクトの破棄
		void DestroyAvatarObject()
		{
			for( int i = 0; i < avatarObjList.Count; ++i )
			{
				avatarObjList[i].Destroy();
			}
			avatarObjList.Clear();
		}
		#endregion
		
		#region オブジェクトの生成
		void InitializeObject()
		{
			int productionLayer = LayerMask.NameToLayer("Production");
			foreach( AvatarObject avatarObj in avatarObjList )
			{
				avatarObj.SetLayer( productionLayer );
				// The avatars stay hidden after moving to the "Production" layer;
				// SetVisibleCurrentAvatarModel reveals one later.
				avatarObj.SetVisible( false );
			}
			
			foreach( KeyValuePair<CharInfo.Sexs, List<AvatarParts>> kvp in avatarPartsDic )
			{
				List<AvatarParts> list = kvp.Value;
				foreach( AvatarParts parts in list )
				{
					// A model is built for every part of both sexes, so switching sex or part
					// needs no further loading.
					parts.CreateModel();
					parts.SetLayer( productionLayer );
				}
			}
			
			CreateAnimationObject();
			CreateUI();
        }
		
		void CreateAnimationObject()
		{
			GameObject obj = GameObject.Instantiate( Resources.Load ("prefabs/avatar/gacha/AvatarGachaAnimation") ) as GameObject;
			obj.transform.localScale = Vector3.one;
			obj.transform.localPosition = Vector3.zero;

			animCtrl = obj.GetComponent<EaAvatarGachaAnimationController>();
		}
		
		void DestroyAnimationObject()
		{
			if( animCtrl != null )
			{
				animCtrl.Destroy();
				animCtrl = null;
			}
		}
		
		void CreateUI()
		{
			GameObject obj = GameObject.Instantiate( Resources.Load("prefabs/avatar/gacha/AvatarGachaUI") ) as GameObject;
			// Unlike the animation object, the UI is parented under the NGUI anchor found by name.
			obj.transform.parent = GameObject.Find(Scene.SceneBase.NGUI_ANCHOR).transform;
			obj.transform.localScale = Vector3.one;
			obj.transform.localPosition = Vector3.zero;
			
			animUI = obj.GetComponent<EaAvatarGachaMainUI>();
			animUI.SetAnimationController( animCtrl );
			
			// These callbacks are how the UI drives resets, part changes and sex changes back in
			// this scene.
			animUI.callbackResetAnimation = OnResetAnimation;
			animUI.callbackChangeAvatarModel = OnChangeAvatarModel;
			animUI.callbackChangeSex = OnChangeSex;
		}
		
		void DestroyUI()
		{
			if( animUI != null )
			{
				animUI.Destroy();
				animUI = null;
			}
			
			if( loadingWindow != null )
			{
				loadingWindow.Destroy();
				loadingWindow = null;
			}
		}
		#endregion
		
		#region コールバック
		/// <summary>
		/// Destroys everything the later modes built and clears the parts dictionary and current
		/// part. It then restarts at MODE_INIT, which reopens the loading window and sends a new
		/// gacha-start request for the same `gachaId`.
		/// </summary>
		void OnResetAnimation()
		{
			DestroyAvatarObject();
			DestroyUI();
			DestroyAnimationObject();
			avatarPartsDic.Clear();
			currentParts = null;
			
			Processes.Change( Modes.MODE_INIT);
		}
		
		void OnChangeAvatarModel( int index)
		{
			ChangeParts(index);
		}
		
		void OnChangeSex( int currentIndex)
		{
			// Parts must be removed before ViewSex flips, because RemoveCurrentParts acts on the
			// avatar chosen by the current sex.
			RemoveCurrentParts();
			
			switch( ViewSex )
			{
			case CharInfo.Sexs.Male:
				ViewSex = CharInfo.Sexs.Female;
				break;
				
			case CharInfo.Sexs.Female:
				ViewSex = CharInfo.Sexs.Male;
				break;
			}
			
			SetVisibleCurrentAvatarModel( true);
			
			ChangeParts( currentIndex);
			
			// The refreshed list comes from the new sex's parts, in the same order, so
			// `currentIndex` still points to the same item.
			animUI.SetPartsInfoList( GetCurrentPartsInfoList() );
			animUI.UpdateInfo();
		}
		
		/// <summary>
		/// The new part comes from the current sex's list at `index`. It replaces any attached part
		/// and restarts the idle motion.
		/// </summary>
		void ChangeParts( int index)
		{
			RemoveCurrentParts();

			AvatarObject avatarObj = GetCurrentAvatarObject();
			currentParts = GetAvatarPartsAt( index);
			avatarObj.AddParts( currentParts);
			avatarObj.PlayIdling();
		}
		#endregion
		
		#region ユーティリティ
		void RemoveCurrentParts()
		{
			AvatarObject avatarObj = GetCurrentAvatarObject();
			if( currentParts != null )
			{
				avatarObj.RemovePartsByInfo( currentParts.GetInfo() );
				currentParts.SetActive(false);
				currentParts = null;
			}

			// The weapon is removed even when no part is attached.
			avatarObj.RemoveWeapon();
		}
		
		AvatarObject GetCurrentAvatarObject()
		{
			// For example, Female casting to 2 gives index 1, the female avatar added second in
			// ModeLoadBaseAvatarStart.
			int sex_index = (int)SceneAvatarGachaAnimation.ViewSex - 1;
			return avatarObjList[sex_index];
		}
		
		/// <summary>
		/// Only the current sex's avatar takes the given visibility; every other avatar is
		/// deactivated and hidden.
		/// </summary>
		void SetVisibleCurrentAvatarModel( bool _visible)
		{
			AvatarObject avatarObj = GetCurrentAvatarObject();
			foreach( AvatarObject obj in avatarObjList )
			{
				if( avatarObj == obj )
				{
					obj.gameObj.SetActive( _visible );
					obj.SetVisible( _visible );
				}
				else
				{
					obj.gameObj.SetActive( false );
					obj.SetVisible( false );
				}
			}
		}

		List<AvatarInfo.PartsInfo> GetCurrentPartsInfoList()
		{
			workPartsInfoList.Clear();
			List<AvatarParts> partsList = avatarPartsDic[SceneAvatarGachaAnimation.ViewSex];
			foreach( AvatarParts parts in partsList )
			{
				workPartsInfoList.Add( parts.GetInfo() );
			}
			return workPartsInfoList;
		}
		
		AvatarParts GetAvatarPartsAt( int index )
		{
			List<AvatarParts> partsList = avatarPartsDic[SceneAvatarGachaAnimation.ViewSex];
			return partsList[index];
		}
		
		bool IsEndLoadAvatarModel()
		{
			
			return false;
		}
	
		#endregion
	}
}
