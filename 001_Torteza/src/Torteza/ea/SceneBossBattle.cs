/*
 * Runs the raid boss battle scene as a mode-driven state machine. Each frame, OnProcess runs the
 * current mode's handlers, then advances the task manager, the boss camera, the player name labels
 * and the info indicator. A battle goes from Init and the boss-entrance Demo into SelectCommand.
 * There, layout commands start API calls, equipment or member changes, or the scenario request,
 * whose response may swap partner characters in before BattleSetup. RegistAction turns each
 * scripted action into timed tasks, and Action waits for those to thin out before queuing the next
 * action, ending in Win or Lose, Result, an optional in-scene rematch and Exit. CreateScene has to
 * fill the player, weapon, monster and map objects before the first OnProcess reaches ModeInit,
 * which uses them.
 */
using Gui;
using MiniJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Torteza.Net;
using Torteza.Scene;

namespace Torteza.ea
{
	/// <summary>
	/// ボスバトルシーン
	/// </summary>
    public class SceneBossBattle : SceneEaBase
    {
		/* Singletonパターン */
		private static SceneBossBattle instance = null;

        //! Modeリスト
        enum Modes
        {
            /// <summary>
            /// Modes registered in Init with a start handler and a per-frame handler get set-up
            /// work once and then poll. For example, ModeScenarioLoadStart sets waitTimer and
            /// ModeScenarioLoadProcess counts it down.
            /// </summary>
            Init,
			Demo,
			UpdateBattleGUI,
            SelectCommand,
			ChangeEquip,

            ScenarioLoad,
			PartnerLoad,
			PartherIn,

			BattleSetup,
            RegistAction,
            Action,

            Win,
            Lose,
            Result,

            ApiProgress,
            ApiError,
            
            RematchApi,
            RematchError,
            RematchFadeOut,
            RematchSetup,
            RematchFadeIn,

            Exit,
        }

		//! Scene Number
		private const int NEXT_SCENE_GUILD			= 0;
		/// <summary>
		/// ModeExit switches on NextSceneId using these values, so each must stay distinct.
		/// </summary>
		private const int NEXT_SCENE_MEMBERCHANGE	= 1;
		private const int NEXT_SCENE_REMATCH		= 2;

		//! バトル時の速度アップ倍率
		private const float BATTLE_SPEED_BOOST		= 3.0f;

		//! バトル時のメンバー上限
		private const int BATTLE_MEMBER_MAX			= 3;

		//! パートナー入れ替えの演出時間
		private const float PARTNER_CHANGE_SECONDS	= 0.8f;

		/// <summary>
		/// Added to each HP bar's world anchor height in UpdateHpBar, so the bar is projected
		/// slightly below the player's base position.
		/// </summary>
		private const float charaHeight = -3f;

        // process
        private Torteza.Scene.ProcessStateTransition<Modes> processes;

        // step
        private Modes NextMode;
		/// <summary>
		/// Chosen before any change to Modes.Exit; ModeExit reads it to pick the following scene.
		/// ModeResultStart resets it to the guild list.
		/// </summary>
		private int NextSceneId = 0;

        // rand
        private System.Random rand = new System.Random();

        // object
        private CharObject[]		playerObjRef	= null;
        /// <summary>
        /// Indexed like playerObjRef. SetupActionConfig may fill an empty slot lazily, and the
        /// partner swap replaces slots 1 and 2.
        /// </summary>
        private WeaponObject[]		weaponObj		= null;
		private MonsterObject		monsterObj		= null;
		private MapObject			mapObject		= null;
		private EffectAsset			effectAsset		= null;
		private GameObject			darkSmog		= null;
        private PlayerNameObject[]	nameObjs		= null;

        // member
        private BossScenarioInfo scenarioInfo = null;
        /// <summary>
        /// Created in ModeInit. OnProcess updates it every frame, and SetBattleSpeedMode rescales
        /// its time, so cut-scene and battle tasks follow the battle speed.
        /// </summary>
        private TaskManager taskManager = null;

        // gui
        private DR2DSprite bossHpImage = null;
		private Torteza.ea.eaGui.GuiHpBar bossHpBar = null;
		/// <summary>
		/// One bar and one damage popup per player slot. The monster's popups reuse slot 0 of
		/// damageNum.
		/// </summary>
		private Torteza.ea.eaGui.GuiHpBar[] hpBar = null;
		private Torteza.ea.eaGui.GuiNumPopup[] damageNum = null;

        // camera
        private BossCamera bossCamera = null;

        // api
        private Torteza.Net.ApiConnect scenarioRequest = null;
        /// <summary>
        /// Shared by potion use, best-equip and rematch requests. Each user calls Init again before
        /// Start, so only one of these requests is in flight at a time.
        /// </summary>
        private Torteza.Net.ApiConnect raidApiConnect = null;
        /// <summary>
        /// Points at whichever connection the ApiError mode should read. ModeScenarioLoadStart aims
        /// it at scenarioRequest, and ModeApiProgressStart aims it at raidApiConnect.
        /// </summary>
        private Torteza.Net.ApiConnect errorRequest = null;

        // common
		private int usePoint = 0;
        /// <summary>
        /// Either 1.0 or BATTLE_SPEED_BOOST. Action lengths, effect durations and motion waits are
        /// divided by it, so boost shortens every timed step to a third.
        /// </summary>
        private float speedScale = 1.0f;
		/// <summary>
		/// Set to 2.6 seconds when the scenario request starts. It keeps counting down through
		/// loading and BattleSetup, so actions begin at least 2.6 seconds after the request.
		/// </summary>
		private float waitTimer = 0f;
		/// <summary>
		/// Index of the action being played. It starts at -1 and is incremented before use, so the
		/// first registered action is index 0.
		/// </summary>
		private int playingSequenceIndex = -1;
		/// <summary>
		/// Holds the fade-out from ModeRematchFadeOutStart until ModeRematchFadeInStart ends it.
		/// OnDraw draws it whenever it is set.
		/// </summary>
		private TransitionEffectBase fadeEffect = null;
		private LayoutManager lm = LayoutManager.GetInstance();

		// default info
        private static Vector3 posOffset = new Vector3(0f, 0f, 0f);
        /// <summary>
        /// Battle positions for the three player slots, indexed by slot. Name labels, HP bars and
        /// damage popups all anchor to these rather than to the live transforms.
        /// </summary>
        private Vector3[] playerDefaultPos = new Vector3[3] {
            new Vector3(0f, 0f, -50f),
            new Vector3(50f, 0f, 0f),
            new Vector3(-50f, 0f, 0f),
        };
		/// <summary>
		/// Off-stage points that partners walk from or to during a swap. Slot 0 equals its default
		/// position, so a swap never moves it.
		/// </summary>
		private Vector3[] playerStartPos = new Vector3[3] {
			new Vector3(0f, 0f, -50f),
			new Vector3(95f, 0f, -150f),
			new Vector3(-95f, 0f, -150f),
		};
        private Vector3[] monsterPos = new Vector3[1] {
            new Vector3(0f, 0f, 150f),
        };
        private Vector3[] monsterAngle = new Vector3[1] {
            new Vector3(0f, 180f, 0f),
        };

		// recover
		private int recoverItemId = -1;

		/// <summary>
		/// Number of player slots requested in CreateScene. ModeRematchSetup shows only the slots
		/// below this count.
		/// </summary>
		private int playerInitCount = 3;

		// skip判定
		private string serialId = string.Empty;

		// partner
		private Hashtable partnerChangeTable = new Hashtable();
		/// <summary>
		/// The response's "players" table, kept only when the scenario result code is 1. Its
		/// presence routes the flow through PartnerLoad.
		/// </summary>
		private IDictionary selectedPartnerInfo = null;
		/// <summary>
		/// Seconds since the partner swap animation started, compared against
		/// PARTNER_CHANGE_SECONDS.
		/// </summary>
		private float partnerAnimDeltaTime = 0f;

		private EaNGUIManager.AtlasLoader nguiAtlasLoader = null;

		// 戦闘情報表示用
		private BossBattlePlayingActionUI playingActionUI = null;
		/// <summary>
		/// Set by the action UI's skip callback, read by RegistAction and Action, and cleared again
		/// in SkipBattle and ModeBattleSetupStart.
		/// </summary>
		private bool isSkipBattle = false;
		/// <summary>
		/// Tracks whether UpdateInfoIndicator has opened the indicator for layout 7, so the
		/// indicator is opened and closed once per loading period.
		/// </summary>
		private bool isLoadingInfoView = false;

		/// <summary>
		/// Progress totals filled by IsCreateDone for the loading screen readers that use the
		/// getters below.
		/// </summary>
		private int LoadDataNumber = 0;
		private int LoadDataCount = 0;

        /// <summary>
        /// 初期化処理
        /// </summary>
        private void Init()
        {
            // Registers every mode with its handlers. A mode with three handlers (ApiProgress)
            // also gets an end handler that closes the indicator when the mode is left.
            processes = new Torteza.Scene.ProcessStateTransition<Modes>();
            processes.Add(Modes.Init,					ModeInit);
			processes.Add(Modes.Demo,					ModeDemoStart, ModeDemo);
			processes.Add(Modes.UpdateBattleGUI,		ModeUpdateBattleGUI);
			processes.Add(Modes.SelectCommand,			ModeSelectCommand);
            processes.Add(Modes.ChangeEquip,			ModeChangeEquipStart, ModeChangeEquipProcess);
            processes.Add(Modes.ScenarioLoad,			ModeScenarioLoadStart, ModeScenarioLoadProcess);
            processes.Add(Modes.PartnerLoad,			ModePartnerLoadStart, ModePartnerLoadProcess);
			processes.Add(Modes.PartherIn,				ModePartnerChangeStart, ModePartnerChangeProcess);
			processes.Add(Modes.BattleSetup,			ModeBattleSetupStart, ModeBattleSetupProcess);
            processes.Add(Modes.RegistAction,			ModeRegistAction);
            processes.Add(Modes.Action,					ModeAction);
			processes.Add(Modes.Win,					ModeWinStart, ModeWinProcess);
			processes.Add(Modes.Lose,					ModeLoseStart, ModeLoseProcess);
            processes.Add(Modes.Result,					ModeResultStart, ModeResultProcess);
			processes.Add(Modes.ApiProgress,			ModeApiProgressStart, ModeApiProgressProcess, ModeApiProgressEnd);
            processes.Add(Modes.ApiError,				ModeApiErrorStart, ModeApiErrorProcess);
            processes.Add(Modes.RematchApi,				ModeRematchApiStart, ModeRematchApiProcess);
            processes.Add(Modes.RematchError,			ModeRematchErrorStart, ModeRematchErrorProcess);
            processes.Add(Modes.RematchFadeOut,			ModeRematchFadeOutStart, ModeRematchFadeOutProcess);
            processes.Add(Modes.RematchSetup,			ModeRematchSetup);
            processes.Add(Modes.RematchFadeIn,			ModeRematchFadeInStart, ModeRematchFadeInProcess);
            processes.Add(Modes.Exit,					ModeExit);
            // The first Process call after OnStart therefore runs ModeInit.
            processes.Change(Modes.Init);
            
            // api
            raidApiConnect = new Torteza.Net.ApiConnect();
        }

		/// <summary>
		/// インスタンス取得処理
		/// </summary>
		public static SceneBossBattle GetInstance()
		{
			// Lazily creates the single scene instance. The instance lives until Delete clears it.
			if(instance == null)
			{
				instance = new SceneBossBattle();
			}
            return instance;
        }

		public static void Delete()
        {
			// Disposes the scene only when an instance exists, then drops the reference so the
			// next GetInstance builds a fresh scene.
			NullObject._<SceneBossBattle>(instance, i => i.DisposeScene());
			instance = null;
		}

		// Use this for initialization
        public override void OnStart()
        {
			Init();

			// The serial id, when passed in, is forwarded with layout requests and the scenario
			// request; otherwise it is reset to empty so no old value leaks in.
			if( Params != null && Params.Contains("serialId") ) {
				serialId = Params["serialId"].ToString();
			} else {
				serialId = string.Empty;
			}
        }

        // リジューム時
        public override void OnResume()
        {
			// Resuming keeps the running battle; the full setup runs only if it was never started.
			if (processes == null)
			{
				Init();
			}
		}

        // サスペンド時
        public override void OnSuspend()
        {
        }

        // エンド時
        public override void OnEnd()
        {
			Delete();
        }

        /// <summary>
        /// 毎フレームの更新処理
        /// </summary>
        public override void OnProcess()
        {
            // processの実行
            processes.Process();

            // TaskManagerの動作
            if (taskManager != null) {
                // Tasks are updated after the mode handler, so tasks added by RegistAction in this
                // frame start on the same frame.
                taskManager.Update();
            }
			
            // カメラの動作
			if (bossCamera != null) {
				// The camera is stepped with the scaled delta so its moves speed up together with
				// boost.
				bossCamera.Update(Time.deltaTime * speedScale);
			}

			UpdatePlayerNames();

			// インフォメーションインジケータの制御
			UpdateInfoIndicator();

		}

        // 描画処理
        public override void OnDraw()
        {
			if( fadeEffect != null ) {
				fadeEffect.OnDraw();
			}
        }

		/// <summary>
		/// Unity 画面戻るキー押下
		/// </summary>
		public override void OnBackScene()
		{
			// In the preparation modes the back key acts like the return button: ModeSelectCommand
			// reads "raidreturn" and exits to the guild list. Exit ignores the key, and every
			// other mode asks whether to quit.
			switch( processes.Current )
			{
			case Modes.Demo:
			case Modes.UpdateBattleGUI:
			case Modes.SelectCommand:
				lm.RaidCommand = "raidreturn";
				break;
			case Modes.Exit:
				break;
			default:
				OpenApplicationQuitDialog();
				break;
			}
		}

