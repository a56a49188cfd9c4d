/*
 * Drives the home screen as a state machine: each frame OnProcess advances the current mode, then
 * places the shared player model once its data has loaded and, one second after Init, opens the
 * loading indicator if no mode has already handled it. A normal start requests the profile, then
 * the mypage API while the home atlas loads, and either shows a notice or applies the player data
 * and opens the home layout. When the avatar differs from the one last seen, it first goes through
 * an icon-upload step. A relogin flag sends the flow through login first, and separate new-cloth
 * modes load and play their own presentation.
 */
using UnityEngine;
using Gui;
using LitJson;
using Torteza.Scene;
using Torteza.Net;
using Web;
using MiniJSON;
using System;
using System.IO;
using System.Collections;

namespace Torteza.ea
{
	/// <summary>
	/// Scene that owns the home screen's mode flow, ground circle, pet UI and native home UI.
	/// </summary>
	public class SceneWebHome : SceneEaBase
	{
		/// <summary>
		/// Init registers every value with its callbacks. MODE_INIT and MODE_UPLOAD_ICON have no
		/// end callback, and MODE_EXIT has only a process callback.
		/// </summary>
		enum Modes
		{
			MODE_INIT,
			MODE_INTERCEPT,
			MODE_NOTICE,
			MODE_HOME,
			MODE_UPLOAD_ICON,
			MODE_LOADING,
			NEWCLOTH_LOAD,
			NEWCLOTH,
			MODE_RELOGIN,
			MODE_EXIT,

		}

		/// <summary>
		/// Rebuilt on every Init, so a resume restarts the flow from MODE_INIT or MODE_RELOGIN
		/// rather than from the mode that was active.
		/// </summary>
		private ProcessStateTransition<Modes> Processes;

		/// <summary>
		/// Static, so it survives across scene instances. It holds the avatar info last seen in
		/// intercept mode, and an icon upload is queued only when the current avatar differs from
		/// it or it is still null.
		/// </summary>
		static AvatarInfo currentAvatarInfo = null;

		/// <summary>
		/// The pose given to createSharedPlayer once the shared player finishes loading.
		/// </summary>
		Vector3 charPos = new Vector3(0, 0, 0);
		Quaternion charAngle = new Quaternion(0f, -1f, 0f, -0.25f);
		Vector3 cameraPos = new Vector3(20, 5, -100);
		Quaternion cameraAngle = new Quaternion(0, 0, 0, 0);

		/// <summary>
		/// The position and scale passed to every background texture call, for both the plain and
		/// the numbered home background.
		/// </summary>
		Vector3 bgPos = new Vector3(0.5f, 0.73f, 0f);
		Vector3 bgScale = new Vector3(1.0f, 0.66f, 0f);

		Camera mainCamera;
		AvatarObject animeAvatarObj;
		CharInfo playerInfoNC;
		CharObject playerNC;
		MonsterObject newClothStage;
		CameraClearFlags clearFlagPrev;
		SkyManager.Types typePrev;
		ApiConnect ConnectApiMypage;
		GameObject mypageCircle;
		IDictionary noticeInfo;
		bool isAnimeAvatarDone = true;
		/// <summary>
		/// ModeNoticeProcess returns to intercept mode once this is set and the info view is no
		/// longer visible.
		/// </summary>
		bool openedInfoView;           // 3D情報画面が表示されたフラグ
		/// <summary>
		/// Marks that notice mode has opened the indicator itself. ModeNoticeProcess closes it
		/// after loads finish and reopens it if loading starts again.
		/// </summary>
		bool isNoticeIndicator;
		bool openInterface;
		/// <summary>
		/// Guards ModeNewClothProcess so that the follow-up layout opens only once per
		/// presentation.
		/// </summary>
		bool openNewClothAnimation;


		/// <summary>
		/// Set from the profile response in ModeInitProcess. It is applied to the shared player
		/// only when intercept mode finds no notice to show.
		/// </summary>
		IDictionary playerInfo;           		// プレイヤー情報。別の話からそのまま持ってくる用
		/// <summary>
		/// Set in intercept mode. OnProcess clears it once the shared player is built, and
		/// ModeUploadIconProcess waits on it before doing anything.
		/// </summary>
		bool isLoadingMyPlayer;          // プレイヤー情報のロードフラグ
		/// <summary>
		/// Init arms this for one second later. Modes that open or close the indicator themselves
		/// clear it so OnProcess does not open the indicator again.
		/// </summary>
		bool isVisibleDelayIndicator;    // Indicator切り替えフラグ

