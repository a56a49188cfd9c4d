/*
 * Runs a gacha draw and its presentation as a state machine stepped by OnProcess. It opens a
 * loading layout and asks the server to start either a normal or an event gacha. It then loads the
 * gacha atlas and every weapon returned, builds the animation object and UI, and plays the
 * sequence until all animations end. A failed request, a result code other than 1 or an atlas
 * error goes to MODE_ERROR, which shows an API error alert. The replay callback from the UI tears
 * the objects down and restarts the flow, and OnEnd releases all objects, locks and music.
 */
using System;
using System.Collections;
using Gui;
using Web;
using Torteza.Net;
using Torteza.Scene;
using UnityEngine;
using System.Collections.Generic;


namespace Torteza.ea
{
	public class SceneGachaAnimation : SceneEaBase
	{
		private enum Modes
		{
			MODE_INIT = 0,
			MODE_OPEN_LAYOUT,
			MODE_REQUEST_API,
			MODE_LOAD_ATLAS,
			MODE_LOAD_WEAPONS,
			MODE_HOME,
			MODE_WAIT_END,
			MODE_ERROR,
			MODE_EXIT,
		}
		
		// レイアウトインスタンス
		private LayoutManager lm;

		// ガチャID
		private string gachaId;
		// イベントID
		private string eventId;
		// API接続管理
		private ApiConnect api;
		// ガチャUI
		private GachaUIScript uiScript;
		// アニメーションコントローラー
		private GachaAnimationController animCtrl;
		// API結果のJSON情報
		private JSONObjectWrapper apiJson;
		// 武器リソース
		private WeaponObject[] weaponObjs;

		// ガチャアトラスローダ
		private EaNGUIManager.AtlasLoader atlasLoder;
		
		/// <summary>
		/// Rebuilt in Init; ModeInitStart moves on at once, so MODE_INIT's process handler never
		/// does work.
		/// </summary>
		private ProcessStateTransition<Modes> Processes;
		
		// ================================================================================
		// 初期化処理
		// ================================================================================
		public SceneGachaAnimation(){}

		/**
		 * シーンの開始、通常初期化
		 */
		public override void OnStart()
		{
			Init();
		}
	
		/**
		 * シーンが再開したときの処理 
		 */
		public override void OnResume()
		{
			Init();
		}
	
		/**
		 * シーンを滞留状態にする
		 */
		public override void OnSuspend()
		{
		}
	
		/**
		 * シーンの終了
		 */
		public override void OnEnd()
		{
			Delete();
		}
	
		/**
		 * 滞留カウンタを進める
		 */
		public override void OnProcess()
		{
			Processes.Process();
		}
	
		/*
		 * シーン滞留中の描画処理
		 */
		public override void OnDraw()
		{
		}

		// ================================================================================
		// プライベート関数
		// ================================================================================
		/**
		 *	初期化処理
		 */
		private void Init()
		{
			lm = LayoutManager.GetInstance();
			
			// gachaId defaults to 0 and eventId to null; a missing or empty eventId selects the
			// normal gacha request.
			gachaId = "0";
			eventId = null;
			if (HasReceiveParam("gachaId"))
			{
				gachaId = GetReceiveParam("gachaId").ToString();
			}
			if (HasReceiveParam("eventId"))
			{
				eventId = GetReceiveParam("eventId").ToString();
			}

			Processes = new ProcessStateTransition<Modes>();
			Processes.Add(Modes.MODE_INIT,
				ModeInitStart,
				ModeInitProcess,
				ModeInitEnd);
			Processes.Add(Modes.MODE_OPEN_LAYOUT,
				ModeOpenLayoutProcess);
			Processes.Add(Modes.MODE_REQUEST_API, 
				ModeRequestApiStart, 
				ModeRequestApiProcess, 
				ModeRequestApiEnd);
			Processes.Add(Modes.MODE_LOAD_ATLAS,
				ModeLoadAtlasStart,
				ModeLoadAtlasProcess,
				null);
			Processes.Add(Modes.MODE_LOAD_WEAPONS, 
				ModeLoadWeaponsStart, 
				ModeLoadWeaponsProcess, 
				ModeLoadWeaponsEnd);
			Processes.Add(Modes.MODE_HOME,
				ModeHomeStart,
				ModeHomeProcess,
				ModeHomeEnd);
			Processes.Add(Modes.MODE_WAIT_END,
				ModeWaitEndProcess);
			Processes.Add(Modes.MODE_ERROR,
				ModeErrorStart,
				null,
				null);
			Processes.Change(Modes.MODE_INIT);
		}

		/**
		 * デリートもどき 
		 */
		private void Delete()
		{
			// Teardown runs weapons, then the UI with its atlas, then the animation object; unused
			// assets are unloaded last so the released resources can be freed.
			DestroyWeaponObject();
			DestroyUI();
			DestroyAnimationObject();
			lm.FooterTouchUnLock();
			lm.IsCloseLock = false;
			
			CntlAudio.GetInstance().stopBgm();
			
			Resources.UnloadUnusedAssets();
		}