        /*********************************************************************/
        /*********************                      **************************/
        /*********************     便利メソッド群    **************************/
        /*********************                      **************************/
        /*********************************************************************/
        private void CreatePlayerGUI()
        {
            // プレイヤー
            hpBar		= new eaGui.GuiHpBar[ playerObjRef.Length ];
			damageNum	= new eaGui.GuiNumPopup[ playerObjRef.Length ];
			// Rebuilds the per-slot HP bars, popups and name labels after the partner swap has
			// replaced player objects. Unlike ModeInit, it shows the names at once.
			for (int i = 0; i < playerObjRef.Length; i++)
			{
                hpBar[i]	= new eaGui.GuiHpBar(0, new Rect(10, 10, 100, 10));
				hpBar[i].SetAlpha(0.6f);
				damageNum[i]	= new eaGui.GuiNumPopup();
			}

            // プレイヤー名
            nameObjs = new PlayerNameObject[ playerObjRef.Length ];
            for (int i = 0; i < nameObjs.Length; i++) {
                nameObjs[i] = new PlayerNameObject();
                // A player with an empty name is labelled by slot number, for example "Player 2"
                // for slot 1.
                nameObjs[i].Create("Player_" + (i + 1), bossCamera.mainCamera);
				if( string.IsNullOrEmpty(playerObjRef[i].Info.Name) ) {
					nameObjs[i].SetPlayerName("Player " + (i + 1));
				}
				else {
                	nameObjs[i].SetPlayerName(playerObjRef[i].Info.Name);
				}
				nameObjs[i].SetVisible(true);
			}
        }

        /// <summary>
        /// Destroys the per-player GUI and nulls each array, so the null checks in
        /// UpdatePlayerNames, SetVisiblePlayerNames and Destroy skip it until it is rebuilt.
        /// </summary>
        private void DestoryPlayerGUI()
        {
            if (hpBar != null) {
                for (int i = 0; i < hpBar.Length; i++) {
                    hpBar[i].Destroy();
                    hpBar[i] = null;
                }
                hpBar = null;
            }
            if (damageNum != null) {
                for (int i = 0; i < damageNum.Length; i++) {
                    damageNum[i].Destroy();
                    damageNum[i] = null;
                }
                damageNum = null;
            }
            if (nameObjs != null) {
                foreach (PlayerNameObject v in nameObjs) {
                    v.Destroy();
                }
                nameObjs = null;
            }
        }



        /// <summary>
        /// Compares the layout manager's pending command with a name by ordinal string comparison.
        /// Callers clear the command after acting on it so it fires once.
        /// </summary>
        bool isCommand(string command)
        {
            return String.Compare(lm.RaidCommand, command) == 0;
        }

        /// <summary>
        /// Takes references to the shared player and weapon objects for playerCount slots and
        /// starts monster and map loading. It reuses the cached effect asset or creates it when
        /// missing. IsCreateDone then polls the loads.
        /// </summary>
        public void CreateScene(MonsterInfo monsterInfo, MapInfo mapInfo, int playerCount = 3)
        {
            playerObjRef = new CharObject[playerCount];
            weaponObj = new WeaponObject[playerCount];
			for (int i = 0; i < playerCount; i++)
			{
				playerObjRef[ i ] = GameVariables.GetPlayerObjectAt(i);
				weaponObj[ i ] = GameVariables.GetWeaponObjectAt(i);
			}

            monsterObj	= monsterInfo.Load();
			mapObject	= mapInfo.Load();
			// The effect asset is stored in GameVariables so later scenes can reuse it. Destroy
			// clears it again.
			if( GameVariables.effectAsset == null ) {
				GameVariables.effectAsset = new EffectAsset(Torteza.Resource.ResourceManager.LoadAssetCacheOrDownload(EffectAsset.Path));
			}
			effectAsset = GameVariables.effectAsset;
			playerInitCount = playerCount;
		}

		public int getLoadDataNumber()
		{
			return LoadDataNumber;
		}
		public int getLoadDataCount()
		{
			return LoadDataCount;
		}
		/// <summary>
		/// Sets the expected total to the player count plus four, then counts finished loads in
		/// order: players, monster, map, effects. It returns false at the first unfinished one, so
		/// LoadDataCount covers only the finished steps before it. A null monster or map counts as
		/// finished.
		/// </summary>
		public bool IsCreateDone()
		{
			LoadDataCount = 0;
			LoadDataNumber = playerObjRef.Length + 1 + 1 + 1 + 1;
			for( int i = 0; i < playerObjRef.Length; i++ ) {
				if( GameVariables.isDoneSharedPlayer(i) == false ) {
					return false;
				} else {
					LoadDataCount ++;
				}
			}
            if (monsterObj != null && !monsterObj.IsLoadDone)
			{
				return false;
			} else {
				LoadDataCount ++;
			}
            if (mapObject != null && !mapObject.IsLoadDone) {
				return false;
			} else {
				LoadDataCount ++;
			}
            if (!effectAsset.IsLoadDone) {
				return false;
			} else {
				LoadDataCount ++;
			}
			return true;
		}

        /// <summary>
        /// Public entry used by Delete; all teardown happens in Destroy.
        /// </summary>
        public void DisposeScene()
        {
			Destroy();
		}

        private void dispBossInfo(bool visibility)
        {
            bossHpImage.SetDispFlag(0, visibility);
            bossHpBar.SetDispFlag(0, visibility);
        }

		/// <summary>
		/// Resets the speed without a web view call, so shared player objects keep normal animation
		/// speed afterwards. It then releases scene objects, the cached effect asset and GUI, and
		/// finally unloads unused assets.
		/// </summary>
		private void Destroy()
		{
			SetBattleSpeedMode(GameSetting.BattleSpeedMode.Normal, false);

			// その他撤去
			if(darkSmog)
			{
				UnityEngine.Object.Destroy(darkSmog);
				darkSmog = null;
			}
			if (bossCamera != null)
            {
                bossCamera.Destroy();
				bossCamera = null;
			}
            effectAsset = null;
            // The shared cache is cleared as well as the local reference, so the next scene
            // reloads the effect asset.
            NullObject._<EffectAsset>(GameVariables.effectAsset, o => o.Clear());
			GameVariables.effectAsset = null;
			ModelObject.safeClear<MapObject>(ref mapObject);

			ModelObject.safeClear<MonsterObject>(ref monsterObj);

			// プレイヤーのオブジェクトを非表示
			foreach( CharObject player in playerObjRef ) {
				// Player objects are shared through GameVariables, so they are only hidden here
				// rather than destroyed.
				NullObject._<CharObject, ModelObject>(player, o => o.SetVisible(false));
			}
			playerObjRef = null;
			weaponObj = null;

			if (bossHpImage != null) {
                bossHpImage.Destroy();
				bossHpImage = null;
			}
			if (bossHpBar != null) {
                bossHpBar.Destroy();
				bossHpBar = null;
			}

            DestoryPlayerGUI();

			// TaskManagerの撤去
			if (taskManager != null) {
				taskManager.Clear();
				taskManager = null;
			}

            // NGUI
			if( nguiAtlasLoader != null ) {
				nguiAtlasLoader.Release();
				nguiAtlasLoader = null;
			}
			DestroyNguiParts();

			// メモリの開放
			Resources.UnloadUnusedAssets();
		}

		/// <summary>
		/// バトルスキップ
		/// </summary>
		public void SkipBattle()
		{
			// Closes the skip layout and stops the queued battle tasks. It then jumps straight to
			// Win or Lose by the scenario's result, settles the camera and hides the battle GUI.
			lm.CloseLayout(null, "SceneBossBattle:raidskip");
			lm.ClearCommand();
			dispBossInfo(false);

			// TaskManagerの削除(SE以外)
			taskManager.KillAll();

			// 結果を待っていない場合は、結果 > 終了
			// 結果を待っているの場合は、finishのsleep > 終了
			if( scenarioInfo.IsResultWin ) {
				processes.Change(Modes.Win);
			} else {
				processes.Change(Modes.Lose);
			}

			// カメラ位置の移動を確定
			bossCamera.SkipMove();
			// SkipMove applies any camera move in progress at once and StopShake ends the shake,
			// so the standby move starts from a settled pose.
			bossCamera.StopShake();

			// カメラをスタンバイモードに
			bossCamera.ChangeMode(BossCameraMode.CameraBattleStandby, monsterObj.transform.position, 1.6f);

			// HPバーを非表示
			if (hpBar != null) {
				foreach (eaGui.GuiHpBar v in hpBar) {
					v.SetDispFlag(0, false);
				}
			}
			// ダメージポップアップを削除
			if( damageNum != null ) {
				foreach( eaGui.GuiNumPopup v in damageNum ) {
					v.SetDispFlag(0, false);
				}
			}
            // プレイヤー名を非表示
            SetVisiblePlayerNames(false);

			// Resetting the index lets a later battle, such as a rematch, start again from action
			// 0.
			playingSequenceIndex = -1;
			isSkipBattle = false;
		}

		/// <summary>
		/// In the tutorial, layout types 7, 10, 9 and 11 are remapped to their tutorial types and,
		/// except the pause menu, to tutorial URLs. Other types pass through unchanged.
		/// </summary>
		private void RaidOpenLauout(int type, string url) 
		{
			// チュートリアル戦闘中の各レイアウト対応
			if( lm.IsTutorial() ) {
				switch( type ) {
				case 7:		// レイド準備
					type = 14;
					url = Web.LayoutUrl.GetUrl(Web.LayoutUrl.PARTS_URL.RAID_PREPARE_TUTORIAL);
					break;
				case 10:	// 戦闘結果(負け)
					type = 14;
					url = Web.LayoutUrl.GetUrl(Web.LayoutUrl.PARTS_URL.RAID_RESULT_LOSE_TUTORIAL);
					break;
				case 9:		// ポーズメニュー
					type = 15;
					break;
				case 11:	// 戦闘結果(勝ち)
					type = 16;
					url = Web.LayoutUrl.GetUrl(Web.LayoutUrl.PARTS_URL.RAID_RESULT_WIN_TUTORIAL);
					break;
				}
			}

			// Parameters are sent only when a serial id exists; otherwise null is passed.
			IDictionary sendParams = null;
			if (!string.IsNullOrEmpty(serialId)) {
				sendParams = new Hashtable();
				sendParams.Add("serialId", serialId);
			}
			lm.OpenLayout(type, url, false, sendParams);
		}

		/// <summary>
		/// Each frame the labels are placed at the slots' default positions and projected with the
		/// boss camera, so they follow camera motion but not character motion.
		/// </summary>
		private void UpdatePlayerNames()
		{
			if( playerObjRef != null && nameObjs != null ) {
				for( int i = 0; i < playerObjRef.Length; i++ ) {
					Vector3 offset = playerDefaultPos[i] + posOffset;
					nameObjs[i].SetWorldPositionWithScreenHeight(offset, -40f);
				}
			}
		}

		private void SetVisiblePlayerNames(bool b)
		{
			if( nameObjs != null ) {
				foreach( PlayerNameObject v in nameObjs ) {
					v.SetVisible(b);
				}
			}
		}
		
		private void setHPBar()
		{
			// The boss bar takes a 0–100 percent, scaled to a ratio; for example, 40 becomes 0.4.
			// Player bars take HpPercent as given.
			bossHpBar.Ratio = monsterObj.Info.HpPercent / 100f; // バー生成時のみ
			bossHpBar.ResetAnimation();
            dispBossInfo(false);

			// プレイヤーHPゲージ
			for (int i = 0; i < playerObjRef.Length; i++)
			{
				// ResetAnimation is called after each assignment so the bars jump to the new
				// values instead of animating toward them.
				hpBar[i].Ratio = GameVariables.GetPlayerInfoAt(i).HpPercent;
				hpBar[i].ResetAnimation();
            }
        }

        /// <summary>
        /// Projects each slot's anchor into screen space. x and y are divided by the 2D layer's
        /// screen rates, and y is flipped because Unity screen coordinates start at the bottom. The
        /// boss bar is animated too.
        /// </summary>
        void UpdateHpBar()
        {
            for (int i = 0; i < hpBar.Length; i++)
			{
				Vector3 offset = playerDefaultPos[i] + posOffset;
				offset.y += charaHeight;
				Vector3 v = bossCamera.mainCamera.WorldToScreenPoint(offset);
				v.x /= DRLayer2D.ScreenRateX;
				v.y = (Screen.height - v.y) / DRLayer2D.ScreenRateY;
				// A point at or behind the near clip plane (z not above nearClipPlane) hides the
				// bar, so bars never appear mirrored when the camera swings past a player.
				hpBar[i].SetDispFlag(0, v.z > bossCamera.mainCamera.nearClipPlane);
                hpBar[i].x = v.x;
                hpBar[i].y = v.y;
                hpBar[i].Animate();
            }
            bossHpBar.Animate();
        }

