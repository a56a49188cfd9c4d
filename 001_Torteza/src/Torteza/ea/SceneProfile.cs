/*
 * Shows one player's profile: the slot 0 character on a ground-circle prefab in front of the home
 * background, with the mypage BGM playing. Init runs on both start and resume; it rebuilds the
 * state machine, instantiates the circle if needed and starts the music. MODE_INIT sets up the
 * camera and layout and sends the profile-start request. MODE_LOADING waits for the layout and the
 * shared player data before showing the character, and MODE_HOME closes the indicator and allows
 * going back. A failed request moves to the empty MODE_EXIT instead, so the character is not
 * created.
 */
using UnityEngine;
using System.Collections;
using Gui;
using AppDebug;
using MiniJSON;
using Torteza.Net;
using Torteza.Scene;
using Web;

namespace Torteza.ea 
{
	public class SceneProfile : SceneEaBase
	{
		private Vector3 charPos = new Vector3(0, 0, 0);
		private Quaternion charAngle = new Quaternion(0f, -1f, 0f, -0.25f);
		private Vector3 cameraPos = new Vector3(25f, -5f, -100f);
		private Quaternion cameraAngle = new Quaternion(0, 0, 0, 0);
		/// <summary>
		/// Used in place of unit scale when the layout manager reports tablet mode.
		/// </summary>
		private Vector3 charScaleByTablet = new Vector3(0.8f, 0.8f, 0.8f);

		private Vector3 bgPos = new Vector3(0.5f, 0.85f, 0f);
		private Vector3 bgScale = new Vector3(1f, 0.66f, 0f);

		private ProcessStateTransition<Modes> Processes;
		private ApiConnect ConnectApiProfile;
		private LayoutManager lm = LayoutManager.GetInstance();

		private GameObject profileCircle;

		private enum Modes
		{
			MODE_INIT,
			MODE_LOADING,
			MODE_HOME,
			MODE_EXIT
		};

		public SceneProfile()
		{ }
		
		private void Init()
		{
			Processes = new ProcessStateTransition<Modes>();
			Processes.Add(Modes.MODE_INIT, ModeInitStart, ModeInitProcess, null);
			// MODE_LOADING and MODE_EXIT are registered with a single handler each.
			Processes.Add(Modes.MODE_LOADING, ModeLoadingProcess);
			Processes.Add(Modes.MODE_HOME, ModeHomeStart, ModeHomeProcess, null);
			Processes.Add(Modes.MODE_EXIT, ModeExit);
			
			Processes.Change(Modes.MODE_INIT, 0);
			
			// The null check keeps a resume from instantiating a second circle; after OnEnd
			// destroys it, the next Init creates a new one.
			if (profileCircle == null)
			{
				profileCircle = (GameObject)Object.Instantiate(Resources.Load("prefabs/groundCircle/Profile"));
			}
			// Kept hidden until MODE_LOADING shows the character.
			profileCircle.SetActive(false);
			
			ConnectApiProfile = new ApiConnect();

			//マイページのBGMを再生
			CntlAudio cntlAudio = CntlAudio.GetInstance();
			cntlAudio.setBgmNo(CntlAudio.BGM_ID.MYPAGE);
			cntlAudio.playBgm(true);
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
		{ }
		
		public override void OnSuspend()
		{ }
	

		public override void OnEnd()
		{
	
			// Slot 0 holds the profile character created in MODE_LOADING.
			GameVariables.GetPlayerObjectAt(0).SetVisible(false);
			Object.Destroy(profileCircle);
			GameVariables.cameraManager.revertFov();
			
			lm.SetBgGUITextureActive(false);
			lm.CloseLayout(null, "SceneProfile:OnEnd");
		}

		private void ModeInitStart()
		{
			Camera.main.transform.position = cameraPos;
			Camera.main.transform.rotation = cameraAngle;
			GameVariables.cameraManager.setFov(60);
			// 背景
			lm.SetBgGUITexture(null, bgPos, bgScale);
			lm.SetBgGUITextureActive(true);
			
			lm.OpenLayout(5);

			lm.OpenIndicator();
			
			ConnectApiProfile.Init(ApiUrl.API_ID.PROFILE_START);
			
			// The profile id from the page parameter is appended to the URL only when it is set.
			if(lm.pageParamId != null){ ConnectApiProfile.AddUrl(lm.pageParamId); }
			
			ConnectApiProfile.Start();
		}

		private void ModeInitProcess()
		{
			ConnectApiProfile.Process();
			
			if (ConnectApiProfile.IsDone)
			{
				// A failed request closes the indicator, enables back navigation and moves to
				// MODE_EXIT.
				if(ConnectApiProfile.State == ApiConnect.STATE_SUCCESS)
				{
					// 背景
					lm.SetBgGUITexture("texture/home_bg", bgPos, bgScale);
					
					IDictionary data = Json.Deserialize(ConnectApiProfile.ResponseJson) as IDictionary;
					
					// On resultCode 1, the whole response is used as slot 0's player data, and the
					// return skips the failure handling below.
					if(JsonAccessor.TryGetValueJ(data, "resultCode", 0) == 1)
					{
						GameVariables.updateSharedPlayer(data, 0);
						Processes.Change(Modes.MODE_LOADING, 0);
						return;
					}
				}
				lm.CloseIndicator("SceneProfile.ModeInitProcess");
				SetEnabledBackScene(true);
				Processes.Change(Modes.MODE_EXIT, 0);
			}
			else
			{
				// 引き継ぎ通信中のパートの為、現時点では処理無し
			}
		}

		private void ModeLoadingProcess()
		{
			// Polled every frame; both the layout and slot 0's shared player data must be finished
			// before the character is built.
			if(lm.IsLoadFinishedAll() && GameVariables.isDoneSharedPlayer(0))
			{
				CharObject charObj = GameVariables.createSharedPlayer(0, charPos, charAngle);
				charObj.PlayIdling(0, false, false);
				charObj.SetVisible(true);
				
				profileCircle.SetActive(true);
				
				// The same character scale must be set on both branches, because the object may
				// keep a scale from an earlier scene.
				if(lm.IsTabletMode)
				{
					// タブレットの時はキャラを小さく表示する
					charObj.SetScale(charScaleByTablet);
				}
				else
				{
					charObj.SetScale(Vector3.one);
				}
				
				Processes.Change(Modes.MODE_HOME, 0);
			}
		}
		private void ModeHomeStart()
		{
			// The indicator opened in ModeInitStart stays up through loading and is closed only
			// here or on failure.
			lm.CloseIndicator("SceneProfile.ModeHomeStart");
			SetEnabledBackScene(true);
		}
		
		private void ModeHomeProcess()
		{ }
		private void ModeHomeEnd()
		{
			SetEnabledBackScene(false);
		}

		
		private void ModeExit()
		{ }
	}
}