		DateTime DelayIndicatorTime;

		private PetHomeUIScript petUI = null;
		private NativeHomeUIScript nativeUI = null;

		/// <summary>
		/// True from intercept mode until ModeUploadIconProcess starts the upload. While it is
		/// true, OnProcess leaves the newly created player and the ground circle hidden.
		/// </summary>
		bool isBeingUploadedAvatarIcon;
		/// <summary>
		/// A copy of the mypage response, kept for OpenHomeLayout, which may run on a later frame
		/// after the icon upload.
		/// </summary>
		string layoutJsonString;
		/// <summary>
		/// Loaded only on the first entry to intercept mode and released in OnEnd. Intercept mode
		/// waits until it reports done.
		/// </summary>
		EaNGUIManager.AtlasLoader atlasLoader;


		private Gui.LayoutManager lm = Gui.LayoutManager.GetInstance();

		/// <summary>
		/// Called from both OnStart and OnResume. It picks the first mode from the relogin flag,
		/// creates the ground circle hidden if needed, and arms the delayed indicator. Example: if
		/// Init runs at t=0, OnProcess opens the indicator on the first frame after t=1s unless a
		/// mode has cleared the flag first.
		/// </summary>
		void Init()
		{
			Processes = new ProcessStateTransition<Modes>();
			Processes.Add(Modes.MODE_INIT, ModeInitStart, ModeInitProcess);
			Processes.Add(Modes.MODE_HOME, ModeHomeStart, ModeHomeProcess, ModeHomeEnd);
			Processes.Add(Modes.MODE_INTERCEPT, ModeInterceptStart, ModeInterceptProcess, ModeInterceptEnd);
			Processes.Add(Modes.MODE_NOTICE, ModeNoticeStart, ModeNoticeProcess, ModeNoticeEnd);
			Processes.Add(Modes.MODE_UPLOAD_ICON, ModeUploadIconStart, ModeUploadIconProcess);
			Processes.Add(Modes.MODE_LOADING, ModeLoadingStart, ModeLoadingProcess, ModeLoadingEnd);
			Processes.Add(Modes.NEWCLOTH_LOAD, ModeNewClothLoadStart, ModeNewClothLoadProcess, ModeNewClothLoadEnd);
			Processes.Add(Modes.NEWCLOTH, ModeNewClothStart, ModeNewClothProcess, ModeNewClothEnd);
			Processes.Add(Modes.MODE_RELOGIN, ModeReloginStart, ModeReloginProcess, ModeReloginEnd);
			Processes.Add(Modes.MODE_EXIT, ModeExit);

			mainCamera = Camera.main;
			// OnEnd undoes this field-of-view change with revertFov.
			GameVariables.cameraManager.setFovDirect(60f, true);

			//リログイン処理へ
			if (lm.MyPageRelogin)
			{
				Processes.Change(Modes.MODE_RELOGIN);
			}
			else
			{
				Processes.Change(Modes.MODE_INIT);
			}

			if (mypageCircle == null)
			{
				// Created at most once per scene instance. OnEnd and OnCloseLayout destroy it and
				// set the field to null, so the next Init creates it again.
				mypageCircle = (GameObject)GameObject.Instantiate(Resources.Load("prefabs/groundCircle/WebHome"));
			}
			mypageCircle.SetActive(false);

			ConnectApiMypage = new ApiConnect();

			DelayIndicatorTime = DateTime.Now.AddSeconds(1);
			isVisibleDelayIndicator = true;
		}

		public override void OnStart()
		{

			lm.debugWebHomeStartTime = System.DateTime.Now;
			lm.debugWebHomeEndTime = lm.debugWebHomeStartTime;


			Init();
		}

		public override void OnResume()
		{
			Init();
		}