        /// <summary>
        /// Builds a task that shows a damage number when it starts and updates the target's HP bar.
        /// It keeps animating until the popup finishes, then kills itself. It returns null when the
        /// task manager gives no task.
        /// </summary>
        private TaskInfo AddTaskDamagePopup(CharacterID id, int damage, int bonus, float hpPercent, int hp, int damageType)
        {
            TaskInfo task = taskManager.Add();
            if (task == null) { return null; }
            // The monster uses popup slot 0, and players use the slot equal to their id.
            int idx = BossScenarioInfo.IsMonster(id) ? 0 : (int)id;
            task.OnStart = delegate(TaskInfo t)
            {
                Vector3 offset = Vector3.zero;
                GuiSpriteID fragment = GuiSpriteID.SILVER_BIG_NUM_0;
                GuiSpriteID addition = GuiSpriteID.RAID_BOSS_BONUS_DAMAGE_NUM0;
                if (BossScenarioInfo.IsMonster(id)) {
                    offset    = monsterPos[0] + posOffset;
					// When the monster has a touch node, its height lifts the popup to the body
					// instead of the ground position.
					if( monsterObj.TouchNull )	// TouchObj存在確認
					{
						offset.y += monsterObj.TouchNull.position.y;
					}
                    switch (damageType) {
                    case 0: fragment = GuiSpriteID.SILVER_BIG_NUM_0; break;
                    case 1: fragment = GuiSpriteID.RED_SHINY_BIG_NUM_0; break;
                    case 2: fragment = GuiSpriteID.BLUE_BIG_NUM_0; break;
                    default: break;
                    }
					// The boss bar is set from the absolute HP sent with the action; for example,
					// 2500 of MaxHP 10000 gives 0.25.
					bossHpBar.Ratio = hp / (float)monsterObj.Info.MaxHP;
                }
                else if (BossScenarioInfo.IsPlayer(id)) {
					offset    = playerDefaultPos[(int)id] + posOffset;
					offset.y += 25.0f;
					fragment  = GuiSpriteID.RAID_USER_DAMAGE_NUM0;
					hpBar[(int)id].Ratio = hpPercent;
					hpBar[(int)id].SetAlpha(1.0f);
                    switch (damageType) {
                    case 0: fragment = GuiSpriteID.SILVER_SMALL_NUM_0; break;
                    case 1: fragment = GuiSpriteID.RED_SHINY_SMALL_NUM_0; break;
                    case 2: fragment = GuiSpriteID.BLUE_SMALL_NUM_0; break;
                    default: break;
                    }
                }
                damageNum[idx].Play(damage, bonus, offset, fragment, addition);
            };
            task.OnProgress = delegate(TaskInfo t)
            {
                // While the popup plays, a struck player's bar stays at full alpha; once the popup
                // stops it returns to the resting 0.6.
                if (!damageNum[idx].Animate(t.ElapsedTime)) {
                    if (BossScenarioInfo.IsPlayer(id)) {
                        hpBar[(int)id].SetAlpha(0.6f);
                    }
                    t.Killed = true;
                }
            };
            return task;
        }

        /// <summary>
        /// Single-motion overload; wraps the name in an array.
        /// </summary>
        private TaskInfo AddTaskMotion( CharacterID charaId, string motion)
        {
			return AddTaskMotion(charaId, new string[]{motion});
        }
        
        /// <summary>
        /// Starts each named motion on the player or monster when the task starts. The task then
        /// lives until the computed time passes, or ends at once if the character object is gone.
        /// </summary>
        private TaskInfo AddTaskMotion(CharacterID charaId, string[] motions)
        {
			TaskInfo task = taskManager.Add();
            if (task != null) {
                task.OnStart = delegate(TaskInfo obj) {
                    GameObject chara = null;
                    float time = 0f;
					if( BossScenarioInfo.IsPlayer(charaId) ) {
						int playerIndex = BossScenarioInfo.ToPlayerIndex(charaId);
						CharObject player = playerObjRef[playerIndex];
						foreach(string motion in motions) {
							// Motions are matched by name, so any unmatched name is skipped
							// silently. "DamageC" plays the damage motion three times, 0.3 seconds
							// apart.
							if ( motion == CharObject.Motions.Damage.ToString() ) {
								player.Play(CharObject.Motions.Damage, 0.1f, false, speedScale);
							} else if ( motion == CharObject.Motions.Death.ToString() ) {
								player.PlayDeath(0.1f, speedScale);
							} else if ( motion == "DamageC" ) {
								player.Play(CharObject.Motions.Damage, 0.0f, false, speedScale);
								player.Play(CharObject.Motions.Damage, 0.3f, true, speedScale);
								player.Play(CharObject.Motions.Damage, 0.6f, true, speedScale);
							} else if ( motion == CharObject.Motions.IdlingB.ToString() ) {
								player.PlayIdling(0.2f, false, true);
							} else if ( motion == CharObject.Motions.Idling.ToString() ) {
								player.PlayIdling(0.2f, false, false);
							} else if ( motion == CharObject.Motions.AttackSkill01.ToString() ) {
								player.PlaySkill01(0.1f, true, speedScale);
							} else if ( motion == CharObject.Motions.Jump.ToString() ) {
								player.PlayJump(0.5f, true, speedScale);
								// この場合のみ、戦闘計算用Taskをモーションに合わせて時間計算
								time += player.obj.animation.GetClip(motion).length;
							} else if ( motion == "Attack01" ) {
								player.PlayAttack(0.1f, 0, speedScale, true);
							} else if ( motion == "Attack02" ) {
								player.PlayAttack(0.1f, 1, speedScale, true);
							} else if ( motion == "Attack03" ) {
								player.PlayAttack(0.1f, 2, speedScale, true);
							}
						}
						chara = playerObjRef[ playerIndex ].obj;
					} else if ( BossScenarioInfo.IsMonster(charaId) ) {
						foreach(string motion in motions) {
							bool addTime = false;
							if( motion == MonsterObject.Motions.Damage1.ToString() ) {
								monsterObj.Play(MonsterObject.Motions.Damage1, 0.05f, false, speedScale);
								addTime = true;
							} else if ( motion == MonsterObject.Motions.Damage2.ToString() ) {
								monsterObj.Play(MonsterObject.Motions.Damage2, 0.05f, false, speedScale);
								addTime = true;
							} else if ( motion == MonsterObject.Motions.Death.ToString() ) {
								monsterObj.Play(MonsterObject.Motions.Death, 0.5f, true, speedScale);
								addTime = true;
							} else if ( motion == MonsterObject.Motions.Idling.ToString() ) {
								monsterObj.Play(MonsterObject.Motions.Idling, 0.5f, true, 1.0f);
							} else if ( motion == MonsterObject.Motions.Attack1.ToString() ) {
								monsterObj.PlayAttack1(0.1f, speedScale);
								addTime = true;
							} else if ( motion == MonsterObject.Motions.Attack2.ToString() ) {
								monsterObj.PlayAttack2(0.1f, true, speedScale);
								addTime = true;
							}
							if( addTime ) {
								// Each timed monster motion adds its clip length plus 0.1 seconds.
								// For example, Damage2 at 1.0 seconds and Death at 2.0 seconds
								// give 3.2.
								time += monsterObj.obj.animation.GetClip(motion).length + 0.1f;	// extra wait
							}
						}
						chara = monsterObj.obj;
					}
					task.UserData = chara;
					// When the character has a default animation clip, its length divided by
					// speedScale replaces the accumulated time. At boost, a 1.5-second clip gives
					// 0.5 seconds.
					if (chara && chara.animation.clip) {
						time = chara.animation.clip.length / speedScale;
					}
					// The progress handler is attached inside OnStart, because the wait time is
					// known only after the motions have been started.
					task.OnProgress = delegate(TaskInfo t) {
						if (chara) {
							if (task.ElapsedTime >= time) {
								t.Killed = true;
							}
						} else {
							t.Killed = true;
						}
					};
				};
			}
			return task;
        }

		/// <summary>
		/// Spawns a named effect at the player or monster when the task starts. The task stays
		/// alive for the effect's scaled clip length, and the effect plus any wrapper is destroyed
		/// when the task is killed.
		/// </summary>
		private TaskInfo AddTaskEffect(string name, CharacterID charaId, ActionConfig ac = null, float scale = 0.0f)
		{
			TaskInfo task = taskManager.Add();
            if( task != null ) {
				task.OnStart = delegate(TaskInfo obj) {
					EffectObject effect = null;
					GameObject chara = null;
					float time = 0f;
					if( BossScenarioInfo.IsPlayer(charaId) ) {
						int playerIndex = BossScenarioInfo.ToPlayerIndex(charaId);
						chara = playerObjRef[ playerIndex ].obj;
					} else if ( BossScenarioInfo.IsMonster(charaId) ) {
						chara = monsterObj.obj;
					}
					if( chara ) {
						effect = effectAsset.Create(name);
						if( effect != null ) {
							effect.Obj.transform.position = chara.transform.position;
							effect.Obj.transform.rotation = chara.transform.rotation;
							// Player cast effects ("effect_a_") are parented to the character, or
							// to a scaled wrapper when scale is positive. Then local position,
							// rotation and scale are reset so the effect sits at the parent's
							// origin.
							if( BossScenarioInfo.IsPlayer(charaId) && name.StartsWith("effect_a_")) {
								effect.Obj.transform.parent = chara.transform;
							if(0.0f < scale)
								{
									int playerIndex = BossScenarioInfo.ToPlayerIndex(charaId);
									WeaponObject weapon = weaponObj[ playerIndex ];
									// The name prefix picks which AbilityInfo wrapper builds the
									// parent, using the player transform, the weapon's parent or
									// the impact config.
									if ( name.StartsWith("effect_a_0")) {	// effect_a_01XXX
										GameObject wrapper = AbilityInfo.createCastEffectWrapper( "effectW0", chara.transform, scale, weapon );
										effect.Obj.transform.parent = wrapper.transform;
									} else if ( name.StartsWith("effect_a_11")) {	// effect_a_111XX
										GameObject wrapper = AbilityInfo.createCastEffectWrapperR("effectW1", weapon.transform.parent, scale, weapon );
										effect.Obj.transform.parent = wrapper.transform;
									} else if ( name.StartsWith("effect_a_12")) {	// effect_a_121XX
										GameObject wrapper = AbilityInfo.createImpactEffectWrapperR("effectW2", playerObjRef[playerIndex].transform, ac, weapon );
										effect.Obj.transform.parent = wrapper.transform;
									}
								}
								effect.Obj.transform.localPosition = Vector3.zero;
								effect.Obj.transform.localRotation = Quaternion.identity;
								effect.Obj.transform.localScale = Vector3.one;
							} else if( BossScenarioInfo.IsPlayer(charaId) && name.StartsWith("effect_s_")) {
								effect.Obj.transform.parent = chara.transform;
							if(0.0f < scale)
								{
									GameObject wrapper = AbilityInfo.createCastEffectWrapperA("effectWA", chara.transform, scale);
									effect.Obj.transform.parent = wrapper.transform;
								}
								effect.Obj.transform.localPosition = Vector3.zero;
								effect.Obj.transform.localRotation = Quaternion.identity;
								effect.Obj.transform.localScale = Vector3.one;
							} else if( BossScenarioInfo.IsPlayer(charaId) && name.StartsWith("effect_cure_")) {
								// Cure effects play the matching recover item's SE, with the item
								// type resolved from the effect name.
								CntlAudio ca = CntlAudio.GetInstance();
								ca.playSe(new RecoverItem(RecoverItem.NameToType(name)).Se, 1.5f);
							} else if( BossScenarioInfo.IsMonster(charaId) ) {
								// ボスの立上がり部分で発生する
								Bounds col = monsterObj.TouchNull.renderer.bounds;
								// Monster effects are moved in the monster's local space: randomly
								// within ±25% of the touch bounds on x, forward by 60% of the z
								// extent, and up by half the height only for effect_h_0001 names.
								effect.Obj.transform.Translate(new Vector3(UnityEngine.Random.Range(-col.extents.x * 0.25f, col.extents.x * 0.25f), (name.Contains("effect_h_0001") ? col.extents.y * 0.5f : 0f), col.extents.z * 0.6f), chara.transform);
							}
						}
					}
                    task.UserData = effect;
                    if (effect != null && effect.Obj.animation.clip) {
                        foreach (AnimationState state in effect.Obj.animation) {
                            state.speed = speedScale;
                        }
                        // All effect animation states run at speedScale, and the lifetime shrinks
                        // to match; a 1.2-second clip at boost lasts 0.4 seconds.
                        time = effect.Obj.animation.clip.length / speedScale;
                    }
                    task.OnProgress = delegate(TaskInfo obj2) {
                        EffectObject effect2 = obj2.UserData as EffectObject;
                        if (effect2 != null) {
                            if (obj2.ElapsedTime >= time) {
                                task.Killed = true;
                            }
                        }
                        else {
                            task.Killed = true;
                        }
                    };
                    // Wrappers are recognised by their "effectW" name prefix and destroyed with
                    // the effect, so scaled casts leave no empty parents behind.
                    task.OnKilling = delegate(TaskInfo obj2) {
                        if (effect != null) {
							if( effect.Obj.transform.parent != null ) {
							if(effect.Obj.transform.parent.gameObject.name.StartsWith("effectW"))
								{
									UnityEngine.Object.Destroy(effect.Obj.transform.parent.gameObject);
								}
							}
							effect.Destroy();
						}
					};
				};
			}
            return task;
		}

        //! 回復アイテムのエフェクトタスク
        public void SetRecoverEffect(RecoverItem.Type type)
        {
            // Plays the recover item's effect on all three player slots at once.
            string name = new RecoverItem(type).Name;
            AddTaskEffect(name, CharacterID.player1, null, 0);
            AddTaskEffect(name, CharacterID.player2, null, 0);
            AddTaskEffect(name, CharacterID.player3, null, 0);
        }
		
        /// <summary>
        /// Resolves the effect config of every scripted action. It must run after player and weapon
        /// objects are final, which is why the partner swap calls it only after replacing slots.
        /// </summary>
        private void SetupAction() {
            for (int i = 0; i < scenarioInfo.ActionInfo.Length; i++) {
                BossActionInfo ainfo = scenarioInfo.ActionInfo[i];
				SetupActionConfig( ainfo );
			}
		}

