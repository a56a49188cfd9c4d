using UnityEngine;
using Gui;
using Torteza.Scene;

namespace Torteza.ea
{
	/// <summary>
	/// シーン: 戦闘訓練トップ (the boot camp home).
	/// Asks for the home (BOOT_CAMP_HOME_INIT), makes sure the player's avatar (shared slot 0) is
	/// the one the reply names and loaded while it asks for the home's view (BOOT_CAMP_HOME_INFO),
	/// runs BootCampHomeUI with the replies, gives it the members (BOOT_CAMP_HOME_MEMBERS) and the
	/// home map (homeInfo.mapModelId) once loaded, and leaves to the screen chosen there. Pages the client has no screen of its own for are the commands the
	/// reply gives in "linkAppcommandInfo" (keys as NativeHomeMainInfo.LinkCommand names them,
	/// "ranking" for the ranking detail).
	/// </summary>
	public class SceneBootCampHome : SceneEaBase
	{
		enum Modes
		{
			Init = 0,
			LoadAvatar,
			Playing,
			Exit,
		}

		private const string UI_PREFAB_PATH = "boot-camp/BootCampHome";

		ProcessStateTransition<Modes>	processes = null;
		LayoutManager					lm;
		BootCampApi						api;
		bool							isDebug = false;
		BootCampHomeInfo				info = null;
		JSONObjectWrapper				linkCommands = null;
		BootCampHomeUI					homeUI = null;
		MapObject						mapObject = null;
		bool							isLoadingMember = false;
		BootCampHomeUI.Exit				exit = BootCampHomeUI.Exit.None;
		object							exitParams = null;

		public SceneBootCampHome()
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
			if( homeUI != null )
			{
				homeUI.DestroyUI();
				homeUI = null;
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
			api = BootCampApi.GetInstance();

			// LayoutManager.ChangeSceneBootCampHome passes "isDebug".
			object debugParam = TryGetReceiveParam("isDebug", false);
			isDebug = (debugParam is bool) && (bool)debugParam;

			processes = new ProcessStateTransition<Modes>();
			processes.Add( Modes.Init, ModeInitStart, ModeInitProcess );
			processes.Add( Modes.LoadAvatar, ModeLoadAvatarStart, ModeLoadAvatarProcess );
			processes.Add( Modes.Playing, ModePlayingStart, ModePlayingProcess, ModePlayingEnd );
			processes.Add( Modes.Exit, ModeExitStart, ModeExitProcess );
			processes.Change( Modes.Init );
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
				if( api.IsError() )
				{
					lm.CloseIndicator("[SceneBootCampHome] ModeInitProcess");
					exit = BootCampHomeUI.Exit.Error;
					exitParams = "init " + api.GetErrorCode();
					processes.Change( Modes.Exit );
					return;
				}

				info = new BootCampHomeInfo();
				info.Parse( api.GetJsonObject() );
				linkCommands = api.GetJsonWrapper().GetJsonWrapper("linkAppcommandInfo");
				processes.Change( Modes.LoadAvatar );
			}
		}

		#endregion

		#region アバター

		void ModeLoadAvatarStart()
		{
			// BootCampHomeUI.StartUI places the avatar of slot 0 at once: it must be the player's.
			if( info.memberInfoList.Count > 0 )
			{
				GameVariables.updateSharedAvatarInfo( info.memberInfoList[0].avatarInfo, 0 );
			}
			api.RequestHomeInfo();
		}

		void ModeLoadAvatarProcess()
		{
			if( GameVariables.isDoneSharedPlayer(0) && api.IsDone() )
			{
				info.ParseHomeInfo( api.GetJsonObject() );
				lm.CloseIndicator("[SceneBootCampHome] ModeLoadAvatarProcess");
				processes.Change( Modes.Playing );
			}
		}

		#endregion

		#region ホーム

