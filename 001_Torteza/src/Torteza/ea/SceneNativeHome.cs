using UnityEngine;
using Gui;
using Torteza.Scene;

namespace Torteza.ea
{
	/// <summary>
	/// シーン: ネイティブホーム (the 3D home, opened by LayoutManager.ChangeSceneMypage when BOOT
	/// says isUsedNativeHome).
	/// Asks for the home (NATIVE_HOME_INIT), runs NativeHomeMainUI with the reply, has it load the
	/// player's avatar, gives it the home map (homeInfo.mapModelId) once loaded, and leaves to the
	/// screen chosen there. The map stays in GameVariables (hidden) for the next visit to the same
	/// map. Pages the client has no screen of its own for are the commands the reply gives in
	/// "linkAppcommandInfo" (keys as NativeHomeMainInfo.LinkCommand names them); the quest and
	/// the raid bosses are its commands (info.linkCommand) where it gives them.
	/// </summary>
	public class SceneNativeHome : SceneEaBase
	{
		enum Modes
		{
			Init = 0,
			Playing,
			Exit,
		}

		private const string UI_PREFAB_PATH = "native-home/FullNativeHomeMain";

		ProcessStateTransition<Modes>	processes = null;
		LayoutManager					lm;
		NativeHomeApi					api;
		bool							isDebug = false;
		NativeHomeMainInfo				info = null;
		JSONObjectWrapper				linkCommands = null;
		NativeHomeMainUI				homeUI = null;
		MapObject						mapObject = null;
		bool							isSetMap = false;
		NativeHomeMainUI.Exit			exit = NativeHomeMainUI.Exit.None;
		object							exitParams = null;

		public SceneNativeHome()
		{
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
			// Leaving by the back key ends the scene with the UI still up.
			DestroyUI();
		}

		public override void OnDraw()
		{
		}

		public override void OnProcess()
		{
			processes.Process();
		}

		/// <summary>
		/// The back key asks whether to quit, as on the web home.
		/// </summary>
		public override void OnBackScene()
		{
			OpenApplicationQuitDialog();
		}

		void Init()
		{
			lm = LayoutManager.GetInstance();
			api = NativeHomeApi.GetInstance();

			object debugParam = TryGetReceiveParam("isDebug", false);
			isDebug = (debugParam is bool) && (bool)debugParam;

			processes = new ProcessStateTransition<Modes>();
			processes.Add( Modes.Init, ModeInitStart, ModeInitProcess );
			processes.Add( Modes.Playing, ModePlayingStart, ModePlayingProcess, ModePlayingEnd );
			processes.Add( Modes.Exit, ModeExitStart, ModeExitProcess );
			processes.Change( Modes.Init );
		}

		/// <summary>
		/// The map is taken off the UI first: DestroyUI destroys what hangs under it.
		/// </summary>
		void DestroyUI()
		{
			if( mapObject != null && mapObject.obj != null )
			{
				mapObject.transform.parent = null;
				mapObject.SetVisible(false);
			}
			mapObject = null;

			if( homeUI != null )
			{
				homeUI.DestroyUI();
				homeUI = null;
			}
		}

		#region 初期化

		void ModeInitStart()
		{
			CntlAudio.GetInstance().setBgmNo(CntlAudio.BGM_ID.MYPAGE);
			CntlAudio.GetInstance().playBgm(true);

			lm.OpenIndicator();

			api.SetDebugMode( isDebug );
			api.RequesHomeInit();
		}

		void ModeInitProcess()
		{
			if( api.IsDone() )
			{
				lm.CloseIndicator("[SceneNativeHome] ModeInitProcess");

				if( api.IsError() )
				{
					exit = NativeHomeMainUI.Exit.Error;
					exitParams = "init " + api.GetErrorCode();
					processes.Change( Modes.Exit );
					return;
				}

				info = new NativeHomeMainInfo();
				info.Parse( api.GetJsonObject() );
				// Kept now: the UI's later requests (comments, ranking...) replace the reply.
				linkCommands = api.GetJsonWrapper().GetJsonWrapper("linkAppcommandInfo");
				processes.Change( Modes.Playing );
			}
		}

		#endregion

		#region ホーム

		void ModePlayingStart()
		{
			lm.OpenLayout(30);

			GameObject obj = PrefabTools.InstantiateInNguiTransform( UI_PREFAB_PATH );
			homeUI = obj.GetComponent<NativeHomeMainUI>();
			homeUI.StartUI( info, isDebug );
			homeUI.StartLoadMyselfAvatar();

			LoadMap();

			SetEnabledBackScene(true);
		}

		void ModePlayingProcess()
		{
			if( !isSetMap && mapObject != null && mapObject.IsLoadDone )
			{
				if( mapObject.obj == null )
				{
					mapObject.Create();
				}
				homeUI.SetMapObject( mapObject );
				isSetMap = true;
			}

			if( homeUI.IsEndUI() )
			{
				// Read before DestroyUI, which destroys the UI.
				exit = homeUI.GetExit();
				exitParams = homeUI.GetExitParams();

				DestroyUI();

				processes.Change( Modes.Exit );
			}
		}

		void ModePlayingEnd()
		{
			SetEnabledBackScene(false);
		}