        /// <summary>
        /// Fills ainfo.Config from the actor's weapon, ability or the monster's attack range. An
        /// invalid actor, a slot beyond the array or a null actor only logs an error and leaves
        /// Config unset, and RegistAction then plays nothing for that action.
        /// </summary>
        void SetupActionConfig( BossActionInfo ainfo ) {
			if( ainfo == null ) {
				return;
			}
			if( BossScenarioInfo.IsPlayer(ainfo.ActorID) ) {
				// An actor id at or beyond the player array length would index out of range below,
				// so it is logged and skipped.
				if( playerObjRef.Length <= (int)ainfo.ActorID ) {
					Main.SendErrorLog("SetupActionConfig player index over " + (int)ainfo.ActorID);
					return;
				}
				CharObject actor = playerObjRef[(int)ainfo.ActorID];
				if( actor == null ) {
					Main.SendErrorLog("SetupActionConfig player null No " + (int)ainfo.ActorID);
					return;
				}
                if (ainfo.ActionType == AttackType.weapon) {
					WeaponObject weapon = null;
					int weaponIndex = (int)ainfo.ActorID;
					// An empty weapon slot is refilled from GameVariables before use.
					if( weaponObj[weaponIndex] == null ) {
						WeaponObject wo = GameVariables.GetWeaponObjectAt(weaponIndex);
						if( wo != null ) {
							weaponObj[weaponIndex] = wo;
						} else {
							Main.SendErrorLog("SetupActionConfig weapon null No " + weaponIndex);
						}
					}
					if( weaponObj[weaponIndex] != null && weaponObj[weaponIndex].IsLoadDone ) {
						weapon = weaponObj[weaponIndex];
					}
                    // A weapon is used only once it has finished loading; without one the type
                    // falls back to Sword and the rarity to 1. rand.Next(3) picks variant 0, 1 or 2.
                    WeaponObject.Types type = (weapon == null) ? WeaponObject.Types.Sword : weapon.Type;
                    ainfo.Config = AbilityInfo.getWeaponEffectConfig(type, (weapon == null) ? 1 : weapon.rarity, rand.Next(3));
                } else if (ainfo.ActionType == AttackType.ability) {
                    AbilityInfo ability = actor.Info.Ability;
                    ainfo.Config = AbilityInfo.Find(ability.effectId, ability.color, ability.type, ability.rarity);
                    if (ainfo.Config == null) {
                        ainfo.Config = AbilityInfo.FindByActionID(0);
                    }
                }
			} else if( BossScenarioInfo.IsMonster(ainfo.ActorID) ) {
				// Monster configs are looked up by a base action id for the range plus one plus
				// the monster's element. Other ranges leave Config unset.
				if( ainfo.AttackRange == TargetType.single ) {
					ainfo.Config = AbilityInfo.FindByActionID(900014 + 1 + monsterObj.Info.element);
				} else if( ainfo.AttackRange == TargetType.all ) {
					ainfo.Config = AbilityInfo.FindByActionID(900020 + 1 + monsterObj.Info.element);
				}
			} else {
				Main.SendErrorLog("SetupActionConfig Invalid Actor Id " + (int)ainfo.ActorID);
			}
        }

		//! ボスHPの増減値があればHPバーを更新
		private void UpdateBossHpInfo( IDictionary json ) 
		{
			// Each boss HP field is updated only when its key is in the response. The bar is reset
			// only if at least one was present.
			bool isVal = false;
			if (json.Contains("raidBossMaxHp")) {
				monsterObj.Info.MaxHP = JsonAccessor.TryGetValueJ(json, "raidBossMaxHp", monsterObj.Info.MaxHP);
				isVal = true;
			}
			if (json.Contains("raidBossHp")) {
				monsterObj.Info.HP = JsonAccessor.TryGetValueJ(json, "raidBossHp", monsterObj.Info.HP);
				isVal = true;
			}
			if (json.Contains("raidBossHpPercent")) {
				monsterObj.Info.HpPercent = JsonAccessor.TryGetValueJ(json, "raidBossHpPercent", monsterObj.Info.HpPercent);
				isVal = true;
			}
			if (isVal) {
				setHPBar();
			}
		}

        /*********************************************************************/
        /*********************                    ****************************/
        /*********************     モード関数群    ****************************/
        /*********************                    ****************************/
        /*********************************************************************/
        /// <summary>
        /// モード：初期化
        /// </summary>
        private void ModeInit()
        {
			// 戦闘速度の初期化
			SetBattleSpeedMode(GameSetting.BattleSpeedMode.Normal, false);

			// モンスターの初期化
			monsterObj.Create();
			// ModeInit builds the monster, players, map, camera and GUI in one frame, then moves
			// to Demo. Players and name labels stay hidden until the entrance finishes.
			monsterObj.transform.position = monsterPos[0] + posOffset;
			monsterObj.transform.rotation = Quaternion.Euler(monsterAngle[0]);
			monsterObj.PlayIdling();

			// プレイヤーの初期化
            for (int i = 0; i < playerObjRef.Length; i++) {
				playerObjRef[i] = GameVariables.GetPlayerObjectAt(i);
				// The shared player object is created at the slot's default position, then turned
				// toward the monster and set to idle.
				GameVariables.createSharedPlayer( i, playerDefaultPos[i] + posOffset, Quaternion.identity);
                NullObject._<CharObject>(playerObjRef[i], o => o.transform.LookAt(monsterObj.transform));
                playerObjRef[i].PlayIdling(0f, false, true);
                playerObjRef[i].SetVisible(false);   // ロード完了までは表示しない
            }
            for (int i = 0; i < weaponObj.Length; i++) {
				weaponObj[i] = GameVariables.GetWeaponObjectAt(i);
			}

			// マップの初期化
			mapObject.Create();
			// The sky follows the loaded map's settings.
			SkyManager.clearFlags = mapObject.clearFlags;
			SkyManager.Type = mapObject.SkyType;
			SkyManager.Enable();

			// ボスカメラ初期化
            bossCamera = new BossCamera(80, mapObject.FarClip);
            // The camera starts in the first demo mode, and SkipMove places it there immediately
            // rather than animating from an arbitrary pose.
            bossCamera.LoadConfig("BossCameraConfig");
            bossCamera.Center = monsterObj.transform.position;
            bossCamera.ChangeMode(BossCameraMode.CameraDemo1, monsterObj.transform.position);
            bossCamera.SkipMove();

			// GUIの作成
			bossHpBar			= new eaGui.GuiHpBar( 1, new Rect(  10, 10, 440, 10 ) );
			// The boss bar is centred horizontally one sixteenth down the virtual screen, offset
			// by the viewport top.
			bossHpBar.x			= DRLayer2D.VirtualScreenWidth / 2;
			bossHpBar.y			= DRLayer2D.VirtualScreenHeight / 16 + DRLayer2D.viewportRect.y;
			bossHpBar.SetDispFlag( 0, true );	// モンスターHPバーは表示する
			bossHpImage			= GuiTextures.CreateSprite(GuiSpriteID.RAID_BOSS_HP);
			bossHpImage.priority= 101;
			// The HP label sprite is positioned relative to the bar, aligned to its left half and
			// one bar height above it, scaled by the screen scale.
			bossHpImage.x		= (-bossHpBar.w / 2 + bossHpImage.w / 2) * DRLayer2D.ScreenScaleMin;
			bossHpImage.y		= -bossHpBar.h * DRLayer2D.ScreenScaleMin;
			bossHpImage.parent	= bossHpBar.obj;
			// プレイヤー
			hpBar		= new eaGui.GuiHpBar[ playerObjRef.Length ];
			damageNum	= new eaGui.GuiNumPopup[ playerObjRef.Length ];
			for (int i = 0; i < playerObjRef.Length; i++)
			{
                hpBar[i]	= new eaGui.GuiHpBar(0, new Rect(  10, 10, 100, 10 ));
				hpBar[i].SetAlpha(0.6f);
				damageNum[i]	= new eaGui.GuiNumPopup();
			}

            // プレイヤー名
            nameObjs = new PlayerNameObject[ playerObjRef.Length ];
            for (int i = 0; i < nameObjs.Length; i++) {
                nameObjs[i] = new PlayerNameObject();
                nameObjs[i].Create("Player_" + (i + 1), bossCamera.mainCamera);
				if( string.IsNullOrEmpty(playerObjRef[i].Info.Name) ) {
					nameObjs[i].SetPlayerName("Player " + (i + 1));
				}
				else {
                	nameObjs[i].SetPlayerName(playerObjRef[i].Info.Name);
				}
				// Names stay hidden until the demo task reveals the players.
				nameObjs[i].SetVisible(false);
			}

			// ロードインジケータを閉じる
			Loading.end();

            // カットシーンタスク管理用の確保
			taskManager = new TaskManager();

			//お知らせ画像ローディングフラグのクリア
			isLoadingInfoView = false;

			// 最初のモードへ
			processes.Change(Modes.Demo);
        }

        /// <summary>
        /// モード：デモ開始処理
        /// </summary>
        private void ModeDemoStart()
        {
			// Opens the preparation layout behind the entrance cut-scene. It spawns the dark smoke
			// and starts the camera and FOV move, then adds tasks that end the demo and play the
			// monster's landing motion.
			SetEnabledBackScene(true);

			setHPBar();

            // GUI を開く（レイド準備）
			RaidOpenLauout(7, Web.LayoutUrl.GetUrl(Web.LayoutUrl.PARTS_URL.RAID_PREPARE));

			// 通信インジケータを出す
			lm.OpenIndicator();

            // カットシーンタスク管理用の確保
            TaskInfo bossAppearTask = taskManager.Add();
            // When the task manager returns no task, no entrance plays and the scene stays in Demo
            // with no transition out.
            if (bossAppearTask != null) {
                // カメラの視野角計算
				Bounds col = monsterObj.TouchNull.renderer.bounds;

                // ダークスモークエフェクト生成
				darkSmog = UnityEngine.Object.Instantiate(Resources.Load("prefabs/particles/effect/darkSmog/darkSmog")) as GameObject;
				// The smoke sits under the monster's touch node at one tenth of its height.
				Vector3 smogPos = monsterObj.TouchNull.transform.position;
				smogPos.y *= 0.1f;
				darkSmog.transform.position = smogPos;
				ParticleEmitter emitter = darkSmog.particleEmitter;
				// Low-spec devices emit fewer, shorter-lived smoke particles.
				if (GameSetting.IsLowSpecDevice()) {
					emitter.minEnergy = 2.3f;
					emitter.maxEnergy = 3.0f;
					emitter.minEmission = 16;
					emitter.maxEmission = 28;
				}
				ParticleEmitterErrata.prewarm(emitter);
                
                // カメラの配置
				BossCameraConfig darkSmogConfig = bossCamera.getConfig(BossCameraMode.CameraDemo1);
                BossCameraConfig lookDownConfig = bossCamera.getConfig(BossCameraMode.CameraDemo2);
                // The x extent of the touch bounds from the monster origin sets the camera
                // distance; the two demo shots use 1.9 and 1.7 times that value, minus the rotate
                // radius.
                float offsetZ = (monsterObj.TouchNull.transform.position + col.extents - monsterObj.transform.position).x;
                darkSmogConfig.DistanceOffset = offsetZ * 1.9f - bossCamera.RotateRadius;
                lookDownConfig.DistanceOffset = offsetZ * 1.7f - bossCamera.RotateRadius;
				bossCamera.Update(Time.deltaTime);	// dsm & ldsは1frameなので最新のカメラ情報をセットしている
                CntlAudio audio = CntlAudio.GetInstance();
                audio.playSe(CntlAudio.SE_ID.se_ex001, 1.5f);   // ボスゲートのSE
				// The lookDown shot aims 20% of the bounds height above the monster's look-at
				// point.
				bossCamera.ChangeMode(BossCameraMode.CameraDemo2, monsterObj.CameraLookAt + Vector3.up * col.extents.y * 0.2f, 0.8f);

				// 予定table
				AnimationCurve anim = AnimationCurve.EaseInOut(0.0f, 115.0f, 2.4f, 80.0f);
                // The FOV eases from 115 to 80 over 2.4 seconds. The entrance ends once 2.7
                // seconds have passed with all layouts loaded, or after 4.2 seconds regardless; &&
                // binds tighter than || here.
                bossAppearTask.OnProgress = delegate(TaskInfo t) {
					GameVariables.cameraManager.setFov(anim.Evaluate(t.ElapsedTime), false);
                    if (t.ElapsedTime >= 2.7f && lm.IsLoadFinishedAll() || t.ElapsedTime >= 4.2f) {
						lm.ClearCommand();
						// 登場時のSE
						audio.playSe((CntlAudio.SE_ID)(monsterObj.Info.element == 0 ? 26 : (25 + monsterObj.Info.element)), 1.5f);
						// カメラシェイク
						bossCamera.shaker.Start(Shaker.ShakeType.vector, Shaker.Gradation.decrease, 0.4f, new Vector3(0f, 3f, 12f), -0.5f);
						// ダークスモーク霧散
						darkSmog.particleEmitter.emit = false;
						ParticleAnimator smogAnimator = darkSmog.GetComponent<ParticleAnimator>();
						// Stopping emission and scaling the particle force by 42 blows the
						// existing smoke away instead of cutting it off.
						smogAnimator.force *= 21 * 2;
						// プレイヤーの表示
						foreach(CharObject v in playerObjRef) {
							v.SetVisible(true);
						}
                        // プレイヤー名の表示
                        SetVisiblePlayerNames(true);
						// モードを次へ
						processes.Change(Modes.SelectCommand);
                        // The change to SelectCommand happens before the camera move, and
                        // SelectCommand keeps clearing commands until all layouts have loaded.
                        bossCamera.ChangeMode(BossCameraMode.CameraBattleStandby, monsterObj.transform.position, 3.0f);
						t.Killed = true;
					}
				};

				// ボスの着地時間を考慮しMove movieを再生
                if (monsterObj.obj.animation[MonsterObject.Motions.Idling.ToString()] != null &&
                    monsterObj.obj.animation[MonsterObject.Motions.Move.ToString()] != null) {
					TaskInfo bossAppearTask_ = taskManager.Add();
                    if(bossAppearTask_ != null) {
						// Move plays once on layer 1 over the idle motion; when it stops, it is
						// put back to layer 0 with looping.
						monsterObj.obj.animation[MonsterObject.Motions.Move.ToString()].layer = 1;
						monsterObj.obj.animation[MonsterObject.Motions.Move.ToString()].wrapMode = WrapMode.Once;
						monsterObj.Play(MonsterObject.Motions.Move, 0.4f, true);
						bossAppearTask_.OnProgress = delegate(TaskInfo t) {
							if (!monsterObj.IsPlaying(MonsterObject.Motions.Move)) {
								monsterObj.obj.animation[MonsterObject.Motions.Move.ToString()].layer = 0;
								monsterObj.obj.animation[MonsterObject.Motions.Move.ToString()].wrapMode = WrapMode.Loop;
								bossAppearTask_.Killed = true;
							}
						};
					}
				}
			}
		}