		void ModePlayingStart()
		{
			lm.OpenLayout(30);

			api.RequestHomeMembers();
			isLoadingMember = true;
			if( info.mapModelId > 0 )
			{
				MapInfo mapInfo = new MapInfo();
				mapInfo.Type = MapInfo.Types.TypeHome;
				mapInfo.mapModelId = info.mapModelId;
				mapObject = mapInfo.Load();
			}

			GameObject obj = PrefabTools.InstantiateInNguiTransform( UI_PREFAB_PATH );
			homeUI = obj.GetComponent<BootCampHomeUI>();
			homeUI.StartUI( info, isDebug );

			SetEnabledBackScene(true);
		}

		void ModePlayingProcess()
		{
			if( isLoadingMember && api.IsDone() )
			{
				info.ParseMemberInfo( api.GetJsonObject() );
				// The other members load one by one from here.
				homeUI.StartMembersUI();
				isLoadingMember = false;
			}

			if( mapObject != null && mapObject.IsLoadDone )
			{
				if( mapObject.obj == null )
				{
					mapObject.Create();
				}
				homeUI.SetMapObject( mapObject );
				mapObject = null;
			}

			if( homeUI.IsEndUI() )
			{
				// Read before DestroyUI, which destroys the UI.
				exit = homeUI.GetExit();
				exitParams = homeUI.GetExitParams();

				homeUI.DestroyUI();
				homeUI = null;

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
			case BootCampHomeUI.Exit.Home:
				lm.ChangeSceneMypage();
				break;

			case BootCampHomeUI.Exit.Quest:
				LayoutManager.ExecuteAppCommand( "appcommand://page=boot-camp-questaction" );
				break;

			case BootCampHomeUI.Exit.Assisted:
			case BootCampHomeUI.Exit.RaidBoss:
				lm.ChangeSceneEncounteredList();
				break;

			case BootCampHomeUI.Exit.AssistedSerial:
				lm.ChangeSceneRaidBossBattle( param );
				break;

			case BootCampHomeUI.Exit.Party:
				lm.ChangeSceneParty( null );
				break;

			case BootCampHomeUI.Exit.PresentBox:
				ExecuteLinkCommand( "presentBox" );
				break;

			case BootCampHomeUI.Exit.PremiumGacha:
				ExecuteLinkCommand( "premiumGacha" );
				break;

			case BootCampHomeUI.Exit.AvatarGacha:
				ExecuteLinkCommand( "avatarGacha" );
				break;

			case BootCampHomeUI.Exit.RankingDetail:
				ExecuteLinkCommand( "ranking" );
				break;

			case BootCampHomeUI.Exit.BonusList:
				ExecuteLinkCommand( "bonusList" );
				break;

			case BootCampHomeUI.Exit.Equipment:
				lm.ChangeSceneEquip();
				break;

			case BootCampHomeUI.Exit.Boost:
				// The boot camp names no item type: the boost screen opens on weapons.
				lm.ChangeSceneBoost( null, false );
				break;

			case BootCampHomeUI.Exit.Job:
				lm.ChangeSceneJob();
				break;

			case BootCampHomeUI.Exit.AvatarEquipment:
				lm.ChangeSceneAvatarEquip( false );
				break;

			case BootCampHomeUI.Exit.AvatarCloset:
				lm.ChangeSceneAvatarPartsBox( false );
				break;

			case BootCampHomeUI.Exit.Profile:
			case BootCampHomeUI.Exit.Comment:
				lm.ChangeSceneProfile( param );
				break;

			// Error, and any exit not listed.
			default:
				lm.ChangeSceneApiError( "boot-camp_home", param );
				break;
			}
		}

		void ModeExitProcess()
		{
		}

		/// <summary>
		/// The command the reply gives for a page; without one, back to my page.
		/// </summary>
		void ExecuteLinkCommand( string key )
		{
			string command = (linkCommands != null) ? linkCommands.GetUrlEncodeString( key, string.Empty ) : string.Empty;
			if( string.IsNullOrEmpty(command) )
			{
				AppDebug.Log.Warning( "[SceneBootCampHome] no linkAppcommandInfo." + key );
				lm.ChangeSceneMypage();
				return;
			}
			LayoutManager.ExecuteAppCommand( command );
		}

		#endregion
	}
}