		/// <summary>
		/// Tears down everything the scene built: it restores the field of view, hides the shared
		/// player, and destroys the ground circle, pet UI, atlas, avatar UI and native UI.
		/// </summary>
		public override void OnEnd()
		{
			GameVariables.cameraManager.revertFov();
			CharObject cobj = GameVariables.GetPlayerObjectAt(0);
			if (cobj != null)
			{
				cobj.SetVisible(false);
			}
			if (mypageCircle != null)
			{
				GameObject.Destroy(mypageCircle);
				mypageCircle = null;
			}

			if ( petUI != null ) {
				petUI.Destroy();
				petUI = null;
			}
			if ( atlasLoader != null ) {
				atlasLoader.Release();
				atlasLoader = null;
			}

			DestroyAvatarUI();

			DestroyNativeUI();
		}

		public override void OnSuspend()
		{

		}

		/// <summary>
		/// The current mode runs first. The two checks below then run every frame, whatever the
		/// mode.
		/// </summary>
		public override void OnProcess()
		{
			Processes.Process();

			//プレイヤー情報取得が終わったら実行
			if (isLoadingMyPlayer && GameVariables.isDoneSharedPlayer(0))
			{
				CharObject cobj = GameVariables.createSharedPlayer(0, charPos, charAngle);
				cobj.PlayIdling(0.0f);
				if ( !isBeingUploadedAvatarIcon ) {
					cobj.SetVisible(true);
					mypageCircle.SetActive(true);
				}
				isLoadingMyPlayer = false;
			}

			// Opens the indicator only if nothing has shown it already, and only once per arming.
			if (isVisibleDelayIndicator && DateTime.Now > DelayIndicatorTime)
			{
				if (!lm.IsIndicatorVisibility())
				{
					lm.OpenIndicator();
				}
				isVisibleDelayIndicator = false;
			}
		}


		/// <summary>
		/// Does the same teardown as OnEnd except the field-of-view revert, atlas release and
		/// avatar UI; in addition, it hides the background texture.
		/// </summary>
		public override void OnCloseLayout()
		{
			base.OnCloseLayout();

			CharObject cobj = GameVariables.GetPlayerObjectAt(0);
			if (cobj != null)
			{
				cobj.SetVisible(false);
			}
			if (mypageCircle != null)
			{
				GameObject.Destroy(mypageCircle);
				mypageCircle = null;
			}
			lm.SetBgGUITextureActive(false);
			if ( petUI != null ) {
				petUI.Destroy();
				petUI = null;
			}

			DestroyNativeUI();
		}

		public override void OnBackScene()
		{
			OpenApplicationQuitDialog();
		}

		public override void OnDraw()
		{
		}

		/// <summary>
		/// Starts the profile request, places the camera, and clears the background texture until
		/// the response arrives.
		/// </summary>
		void ModeInitStart()
		{
			ConnectApiMypage.Init(ApiUrl.API_ID.PROFILE_START, true, true, false);
			ConnectApiMypage.Start();

			mainCamera.transform.position = cameraPos;
			mainCamera.transform.rotation = cameraAngle;

			lm.SetBgGUITexture(null, bgPos, bgScale);
		}

		void ModeInitProcess()
		{
			//----phase 1 Api通信 MyPageStart
			ConnectApiMypage.Process();

			// STATE_SUCCESS is the only state treated as a finished response; until then the call is
			// polled every frame.
			if (ConnectApiMypage.IsDone && ConnectApiMypage.State == ApiConnect.STATE_SUCCESS)
			{
				// The background switches to home_bg only after a successful response.
				IDictionary dic = (IDictionary)Json.Deserialize(ConnectApiMypage.ResponseJson);

				
				lm.SetBgGUITexture("texture/home_bg", bgPos, bgScale);

				//いつものリザルトコードを確認
				int resultCode = JsonAccessor.TryGetValueJ(dic, "resultCode", 0);
				// resultCode defaults to 0 when it is missing, so a response without one counts as
				// a failure and changes to the mypage scene.
				if (resultCode == 1)
				{
					playerInfo = dic;
					Processes.Change(Modes.MODE_INTERCEPT);
				}
				else
				{
					lm.ChangeSceneMypage();
				}
			}
		}

		/// <summary>
		/// Runs on the first pass and again each time a notice is dismissed, so the mypage request
		/// is sent on every entry while the atlas loads only once.
		/// </summary>
		void ModeInterceptStart()
		{
			ConnectApiMypage.Init(ApiUrl.API_ID.MYPAGE_START, true, true, false);
			ConnectApiMypage.Start();

			if (atlasLoader == null) {
				atlasLoader = EaNGUIManager.LoadAtlas("home/Home", "home");
			}
		}