		/// <summary>
		/// モード：デモ処理
		/// </summary>
		/// <returns>void</returns>
		private void ModeDemo()
		{
		}
		
		/// <summary>
		/// モード：UIのアップデート
		/// </summary>
		private void ModeUpdateBattleGUI()
		{
			// Re-entry point after a potion, an equipment change or a retryable error: it
			// refreshes the bars, reopens the preparation layout and returns to command selection.
			setHPBar();

            // GUI を開く（レイド準備）
            RaidOpenLauout(7, Web.LayoutUrl.GetUrl(Web.LayoutUrl.PARTS_URL.RAID_PREPARE));

			// 通信インジケータを出す
			lm.OpenIndicator();

			processes.Change(Modes.SelectCommand);
		}

		/// <summary>
		/// モード：画面制御処理
		/// </summary>
		private void ModeSelectCommand()
		{
			// Commands arriving before every layout has loaded are dropped, not queued.
			if( lm.IsLoadFinishedAll() == false ) {
				lm.ClearCommand();
				return;
			}

			// 通信インジケータ停止
			if(lm.IsIndicatorVisibility()==true)
			{
				lm.CloseIndicator("SceneBossBattle.ModeSelectCommand");
			}

            // ボススキル選択
            if (isCommand("raidapset")) {
				// The points chosen in the layout are kept in usePoint. A value of 3 switches on
				// the two-axis effects and stronger shakes during the battle.
				usePoint = lm.RaidPoint;

                // GUIを閉じる
                lm.ClosePartsAll("ModeSelectCommand");
				lm.ClearCommand();
                processes.Change(Modes.ScenarioLoad);
            }
            // 回復アイテム使用
            else if (isCommand("raidpotionuse")) {
				raidApiConnect.Init(Web.ApiUrl.API_ID.RAID_POTION_USE, true, true, false);
				// A non-numeric item id leaves recoverItemId at -1, so no recover effect plays
				// after the API call.
				if( !int.TryParse(lm.RaidItemId, out recoverItemId) ) {
					recoverItemId = -1;
				}
				raidApiConnect.AddUrl(lm.RaidItemId);
				raidApiConnect.Start();
                // NextMode tells ApiProgress where to go after a successful call.
                NextMode = Modes.UpdateBattleGUI;
				lm.ClearCommand();
                processes.Change(Modes.ApiProgress);
            }
            // 装備確認
            else if (isCommand("raidequip")) {
                // Equipment view reopens the preparation layout at the URL the layout supplied and
                // stays in SelectCommand.
                RaidOpenLauout(7, Web.LayoutUrl.GetUrl(lm.RaidUrl));
				lm.ClearCommand();
            }
			// メンバー変更
			else if (isCommand("raidmemberchange")) {
				// GUIを閉じる
				lm.CloseLayout(null, "SceneBossBattleｐ:raidmemberchange");

				// メンバー変更へ
				lm.ClearCommand();
				// Member change leaves the scene; ModeExit opens the member change scene.
				NextSceneId = NEXT_SCENE_MEMBERCHANGE;
				processes.Change(Modes.Exit);
			}
			else if (isCommand("raidbestequip")) {
				// Best equipment goes through ApiProgress and then ChangeEquip, which reloads slot
				// 0 from the response.
				raidApiConnect.Init(Web.ApiUrl.API_ID.RAID_EQUIP_BEST, true, true, false);
				raidApiConnect.Start();
				NextMode = Modes.ChangeEquip;
				lm.ClearCommand();
				processes.Change(Modes.ApiProgress);
			}
			// 帰還
			else if (isCommand("raidreturn")) {
				// GUIを閉じる
                lm.CloseLayout(null, "SceneBossBattle:raidreturn");

                // リスト画面に戻る
                NextSceneId = NEXT_SCENE_GUILD;
                lm.ClearCommand();
                processes.Change(Modes.Exit);
            }
        }

        void ModeChangeEquipStart()
        {
            // The response reloads the shared player in slot 0 only.
            IDictionary json = (IDictionary)Json.Deserialize(raidApiConnect.ResponseJson);
			GameVariables.updateSharedPlayer( json, 0 );
        }

        void ModeChangeEquipProcess()
        {
			// Polls until the reloaded slot 0 finishes downloading, then rebuilds it at its
			// current transform.
			if( GameVariables.isDoneSharedPlayer(0) == false ) {
				return;
			}
			playerObjRef[ 0 ] = GameVariables.GetPlayerObjectAt(0);
			weaponObj[ 0 ] = GameVariables.GetWeaponObjectAt(0);
			// The old transform is reused so the re-equipped player stays where it stood.
			GameVariables.createSharedPlayer(0, playerObjRef[0].transform.position, playerObjRef[0].transform.rotation);
			playerObjRef[0].PlayIdling(0.1f, false, true);	// download完了後に待機モーション
            processes.Change(Modes.UpdateBattleGUI);
        }
        
		void ModeScenarioLoadStart()
        {
			// A fresh connection is built for each battle, and errorRequest points at it so
			// ApiError reports this request's response.
			scenarioRequest = new Torteza.Net.ApiConnect();
			errorRequest = scenarioRequest;
			if (lm.IsTutorial()) {
				scenarioRequest.Init(Web.ApiUrl.API_ID.RAID_EXECUTE_TUTORIAL, true, true);
			} else {
				scenarioRequest.Init(Web.ApiUrl.API_ID.RAID_EXECUTE, true, true);
				scenarioRequest.AddPostParam("player", playerObjRef.Length);
			}
			// The used points are appended to the URL only when positive.
			if (usePoint > 0) {
				scenarioRequest.AddUrl(usePoint.ToString());
			}
			// ユーザー判定
			if (!string.IsNullOrEmpty(serialId)) {
				scenarioRequest.AddPostParam("serialId", serialId);
			}
			scenarioRequest.Start();
            lm.OpenIndicator();
            bossCamera.ChangeMode(BossCameraMode.CameraDefault, monsterObj.CameraLookAt, 1.0f);

            // Minimum wait before the first action, counted down here and in BattleSetup.
            waitTimer = 2.6f;
        }
        
		void ModeScenarioLoadProcess()
        {
            // The timer keeps counting down while the response is awaited, so a slow response uses
            // up the wait.
            waitTimer -= Time.deltaTime;

            // 通信
            scenarioRequest.Process();
			IDictionary json = null;
			if (scenarioRequest.IsDone) {
				bool isError = false;
				lm.CloseIndicator("SceneBossBattle.ModeScenarioLoadProgress");
				// A new scenario object is created even on failure, so old actions never replay.
				scenarioInfo = new BossScenarioInfo();
				if (scenarioRequest.State == ApiConnect.STATE_SUCCESS) {	// 通信成功
					json = (IDictionary)Json.Deserialize(scenarioRequest.ResponseJson);
					int result = JsonAccessor.TryGetValueJ(json, "resultCode", 0);
					// Any resultCode other than 1, including the default 0 when the key is
					// missing, goes to ApiError.
					isError = result != 1;
					if( result == 1 ) {
						// invite userがいる場合には取得
						if( json.Contains("players") ) {	// partner joined
							// The partner table is kept only on success; a success without
							// "players" clears any earlier table.
							selectedPartnerInfo = json["players"] as IDictionary;
						} else {
							selectedPartnerInfo = null;
						}
					}
				} else {
					isError = true;
				}
				if (!isError) {
					// Speed Modeはここが最適？
					SetBattleSpeedMode(GameSetting.SpeedMode, true);	// もしかしたらsetting値でBoost状態になる

					UpdateBossHpInfo(json);
					scenarioInfo.Load(json);
					// Without partners, actions are configured and the battle starts at once; with
					// partners, configuration waits until the swap finishes.
					if( selectedPartnerInfo == null ) {
						lm.CloseIndicator("ModeScenarioLoadProcess");
						SetupAction();
                    	processes.Change(Modes.BattleSetup);
					} else {
						processes.Change(Modes.PartnerLoad);
					}
				} else {
					processes.Change(Modes.ApiError);
				}
			}
        }
		
		void ModePartnerLoadStart()
        {
            // Builds the swap table, keyed by player slot, with the partner's data as value. Slots
            // 1 and 2 are compared with the response keys "player2" and "player3".
            partnerChangeTable.Clear();
			if( selectedPartnerInfo != null ) {
				// プレイヤーを順にPlayerIndex = 1, 2でチェックして異なる場合に入れ替えのリストを作る
				for( int i = 1; i < 3; i++ ) {
					int currentId = GameVariables.GetPlayerInfoAt(i).UserId;
					string key = "player" + (i + 1);
					int selectedId = -1;
					IDictionary selectedPlayerTable = null;
					if( selectedPartnerInfo.Contains(key) ) {
						selectedPlayerTable = selectedPartnerInfo[key] as IDictionary;
						selectedId = JsonAccessor.TryGetValueJ(selectedPlayerTable, "userId", 0);
					}
					// A missing key compares the current user id against -1.
					if( currentId != selectedId ) {
						// 入れ替えできるようにテーブルに追加
						partnerChangeTable.Add(i, selectedPlayerTable);
					}
				}
				// 入れ替えテーブルがあるときのみ
				if( partnerChangeTable.Count > 0 ) {
					// プレーヤーGUIの破棄
					DestoryPlayerGUI();

					// 入れ替えテーブルを巡回し、入れ替えテーブルを予約する
					int counter = 0;
					// Each changed slot is loaded into a spare slot past BATTLE_MEMBER_MAX in
					// table order. For example, only slot 2 changing loads into slot 3.
					foreach( int indexNo in partnerChangeTable.Keys ) {
						IDictionary partnerDict = partnerChangeTable[indexNo] as IDictionary;
						GameVariables.updateSharedPlayer( partnerDict, BATTLE_MEMBER_MAX + counter );
						counter ++;
					}
				}
			}

			lm.OpenIndicator();
		}
		
		void ModePartnerLoadProcess()
        {
			// The same Hashtable enumeration order maps table entries to spare slots here and in
			// the swap modes, so the table must not change between load and swap.
			if( partnerChangeTable.Count > 0 ) {
				bool isDone = true;
				// Waits until every spare slot in use has loaded; each unfinished one keeps the
				// mode polling.
				for( int i = BATTLE_MEMBER_MAX; i < BATTLE_MEMBER_MAX + partnerChangeTable.Count; i++ ) {
					if( !GameVariables.isDoneSharedPlayer(i) ) {
						isDone = false;
					}
				}
				if( isDone == true ) {
					// partnerChangeTableの順に常駐オブジェクトを入れ替え
					int counter = 0;
					foreach( int playerIndex in partnerChangeTable.Keys ) {
						int loadIndex = BATTLE_MEMBER_MAX + counter;
						// Each partner is created hidden at its target slot's default position
						// until the swap animation starts.
						GameVariables.createSharedPlayer( loadIndex, playerDefaultPos[playerIndex], Quaternion.identity);
						CharObject partner = GameVariables.GetPlayerObjectAt(loadIndex);
						partner.SetVisible(false);
						counter ++;
					}
					lm.CloseIndicator("ModePartnerLoadProcess");
					processes.Change(Modes.PartherIn);
				}
			} else {
				// 変更無しの場合は直接Battle
				SetupAction();
				lm.CloseIndicator("ModePartnerLoadProcess - No Partner");
            	processes.Change(Modes.BattleSetup);
			}
        }

		void ModePartnerChangeStart()
		{
			// Puts the outgoing player at its slot and the incoming partner at the slot's
			// off-stage start, both dashing and facing like slot 0.
			lm.OpenIndicator();
			int counter = 0;
			foreach( int playerIndex in partnerChangeTable.Keys ) {
				int deletePidx = playerIndex;
				int loadIndex = BATTLE_MEMBER_MAX + counter;
				// 消す
				playerObjRef[ deletePidx ].PlayDash();
				playerObjRef[ deletePidx ].SetVisible(true);
				playerObjRef[ deletePidx ].obj.transform.rotation = playerObjRef[ 0 ].obj.transform.rotation;
				playerObjRef[ deletePidx ].obj.transform.position = playerDefaultPos[playerIndex];

				// 出す
				CharObject newPartner = GameVariables.GetPlayerObjectAt(loadIndex);
				newPartner.PlayDash();
				newPartner.SetVisible(true);
				newPartner.obj.transform.rotation = playerObjRef[ 0 ].obj.transform.rotation;
				newPartner.obj.transform.position = playerStartPos[playerIndex];	// 初期位置

				counter ++;
			}
			partnerAnimDeltaTime = 0.0f;
		}