		/// <summary>
		/// The map of the last visit when it is the same one, else the one the reply names (none
		/// for 0).
		/// </summary>
		void LoadMap()
		{
			isSetMap = false;
			if( GameVariables.nativeHomeMap != null &&
				GameVariables.nativeHomeMapModelId == info.mapModelId &&
				GameVariables.nativeHomeMap.obj != null )
			{
				mapObject = GameVariables.nativeHomeMap;
				return;
			}

			GameVariables.ClearNativeMap();
			if( info.mapModelId <= 0 )
			{
				mapObject = null;
				return;
			}

			MapInfo mapInfo = new MapInfo();
			mapInfo.Type = MapInfo.Types.TypeHome;
			mapInfo.mapModelId = info.mapModelId;
			mapObject = mapInfo.Load();
			GameVariables.SetNativeMap( mapObject, info.mapModelId );
		}

		#endregion

		#region 遷移

		void ModeExitStart()
		{
			string param = exitParams as string;

			switch( exit )
			{
			case NativeHomeMainUI.Exit.Home:
				lm.ChangeSceneMypage();
				break;

			case NativeHomeMainUI.Exit.Quest:
				if( string.IsNullOrEmpty(info.linkCommand.quest) )
				{
					lm.ChangeSceneAreaSelect( null );
				}
				else
				{
					LayoutManager.ExecuteAppCommand( info.linkCommand.quest );
				}
				break;

			case NativeHomeMainUI.Exit.Assisted:
			case NativeHomeMainUI.Exit.RaidBoss:
				if( string.IsNullOrEmpty(info.linkCommand.boss) )
				{
					lm.ChangeSceneEncounteredList();
				}
				else
				{
					LayoutManager.ExecuteAppCommand( info.linkCommand.boss );
				}
				break;

			case NativeHomeMainUI.Exit.AssistedSerial:
				lm.ChangeSceneRaidBossBattle( param );
				break;

			case NativeHomeMainUI.Exit.Party:
				lm.ChangeSceneParty( null );
				break;

			case NativeHomeMainUI.Exit.PresentBox:
				ExecuteLinkCommand( "presentBox" );
				break;

			case NativeHomeMainUI.Exit.BoxGacha:
				lm.ChangeSceneGacha( null );
				break;

			case NativeHomeMainUI.Exit.PremiumGacha:
				ExecuteLinkCommand( "premiumGacha" );
				break;

			case NativeHomeMainUI.Exit.AvatarGacha:
				ExecuteLinkCommand( "avatarGacha" );
				break;

			case NativeHomeMainUI.Exit.Equipment:
				// A page of the equipment menu, or the equipment page.
				if( string.IsNullOrEmpty(param) )
				{
					lm.ChangeSceneEquip();
				}
				else
				{
					lm.ChangeSceneWebmain( param );
				}
				break;

			case NativeHomeMainUI.Exit.Boost:
				lm.ChangeSceneBoost( param, false );
				break;

			case NativeHomeMainUI.Exit.Evolution:
				lm.ChangeSceneBoost( param, true );
				break;

			case NativeHomeMainUI.Exit.Job:
				lm.ChangeSceneJob();
				break;

			case NativeHomeMainUI.Exit.AvatarEquipment:
				lm.ChangeSceneAvatarEquip( false );
				break;

			case NativeHomeMainUI.Exit.AvatarCloset:
				lm.ChangeSceneAvatarPartsBox( false );
				break;

			case NativeHomeMainUI.Exit.Profile:
			case NativeHomeMainUI.Exit.Comment:
				lm.ChangeSceneProfile( param );
				break;

			case NativeHomeMainUI.Exit.CommentEdit:
				// The player's own profile, where its comment is written.
				lm.ChangeSceneProfile( null );
				break;

			case NativeHomeMainUI.Exit.DailyMatch:
				LayoutManager.ExecuteAppCommand( "appcommand://page=daily-match-battle" );
				break;

			case NativeHomeMainUI.Exit.Shop:
			case NativeHomeMainUI.Exit.ApRecover:
				lm.ChangeSceneShop( false );
				break;

			case NativeHomeMainUI.Exit.Fairy:
				ExecuteLinkCommand( "fairy" );
				break;

			case NativeHomeMainUI.Exit.Promoter:
				// The item type ("weapon" or "ability") goes with the command as a link's itemType.
				ExecuteLinkCommand( "promoter", "&itemType=" + param );
				break;

			case NativeHomeMainUI.Exit.Egg:
				ExecuteLinkCommand( "egg" );
				break;

			case NativeHomeMainUI.Exit.EggExchange:
				ExecuteLinkCommand( "eggExchange" );
				break;

			// Error, and any exit not listed.
			default:
				lm.ChangeSceneApiError( "native-mypage", param );
				break;
			}
		}

		void ModeExitProcess()
		{
		}

		/// <summary>
		/// The command the reply gives for a page; without one, the home again.
		/// </summary>
		void ExecuteLinkCommand( string key, string linkParams = "" )
		{
			string command = (linkCommands != null) ? linkCommands.GetUrlEncodeString( key, string.Empty ) : string.Empty;
			if( string.IsNullOrEmpty(command) )
			{
				AppDebug.Log.Warning( "[SceneNativeHome] no linkAppcommandInfo." + key );
				lm.ChangeSceneMypage();
				return;
			}
			LayoutManager.ExecuteAppCommand( command + linkParams );
		}

		#endregion
	}
}