		void ModeInterceptProcess()
		{
			ConnectApiMypage.Process();
			// Waits for both the request and the atlas. A finished request in any state other than
			// success sends the game to the title.
			if (ConnectApiMypage.IsDone && atlasLoader.IsDone()) {
				if (ConnectApiMypage.State == ApiConnect.STATE_SUCCESS)
				{
					string responseJson = ConnectApiMypage.ResponseJson;
					
					IDictionary dic = (IDictionary)Json.Deserialize( responseJson );

					//いつものリザルトコードを確認
					int resultCode = JsonAccessor.TryGetValueJ(dic, "resultCode", 0);
					int intercept = JsonAccessor.TryGetValueJ(dic, "intercept", 0);

					if (resultCode == 1)
					{
						//メンテナンス確認
						if (dic.Contains("isClearCacheDisk"))
						{
							int isClearCacheDisk = JsonAccessor.TryGetValueJ(dic, "isClearCacheDisk", 0);
							if (isClearCacheDisk == 1)
							{
								lm.ClearCacheDisk();
								lm.OpenAlert(LayoutUrl.GetUrl(LayoutUrl.PARTS_URL.DATA_UPDATE), null, null);
								Processes.Change(Modes.MODE_EXIT);
								return;
							}
						}
						//レイアウト確認
						if (intercept == 1)
						{
							//お知らせ画面表示
							noticeInfo = dic;
							Processes.Change(Modes.MODE_NOTICE);

						}
						else
						{
							//インターセプトがなさそうなら。。。
							CntlAudio.GetInstance().setBgmNo(CntlAudio.BGM_ID.MYPAGE);
							CntlAudio.GetInstance().playBgm(true);

							//プレイヤー情報の反映
							GameVariables.updateSharedPlayer(playerInfo, 0);


							// Example: on the first visit currentAvatarInfo is null, so it is
							// created, filled from the player's avatar, and an upload is queued. A
							// later visit with the same info queues no upload.
							if ( GameVariables.IsUsedAvatar ) {
								AvatarInfo avatarInfo = GameVariables.GetPlayerAvatarInfoAt(0);
								if ( currentAvatarInfo != null 
										&& currentAvatarInfo.IsSameInfo(avatarInfo, false) ) {
									isBeingUploadedAvatarIcon = false;
								}
								else {
									if ( currentAvatarInfo == null ) {
										currentAvatarInfo = new AvatarInfo();
									}
									currentAvatarInfo.SetInfo(avatarInfo);
									isBeingUploadedAvatarIcon = true;
								}
							}
							else {
								isBeingUploadedAvatarIcon = false;
							}
							
							// OnProcess builds the shared player from this point, once its data is
							// ready.
							isLoadingMyPlayer = true;
							
							layoutJsonString = string.Copy(responseJson);

							// With an upload pending, ModeUploadIconProcess opens the home layout
							// later, after the player has loaded.
							if ( isBeingUploadedAvatarIcon ) {
								Processes.Change(Modes.MODE_UPLOAD_ICON);
							}
							else {
								OpenHomeLayout();
								Processes.Change(Modes.MODE_LOADING);
							}
						}
					}
					else
					{
						lm.ChangeSceneTitle();
					}

				}
				else
				{
					//なぜか失敗したら・・・
					//こまるよ。
					lm.ChangeSceneTitle();
				}
			}
		}

		void ModeInterceptEnd()
		{
		}

		/// <summary>
		/// Clears the stored login, starts a new one with the indicator open, and disarms the
		/// delayed indicator because it is already shown.
		/// </summary>
		void ModeReloginStart()
		{
			DrateDor.Controller.ClearCurrentLoginData();
			DrateDor.Controller.StartLogin();
			lm.OpenIndicator();
			isVisibleDelayIndicator = false;
		}
		void ModeReloginProcess()
		{

			// On success the flow starts again from the profile request; on failure it goes to
			// the title.
			if (DrateDor.Controller.CheckLogin())
			{
				//リログインが成功したらまた起点に戻る
				Processes.Change(Modes.MODE_INIT);
				return;
			}

			if (DrateDor.Controller.IsLoginFailed())
			{
				//リログイン失敗
				lm.ChangeSceneTitle();
			}

		}
		/// <summary>
		/// Clears the relogin flag so a later Init starts at MODE_INIT, and closes the indicator
		/// opened in ModeReloginStart.
		/// </summary>
		void ModeReloginEnd()
		{
			lm.MyPageRelogin = false;
			lm.CloseIndicator("SceneWebHome.ModeReloginEnd");
		}