        void ModePartnerChangeProcess()
        {
			// For 0.8 seconds the outgoing player moves from the default to the start position,
			// facing where it goes, while the incoming partner moves the reverse way, facing the
			// monster.
			partnerAnimDeltaTime += Time.deltaTime;
			float animTime = PARTNER_CHANGE_SECONDS;
			Vector3 monsterPos = monsterObj.obj.transform.position;
			if( partnerAnimDeltaTime <= animTime ) {
				// 0 - 0.8sec
				float rate = partnerAnimDeltaTime / animTime;
				int counter = 0;
				foreach( int playerIndex in partnerChangeTable.Keys ) {
					int deletePidx = playerIndex;
					int loadIndex = BATTLE_MEMBER_MAX + counter;
					CharObject oldPartner = playerObjRef[ deletePidx ];
					Vector3 bf = playerDefaultPos[playerIndex];
					Vector3 af = playerStartPos[playerIndex];
					// For slot 1 at rate 0.5 the outgoing player stands at (50,0,0) + ((95,0,-150)
					// − (50,0,0)) × 0.5 = (72.5,0,-75).
					Vector3 diff = (af - bf) * rate;
					Vector3 newPos = bf + diff;
					Vector3 dir = af - newPos;
					oldPartner.obj.transform.position = newPos;
					oldPartner.obj.transform.rotation = Quaternion.LookRotation(dir);

					CharObject newPartner = GameVariables.GetPlayerObjectAt(loadIndex);
					Vector3 f = playerStartPos[playerIndex];
					Vector3 t = playerDefaultPos[playerIndex];
					Vector3 di = (t - f) * rate;
					Vector3 np = f + di;
					Vector3 rr = monsterPos - np;
					newPartner.obj.transform.position = np;
					newPartner.obj.transform.rotation = Quaternion.LookRotation(rr);

					counter ++;
				}
			} else {
				// 0.8sec経過後
				int counter = 0;
				foreach( int playerIndex in partnerChangeTable.Keys ) {
					int deldx = playerIndex;
					int addidx = BATTLE_MEMBER_MAX + counter;
					CharObject oldPartner = playerObjRef[ deldx ];
					// After the animation, the outgoing player is hidden off-stage, and the
					// partner takes the slot in playerObjRef, weaponObj and the shared
					// GameVariables references.
					oldPartner.obj.transform.position = playerStartPos[playerIndex];	// もともとの初期位置
					oldPartner.SetVisible(false);	// 見えなくする

					CharObject newPartner = GameVariables.GetPlayerObjectAt(addidx);
					WeaponObject newWeapon = GameVariables.GetWeaponObjectAt(addidx);
					newPartner.obj.transform.position = playerDefaultPos[playerIndex];	// もともとの初期位置
					newPartner.PlayDashOut();
					playerObjRef[ deldx ] = newPartner;
					weaponObj[ deldx ] = newWeapon;

					// 入れ替えを実行
					GameVariables.MoveReferencePlayerObject(addidx, deldx);
					counter ++;
				}
				lm.CloseIndicator("[ModePartnerInProcess]");
                // Actions are configured after the swap so partner weapons and abilities are used,
                // and the GUI destroyed in PartnerLoad is rebuilt.
                SetupAction();
                CreatePlayerGUI();
                processes.Change(Modes.BattleSetup);
			}
        }

		void ModeBattleSetupStart()
		{
			// The tutorial opens the pause menu layout instead of the action UI with its skip
			// button, so a tutorial battle cannot be skipped here.
			isSkipBattle = false;
			if(lm.IsTutorial()) {
				RaidOpenLauout(9, null);	// ポーズメニュー
			} else {
				GameObject prefabObj = PrefabTools.InstantiateInNguiTransform("boss-battle/BossBattlePlayingActionUI");
				playingActionUI = prefabObj.GetComponent<BossBattlePlayingActionUI>();
				// The skip button only sets a flag; the skip itself runs in RegistAction or Action
				// on the next frame.
				playingActionUI.SetCallbackSkip(OnSkipBattle);
			}
		}

        void ModeBattleSetupProcess()
        {
			// HP bars are shown while the rest of waitTimer runs out.
			UpdateHpBar();
            dispBossInfo(true);
            waitTimer -= Time.deltaTime;
            if (waitTimer < 0.0f) {
                processes.Change(Modes.RegistAction);
            }
        }

        void ModeRegistAction()
        {
            // Waits with no transition while no scenario is loaded.
            if (scenarioInfo == null) {
                return;
            }

			// スキップ
			if( isSkipBattle == true ) {
				SkipBattle();
				return;
			}

			// 戦闘速度切り替え
			if (isCommand("raidspeed"))
			{
				SwitchBattleSpeedMode();
				lm.ClearCommand();
			}

			// Advances to the next action; once the index reaches CountAction, the battle ends by
			// the scenario's result.
			playingSequenceIndex ++;
			// フェイズ終了チェック
			if( scenarioInfo.CountAction <= playingSequenceIndex ) {
				// The end uses the same standby camera and GUI hiding as SkipBattle.
				bossCamera.ChangeMode(BossCameraMode.CameraBattleStandby, monsterObj.transform.position, 1.6f);
				dispBossInfo(false);
				if( scenarioInfo.IsResultWin ) {
					processes.Change(Modes.Win);
				} else {
					processes.Change(Modes.Lose);
				}
                // HPバーを非表示
				if (hpBar != null) {
					foreach (eaGui.GuiHpBar v in hpBar) {
						v.SetDispFlag(0, false);
					}
				}
				// プレイヤー名も非表示
				SetVisiblePlayerNames(false);
				// playingを-1に戻しておく
				playingSequenceIndex = -1;
				return;
			}

            // Schedules the whole action as tasks with sleep times measured from now. An action
            // without Config schedules nothing and moves straight to Action.
            BossActionInfo info = scenarioInfo.ActionInfo[playingSequenceIndex];

            if (info.Config != null) {
				// 登録したアクションを実行する動作
				ActionTiming template = ActionTiming.selectTemplate( info.ActorID , monsterObj.Info.monsterModelId, 1.0f );
				// All-range attacks use the template's separate impact factor.
				float impactFactor = info.AttackRange == TargetType.all ? template.impactFactorAllRange : template.impactFactor;

				// アクションの再生時間計算（endCastMotion再生まで）
				float actionLength = ( BossScenarioInfo.IsPlayer(info.ActorID) ? 1.0666667f / speedScale : ( info.AttackRange == TargetType.all ? monsterObj.obj.animation[MonsterObject.Motions.Attack2.ToString()].length : monsterObj.obj.animation[MonsterObject.Motions.Attack1.ToString()].length ) / speedScale );

                // アニメーションタイミング
                float timeImpactAnim = actionLength * impactFactor;
                // A player action lasts 1.0666667 divided by speedScale seconds, and a monster
                // action lasts the scaled Attack1 or Attack2 clip. At boost a player action is
                // about 0.356 seconds; with impactFactor 0.5, impact is at 0.178, hit effect at
                // 0.185 and damage popup at 0.196.
                float timeHitEffect = actionLength * (impactFactor + 0.02f);
                float timeDamagePopup = actionLength * (impactFactor + 0.05f);

                // キャストモーション
				string castMotion = info.Config.CastMotion.ToString();	// (string)Config.castMotion
				// The cast motion starts after the template's start delay.
				if (!string.IsNullOrEmpty(castMotion)) {
                    TaskInfo task = AddTaskMotion(info.ActorID, castMotion);
                    task.SleepTime = template.start;
				}

				// 攻撃キャラクタのバフ演出設定
				if( BossScenarioInfo.IsPlayer(info.ActorID) ) {
					// The attacker's HP bar stays fully opaque from now until 0.85 seconds after
					// its damage popup, then returns to 0.6.
					TaskInfo buffTask = taskManager.Add();
					int idx = (int)info.ActorID;
					float endTiming = timeDamagePopup + 0.85f;
					buffTask.OnStart = delegate(TaskInfo obj) {
						hpBar[idx].SetAlpha(1.0f);
					};
					buffTask.OnProgress = delegate(TaskInfo obj) {
						if (obj.ElapsedTime >= endTiming) {
							hpBar[idx].SetAlpha(0.6f);
							buffTask.Killed = true;
						}
					};
				}

				// アクションエフェクト再生
				if( !(BossScenarioInfo.IsPlayer(info.ActorID) && usePoint == 3 && 0f < info.Config.scaleR && weaponObj[BossScenarioInfo.ToPlayerIndex(info.ActorID)].Type == WeaponObject.Types.Gun) ) {
					// Reached unless a player with a gun uses 3 points on a config with a positive
					// scaleR; that case plays only the R effects below.
					string castEffect = info.Config.CastEffectName;	// (string)Config.castEffectName
					if (!string.IsNullOrEmpty(castEffect)) {
						TaskInfo task = AddTaskEffect(castEffect, info.ActorID, info.Config, info.Config.scale);
						task.SleepTime = template.start;
						// AP消費ごとの2軸補正
						if (info.ActionType == AttackType.weapon) {
							// With 3 points and a positive scaleR, the weapon cast gets no SE,
							// because the R impact effect carries seId_R.
							if( !(usePoint == 3 && 0f < info.Config.scaleR)) {
							task.seID = info.Config.seId;
						}
						}
					}
				}
				// 2軸補正
				if (usePoint == 3 && 0f < info.Config.scaleR) {
					// Two-axis variant: at 3 points with a positive scaleR, the R cast and impact
					// effects play at scaleR, from the same start delay.
					string castEffectR = info.Config.castEffectNameR;	// (string)Config.castEffectNameR
					if (!string.IsNullOrEmpty(castEffectR)) {
						TaskInfo task = AddTaskEffect(castEffectR, info.ActorID, info.Config, info.Config.scaleR);
						task.SleepTime = template.start;
					}
					string impactEffectR = info.Config.impactEffectNameR;	// (string)Config.impactEffectNameR
					if (!string.IsNullOrEmpty(impactEffectR)) {
						TaskInfo task = AddTaskEffect(impactEffectR, info.ActorID, info.Config, info.Config.scaleR);
						task.SleepTime = template.start;
						task.seID = info.Config.seId_R;
					}
				}
				// アクションカメラ
				if( BossScenarioInfo.IsPlayer(info.ActorID) ) {
					int idx = (int)info.ActorID;
					Vector3 lookAt = playerObjRef[idx].CameraLookAt + playerObjRef[idx].transform.forward * 20.0f;
					// Slots 0 and 1 use the left action camera, and slot 2 the right one.
					BossCameraMode mode = (idx <= 1 ? BossCameraMode.CameraActionLeft : BossCameraMode.CameraActionRight);
					bossCamera.ChangeMode(mode, lookAt);
					// Shortly before impact the camera turns from the attacker to the monster.
					TaskInfo turnCameraTask = taskManager.Add(timeImpactAnim - 0.12f);
					turnCameraTask.OnStart = delegate(TaskInfo obj) {
						bossCamera.ChangeMode((idx <= 1 ? BossCameraMode.CameraPlayerAttackL : BossCameraMode.CameraPlayerAttackR), monsterObj.CameraLookAt);
						obj.Killed = true;
					};
				}

                // ボスのカメラ
                if (BossScenarioInfo.IsMonster(info.ActorID)) {
                    if (info.AttackRange == TargetType.single) {
                        bossCamera.ChangeMode(BossCameraMode.CameraMonsterAttack1, monsterObj.CameraLookAt);

						float lookAtTime = actionLength * (impactFactor - 0.17f);
                        // The monster turns to its single target and later turns back. The return
                        // uses the last 23% of the Attack1 clip.
                        float returnLength = monsterObj.obj.animation[MonsterObject.Motions.Attack1.ToString()].length * 0.23f;
						// The turn task starts at 0.9 × lookAtTime, so a return starting at clip
						// length − 0.9 × lookAtTime − returnLength on the task's clock finishes
						// exactly at the clip's end.
						float returnStartTime = monsterObj.obj.animation[MonsterObject.Motions.Attack1.ToString()].length - lookAtTime * 0.9f - returnLength;
						int idx = (int)info.TargetInfo[0].TargetID;
						Quaternion from = monsterObj.transform.rotation;
						Vector3 dir = playerObjRef[idx].transform.position - monsterObj.transform.position;
                        Quaternion to = Quaternion.LookRotation(dir);
						// ボスの回転 開始
						TaskInfo actionTask1 = taskManager.Add(lookAtTime * 0.9f);
						// The rotation is lerped over a tenth of lookAtTime; Lerp clamps, so the
						// monster then holds the target direction until the return.
						actionTask1.OnStart = delegate(TaskInfo obj) {
							CntlAudio.GetInstance().playSe(CntlAudio.SE_ID.s002, 2.0f);
						};
						actionTask1.OnProgress = delegate(TaskInfo obj) {
							float time = obj.ElapsedTime - returnStartTime;
							if (time <= 0) {
								// プレイヤーの方へ向く
								monsterObj.transform.rotation = Quaternion.Lerp(from, to, obj.ElapsedTime / (lookAtTime * 0.1f));
							}
							else if (time > 0) {
								// return update
								monsterObj.transform.rotation = Quaternion.Lerp(to, from, time / (returnLength));
								// The task ends when the return reaches its start rotation.
								if (time / (returnLength) >= 1.0f) {
									obj.Killed = true;
								}
							}
						};
						// ボスの回転 終了
						TaskInfo actionTask2 = taskManager.Add(lookAtTime * 1.1f);
						// The camera follows to the target player at 1.1 × lookAtTime, after the
						// monster has turned.
						actionTask2.OnStart = delegate(TaskInfo obj) {
							// プレイヤーへの向きの後にカメラを回転
							Vector3 lookAt = playerObjRef[idx].CameraLookAt;
							bossCamera.ChangeMode(BossCameraMode.CameraMonsterAttack1, lookAt);
							obj.Killed = true;
						};
                    }
                    else if (info.AttackRange == TargetType.all) {
						// The all-range attack plays one SE at 10% of the action and another, with
						// a camera move to the first target, at 50%.
						TaskInfo actionTask = taskManager.Add(actionLength * 0.1f);
						actionTask.OnStart = delegate(TaskInfo obj) {
							CntlAudio.GetInstance().playSe(CntlAudio.SE_ID.s002, 2.0f);
							obj.Killed = true;
						};
						bossCamera.ChangeMode(BossCameraMode.CameraMonsterAttack2, monsterObj.CameraLookAt);
						TaskInfo actionTask2 = taskManager.Add(actionLength * 0.5f);
						actionTask2.OnStart = delegate(TaskInfo obj) {
							CntlAudio.GetInstance().playSe(CntlAudio.SE_ID.s003, 2.0f);
							int idx = (int)info.TargetInfo[0].TargetID;
							Vector3 lookAt = playerObjRef[idx].CameraLookAt + playerObjRef[idx].transform.forward * 20.0f;
							bossCamera.ChangeMode(BossCameraMode.CameraMonsterAttack2_2, lookAt, 0.8f);
							obj.Killed = true;
						};
					}
                }

				// For each target: impact effect with SE, repeated SEs for single-target hits,
				// damage motions, camera shake, hit effect and damage popup, all scheduled from
				// the action timings.
				for(int i = 0; i < info.CountTarget; i++) {
					ActionTargetInfo targetInfo = info.TargetInfo[i];
                    // 対象ごとのヒットエフェクト
                    string impactEffect = info.Config.ImpactEffectName;	// (string)Config.impactEffectName
                    if (!string.IsNullOrEmpty(impactEffect)) {
						TaskInfo task = AddTaskEffect(impactEffect, targetInfo.TargetID);
                        task.SleepTime = timeImpactAnim;
                        task.seID = info.Config.seId;
						// Only single-target impacts repeat the SE; all-range impacts play it
						// once.
						if (info.AttackRange != TargetType.all) {
							// 参考：
							// (n)  x  (previous)  +  initital  = a_100
							// 1.00 x (1.00+1.00)  + (1.00) = 2.00
							// 1.15 x (1.15+1.00)  + (1.00) = 3.32
							// 1.32 x (1.32+1.15)  + (1.15) = 5.13
							// 1.51 x (1.51+1.32)  + (1.32) = 7.49
							// 1.74 x (1.74+1.51)  + (1.51) = 10.50
							// 2.00 x (2.00+1.74)  + (1.74) = 14.48
							// 2.30 x (2.30+2.00)  + (2.00) = 19.90
							// 2.64 x (2.64+2.30)  + (2.30) = 27.76
							CntlAudio seAudio = CntlAudio.GetInstance();
							// The effect name's last two digits minus one give the number of extra
							// SEs. For example, a name ending "03" gives 2.
							int count = int.Parse(impactEffect.Substring( impactEffect.Length - 2, 2 )) - 1;
							float wait = 0.0f;
							for (int i2 = 0; i2 < count; i2++) {
								// Gaps grow by 1.15 each time, so the extra SEs follow the impact
								// at 0.3 and 0.645 seconds.
								wait += 0.3f * Mathf.Pow(1.15f, i2) * (1.0f);
								TaskInfo seTask = taskManager.Add(timeImpactAnim + wait);
								seTask.OnStart = delegate(TaskInfo tSE) {
									seAudio.playSe(info.Config.seId, 1.5f);
									tSE.Killed = true;
								};
							}
						}
                    }
					// 対象ごとの被ダメージ演出
                    string[] playMotions = null;
                    if (BossScenarioInfo.IsPlayer(targetInfo.TargetID)) {
						// Defeated players play damage then death. Players hit by an all-range
						// attack play the triple hit; other hits play damage then the ready idle.
						playMotions = targetInfo.Defeated ? new string[]{ CharObject.Motions.Damage.ToString(), CharObject.Motions.Death.ToString() } :	// 死亡
						              info.AttackRange == TargetType.all ? new string[]{ "DamageC" } : new string[]{ CharObject.Motions.Damage.ToString(), CharObject.Motions.IdlingB.ToString() };	// 奥義も通常
						// プレイヤーの対象演出
						if (info.AttackRange == TargetType.all) {
							// Monster models at or above 9511 use a random rising shake followed
							// by a falling vertical shake at 63.6% of the action. Others use one
							// falling shake.
							if(9511 <= monsterObj.Info.monsterModelId)
							{
								bossCamera.shaker.Start(Shaker.ShakeType.random, Shaker.Gradation.increase, actionLength * 0.306f, new Vector3(8f, 8f, 8f), 0.0f, actionLength);
								TaskInfo shakeTask = taskManager.Add(actionLength * 0.636f);
								shakeTask.OnStart = delegate(TaskInfo obj) {
									bossCamera.shaker.Start(Shaker.ShakeType.vector, Shaker.Gradation.decrease, actionLength * 0.364f + 0.5f, new Vector3(0f, 12.0f, 0), 4.0f, 0.0f);
									obj.Killed = true;
								};
							}
							else
							{
								bossCamera.shaker.Start(Shaker.ShakeType.vector, Shaker.Gradation.decrease, actionLength * 0.55f, new Vector3(2.0f, 8.0f, -12.0f), 5.0f, actionLength * 0.47f);
							}
						} else {
							// Single hits on players use a short fixed shake that starts at
							// impact.
							bossCamera.shaker.Start(Shaker.ShakeType.vector, Shaker.Gradation.none, 0.3f, new Vector3(1.0f, 3.0f, -15.0f), -0.8f, timeImpactAnim);
						}
                    }
                    else if (BossScenarioInfo.IsMonster(targetInfo.TargetID)) {
						// Defeated monsters play Damage2 then Death. At 3 points the heavier
						// Damage2 plays, otherwise Damage1, followed by idle.
						playMotions = targetInfo.Defeated ? new string[]{ MonsterObject.Motions.Damage2.ToString(), MonsterObject.Motions.Death.ToString() } :	// 死亡
						              usePoint == 3 ? new string[]{ MonsterObject.Motions.Damage2.ToString(), MonsterObject.Motions.Idling.ToString() } :		// 2軸補正
						                                              new string[]{ MonsterObject.Motions.Damage1.ToString(), MonsterObject.Motions.Idling.ToString() };	// 通常
                        // ボス：振動
                        if (info.ActionType == AttackType.weapon) {
							// Weapon hits shake longer and harder at 3 points: 0.38 seconds and
							// depth 35, against 0.2 and 10.
							bossCamera.shaker.Start(Shaker.ShakeType.vector, Shaker.Gradation.decrease, usePoint == 3 ? 0.38f : 0.2f, new Vector3(0, -2.0f, usePoint == 3 ? 35 : 10f), 0.8f, timeImpactAnim);
                        }
                        else if (info.ActionType == AttackType.ability) {
							// Ability shakes last 0.3 seconds plus the config scale, halved below
							// 3 points, with half the amplitude; durations are divided by
							// speedScale.
							float shakeTime = 0.3f + info.Config.scale;
							bossCamera.shaker.Start(Shaker.ShakeType.vector, Shaker.Gradation.decrease, usePoint == 3 ? shakeTime / speedScale : shakeTime * 0.5f / speedScale, new Vector3(0, 8.0f, 5.0f) * (usePoint == 3 ? 1.0f : 0.5f), 0.5f, timeImpactAnim);
                        }
                    }
                    // ダメージモーション再生
                    TaskInfo damageMotionTask = AddTaskMotion(targetInfo.TargetID, playMotions);
                    // Damage motion starts at impact; the hit effect and popup follow slightly
                    // later.
                    damageMotionTask.SleepTime = timeImpactAnim;
						// ダメージエフェクトの発行
                    string hitEffect = info.Config.HitEffectName;	// (string)Config.hitEffectName
                    if (!string.IsNullOrEmpty(hitEffect)) {
						TaskInfo task = AddTaskEffect(hitEffect, targetInfo.TargetID);
                        task.SleepTime = timeHitEffect;
                    }
						// ダメージポップアップの発行
					TaskInfo damagePopup = AddTaskDamagePopup(targetInfo.TargetID, targetInfo.DamagePoint, targetInfo.BonusDamagePoint, targetInfo.HpPercent, targetInfo.Hp, targetInfo.DamageType);
					// The popup carries the target's damage, bonus, HP and damage type sent with
					// the action.
					damagePopup.SleepTime = timeDamagePopup;
				}
			}
            // The mode moves to Action even when no tasks were scheduled; Action then registers
            // the next action on the following frame.
            processes.Change(Modes.Action);
        }