		private void ModeInitStart()
		{
			// ロード中レイヤー
			lm.ClosePartsAll("SceneGachaAnimation.ModeInitStart");
			lm.SetBgGUITexture(null);
			lm.OpenLayout(30);
			lm.OpenIndicator();
			// This close lock stays on until the animation ends, the error alert opens or the
			// scene is deleted.
			lm.IsCloseLock = true;
			
			Processes.Change(Modes.MODE_OPEN_LAYOUT);
		}

		private void ModeInitProcess()
		{
		}
		
		private void ModeInitEnd()
		{
		}
		
		private void ModeOpenLayoutProcess()
		{
			// The footer is locked only after the layout opened in ModeInitStart has finished
			// loading.
			if (lm.IsLoadFinishedAll())
			{
				lm.FooterTouchLock();
				Processes.Change(Modes.MODE_REQUEST_API);
			}
		}

		private void ModeRequestApiStart()
		{
			api = new ApiConnect();
			if (string.IsNullOrEmpty(eventId))
			{
				api.Init(ApiUrl.API_ID.NORMAL_GACHA_START);
				api.AddPostParam("gachaId", gachaId);
			}
			else
			{
				api.Init(ApiUrl.API_ID.EVENT_GACHA_START);
				api.AddPostParam("gachaId", gachaId);
				api.AddPostParam("eId", eventId);
			}
			api.Start();
		}
		
		private void ModeRequestApiProcess()
		{
			api.Process();
			// Waits for both the response and any layout loading, so the next step never starts
			// over an unfinished layout.
			if (api.IsDone && lm.IsLoadFinishedAll())
			{
				// Only STATE_SUCCESS with resultCode 1 counts as success; any other outcome goes to
				// MODE_ERROR.
				if (api.State == ApiConnect.STATE_SUCCESS)
				{
					// 結果データを変形してチェック
					JSONObjectWrapper apiRes = new JSONObjectWrapper(new JSONObject(api.ResponseJson));
					if (apiRes.GetInt("resultCode", 0) == 1)
					{
						// 正常
						apiJson = apiRes;
						Processes.Change(Modes.MODE_LOAD_ATLAS);
					}
					else
					{
						// エラー
						Processes.Change(Modes.MODE_ERROR);
					}
				}
				else
				{
					// エラー
					Processes.Change(Modes.MODE_ERROR);
				}
			}
		}
		
		private void ModeRequestApiEnd()
		{
		}

		private void ModeLoadAtlasStart()
		{
			atlasLoder = EaNGUIManager.LoadAtlas("gacha/Gacha", "gacha");
		}
		
		private void ModeLoadAtlasProcess()
		{
			// IsDone is checked first, so an error is acted on only while the loader is not done.
			if (atlasLoder.IsDone())
			{
				Processes.Change(Modes.MODE_LOAD_WEAPONS);
			}
			else if (atlasLoder.IsError())
			{
				Processes.Change(Modes.MODE_ERROR);
			}
		}
		
		private void ModeLoadWeaponsStart()
		{
			// Weapon entries are read in the order GetKeys yields them; an empty weaponInfos gives
			// zero-length arrays, and the next process step passes at once.
			JSONObjectWrapper wpJsons = apiJson.GetJsonWrapper("weaponInfos");
			ICollection coll = wpJsons.GetKeys();
			int collCount = coll.Count;
			weaponObjs = new WeaponObject[collCount];
			WeaponInfo[] weaInfos = new WeaponInfo[collCount];
			int i = 0;
			foreach (string key in coll)
			{
				JSONObjectWrapper wpJson = wpJsons.GetJsonWrapper(key);
				WeaponInfo info = new WeaponInfo();
				info.weaponModelId = wpJson.GetInt("weaponModelId", 0);
				info.weaponColor = wpJson.GetInt("weaponColor", 0);
				// Enum.ToObject accepts any int, so an unknown weaponType value is carried through
				// as an undefined enum value, and an absent one becomes 0.
				info.weaponType = (WeaponObject.Types)Enum.ToObject(typeof(WeaponObject.Types), wpJson.GetInt("weaponType", 0));
				info.weaponRarity = wpJson.GetInt("weaponRarity", 0);
				weaInfos[i] = info;
				i++;
			}
			for (int j = 0; j < weaInfos.Length; j++)
			{
				// Load returns an object whose IsLoadDone is polled in ModeLoadWeaponsProcess.
				weaponObjs[j] = weaInfos[j].Load();
			}
		}
		