		/// <summary>
		/// Picks the notice action by key precedence: page first, then appcommand, then url with an
		/// optional layout type. An empty page or appcommand value, or a response with none of the
		/// three keys, goes straight back to intercept mode with the indicator open.
		/// </summary>
		void ModeNoticeStart()
		{
			lm.CloseIndicator("SceneWebHome.ModeNoticeStart");
			if (noticeInfo != null)
			{
				if (noticeInfo.Contains("page"))
				{
					string url = JsonAccessor.TryGetValueJ(noticeInfo, "page", string.Empty);

					if (string.IsNullOrEmpty(url))
					{
						lm.OpenIndicator();
						Processes.Change(Modes.MODE_INTERCEPT);
					}
					else
					{
						string appUrl = "appcommand://page=" + url;

						AppCommand ac = new Gui.AppCommand(appUrl);
						ac.Execute();
					}
				}
				else if (noticeInfo.Contains("appcommand"))
				{
					string appcommand = JsonAccessor.TryGetValueJ(noticeInfo, "appcommand", string.Empty);

					if (string.IsNullOrEmpty(appcommand))
					{
						lm.OpenIndicator();
						Processes.Change(Modes.MODE_INTERCEPT);
					}
					else
					{
						AppCommand ac = new Gui.AppCommand(appcommand);
						ac.Execute();
					}
				}
				else
				{

					//レイアウトの種類を確認
					int layoutType = 0;
					if (noticeInfo.Contains("layout"))
					{
						layoutType = lm.GetLayoutTypeForString(JsonAccessor.TryGetValueJ(noticeInfo, "layout", string.Empty));
					}
					//urlあるなら切り替え
					if (noticeInfo.Contains("url"))
					{
						isNoticeIndicator = true;
						lm.OpenIndicator();
						isVisibleDelayIndicator = false;

						string url = JsonAccessor.TryGetValueJ(noticeInfo, "url", string.Empty);
						if (layoutType != 0)
						{
							if (layoutType == 1)
							{
								lm.ChangeSceneWebmain(LayoutUrl.GetUrl(url));
							}
							else
							{
								lm.OpenLayout(layoutType, LayoutUrl.GetUrl(url), false);
							}
						}
						else
						{
							//通知画面が来たらMainは非表示になるのである  ただしまずいのは
							//起動時のサーバーアクセス回りだろう。

							lm.OpenInfo(LayoutUrl.GetUrl(url));
							// Only this branch sets openedInfoView, so only here does closing the
							// notice lead back to intercept mode.
							openedInfoView = true;
						}
					}
					else
					{
						lm.OpenIndicator();
						Processes.Change(Modes.MODE_INTERCEPT);
					}

				}
			}
		}

		/// <summary>
		/// Keeps the indicator in step with layout loading while the notice is shown, closing it
		/// once all loads finish and reopening it if loading starts again.
		/// </summary>
		void ModeNoticeProcess()
		{

			{
				LayoutManager lm = LayoutManager.GetInstance();

				if (isNoticeIndicator && lm.IsLoadFinishedAll())
				{
					lm.CloseIndicator("[SceneWebHome] ModeNoticeProcess");
					isNoticeIndicator = false;
					Resources.UnloadUnusedAssets();
				}
				if (!isNoticeIndicator && !lm.IsLoadFinishedAll())
				{
					lm.OpenIndicator();
					isNoticeIndicator = true;
					isVisibleDelayIndicator = false;
				}

				if (openedInfoView && !lm.IsInfoVisibility())
				{
					openedInfoView = false;
					Processes.Change(Modes.MODE_INTERCEPT);
				}

			}

		}

		void ModeNoticeEnd()
		{
		}