        void ModeAction()
        {
			// Keeps the HP bars tracking and checks the skip flag while tasks play.
			UpdateHpBar();

			// スキップ
			if( isSkipBattle == true ) {
				SkipBattle();
				return;
			}
			// 全てのアクションが終わっているか、終わっていない場合は残りタスクが閾値未満
            if (taskManager.Count == 0 ||
                playingSequenceIndex + 1 <  scenarioInfo.CountAction &&
                taskManager.Count < ( usePoint == 3 ? 3 : 2 ) ) {
                // The next action starts when all tasks are done, or early when another action
                // remains and fewer than 2 tasks are left (3 at 3 points), so actions overlap.
                processes.Change(Modes.RegistAction);
                return;
            }
        }

        /// <summary>
        /// Shows the winners: the camera snaps to slot 0, narrows its FOV, hides the monster, plays
        /// the win jump and SE, and opens the win result layout.
        /// </summary>
        void ModeWinStart()
        {
			DestroyPlayingActionUI();
			bossCamera.ChangeMode(BossCameraMode.CameraWin, playerObjRef[0].CameraLookAt);
			bossCamera.SkipMove();

			// The FOV eases from 80 to 40 over 1.8 seconds and holds. After 3 seconds, Result
			// starts once every layout has loaded.
			TaskInfo taskCameraAnim = taskManager.Add();
			if( taskCameraAnim != null ) {
				AnimationCurve anim = AnimationCurve.EaseInOut(0.0f, 80.0f, 1.8f, 40.0f);
				taskCameraAnim.OnProgress = delegate(TaskInfo t) {
					if( 3.0f > t.ElapsedTime ) {
						   GameVariables.cameraManager.setFov(anim.Evaluate(t.ElapsedTime), false);
					} else if( true == lm.IsLoadFinishedAll() ) {
						processes.Change(Modes.Result);
						t.Killed = true;
					}
				};
			}
			RaidOpenLauout(11, Web.LayoutUrl.GetUrl(Web.LayoutUrl.PARTS_URL.RAID_RESULT_WIN));	// 戦闘結果(勝ち)
			lm.OpenIndicator();
            monsterObj.SetVisible(false);
            playerObjRef[0].PlayJump(0.5f);
			CntlAudio audio = CntlAudio.GetInstance();
            audio.stopBgm();
            audio.playSe(CntlAudio.SE_ID.WIN_RAID, 1.5f);
        }

        void ModeWinProcess()
        {
        }
        
        /// <summary>
        /// Losing has no cut-scene; only the action UI is removed.
        /// </summary>
        void ModeLoseStart()
        {
			DestroyPlayingActionUI();
		}
		
		/// <summary>
		/// Opens the lose result layout and moves to Result in the same frame.
		/// </summary>
		void ModeLoseProcess()
        {
			//※戦闘失敗に必要な演出等があれば追加する。現状は戦闘失敗時の演出は無し。
			lm.OpenIndicator();
			RaidOpenLauout(10, Web.LayoutUrl.GetUrl(Web.LayoutUrl.PARTS_URL.RAID_RESULT_LOSE));	// 戦闘結果(負け)
			processes.Change(Modes.Result);
		}


        /// <summary>
        /// Points error handling at the shared connection and shows the indicator until the end
        /// handler closes it.
        /// </summary>
        void ModeApiProgressStart()
        {
            errorRequest = raidApiConnect;
            lm.OpenIndicator();
        }

        void ModeApiProgressProcess()
        {
            // Polls the request; success needs both a successful connection state and resultCode
            // 1.
            raidApiConnect.Process();

			// 通信完了
			if (raidApiConnect.IsDone) {
				if (raidApiConnect.State == ApiConnect.STATE_SUCCESS) {	// 通信成功
					// Potion item ids 11, 12 and 21 map to the purple small, purple big and blue
					// recover effects; other ids play no effect.
					if (raidApiConnect.resultCode == 1) {
						// 回復時のエフェクト設定
						switch(recoverItemId) {
						case 11:
							SetRecoverEffect(RecoverItem.Type.PURPLE_SMALL);
							break;
						case 12:
							SetRecoverEffect(RecoverItem.Type.PURPLE_BIG);
							break;
						case 21:
							SetRecoverEffect(RecoverItem.Type.BLUE);
							break;
						}
						// The item id is reset so a later call without a potion plays no effect.
						recoverItemId = -1;
						processes.Change(NextMode);
					} else {
						processes.Change(Modes.ApiError);
					}
				} else {
					processes.Change(Modes.ApiError);
				}
			}

			// 通信中・完了待ち
        }

        /// <summary>
        /// End handler of ApiProgress; closes the indicator opened in its start handler on any way
        /// out.
        /// </summary>
        void ModeApiProgressEnd()
        {
            lm.CloseIndicator("SceneBossBattle.ModeApiProgressEnd");
        }

