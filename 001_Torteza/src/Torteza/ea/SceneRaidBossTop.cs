/*
 * Raid and guild top page. Init runs on start and resume; it rebuilds a six-mode state machine and
 * arms a delayed loading indicator. MODE_INIT places the camera and the slot 0 player.
 * MODE_INTERCEPT sends the term-start request and branches on the response: an intercept flag goes
 * to MODE_NOTICE to show a page, a cache-clear flag shows an alert and stops in MODE_EXIT, and
 * otherwise the top layout opens and MODE_LOADING waits for it. The player and a guild background
 * load only when a no-boss flag is set.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using AppDebug;
using MiniJSON;
using Torteza.Net;
using Torteza.Scene;
using Web;
using Torteza.Resource;
using Torteza.Resource.AssetLoader;
using Gui;

namespace Torteza.ea
{
	public class SceneRaidBossTop : SceneEaBase
	{
		/// <summary>
		/// charPosWide replaces this when isScreenWide is set.
		/// </summary>
		private Vector3 charPos = new Vector3(-5f, 32f, 0f);
		private Quaternion charAngle = new Quaternion(0, -1, 0, -0.25f);
		private Vector3 charPosWide = new Vector3(3f, 27f, -20f);
		private Vector3 cameraPos = new Vector3(25f, 50f, -100f);
		private Quaternion cameraAngle = new Quaternion(0, 0, 0, 0);

		private Vector3 bgBossPos = new Vector3(0.5f, 0.71f, 0f);
		private Vector3 bgBossScale = new Vector3(1f, 0.76f, 0f);
		/// <summary>
		/// Normalised screen position and scale for the guild background; on wide screens
		/// ModeInterceptProcess scales y down in place.
		/// </summary>
		private Vector3 bgGuildPos = new Vector3(0.5f, 0.71f, 0f);
		private Vector3 bgGuildScale = new Vector3(1f, 0.76f, 0f);

		private ProcessStateTransition<Modes> Processes;
		private ApiConnect ConnectApi;
		private LayoutManager lm = LayoutManager.GetInstance();
		/// <summary>
		/// Raw response kept from MODE_INTERCEPT so that ModeNoticeStart can parse it after the
		/// mode change.
		/// </summary>
		private string NoticeJsonStr;

		/// <summary>
		/// Empty unless the scene parameters carry serialId; when set, it is posted with the
		/// request and passed to the opened layout.
		/// </summary>
		private string serialId=string.Empty;
		/// <summary>
		/// Set when a notice opens through OpenInfo; ModeNoticeProcess waits for that view to close
		/// and then sends the request again.
		/// </summary>
		private bool openedInfoView = false;

		/// <summary>
		/// True only in the two no-boss branches; otherwise MODE_LOADING waits for neither the
		/// player nor the background.
		/// </summary>
		private bool isPlayerEnabled = false;

		private enum Modes
		{
			MODE_INIT,
			MODE_INTERCEPT,
			MODE_NOTICE,
			MODE_LOADING,
			MODE_HOME,
			MODE_EXIT
		};
		
		public SceneRaidBossTop()
		{ }
		
		private void Init()
		{
			Processes = new ProcessStateTransition<Modes>();

			// Reset so that a resume starts without the previous background path or player flag.
			bgPath = null;
			isPlayerEnabled = false;

			Processes.Add(Modes.MODE_INIT,ModeInit);
			Processes.Add(Modes.MODE_INTERCEPT,ModeInterceptStart,ModeInterceptProcess,ModeInterceptEnd);
			Processes.Add(Modes.MODE_NOTICE,ModeNoticeStart,ModeNoticeProcess,ModeNoticeEnd);
			Processes.Add(Modes.MODE_LOADING,ModeLoadingStart,ModeLoadingProcess,ModeLoadingEnd);
			Processes.Add(Modes.MODE_HOME,ModeHome);
			Processes.Add(Modes.MODE_EXIT,ModeExit);

			Processes.Change(Modes.MODE_INIT, 0);

			ConnectApi = new ApiConnect();

			// indicator遅延表示用
			DelayIndicatorTime = DateTime.Now.AddSeconds((double)DELAY_INDICATOR_SEC);
			IsVisibleDelayIndicator = true;
		}

		public override void OnStart()
		{
			Init();
			if(Params != null)
			{
				// UrlParamから渡されたパラメータがあれば利用する
				if(Params.Contains("serialId"))
				{
					// Read only on start; OnResume does not reset it, so a resume keeps the
					// serialId from the first start.
					serialId = Params["serialId"].ToString();
				}
			}
		}

		public override void OnResume()
		{
			Init();
		}
		
		public override void OnSuspend()
		{ }

		public override void OnEnd()
		{
			NullObject._(
				GameVariables.GetPlayerObjectAt(0)
				,o=>o.SetVisible(false)
			);

			// 画角を戻す
			GameVariables.cameraManager.revertFov();

			// The bundle is detached from the layout before it is unloaded, so the background no
			// longer uses it.
			if(bgAssetBundle != null)
			{
				lm.SetBgGUITexture(null);
				ResourceManager.UnuseAssetBundleWithUnload(bgAssetBundle);
				bgAssetBundle = null;
			}
			
			if(topFrameObj != null)
			{
				UnityEngine.Object.Destroy(topFrameObj);
				topFrameObj = null;
			}
		}

		// 1秒以内に読み込みが終わればローディング画面は表示しない
		private const float DELAY_INDICATOR_SEC = 1.0f;
		// 遅延indicatorを表示するタイミングをチェックする。
		private bool IsVisibleDelayIndicator;
		// 遅延表示用カウントダウン(SECで指定された秒数後にローディング画面を表示する)
		private DateTime DelayIndicatorTime;

		public override void OnProcess()
		{
			// The state handlers run first, so a mode that closes the indicator this frame clears
			// the flag before the delay check.
			Processes.Process();
			// 指定秒数後にローディング画面を表示する
			if ((IsVisibleDelayIndicator == true) && (DateTime.Now > DelayIndicatorTime))
			{
				if (!lm.IsIndicatorVisibility())
				{
					// まだ未表示だったら表示
					lm.OpenIndicator();
				}
				IsVisibleDelayIndicator = false;
			}
		}

		public override void OnDraw()
		{ }

		public override void OnBackScene()
		{
			// Back navigation leads to the encountered-list scene.
			LayoutManager.GetInstance().ChangeSceneEncounteredList();
		}

		private void ModeInit()
		{
			// Positioned only if slot 0 already has a loaded object; MODE_LOADING creates it again
			// at charPos or charPosWide.
			CharObject player = GameVariables.GetPlayerObjectAt(0);
			if(player != null && player.obj != null){
				player.transform.position = charPos;
				player.transform.rotation = charAngle;
				player.PlayIdling(0.5f, false, false);

			}
			
			Camera.main.transform.position = cameraPos;
			Camera.main.transform.rotation = cameraAngle;
			GameVariables.cameraManager.setFov(60.0f);
			
			lm.SetBgGUITexture(null);
			
			// MODE_INIT finishes in one pass and moves straight on.
			Processes.Change(Modes.MODE_INTERCEPT, 0);
		}

		private void ModeInterceptStart()
		{
			Resources.UnloadUnusedAssets();

			ConnectApi.Init(ApiUrl.API_ID.TERM_START);

			// from情報がある場合は送る
			if( ! string.IsNullOrEmpty(FromSceneName) && string.Compare(FromSceneName, "quest")==0)
			{
				ConnectApi.AddGetParam("from",FromSceneName);
			}

			// 通信イベント用のserialIdがある場合は送る
			if(! string.IsNullOrEmpty( serialId ) )
			{
				ConnectApi.AddPostParam("serialId",serialId);
			}

	        ConnectApi.Start();
		}

		private void ModeInterceptProcess()
		{
			ConnectApi.Process();
			
			if (ConnectApi.IsDone)
			{
				if(ConnectApi.State == ApiConnect.STATE_SUCCESS)
				{
					string responseJson = ConnectApi.ResponseJson;
					
					IDictionary data = Json.Deserialize(responseJson) as IDictionary;
					
					// Missing keys read as 0, so a response without intercept is handled as a
					// normal top page.
					int resultCode = JsonAccessor.TryGetValueJ(data, "resultCode", 0);
					int intercept = JsonAccessor.TryGetValueJ(data, "intercept", 0);
					// The scores are sent after both the notice and normal paths, but not after
					// the cache-clear path, which returns first.
					bool isBattleInfo = data.Contains("battleInfo");

					
					if(resultCode == 1)
					{
						if (intercept == 1)
						{
							NoticeJsonStr = responseJson;
							Processes.Change(Modes.MODE_NOTICE, 0);
						}
						else
						{
							if (data.Contains("isClearCacheDisk"))
							{
								int isClearCacheDisk = JsonAccessor.TryGetValueJ(data, "isClearCacheDisk", 0);
								if (isClearCacheDisk == 1)
								{
									// CacheClearの途中でLifeCycleから再開したが、画像が見れない等のエラーを確認しても、
									// クリアされない不具合があった為、CacheClearでダウンロード済みになっていないのに、
									// マイページに戻っている為「データ更新中」を表示する。

									//キャッシュ情報のクリア
									lm.ClearCacheDisk();
									lm.OpenAlert(LayoutUrl.GetUrl(LayoutUrl.PARTS_URL.DATA_UPDATE));
									Processes.Change(Modes.MODE_EXIT, 0);
									return;
								}
							}
							// Back navigation is enabled only once the cache-clear check has
							// passed.
							SetEnabledBackScene(true);

							int isNormalBossNone = JsonAccessor.TryGetValueJ(data, "isNormalBossNone", 0);
							int isMatchBossNone = JsonAccessor.TryGetValueJ(data, "isMatchBossNone", 0);

							// isNormalBossNone wins when both flags are 1; either flag takes the
							// player from this response and picks a guild background.
							if(isNormalBossNone == 1)
							{
								bgPath = "textures/guild/guild_normal";
								
								GameVariables.updateSharedPlayer(data, 0);

								CntlAudio cntlAudio = CntlAudio.GetInstance();
								cntlAudio.setBgmNo(CntlAudio.BGM_ID.MYPAGE);
								cntlAudio.playBgm(true);

								isPlayerEnabled = true;
							}
							else if(isMatchBossNone == 1)
							{
								bgPath = "textures/guild/guild_match";
								
								GameVariables.updateSharedPlayer(data, 0);

								CntlAudio cntlAudio = CntlAudio.GetInstance();
								cntlAudio.setBgmNo(CntlAudio.BGM_ID.MYPAGE);
								cntlAudio.playBgm(true);
								
								isPlayerEnabled = true;
							}
							else
							{
								// With a boss active, the player is hidden and the background
								// turned off, and bgPath stays null, so no background loads.
								CharObject player = GameVariables.GetPlayerObjectAt(0);
								NullObject._(
									player
									,o=>o.SetVisible(false)
								);
								
								lm.SetBgGUITextureActive(false);

								CntlAudio cntlAudio = CntlAudio.GetInstance();
								cntlAudio.setBgmNo(CntlAudio.BGM_ID.TEAM);
								cntlAudio.playBgm(true);
							}

							{
								// serialId is forwarded to the layout only when set; otherwise
								// null is passed.
								IDictionary optionalParam=null;
								if(!string.IsNullOrEmpty(serialId))
								{
									optionalParam = new Dictionary<string,string>();
									optionalParam.Add("serialId",serialId);
								}
								lm.OpenLayout(2, null, true, optionalParam);
							}

							// 背景設定
							if(string.IsNullOrEmpty(bgPath) == false)
							{
								if(isScreenWide)
								{
									// ワイド向けの背景位置再計算
									bgGuildPos.y *= 1.5f / ((float)Screen.height / (float)Screen.width);
								}
								// トランスフォーム設定
								lm.SetBgTransform(bgGuildPos, bgGuildScale);
								// 背景ロード
								bgAssetLoader = ResourceManager.LoadAssetCacheOrDownload(bgPath, string.Empty, null, 2);
							}
							// ロード処理に移行
							Processes.Change(Modes.MODE_LOADING, 0);
						}
						
						if(isBattleInfo)
						{
							SendDataToGameCenter(data);
						}
					}
					else
					{
						lm.ChangeSceneTitle();
					}
				}
				else
				{
					lm.ChangeSceneTitle();
				}
			}
		}
		private void ModeInterceptEnd()
		{ }
		
		private void ModeLoadingStart()
		{
			// ワイド対応
			if(isScreenWide)
			{
				if(topFrameObj == null)
				{
					// Instantiated once; OnEnd destroys it.
					topFrameObj = UnityEngine.Object.Instantiate(Resources.Load("prefabs/TeamHeaderBg")) as GameObject;
				}
			}
		}
		
		private void ModeLoadingProcess()
		{
			bool CharLoadEnded;
			bool BgLoadEnded = false;

			// Without a player, only the layout's loading is awaited.
			if(isPlayerEnabled)
			{
				CharLoadEnded = GameVariables.isDoneSharedPlayer(0);
				// ProcessLoadBg returns true at once when no background loader was started.
				BgLoadEnded = ProcessLoadBg();
			}
			else
			{
				CharLoadEnded = true;
				BgLoadEnded = true;
			}

			if(lm.IsLoadFinishedAll() && BgLoadEnded && CharLoadEnded)
			{
				if(isPlayerEnabled)
				{
					CharObject charObj;
					if(isScreenWide)
					{
						charObj = GameVariables.createSharedPlayer(0, charPosWide, charAngle);
					}
					else
					{
						charObj = GameVariables.createSharedPlayer(0, charPos, charAngle);
					}
					charObj.PlayIdling(0, false, false);
					charObj.SetVisible(true);
				}
				
				Processes.Change(Modes.MODE_HOME, 0);
			}
		}
		private void ModeLoadingEnd()
		{
			lm.CloseIndicator("SceneRaidBossTop.ModeLoadingEnd");
			// Clearing the flag stops OnProcess from opening the delayed indicator after loading
			// has finished.
			IsVisibleDelayIndicator = false;
		}
		private void ModeNoticeStart()
		{
			lm.CloseIndicator("SceneRaidBossTop.ModeNoticeStart");
			IsVisibleDelayIndicator = false;

			// Parses the response saved in ModeInterceptProcess; layout and url are optional keys.
			IDictionary data = Json.Deserialize(NoticeJsonStr) as IDictionary;
			
			int layoutType = 0;
			string layoutStr = null;
			string url = null;
			bool doProcess = true;
			
			if (data.Contains("layout"))
			{
				layoutStr = data["layout"].ToString();
				layoutType = lm.GetLayoutTypeForString(layoutStr);
			}
			
			if (data.Contains("url"))
			{
				url = data["url"].ToString();
				
				string tuyrantTopUrl = LayoutUrl.GetUrl(LayoutUrl.PARTS_URL.TYRANT_TOP);
				// A url that resolves to the tyrant top page switches scene instead, and doProcess
				// skips the BGM change.
				if(LayoutUrl.GetUrl(url).CompareTo(tuyrantTopUrl)==0)
				{
					lm.ChangeSceneTyrantTop();
					doProcess = false;
				}
				else
				{
					isNoticeIndicator = true;
					lm.OpenIndicator();
					IsVisibleDelayIndicator = false;
					
					// A layout type of 0 opens the page in the info view, which is the only case
					// ModeNoticeProcess watches for closing.
					if (layoutType != 0)
					{
						lm.OpenLayout(layoutType, LayoutUrl.GetUrl(url), false);
					}
					else
					{
						lm.OpenInfo(LayoutUrl.GetUrl(url));
						openedInfoView = true;
					}
				}
			}
			else
			{
				// With no url there is nothing to show, so the request is sent again; the BGM
				// below is still set.
				Processes.Change(Modes.MODE_INTERCEPT, 0);
			}
			
			if(doProcess == true)
			{
				CntlAudio cntlAudio = CntlAudio.GetInstance();
				if (data.Contains("sound"))
				{
					string type = data["sound"].ToString();
					
					// raid picks the team BGM and tyrant the tyrant BGM; any other value or a
					// missing key gives the mypage BGM.
					if (type.CompareTo("raid") == 0)
					{
						cntlAudio.setBgmNo(CntlAudio.BGM_ID.TEAM);
					}
					else if (type.CompareTo("tyrant") == 0)
					{
						cntlAudio.setBgmNo(CntlAudio.BGM_ID.TYRANT);
					}
					else
					{                               
						cntlAudio.setBgmNo(CntlAudio.BGM_ID.MYPAGE);
					}
				}
				else{
					cntlAudio.setBgmNo(CntlAudio.BGM_ID.MYPAGE);
				}
				cntlAudio.playBgm(true);
			}
		}
		
		private void ModeNoticeProcess()
		{
			// These two checks tie the indicator to layout loading: it closes and back navigation
			// is enabled when loading ends, and it reopens if loading starts again.
			if(isNoticeIndicator && lm.IsLoadFinishedAll())
			{
				lm.CloseIndicator("[SceneRaidBossTop] ModeNoticeProcess");
				isNoticeIndicator = false;
				IsVisibleDelayIndicator = false;
				SetEnabledBackScene(true);
			}
			if(!isNoticeIndicator && !lm.IsLoadFinishedAll())
			{
				lm.OpenIndicator();
				isNoticeIndicator = true;
				IsVisibleDelayIndicator = false;
			}
			// Returning to MODE_INTERCEPT sends the term-start request again, so further notices
			// can follow before the top page opens.
			if(openedInfoView && !lm.IsInfoVisibility())
			{
				openedInfoView = false;
				Processes.Change(Modes.MODE_INTERCEPT, 0);
			}
		}
		private void ModeNoticeEnd()
		{ }
		
		private void ModeHome()
		{ }
		private void ModeExit()
		{ }

		/// <summary>
		/// Homeデータの「レイドボンバー倒した数等」をGameCenterに送る
		/// NULLのJsonは何もしない
		/// </summary>
		/// <param name="data">プレイヤーのステータス情報Json</param>
		private void SendDataToGameCenter(IDictionary data)
		{
			if(data == null)
			{
				return;
			}
			
			// Missing counts default to 0 and are still sent.
			IDictionary battleInfo = data["battleInfo"] as IDictionary;
			int normalBossCount = JsonAccessor.TryGetValueJ(battleInfo, "normalBossCount", 0);
			int rareBossCount   = JsonAccessor.TryGetValueJ(battleInfo, "rareBossCount",   0);
			
			
			EaGameCenter.SendLeaderboardScoreRaidBoss(normalBossCount,rareBossCount);
			EaGameCenter.SendAchievementForNormalRaidBoss(normalBossCount);
			EaGameCenter.SendAchievementForRareRaidBoss(rareBossCount);

		}

		private string bgPath;
		private UnityEngine.AssetBundle bgAssetBundle;
		private IAssetLoader bgAssetLoader;

		/// <summary>
		/// 背景ロード処理判断
		/// </summary>
		/// <returns>
		/// true：処理終了
		/// false：処理中
		/// </returns>
		private bool ProcessLoadBg()
		{
			// Returns true when no loader is pending, false while the download runs, and true once
			// the result, or its absence, has been applied.
			if(bgAssetLoader != null)
			{
				if(bgAssetLoader.IsDone)
				{
					// ロード済み
					if(bgAssetLoader.GetAsset != null)
					{
						// ロード済みで取得も済んだ
						bgAssetBundle = bgAssetLoader.GetAsset as AssetBundle;
						if(bgAssetBundle != null)
						{
							Texture tex = bgAssetBundle.mainAsset as Texture;
							lm.SetBgGUITexture(tex);
							// Registered under bgPath; OnEnd releases it through
							// UnuseAssetBundleWithUnload.
							ResourceManager.UseAssetBundle(bgPath, bgAssetBundle);
						}
						else
						{
							Log.Warning("ModeLoadingProcess - Null AssetBundle");
							lm.SetBgGUITexture(null);
						}
					}
					else
					{
						Log.Warning("ModeLoadingProcess - No AssetBundle");
						// ない場合は無しで対応
						lm.SetBgGUITexture(null);
					}
					// 処理終了
					ResourceManager.RemoveActiveAssetLoader(bgAssetLoader, false);
					bgAssetLoader = null;
					
					return true;
				}
				return false;
			}
			return true;
		}

		// ワイド対応
		private bool isScreenWide;
		// ワイド時の枠オブジェクト
		private GameObject topFrameObj;
		// お知らせ開いたかどうか
		private bool isNoticeIndicator=false;

	}
}