		/// <summary>
		/// Enables back handling, which ModeHomeEnd disables again. The first-home time is recorded
		/// only while it is still at or below DateTime.MinValue.
		/// </summary>
		void ModeHomeStart()
		{
			SetEnabledBackScene(true);

			if (lm.debugGameFirstHomeTime <= System.DateTime.MinValue)
			{
				lm.debugGameFirstHomeTime = System.DateTime.Now;
			}


			lm.debugWebHomeEndTime = DateTime.Now;

			isVisibleDelayIndicator = false;
			lm.CloseIndicator("ModeHomeStart"); ;
		}

		/// <summary>
		/// Any new load started from the home layout sends the scene back to loading mode, which
		/// returns here once all loads finish.
		/// </summary>
		void ModeHomeProcess()
		{
			//----phase 2 API受信後に実行するプロセス
			if (!lm.IsLoadFinishedAll())
			{
				Processes.Change(Modes.MODE_LOADING);
			}
		}

		void ModeHomeEnd()
		{
			SetEnabledBackScene(false);
		}

		void ModeUploadIconStart() {
			lm.OpenIndicator();
		}
		/// <summary>
		/// Works in stages across frames. It waits for the player to load, then starts the upload
		/// and hides the player and circle. It then polls for the upload's end, shows both again
		/// and opens the home layout.
		/// </summary>
		void ModeUploadIconProcess() {
			CharObject player = GameVariables.GetPlayerObjectAt(0);
			if ( isLoadingMyPlayer ) {
				// まだ実行禁止
			}
			else {
				if ( isBeingUploadedAvatarIcon ) {
					StartAvatarIconUpload();
					isBeingUploadedAvatarIcon = false;
					player.SetVisible(false);
					mypageCircle.SetActive(false);
				}
				// アイコン更新終了
				else if ( IsEndAvatarIconUpload() ) {
					player.SetVisible(true);
					mypageCircle.SetActive(true);
					
					// 通常プロセスに移行
					OpenHomeLayout();
					Processes.Change(Modes.MODE_LOADING);
					
					Resources.UnloadUnusedAssets();
				}
				
			}
					
		}
		
		void ModeLoadingStart()
		{
		}

		/// <summary>
		/// Once every layout load is done, it moves to home mode, closes the indicator and unloads
		/// assets that are no longer referenced.
		/// </summary>
		void ModeLoadingProcess()
		{
			//ローディング画面処理中。
			//もらったユーザー情報を利用してデータ構築する
			//パーツを作るのも終わったらー・・
			if (lm.IsLoadFinishedAll())
			{
				//メッセージ受信画面Closeへ。
				Processes.Change(Modes.MODE_HOME);
				lm.CloseIndicator("SceneWebHome.ModeLoadingEnd");
				Resources.UnloadUnusedAssets();
			}
		}

		void ModeLoadingEnd()
		{
		}


		/// <summary>
		/// Does nothing, so after the cache-clear alert the scene simply stays in this mode.
		/// </summary>
		void ModeExit()
		{

		}



		/// <summary>
		/// Hides the current player and starts loading the presentation models. With an avatar, it
		/// loads a copy of the avatar, falling back to tutorial data and applying the job's default
		/// parts during the tutorial. Without an avatar, it loads the other character. A stage
		/// model always loads too, and ModeNewClothLoadProcess polls these loads.
		/// </summary>
		void ModeNewClothLoadStart()
		{
			CharObject playerObj = GameVariables.GetPlayerObjectAt(0);
			if (playerObj != null)
			{
				playerObj.SetVisible(false);
			}
			lm.OpenIndicator();
			isVisibleDelayIndicator = false;

			if (GameVariables.IsUsedAvatar)
			{
				AvatarInfo info = GameVariables.GetPlayerAvatarInfoAt(0);
				if (info == null)
				{
					info = GameVariables.tutorialData.LoadAvatarInfo();
				}
				if (lm.IsTutorial())
				{
					info.OverrideDefaultJobParts(info.GetJob());
				}
				animeAvatarObj = new AvatarObject();
				animeAvatarObj.LoadFromInfo(info, false);
				isAnimeAvatarDone = false;
			}
			else
			{
				//newcloth戦用のChar
				playerNC = playerInfoNC.Load();
			}


			MonsterInfo monsterInfo = new MonsterInfo();
			monsterInfo.monsterModelId = 6003;
			newClothStage = monsterInfo.Load();
		}