		private void ModeLoadWeaponsProcess()
		{
			bool isLoadFinished = true;
			// Create runs on the weapons only after every one of them reports done; the indicator
			// closes and Setup builds the presentation at that point.
			for (int i = 0; i < weaponObjs.Length; i++)
			{
				if (!weaponObjs[i].IsLoadDone)
				{
					isLoadFinished = false;
					break;
				}
			}
			if (isLoadFinished)
			{
				for (int i = 0; i < weaponObjs.Length; i++)
				{
					weaponObjs[i].Create();
				}
				lm.CloseIndicator("SceneGachaAnimation.ModeLoadWeaponsProcess");
				Setup();
				Processes.Change(Modes.MODE_HOME);
			}
		}
		
		private void ModeLoadWeaponsEnd()
		{
		}

		private void ModeHomeStart()
		{
		}

		private void ModeHomeProcess()
		{
			// The locks are released only once every animation has ended; MODE_WAIT_END then idles
			// with an empty handler.
			if (animCtrl.IsEndAnimationAll())
			{
				lm.IsCloseLock = false;
				lm.FooterTouchUnLock();
				Processes.Change(Modes.MODE_WAIT_END);
			}
		}
		
		private void ModeHomeEnd()
		{
		}
		
		private void ModeWaitEndProcess()
		{
		}
		
		private void ModeErrorStart()
		{
			// Unlocks close and footer so the user can leave from the alert; no objects are torn
			// down here.
			lm.OpenAlert(LayoutUrl.GetUrl(LayoutUrl.PARTS_URL.API_ERROR));
			lm.IsCloseLock = false;
			lm.FooterTouchUnLock();
		}


		/**
		 * ガチャ演出に必要な情報をセットする
		 */
		private void Setup()
		{
			// Objects must exist before the UI receives the API result and the animation
			// controller gets the loaded weapons; door and particle types are read from the UI
			// after SetInfo.
			InitializeObject();
			
			uiScript.SetInfo(apiJson);
			animCtrl.SetWeaponModels(weaponObjs);
			animCtrl.SetObjectTypes(uiScript.GetDoorType(), uiScript.GetParticleType());
			
			CntlAudio.GetInstance().setBgmNo(CntlAudio.BGM_ID.GACHA);
			CntlAudio.GetInstance().playBgm(true);
		}

		/**
		 * 武器オブジェクトを破棄 
		 */
		private void DestroyWeaponObject()
		{
			if (weaponObjs != null)
			{
				for (int i = 0; i < weaponObjs.Length; i++)
				{
					weaponObjs[i].Clear();
					weaponObjs[i] = null;
				}
				weaponObjs = null;
			}
		}

		/**
		 * オブジェクト類の初期化 
		 */
		private void InitializeObject()
		{
			// The animation object is created first because CreateUI passes animCtrl to the UI
			// script.
			CreateAnimationObject();
			CreateUI();
		}

		/**
		 * アニメーション用GameObjectのインスタンス生成 
		 */
		private void CreateAnimationObject()
		{
			GameObject obj = UnityEngine.Object.Instantiate(Resources.Load("production/Gacha/GachaAnimation")) as GameObject;
			obj.transform.localScale = Vector3.one;
			obj.transform.localPosition = Vector3.zero;
			animCtrl = obj.GetComponent<GachaAnimationController>();
		}
		
		/**
		 * アニメーションインスタンスのDestroy
		 */
		private void DestroyAnimationObject()
		{
			if (animCtrl != null)
			{
				animCtrl.Delete();
				animCtrl = null;
			}
		}
		
		/**
		 * UIのインスタンス生成 
		 */
		private void CreateUI()
		{
			GameObject obj = UnityEngine.Object.Instantiate(Resources.Load("prefabs/gacha/GachaUI")) as GameObject;
			// Parented under the NGUI anchor, with scale and position reset after parenting.
			obj.transform.parent = GameObject.Find(NGUI_ANCHOR).transform;
			obj.transform.localScale = Vector3.one;
			obj.transform.localPosition = Vector3.zero;
			uiScript = obj.GetComponent<GachaUIScript>();
			uiScript.SetAnimationController(animCtrl);
			// A replay from the UI calls OnResetAnimation.
			uiScript.callbackResetAnimation = OnResetAnimation;
		}
		
		/**
		 * UIの破棄 
		 */
		private void DestroyUI()
		{
			if (uiScript != null)
			{
				uiScript.Delete();
				uiScript = null;
			}
			if(atlasLoder != null)
			{
				// The atlas loader is released with the UI, so a replay loads the atlas again in
				// MODE_LOAD_ATLAS.
				atlasLoder.Release();
				atlasLoder = null;
			}
		}

		/**
		 * リプレイ操作 
		 */
		private void OnResetAnimation()
		{
			DestroyWeaponObject();
			DestroyUI();
			DestroyAnimationObject();
			// Init is not rerun, so the restart sends a new start request with the same gacha and
			// event ids.
			Processes.Change(Modes.MODE_INIT);
		}
	}
}
