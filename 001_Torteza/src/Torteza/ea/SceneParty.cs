/*
 * Shows up to three party members in front of a downloaded background. A state machine, stepped
 * once per OnProcess, starts in MODE_INIT, which sends the party-start request and waits for its
 * reply. It then moves to MODE_LOADING, which waits for each present member's shared player data,
 * the background image and the layout before placing the members. MODE_HOME falls back to
 * MODE_LOADING whenever the layout manager reports unfinished loading. The memberPresent flags set
 * from the response decide which slots are loaded and shown.
 */
using System;
using System.Collections;
using AppDebug;
using MiniJSON;
using UnityEngine;
using Torteza.Net;
using Torteza.Resource;
using Torteza.Resource.AssetLoader;
using Torteza.Scene;
using Web;
using Gui;

namespace Torteza.ea
{
	public class SceneParty : SceneEaBase
	{
		private const string BG_IMAGE_BASE_PATH = "party/background/party_bg_";
		private const string BG_IMAGE_EXTENSION = ".jpg";
		/// <summary>
		/// Vertical offset passed to SetBgLayoutPosition once the downloaded background has been
		/// applied.
		/// </summary>
		private const float BG_POSTITION_TOP = 94f;
		private const int BG_IMAGE_WIDTH = 480;
		private const int BG_IMAGE_HEIGHT = 512;
		
		/// <summary>
		/// Per-slot placement, indexed like memberPresent; OnStart fills slots 0 to 2, with slot 0
		/// nearer the camera at z 20 and slots 1 and 2 to either side at z 45.
		/// </summary>
		private Vector3[] charPos = new Vector3[AppConfig.PartyMaxNum];
		private Quaternion[] charAngle = new Quaternion[AppConfig.PartyMaxNum];
		private Vector3 charScale = new Vector3(1f, 1f, 1f);
		private Vector3 cameraPos = new Vector3(0f, 30f, -100f);
		private float cameraAngle = 6f;
		private Vector3 bgPos = new Vector3(0.5f, 0.55f, 0f);
		private Vector3 bgScale = new Vector3(1f, 0.66f, 0f);

		private ApiConnect ConnectApiParty;
		private LayoutManager lm = LayoutManager.GetInstance();
		private int partyNum;
		/// <summary>
		/// Set per slot from the members in the party-start response; only flagged slots are waited
		/// on and shown in MODE_LOADING.
		/// </summary>
		private bool[] memberPresent = new bool[AppConfig.PartyMaxNum];
		/// <summary>
		/// Pending background download; while it is set, MODE_LOADING keeps waiting, and it is
		/// cleared once the image has been applied.
		/// </summary>
		private IAssetLoader bgLoader;

		public SceneParty()
		{ }
		
		private enum Modes
		{
			MODE_INIT,
			MODE_LOADING,
			MODE_HOME
		};
		private ProcessStateTransition<Modes> Processes;
		
		public override void OnStart()
		{
			int i = 0;
			charPos[i] = new Vector3(0f, 0f, 20f);
			charAngle[i] = new Quaternion(0, -1, 0, 0);
			++i;
			charPos[i] = new Vector3(-30f, 0f, 45f);
			charAngle[i] = new Quaternion(0, -1, 0, -0.25f);
			++i;
			charPos[i] = new Vector3(30f, 0f, 45f);
			charAngle[i] = new Quaternion(0, -1, 0, 0.25f);

			Processes = new ProcessStateTransition<Modes>();
			// MODE_INIT is registered without an end handler; the other two modes have all three.
			Processes.Add(Modes.MODE_INIT, ModeInitStart, ModeInitProcess, null );
			Processes.Add(Modes.MODE_LOADING, ModeLoadingStart, ModeLoadingProcess, ModeLoadingEnd );
			Processes.Add(Modes.MODE_HOME, ModeHomeStart, ModeHomeProcess, ModeHomeEnd );

			// Created before switching to MODE_INIT, whose handlers use it.
			ConnectApiParty = new ApiConnect();

			Processes.Change(Modes.MODE_INIT, 0);
		}
		

		public override void OnEnd()
		{
			for(int i = 0; i < AppConfig.PartyMaxNum; i++)
			{
				CharObject player = GameVariables.GetPlayerObjectAt(i);
				if(player != null && player.obj != null)
				{
					// Resets the scale that MODE_LOADING set to charScale before the object is
					// hidden.
					player.transform.localScale = Vector3.one;
					player.SetVisible(false);
				}
			}
			// 画角を戻す
			GameVariables.cameraManager.revertFov();
			
			lm.CloseIndicator("SceneParty.OnEnd");
			lm.CloseLayout(null,"SceneParty:OnEed",false);
			Resources.UnloadUnusedAssets();
		}

		public override void OnProcess()
		{
			Processes.Process();
		}

		public override void OnDraw()
		{ }
		
		public override void OnSuspend()
		{ }
		
		public override void OnResume()
		{ }
		
		private void ModeInitStart()
		{
			Resources.UnloadUnusedAssets();
			
			ConnectApiParty.Init(ApiUrl.API_ID.PARTY_START);
			
			string sessionID = DrateDor.Controller.ConnectSessionID;
			// The page parameter id is appended to the URL and the session id is posted, each only
			// when it is non-null.
			if(lm.pageParamId != null){ ConnectApiParty.AddUrl(lm.pageParamId); }
			if(sessionID != null){ ConnectApiParty.AddPostParam(DrateDor.Controller.COOKIE_GAME_SESSION, sessionID); }
			ConnectApiParty.Start();
			
			Camera.main.transform.position = cameraPos;
			Camera.main.transform.rotation = Quaternion.AngleAxis(cameraAngle, Vector3.right);
			GameVariables.cameraManager.setFov(60.0f);
			// 背景
			lm.SetBgGUITexture(null, bgPos, bgScale);
			
			lm.OpenLayout(21);
			
			lm.OpenIndicator();
		}
		