		/// <summary>
		/// Returns early while any load is pending and changes to NEWCLOTH only after all of them
		/// are done. The finished avatar is hidden until the presentation starts.
		/// </summary>
		void ModeNewClothLoadProcess()
		{
			if (GameVariables.IsUsedAvatar)
			{
				if (!isAnimeAvatarDone)
				{
					if (animeAvatarObj.IsLoadDone())
					{
						animeAvatarObj.SetVisible(false);
						isAnimeAvatarDone = true;
					}
					else
					{
						return;
					}
				}
			}
			else
			{
				if (!playerNC.IsLoadDone)
				{
					return;
				}
			}

			if (!newClothStage.IsLoadDone)
			{
				return;
			}

			Processes.Change(Modes.NEWCLOTH);
		}

		/// <summary>
		/// Runs when leaving the load mode. It instantiates the loaded models hidden and makes sure
		/// the main camera has an Animation component with the cam_new_cloth clip. The clip is
		/// added only when it is missing, so repeated runs do not add it twice.
		/// </summary>
		void ModeNewClothLoadEnd()
		{
			if (!GameVariables.IsUsedAvatar)
			{
				playerNC.Create();
				playerNC.SetVisible(false);
			}

			newClothStage.Create();
			newClothStage.SetVisible(false);

			Animation animeComp = mainCamera.GetComponent<Animation>();
			if (null == animeComp)
			{
				animeComp = mainCamera.gameObject.AddComponent<Animation>();
			}
			animeComp.playAutomatically = false;

			if (animeComp.GetClip("cam_new_cloth") == null)
			{
				AnimationClip clipCamNewCloth = Resources.Load("camera/anim/cam_new_cloth", typeof(AnimationClip)) as AnimationClip;
				mainCamera.animation.AddClip(clipCamNewCloth, "cam_new_cloth");
			}
		}

		/// <summary>
		/// Places the character and the stage at the origin, plays the armor-get motion followed by
		/// a looping idle, narrows the field of view to 30 and starts the camera clip. The current
		/// sky clear flags and type are saved in clearFlagPrev and typePrev before the sky is
		/// switched.
		/// </summary>
		void ModeNewClothStart()
		{
			// 丸影消去
			mypageCircle.SetActive(false);

			if (GameVariables.IsUsedAvatar)
			{
				animeAvatarObj.SetVisible(true);

				CharObject charObj = animeAvatarObj.GetBaseBodyObject();
				charObj.transform.position = Vector3.zero;
				charObj.transform.rotation = Quaternion.identity;
				charObj.Play(CharObject.Motions.ArmorGet, 0f, false, 1f);
				charObj.Play(CharObject.Motions.ArmorGetIdle, 0f, true, 1f);
			}
			else
			{
				playerNC.SetVisible(true);
				playerNC.transform.position = Vector3.zero;
				playerNC.transform.rotation = Quaternion.identity;
				playerNC.Play(CharObject.Motions.ArmorGet, 0f, false, 1f);
				playerNC.Play(CharObject.Motions.ArmorGetIdle, 0f, true, 1f);
			}

			newClothStage.SetVisible(true);
			newClothStage.SetVisibleShadow(false);
			newClothStage.PlayAttack1(0f);

			GameVariables.cameraManager.setFov(30f, true);
			mainCamera.animation.Play("cam_new_cloth");

			clearFlagPrev = SkyManager.clearFlags;
			typePrev = SkyManager.Type;
			SkyManager.clearFlags = CameraClearFlags.Skybox;
			SkyManager.Type = SkyManager.Types.Type_1;
			SkyManager.Enable();


			lm.CloseIndicator("SceneWebHome.ModeNewClothStart");

			CntlAudio.GetInstance().stopBgm();
			CntlAudio.GetInstance().playSe(CntlAudio.SE_ID.WIN_RAID, 1.5f);
			openInterface = false;
			openNewClothAnimation = true;

			SetEnabledBackScene(true);
		}

