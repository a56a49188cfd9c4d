/*
 * Two per-frame state machines drive the guild screen, one for normal play and one for the
 * tutorial. Each scene's Init registers its modes, starts in MODE_INIT and runs again on resume,
 * so a resumed scene repeats the camera setup and the server request. The intercept mode polls a
 * server call. Its JSON either leads to a notice mode, which shows a layout or info page and may
 * ask the server again, or it picks the background, music and layout and moves on to loading.
 * Loading waits for layouts, the background and the shared player model before the idle home mode.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using MiniJSON;

using Gui;
using Web;

using AppDebug;

using Torteza;
using Torteza.Scene;
using Torteza.Resource.AssetLoader;
using Torteza.Resource;
using Torteza.Net;

namespace  Torteza.ea
{
	// @~japanese
	/// <summary>ギルドシーン 通常ゲーム用 </summary>
	public class SceneGuild : SceneEaBase
	{	
		/// <summary>
		/// Mode machine built in Init with start, process and end callbacks per mode; OnProcess
		/// advances it once per frame.
		/// </summary>
		private ProcessStateTransition<Modes> Processes;
		private ApiConnect ConnectApiGuild;

		/// <summary>
		/// Full intercept reply, kept so ModeNoticeStart can parse it again after the mode change.
		/// </summary>
		private string NoticeJsonStr   = null;
		/// <summary>
		/// True only when the notice went to OpenInfo; ModeNoticeProcess then asks the server again
		/// once the info view closes.
		/// </summary>
		private bool openedInfoView = false;
		/// <summary>
		/// Tracks whether the notice indicator is open, so ModeNoticeProcess opens or closes it
		/// only when the load state changes.
		/// </summary>
		private bool isNoticeIndicator = false;
		/// <summary>
		/// Set when the server scene is "appearing"; loading then skips waiting for the shared
		/// player model and keeps the player hidden.
		/// </summary>
		private bool bossAppearing = false;

		/// <summary>
		/// Together with DelayIndicatorTime, this shows the loading indicator only if no mode has
		/// cancelled it within one second of Init.
		/// </summary>
		private bool IsVisibleDelayIndicator = false;
		private DateTime DelayIndicatorTime;

		private LayoutManager lm = LayoutManager.GetInstance();

		/// <summary>
		/// Reset and rebuilt from the server scene in ModeInterceptProcess, then reused as the key
		/// passed to UseAssetBundle.
		/// </summary>
		private string bgPath = "textures/guild/guild_normal";
		/// <summary>
		/// Bundle kept from the loader so OnEnd can release it.
		/// </summary>
		private AssetBundle bgAssetBundle = null;
		private IAssetLoader bgAssetLoader = null;

		// boss（右側に座標補正）
		private UnityEngine.Vector3	   charPos     = new UnityEngine.Vector3(  -5.0f ,  32.0f, 0.0f);	// box:15
		private UnityEngine.Quaternion charAngle   = new UnityEngine.Quaternion( 0,-1,0,-0.25f );
		/// <summary>
		/// Player position used instead of charPos when isScreenWide is set.
		/// </summary>
		private UnityEngine.Vector3	   charPosWide = new UnityEngine.Vector3(  3.0f ,  27.0f,  -20.0f);	// box:15

		private UnityEngine.Vector3 cameraPos   = new UnityEngine.Vector3 (25f, 50f,-100f);
		private UnityEngine.Quaternion cameraAngle = new UnityEngine.Quaternion (0, 0, 0, 0);

		/// <summary>
		/// Wide-screen flag: selects charPosWide, scales the background y and adds the header
		/// prefab in ModeLoadingStart.
		/// </summary>
		private bool isScreenWide           = false;
		private UnityEngine.GameObject topFrameObj = null;

		/// <summary>
		/// Background placement passed to SetBgTransform, boss pair for the appearing scene and
		/// guild pair otherwise.
		/// </summary>
		private UnityEngine.Vector3 bgBossPos   = new UnityEngine.Vector3 (0.5f, 0.71f,0);
		private UnityEngine.Vector3 bgBossScale = new UnityEngine.Vector3 (1f, 0.76f,0);
		private UnityEngine.Vector3 bgGuildPos   = new UnityEngine.Vector3 (0.5f, 0.71f,0);
		private UnityEngine.Vector3 bgGuildScale = new UnityEngine.Vector3 (1f, 0.76f,0);
		///@~ Modes定義

		private enum Modes
		{
			/// <summary>
			/// Normal run: INIT, INTERCEPT, then either NOTICE (which can return to INTERCEPT) or
			/// LOADING followed by HOME.
			/// </summary>
			MODE_INIT,	
			MODE_INTERCEPT,	
			MODE_NOTICE,	
			MODE_LOADING,	
			MODE_HOME,
			MODE_EXIT,
		};


		private static int debugLoadCount = 0;
		private void Init()
		{
			Processes = new ProcessStateTransition<Modes>();
			Processes.Add(Modes.MODE_INIT        , ModeInit);
			Processes.Add(Modes.MODE_INTERCEPT   , ModeInterceptStart  , ModeInterceptProcess    , ModeInterceptEnd  );
			Processes.Add(Modes.MODE_NOTICE   	 , ModeNoticeStart     , ModeNoticeProcess       , ModeNoticeEnd );
			Processes.Add(Modes.MODE_LOADING   	 , ModeLoadingStart    , ModeLoadingProcess      , ModeLoadingEnd    );
			Processes.Add(Modes.MODE_HOME        , ModeHome);
			Processes.Add(Modes.MODE_EXIT        , ModeExit);
			Processes.Change(Modes.MODE_INIT,0);
			ConnectApiGuild = new ApiConnect();
			// The indicator is deferred by one second; ModeLoadingEnd and ModeNoticeStart clear
			// IsVisibleDelayIndicator, so fast loads never show it.
			DelayIndicatorTime = DateTime.Now.AddSeconds (1.0);
			IsVisibleDelayIndicator = true;
		}

		public override void OnStart()
		{
			Init();
		}
		
		public override void OnResume()
		{
			Init();
		}
		
		public override void OnSuspend()
		{
		}
		
		public override void OnEnd()
		{
			var charObj = GameVariables.GetPlayerObjectAt (0);
			charObj._(o=>o.SetVisible(false));

			GameVariables.cameraManager.revertFov ();

			// The GUI texture is cleared before the bundle is unloaded, so the layout holds no
			// texture from an unloaded bundle.
			if (bgAssetBundle != null) {
				// マルチか？１つ借りてくればいいのでは	
				lm.SetBgGUITexture (null);
				ResourceManager.UnuseAssetBundleWithUnload (bgAssetBundle, string.Empty);
				bgAssetBundle = null;
			} 

			if (topFrameObj != null) {
				UnityEngine.GameObject.Destroy (topFrameObj);
				topFrameObj = null;
			}
		}
			
		public override void OnProcess()
		{
			Processes.Process();
			// Runs after Processes.Process, so a mode that cancels the indicator this frame takes
			// effect first; the indicator opens at most once per Init.
			if (IsVisibleDelayIndicator) {
				if (DateTime.Now > DelayIndicatorTime) {
					if (lm.IsIndicatorVisibility () == false) {
						lm.OpenIndicator ();
					}
					IsVisibleDelayIndicator = false;
				}
			}
		}
		
		public override void OnDraw()
		{
		}
		
		/// <summary>
		/// Places player 0 and the main camera at fixed values, clears any leftover background and
		/// moves straight on to the request.
		/// </summary>
		private void ModeInit()
		{
			// キャラチェンジ等はしない
			var charObj = GameVariables.GetPlayerObjectAt (0);
			if (charObj != null && charObj.obj != null) {
				charObj.transform.position = charPos;
				charObj.transform.rotation = charAngle;
				charObj.PlayIdling (0.5F, false, false);
			}

			// ちゃんと個別設定しないとだめー
			// なんでちゃんと画角になるのー？
			Camera.main.transform.position =cameraPos;
			Camera.main.transform.rotation =cameraAngle;
			GameVariables.cameraManager.setFov (60,true);


			lm.SetBgGUITexture (null);
			Processes.Change (Modes.MODE_INTERCEPT, 0);
		}

		private void ModeInterceptStart(){
			// Frees unused assets before the background bundle is requested.
			Resources.UnloadUnusedAssets ();

			ConnectApiGuild.Init(ApiUrl.API_ID.TERM_START , true, true, false);
			// The from parameter is sent only when arriving from the scene named quest; any other
			// origin sends none.
			if(!string.IsNullOrEmpty(FromSceneName) && string.Compare(FromSceneName, "quest") == 0){
				ConnectApiGuild.AddGetParam ("from", FromSceneName);
			}
			ConnectApiGuild.Start();
		}

		/// <summary>
		/// Called every frame; nothing happens until the connection reports IsDone.
		/// </summary>
		private void ModeInterceptProcess(){
			ConnectApiGuild.Process();

			if(ConnectApiGuild.IsDone == true){
				if(ConnectApiGuild.State == ApiConnect.STATE_SUCCESS){
					string jsonStr = ConnectApiGuild.ResponseJson;
					IDictionary hash = (IDictionary)Json.Deserialize(jsonStr);
					int resultCode = JsonAccessor.TryGetValueJ(hash , "resultCode", 0);
					int intercept = JsonAccessor.TryGetValueJ(hash , "intercept", 0);
					bool exsistBattleInfo = hash.Contains("battleInfo");
					// A non-1 result code, like a failed connection, goes back to the title scene.
					if(resultCode == 1){
						// intercept 1 means the server wants a notice first, so the JSON is stored
						// and no scene assets are loaded yet.
						if(intercept == 1){
							NoticeJsonStr = jsonStr;
							Processes.Change(Modes.MODE_NOTICE, 0);
						}
						else{
							SetEnabledBackScene (true);

							bossAppearing = false;
							bgPath        = "textures/guild/guild_normal";
							// 999 is the layout type used when the reply has no scene key; then
							// the path stays guild_normal, the shared player is not updated and
							// the music is left as it was.
							int guildType = 999;
							if(hash.Contains("scene")){
								string scene = hash["scene"].ToString();
								bgPath = "textures/guild/guild_" + scene;
								if(string.Compare(scene , "appearing") == 0){
									bossAppearing = true;

									// The player object at index 9 is hidden for the boss scene.
									var charObj = GameVariables.GetPlayerObjectAt (9);
									charObj._(o=>o.SetVisible(false));

									// The boss id is appended to the path: raidBossId 3 gives
									// textures/guild/guild_appearing3, and a missing id gives
									// guild_appearing1.
									int raidBossId = JsonAccessor.TryGetValueJ(hash , "raidBossId", 1);
									bgPath += raidBossId;
									guildType = 8;
									CntlAudio ca = CntlAudio.GetInstance();
									ca.setBgmNo(CntlAudio.BGM_ID.TEAM);
									ca.playBgm(true);
								}
								else{
									// Only the non-boss scene refreshes shared player 0;
									// ModeLoadingProcess waits on isDoneSharedPlayer(0) for it.
									GameVariables.updateSharedPlayer (hash,0);

									CntlAudio ca = CntlAudio.GetInstance();
									ca.setBgmNo(CntlAudio.BGM_ID.MYPAGE);
									ca.playBgm(true);
								}
							}
							// レイアウト生成
							lm.OpenLayout (guildType, null, true);
							if (bossAppearing) {
								// Wide screens multiply y by 1.5 over the height-to-width ratio: a
								// 1920 by 1080 portrait screen gives 1.5 / 1.778 = 0.844, so y
								// goes from 0.71 to about 0.60.
								if(isScreenWide == true){
									bgBossPos.y *=  1.5f/((float)Screen.height/(float)Screen.width);	
								}
								lm.SetBgTransform (bgBossPos, bgBossScale);
							}else {
								if(isScreenWide == true){
									bgGuildPos.y *=  1.5f/((float)Screen.height/(float)Screen.width);	
								}
								lm.SetBgTransform (bgGuildPos, bgGuildScale);
							}


							// Returns the loader that ModeLoadingProcess polls; a null result lets
							// loading finish without a background.
							bgAssetLoader = ResourceManager.LoadAssetCacheOrDownload (bgPath, string.Empty, null, 2);

							Processes.Change(Modes.MODE_LOADING, 0);
						}

						// ゲームセンター
						if(exsistBattleInfo == true){
							SendDataToGameCenter (hash);
						}

					}else{
						lm.ChangeSceneTitle();
					}
				}else{
					lm.ChangeSceneTitle();

				}
			}
		}

		private void ModeInterceptEnd(){

		}

		private void ModeLoadingStart(){
			// The header prefab is created once and kept until OnEnd destroys it.
			if (isScreenWide == true && topFrameObj == null) {
				topFrameObj = UnityEngine.Object.Instantiate (Resources.Load ("prefabs/TeamHeaderBg")) as UnityEngine.GameObject;	
			}
		}

		private void ModeLoadingProcess(){
			// Boss scenes don't wait for the shared player model; other scenes need shared player
			// 0 loaded before the background is applied or the scene advances.
			bool isSharedReady = bossAppearing == true || GameVariables.isDoneSharedPlayer (0) == true;

			// BG
			if(bgAssetLoader!= null &&bgAssetLoader.IsDone == true  &&  isSharedReady == true){
				try {
					if (bgAssetLoader.GetAsset != null) {
						bgAssetBundle = bgAssetLoader.GetAsset as AssetBundle;
						if (bgAssetBundle != null) {
							// The bundle's main asset is used as the background texture; a missing
							// bundle or asset leaves the background empty with a warning.
							var texture = bgAssetBundle.mainAsset as Texture;

							// マルチか？１つ借りてくればいいのでは	
							lm.SetBgGUITexture (texture);
							// Marks the bundle as in use under bgPath; OnEnd releases it with
							// UnuseAssetBundleWithUnload.
							ResourceManager.UseAssetBundle (bgPath, bgAssetBundle);
						} else {
							Log.Warning ("ModeLoadingProcess - Null AssetBundle");
							lm.SetBgGUITexture (null);
						}
					} else {
						Log.Warning ("ModeLoadingProcess - No AssetBundle");
						lm.SetBgGUITexture (null);
					}
					ResourceManager.RemoveActiveAssetLoader (bgAssetLoader);
					bgAssetLoader = null;

					var charObj = GameVariables.GetPlayerObjectAt (0);
					if(bossAppearing == false){
						// キャラモデル表示
						if(isScreenWide == true){
							// Non-boss scenes create shared player 0 at the screen-dependent
							// position and show it idling.
							GameVariables.createSharedPlayer (0, charPosWide, charAngle);
						}else{
							GameVariables.createSharedPlayer (0, charPos, charAngle);
						}
						charObj.PlayIdling (0, false, false);
						charObj.SetVisible(true);
					}else {
						charObj._(o=>o.SetVisible(false));
					}

				} catch (Exception) {
					// An exception still clears the loader, so the scene can reach HOME once
					// layouts finish instead of staying in LOADING.
					bgAssetLoader = null;
				}
			}
			// シーン遷移
			if(lm.IsLoadFinishedAll() && bgAssetLoader == null && isSharedReady == true){
				debugLoadCount++;
				Processes.Change(Modes.MODE_HOME , 0);
			}
		}

		private void ModeLoadingEnd(){
			// Closes the indicator and cancels the delayed one, so a load that ends within a
			// second never shows it.
			lm.CloseIndicator ("SceneGuild.ModeLoadingEnd");
			IsVisibleDelayIndicator = false;
		}

		private void ModeNoticeStart(){
			// Cancels the delayed indicator because the notice manages its own through
			// isNoticeIndicator.
			lm.CloseIndicator ("SceneGuild.ModeNoticeStart");
			IsVisibleDelayIndicator = false;
			IDictionary hash = (IDictionary)Json.Deserialize(NoticeJsonStr);
			int layout = 0;
			string layoutStr = null;
			bool playBgm = true;
			if(hash.Contains("layout")){
				layoutStr = hash["layout"].ToString();
				layout = lm.GetLayoutTypeForString (layoutStr);
			}
			if(hash.Contains("url")){
				string url = hash["url"].ToString();
				// 対象TOP範囲UR確認
				string layoutUrl = LayoutUrl.GetUrl (url);

				// The tyrant top URL changes scene instead of opening a layout and leaves the
				// music untouched.
				if (layoutUrl.CompareTo (LayoutUrl.GetUrl (LayoutUrl.PARTS_URL.TYRANT_TOP)) == 0) {
					// Tyrant
					lm.ChangeSceneTyrantTop ();
					playBgm = false;
				} else {

					isNoticeIndicator = true;
					lm.OpenIndicator ();
					IsVisibleDelayIndicator = false;

					// A known layout type opens that layout with the URL; type 0, including no
					// layout key, opens the info view, the only case that later returns to
					// INTERCEPT.
					if (layout != 0) {
						openedInfoView = false;
						lm.OpenLayout (layout, LayoutUrl.GetUrl (url), false);
					} else {
						lm.OpenInfo (LayoutUrl.GetUrl (url));
						openedInfoView = true;
					}
				}


			}else{
				// With no url there is nothing to show, so the server is asked again.
				Processes.Change(Modes.MODE_INTERCEPT, 0);
			}
			// Play BGM
			if(playBgm == true){
				CntlAudio ca = CntlAudio.GetInstance();
				if(hash.Contains("sound")){
					string sound = hash["sound"].ToString();
					if (sound.CompareTo("raid") == 0) {
						ca.setBgmNo(CntlAudio.BGM_ID.TEAM);
					} else if (sound.CompareTo("tyrant") == 0) {
						ca.setBgmNo(CntlAudio.BGM_ID.TYRANT);
					} else {
						ca.setBgmNo(CntlAudio.BGM_ID.MYPAGE);
					}
				}else{
					ca.setBgmNo(CntlAudio.BGM_ID.MYPAGE);
				}
				ca.playBgm(true);
			}

		}
		
		private void ModeNoticeProcess(){
			// Keeps the indicator matched to layout loading: closed with back enabled when loads
			// finish, reopened if a load starts again.
			if (isNoticeIndicator == true) {
				// レイアウトのロード完了してる
				if (lm.IsLoadFinishedAll () == true) {
					lm.CloseIndicator ("[SceneGuild] ModeNoticeProcess");
					isNoticeIndicator = false;
					IsVisibleDelayIndicator = false;
					SetEnabledBackScene (true);
				}
			} else {
				if (lm.IsLoadFinishedAll () == false) {
					lm.OpenIndicator ();
					isNoticeIndicator = true;
					IsVisibleDelayIndicator = false;
				}
			}


			// Closing the info view repeats the request, so the server can chain several notices
			// before the guild itself loads.
			if(openedInfoView == true){
				// 閉じた INFOを開いたあと
				if(lm.IsInfoVisibility () == false){
					Processes.Change(Modes.MODE_INTERCEPT, 0);
				}
			}
		}
		
		private void ModeNoticeEnd(){
		}
		
		private void ModeHome()
		{
		}
		
		private void ModeExit()
		{
		}

		/// <summary>ソーシャル、ランキングボスの情報を送信する</summary>
		/// <param name="data">JSONを変換した変数</param>
		private void SendDataToGameCenter(IDictionary data){
			if (data == null) {
				return;
			}

			IDictionary battleInfoData = data["battleInfo"] as IDictionary;
			// Both counts default to 0 when absent and go to one leaderboard call and two
			// achievement calls.
			int normalBossCount = JsonAccessor.TryGetValueJ(battleInfoData, "normalBossCount", 0);
			int rareBossCount = JsonAccessor.TryGetValueJ(battleInfoData, "rareBossCount", 0);

			EaGameCenter.SendLeaderboardScoreRaidBoss (normalBossCount, rareBossCount);
			EaGameCenter.SendAchievementForNormalRaidBoss (normalBossCount);
			EaGameCenter.SendAchievementForRareRaidBoss (rareBossCount);
		}


	}

	// @~japanese
	/// <summary>ギルドシーン チュートリアル用 </summary>
	public class SceneGuildTutorial : SceneEaBase
	{	
		private ProcessStateTransition<Modes> Processes;
		private ApiConnect ConnectApiGuild;
		private UnityEngine.Vector3	   charPos     = new UnityEngine.Vector3(  -5.0f ,  32.0f, 10.0f);	// box:15
		private UnityEngine.Quaternion charAngle   = new UnityEngine.Quaternion( 0,-1,0,-0.25f );
		private UnityEngine.Vector3	   charPosWide = new UnityEngine.Vector3(  3.0f ,  27.0f,  -20.0f);	// box:15

		private UnityEngine.Vector3 cameraPos   = new UnityEngine.Vector3 (25f, 50f,-100f);
		private UnityEngine.Quaternion cameraAngle = new UnityEngine.Quaternion (0, 0, 0, 0);

		private UnityEngine.Vector3 bgBossPos   = new UnityEngine.Vector3 (0.5f, 0.71f,0);
		private UnityEngine.Vector3 bgBossScale = new UnityEngine.Vector3 (1f, 0.76f,0);
		private UnityEngine.Vector3 bgGuildPos   = new UnityEngine.Vector3 (0.5f, 0.71f,0);
		private UnityEngine.Vector3 bgGuildScale = new UnityEngine.Vector3 (1f, 0.76f,0);

		private string NoticeJsonStr   = null;
		private bool openedInfoView = false;
		/// <summary>
		/// True from opening a notice until its layouts finish loading.
		/// </summary>
		private bool openNotice     = false;

		private LayoutManager lm = LayoutManager.GetInstance();
		/// <summary>
		/// Layout type picked from the reply and opened once in ModeLoadingModelProcess; -1 means
		/// none pending.
		/// </summary>
		private int nextLayout = -1;

		private bool isScreenWide           = false;
		private UnityEngine.GameObject topFrameObj = null;

		/// <summary>
		/// Set from the server scene: true shows the player idling, false creates it hidden; a
		/// reply with no scene key leaves the previous value.
		/// </summary>
		private bool isShowPlayer = false;

		///@~ Modes定義

		private enum Modes
		{
			MODE_INIT,	
			MODE_INTERCEPT,	
			MODE_NOTICE,	
			MODE_LOADING,
			MODE_LOADING_MODEL,	
			MODE_HOME,
			MODE_EXIT,
		};

		/// <summary>
		/// Unlike SceneGuild there is no delayed indicator; ModeInitStart opens it at once.
		/// </summary>
		private void Init()
		{
			Processes = new ProcessStateTransition<Modes>();
			Processes.Add(Modes.MODE_INIT        , ModeInitStart  , ModeInitProcess    , ModeInitEnd);
			Processes.Add(Modes.MODE_INTERCEPT   , ModeInterceptStart    , ModeInterceptProcess   , ModeInterceptEnd);
			Processes.Add(Modes.MODE_NOTICE   	 , ModeNoticeStart, ModeNoticeProcess       , ModeNoticeEnd );
			Processes.Add(Modes.MODE_LOADING   	 , ModeLoadingStart, ModeLoadingProcess       , ModeLoadingEnd );
			Processes.Add(Modes.MODE_LOADING_MODEL   	 , ModeLoadingModelStart, ModeLoadingModelProcess       , ModeLoadingModelEnd );
			Processes.Add(Modes.MODE_HOME        , ModeHomeStart, ModeHomeProcess, ModeHomeEnd );
			Processes.Add(Modes.MODE_EXIT        , ModeExit);
			Processes.Change(Modes.MODE_INIT,0);
			ConnectApiGuild = new ApiConnect();
		}

		public override void OnStart()
		{
			Init();
		}
		
		public override void OnResume()
		{
			Init();
		}
		
		public override void OnSuspend()
		{
		}
		
		public override void OnEnd()
		{
			var charObj = GameVariables.GetPlayerObjectAt (0);
			charObj._(o=>o.SetVisible(false));

			GameVariables.cameraManager.revertFov ();

			if (topFrameObj != null) {
				UnityEngine.GameObject.Destroy (topFrameObj);
				topFrameObj = null;
			}

			// Also closes the open layout when the scene ends.
			lm.CloseLayout (null, "SceneGuildTutorial:OnEnd", false);

		}
			
		public override void OnProcess()
		{
			Processes.Process();
		}
		
		public override void OnDraw()
		{
		}


		private void ModeInitStart()
		{
			// キャラチェンジ等はしない
			var charObj = GameVariables.GetPlayerObjectAt (0);
			if (charObj != null) {
				charObj.transform.position = charPos;
				charObj.transform.rotation = charAngle;
				charObj.PlayIdling (0.5F, false, false);
			}


			// ちゃんと個別設定しないとだめー
			// なんでちゃんと画角になるのー？
			Camera.main.transform.position =cameraPos;
			Camera.main.transform.rotation =cameraAngle;
			GameVariables.cameraManager.setFov (60,true);

			lm.OpenIndicator ();
			// チュートリアルのため、フッター無効
			lm.FooterTouchLock ();

		}

		private void ModeInitProcess()
		{
			// Leaves INIT on the first process frame.
			Processes.Change(Modes.MODE_INTERCEPT, 0);
		}

		private void ModeInitEnd()
		{
		}			
		private void ModeInterceptStart(){
			// チュートリアル用
			ConnectApiGuild.Init(ApiUrl.API_ID.TERM_START_TUTORIAL, true, true, false);
			// TeamApiCount is added to the URL before it is incremented, so each request,
			// including repeats after notices, carries the next number.
			ConnectApiGuild.AddUrl (GameVariables.tutorialData.TeamApiCount.ToString());
			ConnectApiGuild.Start();
			GameVariables.tutorialData.TeamApiCount++;
		}

		private void ModeInterceptProcess(){
			ConnectApiGuild.Process();

			if(ConnectApiGuild.IsDone == true){
				if(ConnectApiGuild.State == ApiConnect.STATE_SUCCESS){
					string jsonStr = ConnectApiGuild.ResponseJson;
					IDictionary hash = (IDictionary)Json.Deserialize(jsonStr);
					int resultCode = JsonAccessor.TryGetValueJ(hash , "resultCode", 0);
					int intercept = JsonAccessor.TryGetValueJ(hash , "intercept", 0);
					if(resultCode == 1){
						if(intercept == 1){
							NoticeJsonStr = jsonStr;
							Processes.Change(Modes.MODE_NOTICE, 0);
						}
						else{
							//自分の情報更新
							GameVariables.updateSharedPlayer (hash,0);

							bool isBossImage = false;
							string bustPath = "texture/guild_normal";
							// With scene appearing and monsterModelId 2 the path is
							// texture/guild_appearing2 and the layout 8; no scene key keeps
							// texture/guild_normal and layout 17.
							int guildType = 17;	// ロード通知
							if(hash.Contains("scene")){
								string scene = hash["scene"].ToString();
								bustPath = "texture/guild_" +scene;
								if(string.Compare(scene , "appearing") == 0){
									isShowPlayer = false;
									isBossImage = true;
									int raidBossId = JsonAccessor.TryGetValueJ(hash , "monsterModelId", 1);
									bustPath += raidBossId;
									guildType = 8; // 演出ロード通知
									CntlAudio ca = CntlAudio.GetInstance();
									ca.setBgmNo(CntlAudio.BGM_ID.TEAM);
									ca.playBgm(true);
								}
								else{
									isShowPlayer = true;
									CntlAudio ca = CntlAudio.GetInstance();
									ca.setBgmNo(CntlAudio.BGM_ID.MYPAGE);
									ca.playBgm(true);
								}

							}
							// The layout is not opened here; it waits in nextLayout until the
							// player model is ready.
							Processes.Change(Modes.MODE_LOADING_MODEL, 0);
							// 複数回connectすると、モデルが多重ロードされる状況が考えられる
							// リターンは別画面
							nextLayout = guildType;
							if (isBossImage)
							{
								if(isScreenWide == true){
									bgBossPos.y *=  1.5f/((float)Screen.height/(float)Screen.width);	
								}
								// This overload takes the path itself, so the tutorial scene
								// tracks no loader or bundle.
								lm.SetBgGUITexture (bustPath, bgBossPos, bgBossScale);
							}else {
								if(isScreenWide == true){
									bgGuildPos.y *=  1.5f/((float)Screen.height/(float)Screen.width);	
								}
								lm.SetBgGUITexture (bustPath ,bgGuildPos ,bgGuildScale);
							}
						}
					}else{
						lm.ChangeSceneTitle();
					}
				}else{
					lm.ChangeSceneTitle();
				}
			}
		}
		private void ModeInterceptEnd(){

		}

		private void ModeNoticeStart()
		{
			// Same layout-or-info choice as the normal scene, without the tyrant check or music
			// change; the indicator stays up until ModeNoticeProcess sees all loads finished.
			lm.CloseIndicator ("SceneGuildTutorial.ModeNoticeStart");
			IDictionary hash = (IDictionary)Json.Deserialize(NoticeJsonStr);
			int layout = 0;
			string layoutStr = null;
			if(hash.Contains("layout")){
				layoutStr = hash["layout"].ToString();
				layout = lm.GetLayoutTypeForString (layoutStr);
			}
			if(hash.Contains("url")){
				string url = hash["url"].ToString();
				// とりあえずPOP表示
				// 基本的にはINFOで表示.
				if (layout != 0) {
					openedInfoView = false;
					lm.OpenLayout (layout, LayoutUrl.GetUrl (url), false);
				} else {
					lm.OpenInfo (LayoutUrl.GetUrl (url));
					openedInfoView = true;
				}
				openNotice = true;
				lm.OpenIndicator ();
			}else{
				Processes.Change(Modes.MODE_INTERCEPT, 0);
			}
		}
		private void ModeNoticeProcess(){
			// Once notice layouts finish, back is enabled, the footer relocked and the indicator
			// closed.
			if(openNotice == true){
				if(lm.IsLoadFinishedAll() == true){
					SetEnabledBackScene (true);
					lm.FooterTouchLock ();
					lm.CloseIndicator ("SceneGuildTutorial.ModeNoticeProcess");
					openNotice = false;
				}
			}
			if(openedInfoView == true){
				// 閉じた INFOを開いたあと
				if(lm.IsInfoVisibility () == false){
					Processes.Change(Modes.MODE_INTERCEPT, 0);
				}
			}
		}
		private void ModeNoticeEnd(){
			// Back is enabled only during a loaded notice and in HOME; leaving either mode
			// disables it.
			SetEnabledBackScene (false);
		}
			
		private void ModeLoadingModelStart()
		{
			lm.OpenIndicator ();
			// The header prefab is created once and kept until OnEnd destroys it.
			if (isScreenWide == true && topFrameObj == null) {
				topFrameObj = UnityEngine.Object.Instantiate (Resources.Load ("prefabs/TeamHeaderBg")) as UnityEngine.GameObject;	
			}
		}
		private void ModeLoadingModelProcess()
		{
			// モデル、アニメーション切り替え待ち.
			if(GameVariables.isDoneSharedPlayer (0) == true){
				UnityEngine.Vector3 tempCharPos = charPos;
				CharObject tempCharObj = null;
				if(isShowPlayer == true){
					if(isScreenWide == true){
						tempCharPos = charPosWide;
					}
					tempCharObj = GameVariables.createSharedPlayer (0, tempCharPos, charAngle);
					tempCharObj._(o=>o.SetVisible(true));
					tempCharObj.PlayIdling (0.5F, false, false);
				}else{
					// The boss scene still creates shared player 0, but hidden at charPos.
					tempCharObj = GameVariables.createSharedPlayer (0, charPos, charAngle);
					tempCharObj._(o=>o.SetVisible(false));
				}
				// Opens the pending layout once, then clears the -1 sentinel.
				if(nextLayout != -1){
					lm.OpenLayout(nextLayout);
					nextLayout = -1;
				}
				// 登録時のTutorial.DATA. Commandのクリア
				lm.ClearCommand ();
				Processes.Change(Modes.MODE_HOME, 0);
			}
		}
		private void ModeLoadingModelEnd()
		{
			// Relocks the footer and closes the indicator opened in ModeLoadingModelStart.
			lm.FooterTouchLock ();
			lm.CloseIndicator ("SceneGuildTutorial.ModeLoadingModelEnd");
		}
		private void ModeLoadingStart(){
			lm.OpenIndicator ();
		}
		private void ModeLoadingProcess(){
			// Returns to HOME once all layouts are loaded; HOME can send it back here.
			if(lm.IsLoadFinishedAll() == true){
				Processes.Change(Modes.MODE_HOME , 0);
			}
		}

		private void ModeLoadingEnd(){
			lm.FooterTouchLock ();
			lm.CloseIndicator ("SceneGuildTutorial.ModeLoadingEnd");
		}

		private void ModeHomeStart(){
			SetEnabledBackScene(true);
		}
		
		private void ModeHomeProcess()
		{
			// Each frame, the command tutorialguild opens layout 17 and is cleared so it fires
			// once; otherwise any pending layout load moves to LOADING to show the indicator.
			if (string.Compare(GameVariables.tutorialData.Command,"tutorialguild") == 0) {
				// レイアウト生成
				int guildType = 17; // ロード通知
				lm.OpenLayout (guildType);
				Processes.Change(Modes.MODE_LOADING , 0);
				// 登録時のTutorial.DATA. Commandのクリア
				lm.ClearCommand ();
			}else if(lm.IsLoadFinishedAll () == false){
				Processes.Change(Modes.MODE_LOADING , 0);
			}
		}
		
		private void ModeHomeEnd()
		{
			// Disables back on leaving HOME; ModeHomeStart enables it again on return.
			SetEnabledBackScene(false);
		}
		
		private void ModeExit()
		{
		}

	}
}