		/// <summary>
		/// Without a response body, the network error alert is shown. With one, an errorCode opens
		/// the data error alert for that code, and anything else shows the same network error
		/// alert.
		/// </summary>
		void ModeApiErrorStart()
		{
			// A missing response is treated as a network error.
			if( errorRequest == null || string.IsNullOrEmpty(errorRequest.ResponseJson) ) {
				// ネットワークエラー
				lm.OpenAlert(Web.LayoutUrl.GetUrl(Web.LayoutUrl.PARTS_URL.CONNECT_UNLAWFULACCESS));
			} else {
				int errorCode = -1;
		        var json = Json.Deserialize(errorRequest.ResponseJson) as IDictionary;
		        if (json != null && json.Contains("errorCode")) {
		            errorCode = JsonAccessor.TryGetValueJ(json, "errorCode", 0);
					lm.OpenDataErrorAlert(errorCode);
		        } else {
					// データ異常
					lm.OpenAlert(Web.LayoutUrl.GetUrl(Web.LayoutUrl.PARTS_URL.CONNECT_UNLAWFULACCESS));
				}
			}
		}
		
		/// <summary>
		/// Once the alert is closed, error codes 2010, 2011 and 2012 return to UpdateBattleGUI so
		/// the player can act again.
		/// </summary>
		void ModeApiErrorProcess()
		{
			int errorCode = -1;
			if( !lm.IsAlertVisibility() ) {
				if( errorRequest != null && errorRequest.IsDone ) {	// データ異常
			        var json = Json.Deserialize(errorRequest.ResponseJson) as IDictionary;
			        if (json != null && json.Contains("errorCode")) {
			            errorCode = JsonAccessor.TryGetValueJ(json, "errorCode", 0);
			            switch (errorCode) {
			            case 2010:
			            case 2011:
			            case 2012:
							// ボスの残りHP < 一撃の場合の再通信
		                    processes.Change(Modes.UpdateBattleGUI);
			                break;
			            }
				    }
				}
			}
		}

        /// <summary>
        /// Result defaults to returning to the guild list.
        /// </summary>
        void ModeResultStart()
        {
			NextSceneId = NEXT_SCENE_GUILD;
        }
        
        void ModeResultProcess()
        {
			// Commands are dropped until the result layout has loaded.
			if( lm.IsLoadFinishedAll() == false ) {
				lm.ClearCommand();
				return;
			}

			// 通信インジケータ停止
            if ((lm.IsIndicatorVisibility() == true) && (false == lm.Visibility(5))) {
				// The indicator is closed only when layout 5 is not visible.
				lm.CloseIndicator("SceneBossBattle.ModeResultProgress");
			}

			// 再戦
			if (isCommand("raidrematch"))
			{
				lm.ClosePartsAll("SceneBossBattle:raidrematch");
				lm.ClearCommand();
		        processes.Change(Modes.RematchApi);
			}
			// 帰還
			else if (isCommand("raidreturn"))
			{
				// GUIを閉じる
                lm.CloseLayout(null, "SceneBossBattle:raidreturn");

                // リスト画面に戻る
                NextSceneId = NEXT_SCENE_GUILD;
                lm.ClearCommand();
				processes.Change(Modes.Exit);
			}
        }
		
        /// <summary>
        /// Sends the rematch request on the shared connection.
        /// </summary>
        void ModeRematchApiStart()
        {
			raidApiConnect.Init(Web.ApiUrl.API_ID.RAID_REMATCH, true, true, false);
			raidApiConnect.Start();
			lm.OpenIndicator();
		}
        
        void ModeRematchApiProcess()
        {
			raidApiConnect.Process();
			if (raidApiConnect.IsDone) {
				IDictionary json = Json.Deserialize(raidApiConnect.ResponseJson) as IDictionary;
				// This success check uses the HTTP-level response code, not resultCode.
				if (raidApiConnect.ResponseCode == ApiConnect.RESPONSE_CODE_SUCCESS) {
					// "reload" of 0 restarts in this scene with a fade. Any other value, or no
					// key, leaves for a freshly loaded rematch scene.
					if (json.Contains("reload")) {
						int reload = JsonAccessor.TryGetValueJ(json, "reload", 1);
						if (reload == 0) {
							processes.Change(Modes.RematchFadeOut);
						} else {
							lm.CloseLayout(null, "[SceneBossBattle] ModeRematchApiProcess");
							NextSceneId = NEXT_SCENE_REMATCH;
							processes.Change(Modes.Exit);
						}
					} else {
						lm.CloseLayout(null, "[SceneBossBattle] ModeRematchApiProcess");
						NextSceneId = NEXT_SCENE_REMATCH;
						processes.Change(Modes.Exit);
					}
				} else {
					processes.Change(Modes.RematchError);
				}
			}
		}

		/// <summary>
		/// Shows the data error alert for a returned errorCode, or the network error alert when the
		/// body has none or does not parse.
		/// </summary>
		void ModeRematchErrorStart()
		{
			IDictionary json = Json.Deserialize(raidApiConnect.ResponseJson) as IDictionary;
            if (json != null && json.Contains("errorCode")) {
                int errorCode = JsonAccessor.TryGetValueJ(json, "errorCode", 0);
                lm.OpenDataErrorAlert(errorCode);
            } else {
                lm.OpenAlert(Web.LayoutUrl.GetUrl(Web.LayoutUrl.PARTS_URL.CONNECT_UNLAWFULACCESS));
            }
		}

		void ModeRematchErrorProcess()
		{
			// After the rematch error alert is closed, the scene returns to the guild list.
			if( !lm.IsAlertVisibility() ) {
				lm.CloseIndicator("[SceneBossBattle] ModeRematchErrorProcess");
				lm.CloseLayout(null, "[SceneBossBattle] ModeRematchErrorProcess");
				NextSceneId = NEXT_SCENE_GUILD;
				processes.Change(Modes.Exit);
			}
		}

		void ModeRematchFadeOutStart()
		{
			lm.CloseIndicator("[SceneBossBattle] ModeRematchFadeOutStart");
			// The fade-out is started here and drawn by OnDraw each frame.
			fadeEffect = TransitionEffectCreator.Create(TransitionEffectTypes.TYPE_FADEOUT);
			fadeEffect.OnInit();
			fadeEffect.OnStart();
		}
		
		/// <summary>
		/// Once the screen is dark, the battle is reset behind it.
		/// </summary>
		void ModeRematchFadeOutProcess()
		{
			fadeEffect.OnProcess();
			if( fadeEffect.IsDone() ) {
				lm.OpenIndicator();
				processes.Change(Modes.RematchSetup);
			}
		}

		/// <summary>
		/// Resets the existing scene for another battle without reloading: monster pose, boss bar,
		/// player visibility and GUI, cleared tasks, the preparation layout and the camera. It then
		/// starts the fade-in.
		/// </summary>
		void ModeRematchSetup()
		{
			// モンスターの初期化
			monsterObj.transform.position = monsterPos[0] + posOffset;
			// The monster's rotation is restored because single-target attacks turn it.
			monsterObj.transform.rotation = Quaternion.Euler(monsterAngle[0]);
			monsterObj.PlayIdling();

			// ボスゲージ
			bossHpBar.SetDispFlag(0, true);	// モンスターHPバーは表示する
			bossHpImage.priority = 101;
			bossHpImage.x = (-bossHpBar.w / 2 + bossHpImage.w / 2) * DRLayer2D.ScreenScaleMin;
			bossHpImage.y = -bossHpBar.h * DRLayer2D.ScreenScaleMin;

			// プレイヤー初期化
			for (int i = 0; i < playerObjRef.Length; i++) {
				// Damage popups left from the last battle are hidden.
				if( damageNum != null && i < damageNum.Length ) {
					damageNum[i].SetDispFlag(0, false);
				}
				// Slots below playerInitCount are reset and shown; any others are hidden with
				// transparent HP bars.
				if( i < playerInitCount ) {
					// 人数以内は表示
	                NullObject._<CharObject>(playerObjRef[i], v => v.transform.LookAt(monsterObj.transform));
	                playerObjRef[i].PlayIdling(0f, false, true);
	                playerObjRef[i].SetVisible(true);
					// プレイヤーGUI初期化
					hpBar[i].SetAlpha(0.6f);
					nameObjs[i].SetVisible(true);
				} else {
	                playerObjRef[i].SetVisible(false);
					hpBar[i].SetAlpha(0.0f);
					nameObjs[i].SetVisible(false);
				}
			}
			
			// その他初期化
			taskManager.Clear();
			// The task manager is cleared before the bars are reset, so no old task can change
			// them afterwards.
			setHPBar();

            // GUIを開く（レイド準備）
            RaidOpenLauout(7, Web.LayoutUrl.GetUrl(Web.LayoutUrl.PARTS_URL.RAID_PREPARE));

			// 通信インジケータを出す
			lm.OpenIndicator();

			// カメラ初期化
			bossCamera.ChangeMode(BossCameraMode.CameraBattleStandby, monsterObj.transform.position, 3.0f);
			// SkipMove applies the standby camera instantly while the screen is still dark.
			bossCamera.SkipMove();
			
			// 次へ
			processes.Change(Modes.RematchFadeIn);
		}
		
		void ModeRematchFadeInStart()
		{
			// The fade-out effect is ended only here, so the screen stays dark until the fade-in
			// replaces it.
			fadeEffect.OnEnd();
			fadeEffect = TransitionEffectCreator.Create(TransitionEffectTypes.TYPE_FADEIN);
			fadeEffect.OnInit();
			fadeEffect.OnStart();
		}
		
		/// <summary>
		/// When the fade-in finishes, the effect is cleared so OnDraw stops drawing it, and command
		/// selection resumes.
		/// </summary>
		void ModeRematchFadeInProcess()
		{
			fadeEffect.OnProcess();
			if( fadeEffect.IsDone() ) {
				fadeEffect.OnEnd();
				fadeEffect = null;
				processes.Change(Modes.SelectCommand);
			}
		}

        /// <summary>
        /// Changes scene by NextSceneId. A rematch opens the tyrant battle or the raid boss battle
        /// depending on the layout manager's flag.
        /// </summary>
        void ModeExit()
        {
            switch (NextSceneId) {
            case NEXT_SCENE_GUILD:
                lm.ChangeSceneEncounteredList();
                break;
			case NEXT_SCENE_MEMBERCHANGE:
				lm.ChangeSceneRaidMemberChange();
				break;
            case NEXT_SCENE_REMATCH:
                if (lm.IsTyrant) {
                    lm.ChangeSceneTyrantBattle();
                } else {
                    lm.ChangeSceneRaidBossBattle(null);
                }
                break;
            default:
                break;
            }
        }
		
		// 戦闘速度切り替え
        private void SetBattleSpeedMode(GameSetting.BattleSpeedMode mode, bool withWebView = true)
		{
			// Normal sets speed 1 and Boost sets 3, each with its matching web view switchSpeed
			// call. Any other mode keeps the current scale and sends nothing, but the current
			// scale is still reapplied below.
			string execCommand = null;
			switch( mode ) {
			case GameSetting.BattleSpeedMode.Normal:
				speedScale = 1.0f;
				execCommand = "switchSpeed(false)";
				break;
			case GameSetting.BattleSpeedMode.Boost:
				speedScale = BATTLE_SPEED_BOOST;
				execCommand = "switchSpeed(true)";
				break;
			default:
				// 予定なし
				break;
			}
			// The web view call is skipped when withWebView is false, as during teardown and
			// ModeInit.
			if( withWebView && !string.IsNullOrEmpty(execCommand) ) {
				lm.CallWebPartsJavaScript(1, execCommand);
			}
			// The same scale is pushed to the players, the monster, the task clock and the camera
			// shaker, so every timed part of the battle stays in step.
			if( playerObjRef != null ) {
				foreach( CharObject chara in playerObjRef ) {
					if( chara != null ) {
						chara.SetBaseAnimationSpeed(speedScale, false);
					}
				}
			}
			if( monsterObj != null ) {
                monsterObj.SetAnimationSpeedAll(speedScale);
			}
            if (taskManager != null) {
                taskManager.SetTimeScale(speedScale);
            }
			if( bossCamera != null && bossCamera.shaker != null ) {
				bossCamera.shaker.SetTimeScale(speedScale);
			}
		}

		private void SwitchBattleSpeedMode()
		{
			// Toggles relative to the current battle speed: Normal goes to Boost, any
			// other mode goes to Normal.
			GameSetting.BattleSpeedMode mode = (speedScale == BATTLE_SPEED_BOOST) ? GameSetting.BattleSpeedMode.Boost : GameSetting.BattleSpeedMode.Normal;
			switch( mode ) {
			case GameSetting.BattleSpeedMode.Normal:
				SetBattleSpeedMode(GameSetting.BattleSpeedMode.Boost);
				break;
			default:
				SetBattleSpeedMode(GameSetting.BattleSpeedMode.Normal);
				break;
			}
		}

		//! インフォメーションインジケータ制御
		private void UpdateInfoIndicator()
		{
			// Opens the indicator when layout 7 starts loading and closes it when loading ends.
			// The flag makes each change act once instead of every frame.
			if( isLoadingInfoView ) {
				if( !lm.IsLoading(7) ) {
					isLoadingInfoView = false;
					lm.CloseIndicator("[SceneBossBattle]UpdateInfoIndicator");
				}
			} else {
				if( lm.IsLoading(7) ) {
					isLoadingInfoView = true;
					lm.OpenIndicator();
				}
			}
		}

		/// <summary>
		/// Teardown for NGUI objects; currently only the action UI.
		/// </summary>
		private void DestroyNguiParts()
		{
			DestroyPlayingActionUI();
		}

		/// <summary>
		/// Destroys the action UI if present and clears the reference, so Win, Lose and Destroy can
		/// all call it safely in any order.
		/// </summary>
		private void DestroyPlayingActionUI()
		{
			if( playingActionUI != null ) {
				playingActionUI.Destroy();
				playingActionUI = null;
			}
		}

		/// <summary>
		/// Skip button callback. It only raises the flag, so the skip runs inside the mode handlers
		/// on the next frame.
		/// </summary>
		private void OnSkipBattle()
		{
			isSkipBattle = true;
		}
    }
}