		/// <summary>
		/// Waits until the camera clip has stopped or is within its last 3 seconds, then opens the
		/// follow-up layout once. Example: for a 10-second clip, the layout opens once the clip
		/// time reaches 7 seconds.
		/// </summary>
		void ModeNewClothProcess()
		{
			if ((mainCamera.animation.isPlaying) && (mainCamera.animation["cam_new_cloth"].time < mainCamera.animation["cam_new_cloth"].length - 3f))
			{
				return;
			}

			if (!openInterface)
			{

				if (lm.IsTutorial())
				{
					lm.OpenLayout(20);

				}
				else
				{
					lm.OpenLayout(19);

				}

				openInterface = true;
			}

		}

		/// <summary>
		/// Restarts the mypage BGM stopped in ModeNewClothStart and opens layout 3, the same layout
		/// OpenHomeLayout opens. It also disables the back handling that ModeNewClothStart enabled.
		/// </summary>
		void ModeNewClothEnd()
		{
			CntlAudio.GetInstance().setBgmNo(CntlAudio.BGM_ID.MYPAGE);
			CntlAudio.GetInstance().playBgm(true);

			lm.OpenLayout(3);

			SetEnabledBackScene(false);

		}

		/// <summary>
		/// Opens the home layout and builds its extras from layoutJsonString, which intercept mode
		/// must set first. The same JSON is parsed twice: as a dictionary for petInfo and as a
		/// wrapper for bgNumber and uiInfo.
		/// </summary>
		private void OpenHomeLayout() {
			lm.OpenLayout(3, null, true);
			GameVariables.HasEnteredHome = true;
			
			IDictionary layoutDic = (IDictionary)Json.Deserialize(layoutJsonString);
			JSONObjectWrapper wrapper = new JSONObjectWrapper(new JSONObject(layoutJsonString, -2, false, false));
			
			int bgNo = wrapper.GetInt("bgNumber");
			
			// Example: a bgNumber of 7 loads home/bg_0007. A value of 0 or less keeps the
			// background that is already set.
			if ( bgNo > 0 ) {
				string path = string.Format("home/bg_{0:D4}", bgNo);
				// Home背景
				lm.LoadBgAssetTexture(path, bgPos, bgScale);
			}
			
			if ( wrapper.ContainsKey("uiInfo") ) {
				CreateNativeUI(wrapper.GetJsonWrapper("uiInfo"));
			}
			
			// Show pet home UI if pet existed
			if(layoutDic.Contains("petInfo")) {
				// A petInfo value that is not a JSON object is ignored, and no pet UI is created.
				System.Collections.IDictionary petInfo = layoutDic["petInfo"] as System.Collections.IDictionary;
				if (petInfo != null) {
					EventPetInfo info = new EventPetInfo(petInfo, 0);
					CreatePetHomeUI(info);
				}
			}
		}
		/// <summary>
		/// Instantiates the HomeUI prefab under the NGUI anchor with unit scale and zero offset,
		/// then passes the uiInfo section to its script. DestroyNativeUI releases it.
		/// </summary>
		private void CreateNativeUI(JSONObjectWrapper uiInfo) {
			GameObject obj = GameObject.Instantiate(Resources.Load("prefabs/home/HomeUI")) as GameObject;
			obj.transform.parent = GameObject.Find(SceneBase.NGUI_ANCHOR).transform;
			obj.transform.localScale = Vector3.one;
			obj.transform.localPosition = Vector3.zero;
			obj.SetActive(true);


			nativeUI = obj.GetComponent<NativeHomeUIScript>();
			nativeUI.SetInfo(uiInfo);
		}
		private void DestroyNativeUI() {
			if ( nativeUI != null ) {
				nativeUI.Destroy();
				nativeUI = null;
			}
		}

		/// <summary>
		/// Builds the pet UI the same way under the NGUI anchor. OnEnd and OnCloseLayout destroy
		/// it.
		/// </summary>
		private void CreatePetHomeUI(EventPetInfo petInfo) {
			GameObject obj = GameObject.Instantiate(Resources.Load ("prefabs/atlas/pet/EventPetHomeUI")) as GameObject;
			obj.transform.parent = GameObject.Find(SceneBase.NGUI_ANCHOR).transform;
			obj.transform.localScale = Vector3.one;
			obj.transform.localPosition = Vector3.zero;
			this.petUI = obj.GetComponent<PetHomeUIScript>();
			this.petUI.Initialize(petInfo);
		}


	}
}