		private void ModeInitProcess()
		{
			ConnectApiParty.Process();
			
			// Polled every frame in MODE_INIT; a request that finishes in any state other than
			// success also returns to the title scene.
			if (ConnectApiParty.IsDone)
			{
				if(ConnectApiParty.State == ApiConnect.STATE_SUCCESS)
				{
					IDictionary data = Json.Deserialize(ConnectApiParty.ResponseJson) as IDictionary;
					// Reset because partyNum counts only the members found in this response.
					partyNum = 0;
					// Any result code other than 1 sends the player back to the title scene.
					if(JsonAccessor.TryGetValueJ(data, "resultCode", 0) == 1)
					{
						IDictionary shareMembers = (IDictionary)data["members"];
						// The three keys map in order to slots 0, 1 and 2; a key absent from
						// members leaves its slot unflagged and hides any existing object there.
						string[] memberKeys = {"member1", "member2", "member3"};
						int i = 0;
						foreach(string key in memberKeys)
						{
							CharObject player = GameVariables.GetPlayerObjectAt(i);
							memberPresent[i] = shareMembers.Contains(key);
							if(memberPresent[i])
							{
								// メンバーがシェア対象になったので、最新情報に更新する
								GameVariables.updateSharedPlayer((IDictionary)shareMembers[key], i);
								partyNum++;
							}
							else if(player != null)
							{
								// シェア対象じゃなくなったので、他ページのみの情報であることを示す
								player.SetVisible(false);
							}
							i++;
						}
						
						// Defaults to 1 when the key is absent; an id of 7 is formatted as 007,
						// giving party/background/party_bg_007.jpg.
						int backgroundId = 1;
						if(data.Contains("backgroundId"))
						{
							// ギルド設定中のパーティ情報の場合は背景IDが0で来る
							backgroundId = JsonAccessor.TryGetValueJ(data, "backgroundId", 1);
						}
						// 背景IDから背景画像を設定
						string backgroundIdStr = backgroundId.ToString("000");
						string bgUrl = BG_IMAGE_BASE_PATH + backgroundIdStr + BG_IMAGE_EXTENSION;
						bgLoader = ResourceManager.LoadImagesDownload(bgUrl, string.Empty, true);
						
						Processes.Change(Modes.MODE_LOADING, 0);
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
			else
			{
				// 引き継ぎ通信中のパートの為、現時点では処理無し
			}
		}
		private void ModeLoadingStart()
		{
		}
		
		private void ModeLoadingProcess()
		{
			// Also cleared while the background is still downloading, so it gates both the
			// characters and the image.
			bool CharLoadEnded = true;
			
			// Checks only the slots whose member was present in the response.
			for(int i = 0; i < memberPresent.Length; i++)
			{
				if(memberPresent[i] && !GameVariables.isDoneSharedPlayer(i))
				{
					CharLoadEnded = false;
				}
			}
			if(bgLoader != null)
			{
				if(bgLoader.IsDone)
				{
					byte[] data = bgLoader.GetAsset as byte[];
					// LoadImage decodes the downloaded bytes and resizes the 0 by 0 placeholder
					// texture to the image size.
					Texture2D tex = new Texture2D(0, 0, TextureFormat.RGB24, false);
					tex.LoadImage(data);
					lm.SetBgGUITexture(tex);
					lm.SetBgLayoutPosition(0f,BG_POSTITION_TOP);
					// Releasing and nulling the loader makes this branch run once; later frames
					// only check the characters.
					ResourceManager.RemoveActiveAssetLoader(bgLoader, false);
					bgLoader = null;
				}
				else
				{
					CharLoadEnded = false;
				}
			}
			if(lm.IsLoadFinishedAll() && CharLoadEnded)
			{
				for(int i = 0; i < memberPresent.Length; i++)
				{
					if(!memberPresent[i])
					{
						continue;
					}
					// A null result leaves that slot out without stopping the others.
					CharObject player = GameVariables.createSharedPlayer(i, charPos[i], charAngle[i]);
					if(player != null)
					{
						player.transform.localScale = charScale;
						player.PlayIdling(0.0f, false, false);
						player.SetVisible(true);
					}
				}
								
				Processes.Change(Modes.MODE_HOME, 0);
			}
		}
		private void ModeLoadingEnd()
		{
			// Closes the indicator opened in ModeInitStart; it runs on every exit from
			// MODE_LOADING, including the exits after returning from MODE_HOME.
			lm.CloseIndicator("SceneParty.ModeLoadingEnd");
		}
		private void ModeHomeStart()
		{
			SetEnabledBackScene(true);
		}
		
		private void ModeHomeProcess()
		{
			// On re-entry, bgLoader is already null, so MODE_LOADING waits only for the layout and
			// member data and then recreates the members.
			if(!lm.IsLoadFinishedAll())
			{
				Processes.Change(Modes.MODE_LOADING, 0);
			}
		}
		private void ModeHomeEnd()
		{
			SetEnabledBackScene(false);
		}
	}
}
