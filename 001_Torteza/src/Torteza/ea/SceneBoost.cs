using UnityEngine;
using Gui;
using Torteza.Scene;

namespace Torteza.ea
{
	/// <summary>
	/// シーン: 強化 (build-up, evolution and sale of weapons and abilities).
	/// Asks for the owned items of the item type the home screen passed ("itemType": "weapon" or "ability";
	/// "isEvolution" opens the evolution view), loads the weapon and ability names, runs BoostMainUI with the reply
	/// and leaves to the screen chosen there.
	/// </summary>
	public class SceneBoost : SceneEaBase
	{
		enum Modes
		{
			Init = 0,
			Playing,
			Exit,
		}

		ProcessStateTransition<Modes>	processes = null;
		LayoutManager					lm;
		BoostApi						api;
		BoostMainUI						mainUI = null;
		BoostMainUI.Exit				exit = BoostMainUI.Exit.None;
		object							exitParams = null;
		int								itemType = EaItemInfo.ITEM_WEAPON;
		bool							isEvolution = false;
		int								backupMainCameraCullingMask;

		public SceneBoost()
		{
		}

		public override void OnStart()
		{
			Init();

			// The boost screen is all NGUI: the main camera draws nothing while it is up. OnEnd puts the mask back.
			backupMainCameraCullingMask = Camera.main.cullingMask;
			Camera.main.cullingMask = 0;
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
			Camera.main.cullingMask = backupMainCameraCullingMask;

			// Leaving by the back key ends the scene with the UI still up.
			if( mainUI != null )
			{
				mainUI.DestroyUI();
				mainUI = null;
			}
		}

		public override void OnDraw()
		{
		}

		public override void OnProcess()
		{
			processes.Process();
		}

		void Init()
		{
			lm = LayoutManager.GetInstance();
			api = BoostApi.GetInstance();

			// The home screens pass "weapon" or "ability" (the boot camp passes nothing: weapons).
			string itemTypeName = GetReceiveParam("itemType") as string;
			if( itemTypeName == "ability" || itemTypeName == EaItemInfo.ITEM_ABILITY.ToString() )
			{
				itemType = EaItemInfo.ITEM_ABILITY;
			}
			else
			{
				itemType = EaItemInfo.ITEM_WEAPON;
			}
			object evolutionParam = TryGetReceiveParam("isEvolution", false);
			isEvolution = (evolutionParam is bool) && (bool)evolutionParam;

			processes = new ProcessStateTransition<Modes>();
			processes.Add( Modes.Init, ModeInitStart, ModeInitProcess );
			processes.Add( Modes.Playing, ModePlayingStart, ModePlayingProcess, ModePlayingEnd );
			processes.Add( Modes.Exit, ModeExitStart, ModeExitProcess );
			processes.Change( Modes.Init );
		}

		#region 初期化

		void ModeInitStart()
		{
			CntlAudio.GetInstance().setBgmNo(CntlAudio.BGM_ID.MYPAGE);
			CntlAudio.GetInstance().playBgm(true);

			lm.SetBgGUITextureActive(false);
			lm.OpenIndicator();

			// The item names come from these tables when the items are parsed.
			WeaponNameTable.GetInstance().Load();
			AbilityNameTable.GetInstance().Load();

			api.RequesInit( itemType );
		}

		void ModeInitProcess()
		{
			if( api.IsDone() && WeaponNameTable.IsDone() && AbilityNameTable.IsDone() )
			{
				lm.CloseIndicator("[SceneBoost] ModeInitProcess");

				if( api.IsError() )
				{
					exit = BoostMainUI.Exit.Error;
					exitParams = "init " + api.GetErrorCode();
					processes.Change( Modes.Exit );
				}
				else
				{
					processes.Change( Modes.Playing );
				}
			}
		}

		#endregion

		#region 強化画面

		void ModePlayingStart()
		{
			lm.OpenLayout(30);

			GameObject obj = PrefabTools.InstantiateInNguiTransform( "boost/BoostMain" );
			mainUI = obj.GetComponent<BoostMainUI>();

			// Set after the UI's Awake cleared the item data: StartUI shows the view mode the data holds.
			if( isEvolution )
			{
				BoostPlayerItemData.GetInstance().SetViewMode( BoostMainUI.ViewMode.Evolution );
			}
			mainUI.StartUI( api.GetJsonObject(), itemType, string.Empty );

			SetEnabledBackScene(true);
		}

		void ModePlayingProcess()
		{
			if( mainUI.IsEndUI() )
			{
				// Read before DestroyUI, which destroys the UI.
				exit = mainUI.GetExit();
				exitParams = mainUI.GetExitParams();

				mainUI.DestroyUI();
				mainUI = null;

				processes.Change( Modes.Exit );
			}
		}

		void ModePlayingEnd()
		{
			SetEnabledBackScene(false);
		}

		#endregion

		#region 遷移

		void ModeExitStart()
		{
			string param = exitParams as string;

			switch( exit )
			{
			case BoostMainUI.Exit.Home:
				lm.ChangeSceneMypage();
				break;

			case BoostMainUI.Exit.BuildupWeb:
				// The build-up page of the item type shown, unless the UI named a page.
				if( string.IsNullOrEmpty(param) )
				{
					param = (itemType == EaItemInfo.ITEM_ABILITY) ? "/buildup-ability/index" : "/buildup-weapon/index";
				}
				lm.ChangeSceneWebmain( param );
				break;

			// Error, and any exit not listed.
			default:
				lm.ChangeSceneApiError( "boost", param );
				break;
			}
		}

		void ModeExitProcess()
		{
		}

		#endregion
	}
}
