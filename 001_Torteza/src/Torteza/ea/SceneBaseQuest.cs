/*
 * Runs one quest as a state machine over Modes: OnProcess advances processes each frame, and each
 * mode's handlers either wait on input, timers or the loader, or call processes.Change to move on.
 * A scenario flows Init → SetupData → StartQuest (first time only) → Commit → PlayResult, then one
 * mode per result, each returning to PlayResult. When no results are left it goes to WaitCommand,
 * then LoadScenario and LoadData, and back to SetupData. resultPack, resultIndex, the two
 * finish-event lists, the loader and lm.QuestCommand are shared by all modes. Page commands arrive
 * in lm.QuestCommand and are consumed by isCommand. resultPack must be set before OnStart, or
 * ModeInitStart leaves for the my page.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;
using Gui;
using Web;
using Torteza.Scene;
using Torteza.Resource;
using Torteza.ea.eaGui;

namespace Torteza.ea
{
	/// <summary>
	/// クエストシーンの基底
	/// SceneInitQuest が最初のシナリオ（進む・途中から）を取得してモデルを読み込み、このシーンに切り替える。
	/// シーンはシナリオの結果（敵、宝箱、レイドボス出現、魔法ポット、パーティメンバー、エリアボス）を順に演出し、
	/// 終了イベント（レベルアップ、クエストクリア、エリアクリア、体力不足、エリアボス）を表示して、
	/// ページのコマンドで次のシナリオを取得する。
	///
	/// ページから届くコマンド（appcommand://state=...）
	///   questexecute        進む（3D画面のタップでも）
	///   questnext           表示中のページを閉じて続ける
	///   questreturn         帰還（マイページへ）
	///   questreload         状態を取り直す（イベントのスキル使用後など）
	///   questtreasuretry    宝箱を鍵で開ける
	///   questtreasureinform 宝箱を開けずに持ち帰る
	///   questpotionuse      回復薬（quest-option=回復薬ID）
	///   questraid           出現したレイドボスと戦う
	/// </summary>
	public abstract class SceneBaseQuest : SceneEaBase
	{
		/// <summary>
		/// モード
		/// </summary>
		protected enum Modes
		{
			/// <summary>
			/// Init only checks that a scenario was parsed and then moves on; it has no per-frame
			/// handler.
			/// </summary>
			Init,
			SetupData,			// 読み込んだモデルの配置
			StartQuest,			// レイアウトを開く（シーン開始時のみ）
			Commit,				// 結果の確定
			PlayResult,			// 次の結果へ
			Enemy,				// 敵
			Treasure,			// 宝箱
			RaidGate,			// レイドボス出現のゲート
			RaidBoss,			// レイドボス出現後の選択
			BossItem,			// 魔法ポット
			PartyMember,		// パーティメンバー
			AreaBoss,			// エリアボス戦
			FinishEvent,		// 終了イベント
			HpShortage,			// 体力不足
			WaitCommand,		// 進むを待つ
			LoadScenario,		// シナリオ取得
			LoadData,			// モデル読み込み
			ApiError,
			Exit,
			/// <summary>
			/// The base InitializeProcesses registers no handler for FloorMove or FloorBossPop; an
			/// override has to add them before they can be entered.
			/// </summary>
			FloorMove,			// 塔: フロア移動
			FloorBossPop,		// 塔: フロアボス出現
		}

		/// <summary>
		/// 結果表示のフッター
		/// </summary>
		protected enum FooterType
		{
			/// <summary>
			/// GetResultFooterType picks one of these for the footer shown after finish events;
			/// DailyMatch selects QUEST_PARAM_DAILY_MATCH.
			/// </summary>
			Default,
			DailyMatch,
		}

		/// <summary>
		/// イベントクエストの種類（questType から）
		/// </summary>
		protected enum QuestEventType
		{
			/// <summary>
			/// InitilizeParams sets Tower only when questType equals QUEST_TYPE_TOWER under a
			/// case-sensitive string.Compare; "Tower" or an empty string gives None.
			/// </summary>
			None,
			Tower,
		}

		private const string QUEST_TYPE_TOWER = "tower";

		// コマンド
		private const string COMMAND_EXECUTE = "questexecute";
		/// <summary>
		/// Each name is matched against lm.QuestCommand by isCommand, which clears the command on a
		/// match, so a page command is acted on once.
		/// </summary>
		private const string COMMAND_NEXT = "questnext";
		private const string COMMAND_RETURN = "questreturn";
		private const string COMMAND_RELOAD = "questreload";
		private const string COMMAND_TREASURE_TRY = "questtreasuretry";
		private const string COMMAND_TREASURE_INFORM = "questtreasureinform";
		private const string COMMAND_POTION_USE = "questpotionuse";
		private const string COMMAND_RAID = "questraid";

		/// <summary>
		/// Only OpenBaseLayout uses LAYOUT_QUEST (through GetBaseQuestLayout); every result,
		/// treasure and finish-event page in this class opens on LAYOUT_QUEST_PAGE.
		/// </summary>
		private const int LAYOUT_QUEST = 25;			// クエストLayout
		private const int LAYOUT_QUEST_PAGE = 6;		// クエスト上のページ

		/// <summary>
		/// This code means different things by context: during a treasure try it is shown as a
		/// failed box, and in ApiError it sends the player to the item page.
		/// </summary>
		private const int ERROR_CODE_ITEM = 1000;		// アイテムが足りない

		// 配置
		private const float MAP_LENGTH = 500f;			// マップ1枚の奥行き
		/// <summary>
		/// Units per second. An enemy starts WALK_SPEED * ENEMY_WALK_TIME = 150 * 0.8 = 120 units
		/// past OBJECT_POS, at z 200, and the walk phase moves it back about 120 units to z 80,
		/// clamped there.
		/// </summary>
		private const float WALK_SPEED = 150f;			// 歩く速さ（マップが流れる）
		private static readonly Vector3 PLAYER_POS = new Vector3(0f, 0f, 0f);
		private static readonly Vector3 OBJECT_POS = new Vector3(0f, 0f, 80f);		// 敵、宝箱等
		private static readonly Vector3 CAMERA_POS = new Vector3(0f, 35f, -100f);
		private static readonly Vector3 CAMERA_LOOK_AT = new Vector3(0f, 15f, 60f);
		/// <summary>
		/// Lifts the enemy reward popup 30 units above OBJECT_POS.
		/// </summary>
		private static readonly Vector3 POPUP_OFFSET = new Vector3(0f, 30f, 0f);

		// 演出時間
		private const float ENEMY_WALK_TIME = 0.8f;
		/// <summary>
		/// All enemy times count from modeStartTime set in ModeEnemyStart, not from the phase
		/// start: the walk ends at 0.8 s, the death plays at 1.0 s (0.2 s later), and the result
		/// ends at 2.0 s.
		/// </summary>
		private const float ENEMY_DEATH_TIME = 1.0f;
		private const float ENEMY_END_TIME = 2.0f;
		/// <summary>
		/// RAID_GATE_TIME counts only after the page has loaded, because ModeRaidGateProcess resets
		/// modeStartTime while it is loading.
		/// </summary>
		private const float RAID_GATE_TIME = 2.0f;
		private const float BOSS_ITEM_TIME = 1.0f;

		/// <summary>
		/// 種類ごとに1つのインスタンス
		/// </summary>
		private static Dictionary<Type, SceneBaseQuest> instanceTable = new Dictionary<Type, SceneBaseQuest>();

		// SceneInitQuest が設定する
		public string treasureId = string.Empty;
		/// <summary>
		/// When non-empty, questId goes into every request; CreateQuestPost falls back to
		/// resultPack.questId when it is empty.
		/// </summary>
		public string questId = string.Empty;
		public string questType = string.Empty;
		/// <summary>
		/// InitilizeParams raises values below 1 to 1; requestScenario posts it with every scenario
		/// request.
		/// </summary>
		public int questLevel = 1;
		/// <summary>
		/// requestScenario uses it on the first execute request only (RESUME) and then clears it; a
		/// status request leaves it set.
		/// </summary>
		public bool resume = false;
		public string tutorialStep = string.Empty;

		/// <summary>
		/// requestData sets LoadDataCount to 0, and loadData recomputes both counts on every call.
		/// </summary>
		public int LoadDataNumber { get; private set; }
		public int LoadDataCount { get; private set; }

		/// <summary>
		/// The LayoutManager singleton, taken when the instance is constructed.
		/// </summary>
		protected LayoutManager lm = LayoutManager.GetInstance();
		protected EaQuestBaseLoader loader;
		/// <summary>
		/// Rebuilt in Init on every OnStart, so mode state from an earlier run of the scene is
		/// dropped.
		/// </summary>
		protected ProcessStateTransition<Modes> processes;
		protected QuestEventType questEventType = QuestEventType.None;
		/// <summary>
		/// Parsed from the last successful execute response; it stays null until one arrives, and
		/// ModeInitStart exits the quest when it is null.
		/// </summary>
		protected QuestResult.ResultPack resultPack;
		/// <summary>
		/// Index in mapPosZ of the map furthest ahead; ScrollMap places a recycled map after it.
		/// </summary>
		protected int mostFarMapIdx = 0;
		protected QuestUIController uiCtrl;

		/// <summary>
		/// Kept so OnCommitted can hand it to SetQuestParam once the commit finishes.
		/// </summary>
		private IDictionary scenarioResponse;		// 演出中のシナリオ
		/// <summary>
		/// Whether the pending scenario request was an execute; LoadScenario uses it to choose
		/// between loading models and only refreshing the status.
		/// </summary>
		private bool isRequestExecute;
		private bool isScenarioRequested;		// 応答待ち
		private bool isScenarioSent;			// 最後の要求を送った（要求のないクエストでは false）
		/// <summary>
		/// Set by the base SetQuestParam; SetQuestParamDefault sends initPoint only while it is
		/// still false.
		/// </summary>
		private bool isSetupedQuestParam;
		/// <summary>
		/// False until StartQuest has opened the layout; SetupData uses it to choose between
		/// StartQuest and going straight to Commit.
		/// </summary>
		private bool isStartedQuest;

		// モデル
		private int loadedMapModelId = 0;
		/// <summary>
		/// Z of each map, set at creation to i * MAP_LENGTH (0, 500, 1000) and moved by ScrollMap.
		/// </summary>
		private float[] mapPosZ = new float[3];
		private CharObject playerObj;
		private MonsterObject[] monsterObjs;
		private MonsterObject treasureObj;
		private MonsterObject magicPotObj;
		private MonsterObject raidGateObj;
		private MonsterObject areaBossObj;
		private MonsterObject stepObj;				// 演出中の結果のモデル

		// 結果と終了イベント
		private int resultIndex;
		/// <summary>
		/// Events still to show in the current FinishEvent run; StartNextFinishEvent takes them
		/// from the front.
		/// </summary>
		private List<int> finishEventQueue = new List<int>();
		/// <summary>
		/// Every event queued during the scenario, kept after the queue drains;
		/// ChangeModeNextScenario uses it to pick the finish-event footer.
		/// </summary>
		private List<int> scenarioFinishEvents = new List<int>();
		/// <summary>
		/// The finish events of the last enemy result, passed to Production3dOfFinishEvent.
		/// </summary>
		private int[] currentFinishEvents;
		/// <summary>
		/// True while BossItem or FinishEvent has a page open and waits for questnext.
		/// </summary>
		private bool isWaitingEventPage;
		/// <summary>
		/// Tells EndAreaBoss whether the battle came from a finish event (back to FinishEvent) or
		/// from a result (back to PlayResult).
		/// </summary>
		private bool isAreaBossFromFinishEvent;
		private int enemyPhase;
		private bool isTreasureOpened;
		/// <summary>
		/// Set when a timed mode starts; enemy phases, the raid gate and the magic pot measure
		/// Time.time against it.
		/// </summary>
		private float modeStartTime;
		private QuestBossBattleManager bossBattle;

		// レイアウト
		private int openLayoutCount = 0;
		/// <summary>
		/// Set by QuestOpenLayout and cleared by OpenBaseLayout after its own call, so it is true
		/// only while a page covers the base layout.
		/// </summary>
		private bool isOpenedPage = false;
		/// <summary>
		/// Chooses how IsQuestLayoutLoaded waits: all parts when true, only the main part when
		/// false.
		/// </summary>
		private bool isLayoutLoadAll = true;
		/// <summary>
		/// Last footer URL opened; UpdateFooterView does not reopen the same URL, and
		/// OpenBaseLayout clears it to force a reopen.
		/// </summary>
		private string footerUrl = null;

		// 通信
		private Action apiSuccess;
		/// <summary>
		/// Callbacks of the one request in flight, set by StartApi and taken by ProcessApi.
		/// </summary>
		private Action<int> apiError;

		/// <summary>
		/// The scene change run once by ModeExitStart.
		/// </summary>
		private Action exitAction;

		/// <summary>
		/// The type needs a public parameterless constructor and must derive from SceneBaseQuest.
		/// </summary>
		public static SceneBaseQuest GetInstance(Type type)
		{
			SceneBaseQuest instance;
			// The first call for a type creates the instance and later calls return the same one,
			// so field values and loaded models carry over between runs of the scene.
			if(!instanceTable.ContainsKey(type))
			{
				instance = (SceneBaseQuest)Activator.CreateInstance(type);
				instanceTable.Add(type, instance);
			}
			else
			{
				instance = instanceTable[type];
			}
			return instance;
		}

		/*===============================================
		 * SceneInitQuest から
		 =================================================*/

		/// <summary>
		/// 前のクエストの値を消す
		/// </summary>
		public void clear()
		{
			// Resets per-quest values only; loaded models, the footer URL and the map model id are
			// kept.
			treasureId = string.Empty;
			questId = string.Empty;
			questType = string.Empty;
			questLevel = 1;
			resume = false;
			tutorialStep = string.Empty;
			questEventType = QuestEventType.None;

			// loader must already be set, since Clear is called on it with no null check.
			loader.Clear();
			resultPack = null;
			scenarioResponse = null;
			isScenarioRequested = false;
			isSetupedQuestParam = false;
			isStartedQuest = false;
			finishEventQueue.Clear();
			scenarioFinishEvents.Clear();
			LoadDataNumber = 0;
			LoadDataCount = 0;
		}

		/// <summary>
		/// 設定された値からクエストの種類を決める
		/// </summary>
		public void InitilizeParams()
		{
			// For example, questType "tower" gives Tower, while "Tower" or "" gives None.
			questEventType = (string.Compare(questType, QUEST_TYPE_TOWER) == 0) ? QuestEventType.Tower : QuestEventType.None;
			if (questLevel < 1)
			{
				questLevel = 1;
			}
		}

		/// <summary>
		/// シナリオを要求する。isExecute: 進む（途中からならRESUME）、false: 状態だけ
		/// </summary>
		public void requestScenario(bool isExecute)
		{
			// questId and treasureId are posted only when non-empty; questLevel is always posted.
			Hashtable post = new Hashtable();
			if (!string.IsNullOrEmpty(questId))
			{
				post.Add("questId", questId);
			}
			if (!string.IsNullOrEmpty(treasureId))
			{
				post.Add("treasureId", treasureId);
			}
			post.Add("questLevel", questLevel);

			// isExecute false gives STATUS even when resume is set, so resume stays for the next
			// execute; isExecute true with resume gives RESUME once.
			EaQuestBaseLoader.ApiCommand command = EaQuestBaseLoader.ApiCommand.EXECUTE;
			if (!isExecute)
			{
				command = EaQuestBaseLoader.ApiCommand.STATUS;
			}
			else if (resume)
			{
				command = EaQuestBaseLoader.ApiCommand.RESUME;
				resume = false;		// 途中からは最初の一回だけ
			}

			isRequestExecute = isExecute;
			// When Request returns false nothing is pending, loadScenario returns -1, and
			// isScenarioSent stays false, so LoadScenario goes back to WaitCommand instead of
			// exiting.
			isScenarioRequested = loader.Request(command, post);
			isScenarioSent = isScenarioRequested;
		}

		/// <summary>
		/// 1: 応答あり（getResponse）、0: 通信中、-1: 応答なし（要求がない、または通信エラーで終了）
		/// </summary>
		public int loadScenario(bool isExecute)
		{
			// -1 when nothing is pending, including every call after the response has been taken
			// once.
			if (!isScenarioRequested)
			{
				return -1;
			}
			if (!loader.Process())
			{
				return 0;
			}
			// Cleared once Process reports done, so only one call returns 1 for a response.
			isScenarioRequested = false;
			if (loader.response == null)
			{
				return -1;
			}

			// Only a successful execute replaces scenarioResponse and resultPack; a status reply
			// is left in loader.response for getResponse.
			if (isExecute && loader.IsSuccess())
			{
				scenarioResponse = loader.response;
				resultPack = new QuestScenario().parse(scenarioResponse);
			}
			return 1;
		}

		public IDictionary getResponse()
		{
			return loader.response;
		}

		/// <summary>
		/// シナリオのモデルを読み込み始める（マップ、敵、宝箱、ポット、ゲート、エリアボス、エフェクト）
		/// </summary>
		public virtual void requestData()
		{
			// Step models of the previous scenario are freed before the new ones load.
			ClearStepObjects();

			// マップは3枚を並べて流す。同じマップなら読み直さない
			int mapModelId = resultPack.mapInfo.mapModelId;
			// Maps reload when the model id changes or the first slot is empty, as after
			// DestroyScene; each slot gets its own Load of the same map info.
			if (mapModelId != loadedMapModelId || GameVariables.mapQuest[0] == null)
			{
				for (int i = 0; i < GameVariables.mapQuest.Length; i++)
				{
					ModelObject.safeClear(ref GameVariables.mapQuest[i]);
					GameVariables.mapQuest[i] = resultPack.mapInfo.Load();
				}
				loadedMapModelId = mapModelId;
			}

			// Built parallel to resultPack.monsterInfo; ModeEnemyStart looks it up by resultIndex,
			// and a null entry leaves that enemy with no model.
			monsterObjs = new MonsterObject[resultPack.monsterInfo.Length];
			for (int i = 0; i < monsterObjs.Length; i++)
			{
				if (resultPack.monsterInfo[i] != null)
				{
					monsterObjs[i] = resultPack.monsterInfo[i].Load();
				}
			}
			treasureObj = LoadMonster(resultPack.treasureInfo);
			magicPotObj = LoadMonster(resultPack.magicPotInfo);
			raidGateObj = LoadMonster(resultPack.raidGateInfo);
			areaBossObj = LoadMonster(resultPack.areaBossInfo);

			// Loaded once and kept in GameVariables for later scenarios.
			if (GameVariables.effectAsset == null)
			{
				GameVariables.effectAsset = new EffectAsset(ResourceManager.LoadAssetCacheOrDownload(EffectAsset.Path));
			}

			LoadDataNumber = CountUpLoadMax();
			LoadDataCount = 0;
		}

		/// <summary>
		/// 読み込みが終わったら true
		/// </summary>
		public bool loadData()
		{
			// For example, 3 maps + player + effect + 2 enemy models + a treasure gives 8, and
			// loading ends when all 8 report done.
			LoadDataNumber = CountUpLoadMax();
			LoadDataCount = CountUpLoadCurrent();
			return LoadDataCount >= LoadDataNumber;
		}

		/// <summary>
		/// ページのコマンドか（一致したら消費する）
		/// </summary>
		public bool isCommand(string command)
		{
			// A match consumes the command, so in an if / else-if chain only the first matching
			// test acts, and tests for other names leave it in place.
			if (String.Compare(lm.QuestCommand, command) != 0)
			{
				return false;
			}
			lm.QuestCommand = null;
			return true;
		}

		/// <summary>
		/// レイアウトを開く。allload: 全パーツの読み込みを待つ、preLoad: 裏で読み込んでから差し替える、
		/// finishedJs: 読み込み後にメインで実行する
		/// </summary>
		public virtual void QuestOpenLayout(int layoutType, string url, bool allload, bool preLoad, string finishedJs = null)
		{
			// Every call in this class passes preLoad false, so the layout opens directly.
			if (preLoad)
			{
				lm.NextLayout(layoutType, url);
			}
			else
			{
				lm.OpenLayout(layoutType, url);
			}
			// The script goes to PART_MAIN whatever layoutType is.
			if (!string.IsNullOrEmpty(finishedJs))
			{
				lm.CallWebPartsJavaScript(LayoutManager.PART_MAIN, finishedJs);
			}
			// OpenBaseLayout passes true (wait for all parts); every page passes false (main part
			// only).
			isLayoutLoadAll = allload;
			isOpenedPage = true;
			// StartNextFinishEvent reads this counter to detect that a page was opened.
			openLayoutCount++;
		}

		/*===============================================
		 * シーン
		 =================================================*/

		public override void OnStart()
		{
			Init();
		}

		public override void OnEnd()
		{
			DestroyScene();
		}

		public override void OnProcess()
		{
			// The state machine runs before the UI controller, so a mode change takes effect in
			// the same frame's UI update.
			processes.Process();
			if (uiCtrl != null)
			{
				uiCtrl.Update();
			}
		}

		public override void OnDraw()
		{
			// The boss battle draws only in debug builds.
			if (AppDebug.Flag.IsDebug && bossBattle != null)
			{
				bossBattle.OnDraw();
			}
		}

		public override void OnBackScene()
		{
			// 進む待ちの時は帰還と同じ
			if (processes.Current == Modes.WaitCommand)
			{
				// Setting QuestCommand lets ModeWaitCommandProcess handle it through
				// CheckReturnCommand, as if the page had sent questreturn.
				lm.QuestCommand = COMMAND_RETURN;
			}
			else
			{
				// Outside WaitCommand the back key asks whether to quit the application.
				OpenApplicationQuitDialog();
			}
		}

		private void Init()
		{
			// Init must run before OnProcess, which calls processes without a null check.
			processes = new ProcessStateTransition<Modes>();
			InitializeProcesses(processes);
			processes.Change(Modes.Init);
		}

		protected virtual void InitializeProcesses(ProcessStateTransition<Modes> _processes)
		{
			// Each mode gets a start handler and a per-frame handler; only WaitCommand also has an
			// end handler here, used to hide the touch icon.
			_processes.Add(Modes.Init, ModeInitStart, null);
			_processes.Add(Modes.SetupData, ModeSetupDataStart, ModeSetupDataProcess);
			_processes.Add(Modes.StartQuest, ModeStartQuestStart, ModeStartQuestProcess);
			_processes.Add(Modes.Commit, ModeCommitStart, ModeCommitProcess);
			_processes.Add(Modes.PlayResult, ModePlayResultStart, null);
			_processes.Add(Modes.Enemy, ModeEnemyStart, ModeEnemyProcess);
			_processes.Add(Modes.Treasure, ModeTreasureStart, ModeTreasureProcess);
			_processes.Add(Modes.RaidGate, ModeRaidGateStart, ModeRaidGateProcess);
			_processes.Add(Modes.RaidBoss, ModeRaidBossStart, ModeRaidBossProcess);
			_processes.Add(Modes.BossItem, ModeBossItemStart, ModeBossItemProcess);
			_processes.Add(Modes.PartyMember, ModePartyMemberStart, ModePartyMemberProcess);
			_processes.Add(Modes.AreaBoss, ModeAreaBossStart, ModeAreaBossProcess);
			_processes.Add(Modes.FinishEvent, ModeFinishEventStart, ModeFinishEventProcess);
			_processes.Add(Modes.HpShortage, ModeHpShortageStart, ModeHpShortageProcess);
			_processes.Add(Modes.WaitCommand, ModeWaitCommandStart, ModeWaitCommandProcess, ModeWaitCommandEnd);
			_processes.Add(Modes.LoadScenario, ModeLoadScenarioStart, ModeLoadScenarioProcess);
			_processes.Add(Modes.LoadData, null, ModeLoadDataProcess);
			_processes.Add(Modes.ApiError, ModeApiErrorStart, ModeApiErrorProcess);
			_processes.Add(Modes.Exit, ModeExitStart, null);
		}

		/// <summary>
		/// モデルと2D表示を片付ける（シーン終了時）
		/// </summary>
		protected virtual void DestroyScene()
		{
			// The boss battle is ended before ClearStepObjects frees the area boss model it was
			// started with.
			if (bossBattle != null)
			{
				bossBattle.End();
				bossBattle = null;
			}
			if (uiCtrl != null)
			{
				uiCtrl.Destroy();
				uiCtrl = null;
			}
			ClearStepObjects();
			for (int i = 0; i < GameVariables.mapQuest.Length; i++)
			{
				ModelObject.safeClear(ref GameVariables.mapQuest[i]);
			}
			// Resetting the id makes the next requestData reload the maps.
			loadedMapModelId = 0;
			playerObj = null;
		}

		/*===============================================
		 * サブクラスで変えるもの
		 =================================================*/

		protected virtual EaQuestBaseLoader.ApiType GetApiLoaderType()
		{
			// IsTutorialQuest compares this with TUTORIAL to pick the _TUTORIAL pages.
			return loader.GetApiType();
		}

		protected virtual int GetBaseQuestLayout()
		{
			return LAYOUT_QUEST;
		}

		protected virtual FooterType GetResultFooterType()
		{
			return FooterType.Default;
		}

		/// <summary>
		/// クエスト情報の更新（ヘッダー等）
		/// </summary>
		protected virtual void QuestReloadHeader()
		{
			lm.ReloadForVisibleView();
		}

		protected virtual void SetQuestParam(IDictionary data)
		{
			// Called with the execute response after a commit and with the status response after a
			// reload; the base only records that it ran.
			isSetupedQuestParam = true;
		}

		protected bool IsSetupedQuestParam()
		{
			return isSetupedQuestParam;
		}

		/// <summary>
		/// 応答の questInfo で状態を更新する（状態だけの応答でも）
		/// </summary>
		protected void SetQuestParamCommon(IDictionary data)
		{
			// data itself must not be null, since it is indexed without a check; a missing
			// questInfo or resultPack leaves everything unchanged.
			IDictionary questInfo = data["questInfo"] as IDictionary;
			if (questInfo == null || resultPack == null)
			{
				return;
			}
			// Each TryGetValueJ passes the current value as the default, so a missing key keeps
			// it; UpdateFooterView treats counts of 0 or more as present.
			resultPack.questPointCount = JsonAccessor.TryGetValueJ(questInfo, "questPointCount", resultPack.questPointCount);
			// Read as double and cast to long, so values beyond int range survive.
			resultPack.questEtherCount = (long)JsonAccessor.TryGetValueJ(questInfo, "questEtherCount", (double)resultPack.questEtherCount);
			resultPack.isHintEtherBoss = JsonAccessor.TryGetValueJ(questInfo, "isHintEtherBoss", resultPack.isHintEtherBoss);
			// Updated only when the key exists; 1 gives true, any other number false.
			if (questInfo.Contains("isApperanceBoss"))
			{
				resultPack.isApperanceBoss = (JsonAccessor.TryGetValueJ(questInfo, "isApperanceBoss", 0) == 1);
			}
		}

		/// <summary>
		/// 通常: 進捗・経験値・体力をステータスに積み、ポイントのクエストは最初にポイントを出す
		/// </summary>
		protected void SetQuestParamDefault(IDictionary data)
		{
			SetQuestParamCommon(data);

			// Entries are read by key "index0", "index1" … up to Count−1; for example, Count 2
			// reads index0 and index1.
			IDictionary questResultsDic = data["questResults"] as IDictionary;
			if (questResultsDic != null)
			{
				for (int i = 0; i < questResultsDic.Count; i++)
				{
					// Only entries with addProgress push, e.g. pushProgress(5,20,3); missing
					// addExp or subHp become 0.
					IDictionary indexDic = questResultsDic["index" + i] as IDictionary;
					if (indexDic != null && indexDic.Contains("addProgress"))
					{
						string jscode = "pushProgress(" + JsonAccessor.TryGetValueJ(indexDic, "addProgress", 0) + ","
							+ JsonAccessor.TryGetValueJ(indexDic, "addExp", 0) + ","
							+ JsonAccessor.TryGetValueJ(indexDic, "subHp", 0) + ")";
						lm.CallWebPartsJavaScript(LayoutManager.PART_PARAM, jscode);
					}
				}
			}

			// initPoint is sent only while isSetupedQuestParam is false and the quest has a point
			// count of 0 or more.
			if (!IsSetupedQuestParam() && resultPack != null && resultPack.questPointCount >= 0)
			{
				lm.CallWebPartsJavaScript(LayoutManager.PART_PARAM, "initPoint(" + resultPack.questPointCount + ")");
			}
		}

		/// <summary>
		/// 塔のフロア数（questInfo.questNumber）。ない時は 0
		/// </summary>
		protected int GetCurrentQuestNumber(IDictionary response)
		{
			// 0 also stands for a null response or a missing questInfo.
			if (response == null)
			{
				return 0;
			}
			IDictionary questInfo = response["questInfo"] as IDictionary;
			if (questInfo == null)
			{
				return 0;
			}
			return JsonAccessor.TryGetValueJ(questInfo, "questNumber", 0);
		}

		protected virtual int CountUpLoadMax()
		{
			// マップ3枚、プレイヤー、エフェクト
			int ret = GameVariables.mapQuest.Length + 1 + 1;
			foreach (MonsterObject obj in GetStepObjects())
			{
				if (obj != null)
				{
					ret++;
				}
			}
			return ret;
		}

		protected virtual int CountUpLoadCurrent()
		{
			int ret = 0;
			foreach (MapObject map in GameVariables.mapQuest)
			{
				// A null map slot counts as done, so it never holds up loadData.
				if (map == null || map.IsLoadDone)
				{
					ret++;
				}
			}
			// The player is counted through the shared player slot 0, not a model owned by this
			// scene.
			if (GameVariables.isDoneSharedPlayer(0))
			{
				ret++;
			}
			// A null effect asset counts as done, like a null map.
			if (GameVariables.effectAsset == null || GameVariables.effectAsset.IsLoadDone)
			{
				ret++;
			}
			foreach (MonsterObject obj in GetStepObjects())
			{
				if (obj != null && obj.IsLoadDone)
				{
					ret++;
				}
			}
			return ret;
		}

		/// <summary>
		/// 読み込んだモデルを作って配置する（隠しておく）
		/// </summary>
		protected virtual void StartSetupData()
		{
			// Only maps without a created object are built and placed; maps kept from the last
			// scenario keep their scrolled positions.
			for (int i = 0; i < GameVariables.mapQuest.Length; i++)
			{
				MapObject map = GameVariables.mapQuest[i];
				if (map != null && map.obj == null)
				{
					map.Create();
					mapPosZ[i] = i * MAP_LENGTH;
					if (map.obj != null)
					{
						map.obj.transform.position = new Vector3(0f, 0f, mapPosZ[i]);
					}
					// mostFarMapIdx is reset to the last slot only when a map is built, which
					// matches the fresh 0/500/1000 layout.
					mostFarMapIdx = GameVariables.mapQuest.Length - 1;
				}
			}

			// The player is created once and reused by later scenarios.
			if (playerObj == null && GameVariables.GetPlayerObjectAt(0) != null)
			{
				playerObj = GameVariables.createSharedPlayer(0, PLAYER_POS, Quaternion.identity);
			}

			// Each step model is created if needed and hidden; ShowObject reveals it when its
			// result plays.
			foreach (MonsterObject obj in GetStepObjects())
			{
				if (obj != null && obj.obj == null)
				{
					obj.Create();
				}
				HideObject(obj);
			}
		}

		/// <summary>
		/// 配置が終わった。結果を最初から演出する
		/// </summary>
		protected virtual void FinishSetupData()
		{
			// -1 because ModePlayResultStart increments before reading, so the first result played
			// is index 0.
			resultIndex = -1;
			finishEventQueue.Clear();
			scenarioFinishEvents.Clear();
			currentFinishEvents = null;
			SetupCamera();
			if (IsReady(playerObj))
			{
				playerObj.transform.position = PLAYER_POS;
				playerObj.SetVisible(true);
				playerObj.PlayIdling(0f);
			}
		}

		/// <summary>
		/// クエスト開始（レイアウトを開く）
		/// </summary>
		protected virtual void StartQuest()
		{
			// Set first so later SetupData runs skip StartQuest and go to Commit.
			isStartedQuest = true;
			OpenBaseLayout();
			if (uiCtrl == null)
			{
				uiCtrl = new QuestUIController();
			}
		}

		/// <summary>
		/// フッター（ステータス）のページ
		/// </summary>
		protected virtual void UpdateFooterView(bool finishEvent)
		{
			// Priority: tutorial, finish-event footer, boss, ether, points, else plain
			// QUEST_PARAM; e.g. ether 5 and points 10 with no boss picks the ether footer.
			LayoutUrl.PARTS_URL page = LayoutUrl.PARTS_URL.QUEST_PARAM;
			if (IsTutorialQuest())
			{
				page = LayoutUrl.PARTS_URL.QUEST_TUTORIAL_PARAM;
			}
			else if (finishEvent)
			{
				page = (GetResultFooterType() == FooterType.DailyMatch) ? LayoutUrl.PARTS_URL.QUEST_PARAM_DAILY_MATCH : LayoutUrl.PARTS_URL.QUEST_PARAM;
			}
			else if (resultPack != null && resultPack.isApperanceBoss)
			{
				page = LayoutUrl.PARTS_URL.QUEST_PARAM_BOSS;
			}
			else if (resultPack != null && resultPack.questEtherCount >= 0)
			{
				page = LayoutUrl.PARTS_URL.QUEST_PARAM_ETHER;
			}
			else if (resultPack != null && resultPack.questPointCount >= 0)
			{
				page = LayoutUrl.PARTS_URL.QUEST_PARAM_POINT;
			}

			string url = LayoutUrl.GetUrl(page);
			// string.Compare of a URL with a null footerUrl is non-zero, so the first call after
			// OpenBaseLayout always opens the view.
			if (string.Compare(url, footerUrl) == 0)
			{
				return;
			}
			footerUrl = url;
			lm.OpenWebView(LayoutManager.PART_PARAM, url);
		}

		/// <summary>
		/// 全部の結果を演出した後
		/// </summary>
		protected virtual void ChangeModeNextScenario(int[] finishEvents)
		{
			// The finish-event footer is chosen when at least one event was queued during the
			// scenario.
			UpdateFooterView(finishEvents != null && finishEvents.Length > 0);
			processes.Change(Modes.WaitCommand);
		}

		/// <summary>
		/// 終了イベントの3D演出
		/// </summary>
		protected virtual void Production3dOfFinishEvent(int[] finishEvents, int currentEvent)
		{
			CntlAudio ca = CntlAudio.GetInstance();
			// Events with no case here, such as HP shortage or area boss, play nothing in 3D.
			switch (currentEvent)
			{
			case QuestResult.Result.FINISH_EVENT_ID_LEVEL_UP:
			case QuestResult.Result.FINISH_EVENT_ID_LEVEL_UP_MAX:
				ca.playSe(CntlAudio.SE_ID.se_lvup01);
				PlayInsertion(GuiSpriteID.QUEST_LEVELUP);
				if (IsReady(playerObj))
				{
					playerObj.PlayJump(0.1f);
				}
				break;
			case QuestResult.Result.FINISH_EVENT_ID_QUEST_CLEAR:
				ca.playSe(CntlAudio.SE_ID.CLEAR_IN_QUEST);
				PlayInsertion(GuiSpriteID.QUEST_QUESTCLEAR);
				if (IsReady(playerObj))
				{
					playerObj.PlayByby(0.1f);
				}
				break;
			case QuestResult.Result.FINISH_EVENT_ID_AREA_CLEAR:
				ca.playSe(CntlAudio.SE_ID.CLEAR_IN_QUEST);
				PlayInsertion(GuiSpriteID.QUEST_AREACLEAR);
				break;
			// Tower floor clear and tower finish share one insertion with no sound or player
			// animation.
			case (int)Constants.QUEST_AREA_EVENT.TOWER_FLOOR_CLEAR:
			case (int)Constants.QUEST_AREA_EVENT.TOWER_FINISH:
				PlayInsertion(GuiSpriteID.QUEST_FLOOR_CLEAR);
				break;
			}
		}

		/// <summary>
		/// FINISH_AREA_EVENT[RAID_BOSS]の演出開始
		/// </summary>
		protected virtual void OnOpenLayoutRaidGate(QuestResult.RaidBoss result)
		{
			bool isTutorial = IsTutorialQuest();
			LayoutUrl.PARTS_URL page = isTutorial ? LayoutUrl.PARTS_URL.QUEST_BOSSPOP_TUTORIAL : LayoutUrl.PARTS_URL.QUEST_BOSSPOP;
			QuestOpenLayout(LAYOUT_QUEST_PAGE, LayoutUrl.GetUrl(page), false, false, loader.commitUserInfo.GetBossJS(isTutorial));
		}

		/// <summary>
		/// FINISH_AREA_EVENT[RAID_BOSS]_ゲート演出終了
		/// </summary>
		protected virtual void OnEndRaidGateAnimation(QuestResult.RaidBoss result)
		{
			// The base goes straight to the raid boss choice.
			processes.Change(Modes.RaidBoss);
		}

		/// <summary>
		/// エリアクリアの挿入
		/// </summary>
		protected virtual void OnInsertAreaClear()
		{
			// Overridable so a subclass can queue a different event for an area clear.
			insertFinishEvent(QuestResult.Result.FINISH_EVENT_ID_AREA_CLEAR);
		}

		/// <summary>
		/// エリアクリア表示
		/// </summary>
		protected virtual void OnOpenLayoutAreaClear()
		{
			LayoutUrl.PARTS_URL page = IsTutorialQuest() ? LayoutUrl.PARTS_URL.QUEST_AREACREAR_TUTORIAL : LayoutUrl.PARTS_URL.QUEST_AREACREAR;
			QuestOpenLayout(LAYOUT_QUEST_PAGE, LayoutUrl.GetUrl(page), false, false, null);
		}

		/// <summary>
		/// クエストクリア
		/// </summary>
		protected virtual void OnInsertQuestClear()
		{
			insertFinishEvent(QuestResult.Result.FINISH_EVENT_ID_QUEST_CLEAR);
		}

		/// <summary>
		/// クエストクリア表示
		/// </summary>
		protected virtual void OnOpenLayoutQuestClear()
		{
			LayoutUrl.PARTS_URL page = IsTutorialQuest() ? LayoutUrl.PARTS_URL.QUEST_CLEAR_TUTORIAL : LayoutUrl.PARTS_URL.QUEST_CLEAR;
			QuestOpenLayout(LAYOUT_QUEST_PAGE, LayoutUrl.GetUrl(page), false, false, null);
		}

		/// <summary>
		/// 終了イベントを積む（同じものは一度だけ）
		/// </summary>
		protected void insertFinishEvent(int eventId)
		{
			// Both lists reject duplicates; LEVEL_UP inserted twice before FinishEvent runs is
			// shown once.
			if (!finishEventQueue.Contains(eventId))
			{
				finishEventQueue.Add(eventId);
			}
			// scenarioFinishEvents keeps an event after finishEventQueue has drained it.
			if (!scenarioFinishEvents.Contains(eventId))
			{
				scenarioFinishEvents.Add(eventId);
			}
		}

		/*===============================================
		 * モード   開始
		 =================================================*/
		private void ModeInitStart()
		{
			// Commands left from before the scene are dropped.
			lm.ClearCommand();
			lm.SetBgGUITextureActive(false);
			if (resultPack == null)
			{
				// シナリオが取れなかった
				ExitQuest(lm.ChangeSceneMypage);
				return;
			}
			// Makes the first SetupData open the layout through StartQuest.
			isStartedQuest = false;
			processes.Change(Modes.SetupData);
		}

		private void ModeSetupDataStart()
		{
			StartSetupData();
		}

		private void ModeSetupDataProcess()
		{
			// Setup finishes on the first per-frame call, after StartSetupData ran in the start
			// handler.
			FinishSetupData();
			if (!isStartedQuest)
			{
				processes.Change(Modes.StartQuest);
			}
			else
			{
				processes.Change(Modes.Commit);
			}
		}

		private void ModeStartQuestStart()
		{
			StartQuest();
		}

		private void ModeStartQuestProcess()
		{
			// Commit waits until the whole base layout has finished loading.
			if (IsQuestLayoutLoaded())
			{
				processes.Change(Modes.Commit);
			}
		}

		/*===============================================
		 * モード   結果の確定
		 =================================================*/
		private void ModeCommitStart()
		{
			// No error callback is given, so a failed commit goes to ApiError through ProcessApi;
			// if Request sends nothing, OnCommitted runs at once.
			StartApi(EaQuestBaseLoader.ApiCommand.RESULT_COMMIT, CreateQuestPost(), OnCommitted, null);
		}

		private void ModeCommitProcess()
		{
			ProcessApi();
		}

		private void OnCommitted()
		{
			// The footer is chosen from the parsed resultPack before SetQuestParam pushes the
			// per-result values to the param page.
			QuestReloadHeader();
			UpdateFooterView(false);
			SetQuestParam(scenarioResponse);
			processes.Change(Modes.PlayResult);
		}

		/*===============================================
		 * モード   次の結果
		 =================================================*/
		private void ModePlayResultStart()
		{
			// stepObj is cleared so a mode that shows no model doesn't act on the previous one.
			stepObj = null;
			resultIndex++;
			// Null entries are skipped; results [Enemy, null, Treasure] at index 0 next play index
			// 2.
			while (resultIndex < resultPack.result.Length && resultPack.result[resultIndex] == null)
			{
				resultIndex++;		// 知らないイベント
			}
			if (resultIndex >= resultPack.result.Length)
			{
				ChangeModeNextScenario(scenarioFinishEvents.ToArray());
				return;
			}

			// resultPack.cursor follows the result being played.
			resultPack.cursor = resultIndex;
			QuestResult.Result result = resultPack.result[resultIndex];
			if (result is QuestResult.Enemy)
			{
				processes.Change(Modes.Enemy);
			}
			else if (result is QuestResult.Treasure)
			{
				processes.Change(Modes.Treasure);
			}
			else if (result is QuestResult.RaidBoss)
			{
				processes.Change(Modes.RaidGate);
			}
			else if (result is QuestResult.RaidBossItem)
			{
				processes.Change(Modes.BossItem);
			}
			else if (result is QuestResult.PartyMember)
			{
				processes.Change(Modes.PartyMember);
			}
			else
			{
				// Any other non-null result plays as an area boss that returns to PlayResult.
				isAreaBossFromFinishEvent = false;
				processes.Change(Modes.AreaBoss);
			}
		}

		/*===============================================
		 * モード   敵
		 =================================================*/
		private const int ENEMY_PHASE_WALK = 0;		// 歩いて近づく
		private const int ENEMY_PHASE_ATTACK = 1;	// 攻撃
		private const int ENEMY_PHASE_DEATH = 2;	// 倒れる
		private const int ENEMY_PHASE_END = 3;

		private void ModeEnemyStart()
		{
			// An index past monsterObjs leaves stepObj null, and the enemy plays with no model.
			stepObj = (monsterObjs != null && resultIndex < monsterObjs.Length) ? monsterObjs[resultIndex] : null;
			// The enemy starts 120 units behind OBJECT_POS and walks in.
			ShowObject(stepObj, OBJECT_POS + new Vector3(0f, 0f, WALK_SPEED * ENEMY_WALK_TIME));
			if (IsReady(playerObj))
			{
				playerObj.PlayDash(0.1f);
			}
			enemyPhase = ENEMY_PHASE_WALK;
			modeStartTime = Time.time;
		}

		private void ModeEnemyProcess()
		{
			// The time since ModeEnemyStart, not since the current phase.
			float t = Time.time - modeStartTime;
			QuestResult.Enemy enemy = (QuestResult.Enemy)resultPack.result[resultIndex];
			switch (enemyPhase)
			{
			case ENEMY_PHASE_WALK:
				{
					// マップと敵が近づいてくる
					float move = WALK_SPEED * Time.deltaTime;
					ScrollMap(move);
					if (IsReady(stepObj))
					{
						Vector3 pos = stepObj.obj.transform.position;
						// The enemy moves at map speed but stops at OBJECT_POS.z.
						pos.z = Mathf.Max(OBJECT_POS.z, pos.z - move);
						stepObj.obj.transform.position = pos;
					}
					if (t >= ENEMY_WALK_TIME)
					{
						enemyPhase = ENEMY_PHASE_ATTACK;
					}
				}
				return;
			// The attack phase lasts one frame: animation and sound, then straight to death.
			case ENEMY_PHASE_ATTACK:
				if (IsReady(playerObj))
				{
					playerObj.PlayAttack(0.1f);
				}
				CntlAudio.GetInstance().playSe(CntlAudio.SE_ID.HIT_SLASH);
				enemyPhase = ENEMY_PHASE_DEATH;
				return;
			case ENEMY_PHASE_DEATH:
				// Death waits until 1.0 s after the mode started.
				if (t < ENEMY_DEATH_TIME)
				{
					return;
				}
				if (stepObj != null)
				{
					stepObj.PlayDeath(0f);
				}
				if (uiCtrl != null)
				{
					uiCtrl.PlayPopup(enemy.addExp, enemy.addGameMoney, enemy.addPoint, enemy.pointType, OBJECT_POS + POPUP_OFFSET);
				}
				CntlAudio.GetInstance().playSe(CntlAudio.SE_ID.GET_EXP);
				enemyPhase = ENEMY_PHASE_END;
				return;
			}
			// Reached only in the end phase, because every case above returns.
			if (t < ENEMY_END_TIME)
			{
				return;
			}

			HideObject(stepObj);
			if (IsReady(playerObj))
			{
				playerObj.PlayIdling(0.1f);
			}

			// 終了イベント
			currentFinishEvents = enemy.finishEvents;
			if (enemy.finishEvents != null)
			{
				foreach (int ev in enemy.finishEvents)
				{
					if (ev == QuestResult.Result.FINISH_EVENT_ID_QUEST_CLEAR)
					{
						OnInsertQuestClear();
					}
					else if (ev == QuestResult.Result.FINISH_EVENT_ID_AREA_CLEAR)
					{
						OnInsertAreaClear();
					}
					else
					{
						insertFinishEvent(ev);
					}
				}
			}
			// With nothing queued the next result plays at once.
			if (finishEventQueue.Count > 0)
			{
				processes.Change(Modes.FinishEvent);
			}
			else
			{
				processes.Change(Modes.PlayResult);
			}
		}

		/*===============================================
		 * モード   宝箱
		 =================================================*/
		private void ModeTreasureStart()
		{
			QuestResult.Treasure treasure = (QuestResult.Treasure)resultPack.result[resultIndex];
			stepObj = treasureObj;
			ShowObject(stepObj, OBJECT_POS);
			CntlAudio.GetInstance().playSe(CntlAudio.SE_ID.BOX_ON);
			isTreasureOpened = false;
			// A return pressed during the previous result survives; other stale commands are
			// dropped.
			ClearCommandExceptReturn();

			if (treasure.isSeamless)
			{
				// 継ぎ目なしの宝箱はそのまま持ち帰る
				InformTreasure();
				return;
			}

			bool isTutorial = IsTutorialQuest();
			// treasureType 1 or lower is a normal box; 2 and above are rare.
			bool isRare = (treasure.treasureType > 1);
			LayoutUrl.PARTS_URL page;
			if (isRare)
			{
				page = isTutorial ? LayoutUrl.PARTS_URL.QUEST_RERABOX_TUTORIAL : LayoutUrl.PARTS_URL.QUEST_RERABOX;
			}
			else
			{
				page = isTutorial ? LayoutUrl.PARTS_URL.QUEST_BOX_TUTORIAL : LayoutUrl.PARTS_URL.QUEST_BOX;
			}
			// The box page gets the box count and key count through setParams.
			QuestOpenLayout(LAYOUT_QUEST_PAGE, LayoutUrl.GetUrl(page), false, false, "setParams(" + treasure.cnt + "," + treasure.keyCnt + ")");
		}

		private void ModeTreasureProcess()
		{
			// No commands are read while a request is in flight or on the frame it ends.
			if (ProcessApi())
			{
				return;
			}
			if (CheckReturnCommand())
			{
				return;
			}

			// isTreasureOpened gates try and inform before opening and next after, so a stray
			// questnext before opening is not acted on.
			if (!isTreasureOpened && isCommand(COMMAND_TREASURE_TRY))
			{
				CntlAudio.GetInstance().playSe(CntlAudio.SE_ID.BOX_KEY);
				// A non-empty treasureId picks the present-box variants.
				EaQuestBaseLoader.ApiCommand command = string.IsNullOrEmpty(treasureId) ? EaQuestBaseLoader.ApiCommand.TREASURE_TRY : EaQuestBaseLoader.ApiCommand.PRESENT_TREASURE_TRY;
				StartApi(command, CreateQuestPost(), OnTreasureTried, OnTreasureTryError);
			}
			else if (!isTreasureOpened && isCommand(COMMAND_TREASURE_INFORM))
			{
				InformTreasure();
			}
			else if (isTreasureOpened && isCommand(COMMAND_NEXT))
			{
				EndTreasure();
			}
		}

		private void OnTreasureTried()
		{
			// The box opened only when isSuccess is 1.
			bool isSuccess = (JsonAccessor.TryGetValueJ(loader.response, "isSuccess", 0) == 1);
			OpenTreasureResult(isSuccess);
		}

		private void OnTreasureTryError(int errorCode)
		{
			// Any other error code leaves the quest through ApiError.
			if (errorCode == ERROR_CODE_ITEM)
			{
				// 鍵がない
				OpenTreasureResult(false);
			}
			else
			{
				processes.Change(Modes.ApiError);
			}
		}

		private void OpenTreasureResult(bool isSuccess)
		{
			// Set before the page opens so questnext is accepted from now on.
			isTreasureOpened = true;
			bool isTutorial = IsTutorialQuest();
			LayoutUrl.PARTS_URL page;
			if (isSuccess)
			{
				page = isTutorial ? LayoutUrl.PARTS_URL.QUEST_BOXRESULTOK_TUTORIAL : LayoutUrl.PARTS_URL.QUEST_BOXRESULTOK;
			}
			else
			{
				page = isTutorial ? LayoutUrl.PARTS_URL.QUEST_BOXRESULTNG_TUTORIAL : LayoutUrl.PARTS_URL.QUEST_BOXRESULTNG;
				CntlAudio.GetInstance().playSe(CntlAudio.SE_ID.BOX_CRASH);
			}
			QuestOpenLayout(LAYOUT_QUEST_PAGE, LayoutUrl.GetUrl(page), false, false, null);
		}

		private void InformTreasure()
		{
			// No error callback, so a failed inform goes to ApiError; a successful one ends the
			// box.
			EaQuestBaseLoader.ApiCommand command = string.IsNullOrEmpty(treasureId) ? EaQuestBaseLoader.ApiCommand.TREASURE_INFORM : EaQuestBaseLoader.ApiCommand.PRESENT_TREASURE_RECEIVE;
			StartApi(command, CreateQuestPost(), EndTreasure, null);
		}

		private void EndTreasure()
		{
			// プレゼントの宝箱は一度だけ（次からは普通に進む）
			treasureId = string.Empty;
			HideObject(stepObj);
			// The base layout is reopened only while a page covers it; a seamless box opens no
			// page of its own.
			if (isOpenedPage)
			{
				OpenBaseLayout();
			}
			processes.Change(Modes.PlayResult);
		}

		/*===============================================
		 * モード   レイドボス出現
		 =================================================*/
		private void ModeRaidGateStart()
		{
			// raidGateObj may be null, and ShowObject then does nothing.
			stepObj = raidGateObj;
			ShowObject(stepObj, OBJECT_POS);
			CntlAudio.GetInstance().playSe(CntlAudio.SE_ID.RAIDGATE_ON);
			OnOpenLayoutRaidGate((QuestResult.RaidBoss)resultPack.result[resultIndex]);
			modeStartTime = Time.time;
		}

		private void ModeRaidGateProcess()
		{
			if (!IsQuestLayoutLoaded())
			{
				modeStartTime = Time.time;		// 読み込み中は数えない
				return;
			}
			// If the layout finishes loading 0.5 s after the start, the gate ends at about 2.5 s.
			if (Time.time - modeStartTime >= RAID_GATE_TIME)
			{
				OnEndRaidGateAnimation((QuestResult.RaidBoss)resultPack.result[resultIndex]);
			}
		}

		private void ModeRaidBossStart()
		{
			ClearCommandExceptReturn();
			// The raid list opens only when PART_MAIN isn't visible.
			if (!lm.Visibility(LayoutManager.PART_MAIN))
			{
				QuestOpenLayout(LAYOUT_QUEST_PAGE, LayoutUrl.GetUrl(LayoutUrl.PARTS_URL.QUEST_RAID_LIST), false, false, null);
			}
		}

		private void ModeRaidBossProcess()
		{
			if (CheckReturnCommand())
			{
				return;
			}
			QuestResult.RaidBoss raidBoss = (QuestResult.RaidBoss)resultPack.result[resultIndex];
			// Copied to a local before the exit lambda captures it.
			string serialId = loader.commitUserInfo.serialId;
			if (isCommand(COMMAND_RAID))
			{
				CntlAudio.GetInstance().playSe(CntlAudio.SE_ID.RAIDGATE_OFF);
				ExitQuest(() => lm.ChangeSceneRaidBossBattle(serialId));
			}
			else if (isCommand(COMMAND_NEXT))
			{
				HideObject(stepObj);
				// When enableNextQuest is false the quest can't continue and the scene changes to
				// the raid boss top.
				if (raidBoss.enableNextQuest)
				{
					OpenBaseLayout();
					processes.Change(Modes.PlayResult);
				}
				else
				{
					// ボスを倒すまで先に進めない
					ExitQuest(() => lm.ChangeSceneRaidBossTop(serialId));
				}
			}
		}

		/*===============================================
		 * モード   魔法ポット
		 =================================================*/
		private void ModeBossItemStart()
		{
			QuestResult.RaidBossItem item = (QuestResult.RaidBossItem)resultPack.result[resultIndex];
			stepObj = magicPotObj;
			ShowObject(stepObj, OBJECT_POS);
			ClearCommandExceptReturn();

			// An ether pot first updates the param page with the pot ether script.
			if (item.bossItemType == QuestResult.RaidBossItem.ITEM_ETHER)
			{
				lm.CallWebPartsJavaScript(LayoutManager.PART_PARAM, resultPack.GetPotEtherJS());
			}

			string url = string.Empty;
			string js = string.Empty;
			// An empty url means no page: isWaitingEventPage stays false and the pot ends by
			// timer.
			item.GetUrlWithJavaScript(ref url, ref js);
			isWaitingEventPage = !string.IsNullOrEmpty(url);
			if (isWaitingEventPage)
			{
				QuestOpenLayout(LAYOUT_QUEST_PAGE, url, false, false, js);
			}
			modeStartTime = Time.time;
		}

		private void ModeBossItemProcess()
		{
			if (CheckReturnCommand())
			{
				return;
			}
			// With a page the mode waits for questnext; without one it ends after BOSS_ITEM_TIME,
			// 1 s.
			if (isWaitingEventPage)
			{
				if (!isCommand(COMMAND_NEXT))
				{
					return;
				}
				OpenBaseLayout();
			}
			else if (Time.time - modeStartTime < BOSS_ITEM_TIME)
			{
				return;
			}
			HideObject(stepObj);
			processes.Change(Modes.PlayResult);
		}

		/*===============================================
		 * モード   パーティメンバー
		 =================================================*/
		private void ModePartyMemberStart()
		{
			ClearCommandExceptReturn();
			string js = null;
			// Without party member info the page opens with no setParams call.
			if (resultPack.partyMemberInfo != null)
			{
				js = "setParams(" + Json.Serialize(resultPack.partyMemberInfo) + ")";
			}
			QuestOpenLayout(LAYOUT_QUEST_PAGE, LayoutUrl.GetUrl(LayoutUrl.PARTS_URL.QUEST_PARTY_MEMBER_TOP), false, false, js);
		}

		private void ModePartyMemberProcess()
		{
			if (CheckReturnCommand())
			{
				return;
			}
			if (isCommand(COMMAND_NEXT))
			{
				OpenBaseLayout();
				processes.Change(Modes.PlayResult);
			}
		}

		/*===============================================
		 * モード   エリアボス
		 =================================================*/
		private void ModeAreaBossStart()
		{
			ClearCommandExceptReturn();
			// Without both models the battle is skipped and the flow continues as if it had ended.
			if (!IsReady(areaBossObj) || !IsReady(playerObj))
			{
				// モデルがないので戦えない
				AppDebug.Log.Warning("[SceneBaseQuest] no area boss model");
				EndAreaBoss();
				return;
			}
			lm.ClosePartsAll("[SceneBaseQuest] AreaBoss");
			Transform bossParent = null;
			// The boss is parented to the map nearest the player, the one with the smallest |z|.
			MapObject map = GameVariables.mapQuest[GetNearestMapIdx()];
			if (map != null)
			{
				bossParent = map.transform;
			}
			bossBattle = new QuestBossBattleManager();
			// The manager gets this scene, the boss model, the parent and the effect asset.
			bossBattle.Start(this, areaBossObj, bossParent, GameVariables.effectAsset);
		}

		private void ModeAreaBossProcess()
		{
			if (bossBattle == null)
			{
				return;
			}
			// RESULT_CONTINUE keeps the battle running; RESULT_QUIT exits; any other result goes
			// on.
			int result = bossBattle.Process();
			if (result == QuestBossBattleManager.RESULT_CONTINUE)
			{
				return;
			}
			// The camera and player are put back to their walk positions before leaving the
			// battle.
			bossBattle = null;
			HideObject(areaBossObj);
			SetupCamera();
			if (IsReady(playerObj))
			{
				playerObj.transform.position = PLAYER_POS;
				playerObj.transform.rotation = Quaternion.identity;
				playerObj.PlayIdling(0f);
			}
			// On quit the base layout isn't reopened, because the scene is changing.
			if (result == QuestBossBattleManager.RESULT_QUIT)
			{
				ExitQuest(lm.ChangeSceneMypage);
				return;
			}
			OpenBaseLayout();
			EndAreaBoss();
		}

		private void EndAreaBoss()
		{
			// Set by StartNextFinishEvent and cleared by ModePlayResultStart.
			if (isAreaBossFromFinishEvent)
			{
				processes.Change(Modes.FinishEvent);
			}
			else
			{
				processes.Change(Modes.PlayResult);
			}
		}

		/*===============================================
		 * モード   終了イベント
		 =================================================*/
		private void ModeFinishEventStart()
		{
			ClearCommandExceptReturn();
			StartNextFinishEvent();
		}

		private void ModeFinishEventProcess()
		{
			if (CheckReturnCommand())
			{
				return;
			}
			// Only questnext while a page is waiting moves to the next event.
			if (isWaitingEventPage && isCommand(COMMAND_NEXT))
			{
				StartNextFinishEvent();
			}
		}

		/// <summary>
		/// 積まれた終了イベントを順に表示する。ページを開いたら COMMAND_NEXT を待つ
		/// </summary>
		private void StartNextFinishEvent()
		{
			// Events that open no page are handled in the same call; queue [TOWER_FLOOR_CLEAR,
			// LEVEL_UP] plays the floor insertion, opens nothing, then opens the level-up page and
			// waits.
			isWaitingEventPage = false;
			while (finishEventQueue.Count > 0)
			{
				int currentEvent = finishEventQueue[0];
				finishEventQueue.RemoveAt(0);

				// The 3D effect plays before the event's page opens.
				Production3dOfFinishEvent(currentFinishEvents, currentEvent);

				// Taken before the switch so any page opened by the case, including by an
				// override, is detected.
				int count = openLayoutCount;
				bool isTutorial = IsTutorialQuest();
				switch (currentEvent)
				{
				case QuestResult.Result.FINISH_EVENT_ID_LEVEL_UP:
					QuestOpenLayout(LAYOUT_QUEST_PAGE, LayoutUrl.GetUrl(isTutorial ? LayoutUrl.PARTS_URL.QUEST_LEVELUP_TUTORIAL : LayoutUrl.PARTS_URL.QUEST_LEVELUP), false, false, null);
					break;
				case QuestResult.Result.FINISH_EVENT_ID_LEVEL_UP_MAX:
					QuestOpenLayout(LAYOUT_QUEST_PAGE, LayoutUrl.GetUrl(LayoutUrl.PARTS_URL.QUEST_LEVELUP_MAX), false, false, null);
					break;
				case QuestResult.Result.FINISH_EVENT_ID_QUEST_CLEAR:
					OnOpenLayoutQuestClear();
					break;
				case QuestResult.Result.FINISH_EVENT_ID_AREA_CLEAR:
				case (int)Constants.QUEST_AREA_EVENT.TOWER_FINISH:
					OnOpenLayoutAreaClear();
					break;
				// The rest of the queue is kept: HpShortage returns to FinishEvent, and so does
				// AreaBoss through isAreaBossFromFinishEvent.
				case QuestResult.Result.FINISH_EVENT_ID_HP_SHORTAGE:
					processes.Change(Modes.HpShortage);
					return;
				case QuestResult.Result.FINISH_EVENT_ID_AREA_BOSS:
					isAreaBossFromFinishEvent = true;
					processes.Change(Modes.AreaBoss);
					return;
				}
				// A page was opened, so wait for questnext before the next event.
				if (openLayoutCount != count)
				{
					isWaitingEventPage = true;
					return;
				}
			}

			// Once the queue is empty, the base layout comes back if a page covers it, and the
			// next result plays.
			if (isOpenedPage)
			{
				OpenBaseLayout();
			}
			processes.Change(Modes.PlayResult);
		}

		/*===============================================
		 * モード   体力不足
		 =================================================*/
		private void ModeHpShortageStart()
		{
			ClearCommandExceptReturn();
			// From here, questnext returns to FinishEvent to show any remaining events.
			LayoutUrl.PARTS_URL page = IsTutorialQuest() ? LayoutUrl.PARTS_URL.QUEST_HP_LOW_TUTORIAL : LayoutUrl.PARTS_URL.QUEST_HP_LOW;
			QuestOpenLayout(LAYOUT_QUEST_PAGE, LayoutUrl.GetUrl(page), false, false, null);
		}

		private void ModeHpShortageProcess()
		{
			// No commands are read while a potion request runs.
			if (ProcessApi())
			{
				return;
			}
			if (CheckReturnCommand())
			{
				return;
			}
			if (isCommand(COMMAND_POTION_USE))
			{
				// GetPotionId reads QuestOption before it is cleared.
				Hashtable post = CreateQuestPost();
				post.Add("potionId", GetPotionId());
				// Cleared so a later potion use doesn't reuse this choice.
				lm.QuestOption = null;
				StartApi(EaQuestBaseLoader.ApiCommand.POTION_USE, post, OnPotionUsed, null);
			}
			else if (isCommand(COMMAND_NEXT))
			{
				processes.Change(Modes.FinishEvent);
			}
		}

		private void OnPotionUsed()
		{
			LayoutUrl.PARTS_URL page = IsTutorialQuest() ? LayoutUrl.PARTS_URL.QUEST_HP_RECOVERY_TUTORIAL : LayoutUrl.PARTS_URL.QUEST_HP_RECOVERY;
			// The header is reloaded after the recovery page opens.
			QuestOpenLayout(LAYOUT_QUEST_PAGE, LayoutUrl.GetUrl(page), false, false, null);
			QuestReloadHeader();
		}

		/// <summary>
		/// ページが選んだ回復薬、なければ使える最初の回復薬
		/// </summary>
		private int GetPotionId()
		{
			int potionId;
			// For example, option "12" gives 12, while null or non-numeric text falls back to the
			// enemy's potions.
			if (int.TryParse(lm.QuestOption, out potionId))
			{
				return potionId;
			}
			// Only an enemy result carries potions; any other result gives null here.
			QuestResult.Enemy enemy = resultPack.result[resultIndex] as QuestResult.Enemy;
			if (enemy != null && enemy.potions != null)
			{
				foreach (QuestResult.Potion potion in enemy.potions)
				{
					if (potion.availableCnt > 0)
					{
						return potion.id;
					}
				}
			}
			// 0 is posted when no potion is chosen or available.
			return 0;
		}

		/*===============================================
		 * モード   進むを待つ
		 =================================================*/
		private void ModeWaitCommandStart()
		{
			// A stale return still exits through CheckReturnCommand below.
			ClearCommandExceptReturn();
			if (uiCtrl != null)
			{
				uiCtrl.SetVisibleTouchIcon(true);
			}
		}

		private void ModeWaitCommandProcess()
		{
			if (CheckReturnCommand())
			{
				return;
			}
			// A mouse-button release anywhere also counts as execute; the page command is tested
			// first so it is consumed.
			if (isCommand(COMMAND_EXECUTE) || Input.GetMouseButtonUp(0))
			{
				requestScenario(true);
				processes.Change(Modes.LoadScenario);
			}
			else if (isCommand(COMMAND_RELOAD))
			{
				// questreload asks for the status only, with no new scenario.
				requestScenario(false);
				processes.Change(Modes.LoadScenario);
			}
		}

		private void ModeWaitCommandEnd()
		{
			if (uiCtrl != null)
			{
				uiCtrl.SetVisibleTouchIcon(false);
			}
		}

		/*===============================================
		 * モード   シナリオ取得
		 =================================================*/
		private void ModeLoadScenarioStart()
		{
			// The indicator is opened only when it isn't already shown.
			if (!lm.IsIndicatorVisibility())
			{
				lm.OpenIndicator();
			}
		}

		private void ModeLoadScenarioProcess()
		{
			int result = loadScenario(isRequestExecute);
			if (result == 0)
			{
				return;
			}
			if (result == -1)
			{
				// 通信エラーで終えたか、要求がない（状態が取れないクエスト）
				lm.CloseIndicator("[SceneBaseQuest] LoadScenario");
				// A request that was sent but got no response exits; a quest that sent nothing
				// just waits again.
				if (isScenarioSent)
				{
					ExitQuest(lm.ChangeSceneMypage);
				}
				else
				{
					processes.Change(Modes.WaitCommand);
				}
				return;
			}
			// An error response goes to ApiError with the indicator closed.
			if (!loader.IsSuccess())
			{
				lm.CloseIndicator("[SceneBaseQuest] LoadScenario");
				processes.Change(Modes.ApiError);
				return;
			}

			// An execute loads models with the indicator still open; LoadData closes it when done.
			if (isRequestExecute)
			{
				requestData();
				processes.Change(Modes.LoadData);
			}
			else
			{
				// A status reply only refreshes the params and footer.
				lm.CloseIndicator("[SceneBaseQuest] LoadScenario");
				SetQuestParam(loader.response);
				UpdateFooterView(false);
				processes.Change(Modes.WaitCommand);
			}
		}

		private void ModeLoadDataProcess()
		{
			// Setup starts only after every counted asset reports done.
			if (loadData())
			{
				lm.CloseIndicator("[SceneBaseQuest] LoadData");
				processes.Change(Modes.SetupData);
			}
		}

		/*===============================================
		 * モード   API通信エラー
		 =================================================*/
		private void ModeApiErrorStart()
		{
			// With no response no alert is opened, so ApiErrorProcess exits once no alert is
			// visible.
			IDictionary data = loader.response;
			if (data == null)
			{
				// 通信エラーで終えた
				return;
			}
			// A response with an errorCode gets the data-error alert; one without gets the
			// unlawful-access page.
			if (data.Contains("errorCode"))
			{
				lm.OpenDataErrorAlert(JsonAccessor.TryGetValueJ(data, "errorCode", 0));
			}
			else
			{
				lm.OpenAlert(LayoutUrl.GetUrl(LayoutUrl.PARTS_URL.CONNECT_UNLAWFULACCESS));
			}
		}

		private void ModeApiErrorProcess()
		{
			if (lm.IsAlertVisibility())
			{
				return;
			}
			// Missing items send the player to the item page instead of the my page.
			if (loader.GetErrorCode() == ERROR_CODE_ITEM)
			{
				ExitQuest(() => {
					lm.mainPageUrlID = LayoutUrl.PARTS_URL.ITEM;
					SceneManager.Change("SceneWebMain");
				});
			}
			else
			{
				ExitQuest(lm.ChangeSceneMypage);
			}
		}

		/*===============================================
		 * モード   終了
		 =================================================*/
		private void ExitQuest(Action changeScene)
		{
			// The scene change runs from ModeExitStart, after commands are cleared and the
			// indicator closed.
			exitAction = changeScene;
			processes.Change(Modes.Exit);
		}

		private void ModeExitStart()
		{
			lm.ClearCommand();
			lm.CloseIndicator("[SceneBaseQuest] Exit");
			if (exitAction != null)
			{
				// Cleared after running, so the change happens only once.
				exitAction();
				exitAction = null;
			}
		}

		/*===============================================
		 * 便利メソッド
		 =================================================*/
		private bool IsTutorialQuest()
		{
			return GetApiLoaderType() == EaQuestBaseLoader.ApiType.TUTORIAL;
		}

		/// <summary>
		/// 前に届いたコマンドを捨てる（演出中に押された帰還は残す）
		/// </summary>
		private void ClearCommandExceptReturn()
		{
			// For example, questtreasuretry is dropped, but questreturn stays for
			// CheckReturnCommand.
			if (String.Compare(lm.QuestCommand, COMMAND_RETURN) != 0)
			{
				lm.QuestCommand = null;
			}
		}

		/// <summary>
		/// 帰還コマンドなら終了へ
		/// </summary>
		private bool CheckReturnCommand()
		{
			// This consumes questreturn and leaves for the my page; callers return at once when it
			// is true.
			if (isCommand(COMMAND_RETURN))
			{
				ExitQuest(lm.ChangeSceneMypage);
				return true;
			}
			return false;
		}

		private void OpenBaseLayout()
		{
			// A null url with allload true opens the base layout and waits for all parts.
			QuestOpenLayout(GetBaseQuestLayout(), null, true, false);
			// Reset after the call, because QuestOpenLayout has just set it to true.
			isOpenedPage = false;
			// Cleared so UpdateFooterView reopens the footer over the new base layout.
			footerUrl = null;
			UpdateFooterView(false);
		}

		private bool IsQuestLayoutLoaded()
		{
			// Pages wait only for PART_MAIN; the base layout waits for all parts.
			return isLayoutLoadAll ? lm.IsLoadFinishedAll() : lm.IsLoadFinish(LayoutManager.PART_MAIN);
		}

		private Hashtable CreateQuestPost()
		{
			// Unlike requestScenario, no questLevel is posted, and questId falls back to the
			// scenario's own.
			Hashtable post = new Hashtable();
			if (!string.IsNullOrEmpty(questId))
			{
				post.Add("questId", questId);
			}
			else if (resultPack != null && !string.IsNullOrEmpty(resultPack.questId))
			{
				post.Add("questId", resultPack.questId);
			}
			if (!string.IsNullOrEmpty(treasureId))
			{
				post.Add("treasureId", treasureId);
			}
			return post;
		}

		/// <summary>
		/// 要求を始める。このクエストに要求がない時はそのまま成功とする
		/// </summary>
		private void StartApi(EaQuestBaseLoader.ApiCommand command, Hashtable post, Action onSuccess, Action<int> onError)
		{
			// If Request sends nothing, the callbacks are cleared and onSuccess runs at once;
			// onError never runs in that case.
			apiSuccess = onSuccess;
			apiError = onError;
			if (!loader.Request(command, post))
			{
				apiSuccess = null;
				apiError = null;
				if (onSuccess != null)
				{
					onSuccess();
				}
				return;
			}
			// The indicator opens only for a request that was really sent; ProcessApi closes it.
			lm.OpenIndicator();
		}

		/// <summary>
		/// 要求の処理。要求中（と終わったフレーム）は true
		/// </summary>
		private bool ProcessApi()
		{
			// false: nothing pending; true: in flight, or finished on this frame.
			if (!loader.IsRequesting())
			{
				return false;
			}
			// Still waiting for the response.
			if (!loader.Process())
			{
				return true;
			}
			lm.CloseIndicator("[SceneBaseQuest] Api");

			// Copied and cleared before either runs, so a callback that calls StartApi keeps its
			// new callbacks.
			Action onSuccess = apiSuccess;
			Action<int> onError = apiError;
			apiSuccess = null;
			apiError = null;
			if (loader.IsSuccess())
			{
				if (onSuccess != null)
				{
					onSuccess();
				}
			}
			else if (loader.response != null && onError != null)
			{
				// onError runs only when a response arrived; a request with no response goes to
				// ApiError.
				onError(loader.GetErrorCode());
			}
			else
			{
				processes.Change(Modes.ApiError);
			}
			return true;
		}

		private void PlayInsertion(GuiSpriteID spriteId)
		{
			if (uiCtrl != null)
			{
				uiCtrl.PlayInsertion(spriteId);
			}
		}

		private void SetupCamera()
		{
			// Without a main camera nothing moves.
			Camera cam = Camera.main;
			if (cam == null)
			{
				return;
			}
			cam.transform.position = CAMERA_POS;
			cam.transform.LookAt(CAMERA_LOOK_AT);
		}

		/// <summary>
		/// マップを手前に流す。後ろに出たマップは一番奥へ回す
		/// </summary>
		private void ScrollMap(float distance)
		{
			// For maps at 0, 500, 1000 (mostFar 2), scrolling 500 puts map 0 at −500; it moves to
			// 500 + 500 = 1000 and becomes the furthest.
			int num = GameVariables.mapQuest.Length;
			for (int i = 0; i < num; i++)
			{
				mapPosZ[i] -= distance;
			}
			for (int i = 0; i < num; i++)
			{
				if (mapPosZ[i] <= -MAP_LENGTH)
				{
					// Uses the furthest map's position from this same pass, so maps stay
					// MAP_LENGTH apart.
					mapPosZ[i] = mapPosZ[mostFarMapIdx] + MAP_LENGTH;
					mostFarMapIdx = i;
				}
			}
			for (int i = 0; i < num; i++)
			{
				MapObject map = GameVariables.mapQuest[i];
				if (map != null && map.obj != null)
				{
					map.obj.transform.position = new Vector3(0f, 0f, mapPosZ[i]);
				}
			}
		}

		/// <summary>
		/// プレイヤーのいるマップ
		/// </summary>
		private int GetNearestMapIdx()
		{
			// For z values −100, 400, 900 this gives index 0; ties keep the lower index.
			int nearest = 0;
			for (int i = 1; i < mapPosZ.Length; i++)
			{
				if (Mathf.Abs(mapPosZ[i]) < Mathf.Abs(mapPosZ[nearest]))
				{
					nearest = i;
				}
			}
			return nearest;
		}

		private IEnumerable<MonsterObject> GetStepObjects()
		{
			// Null entries are yielded too, and every caller checks for null.
			if (monsterObjs != null)
			{
				foreach (MonsterObject obj in monsterObjs)
				{
					yield return obj;
				}
			}
			// The four single models follow the enemies, whether or not they are null.
			yield return treasureObj;
			yield return magicPotObj;
			yield return raidGateObj;
			yield return areaBossObj;
		}

		private void ClearStepObjects()
		{
			// Every slot is freed through a ref, then the array itself is dropped.
			if (monsterObjs != null)
			{
				for (int i = 0; i < monsterObjs.Length; i++)
				{
					ModelObject.safeClear(ref monsterObjs[i]);
				}
				monsterObjs = null;
			}
			ModelObject.safeClear(ref treasureObj);
			ModelObject.safeClear(ref magicPotObj);
			ModelObject.safeClear(ref raidGateObj);
			ModelObject.safeClear(ref areaBossObj);
			stepObj = null;
		}

		private static MonsterObject LoadMonster(MonsterInfo info)
		{
			// A null info gives a null model, which the load counts and ShowObject skip.
			return (info != null) ? info.Load() : null;
		}

		private static bool IsReady(ModelObject model)
		{
			// Ready means the model wrapper exists and its scene object has been created.
			return model != null && model.obj != null;
		}

		private static void ShowObject(MonsterObject model, Vector3 pos)
		{
			// A model that isn't ready is skipped without error.
			if (!IsReady(model))
			{
				return;
			}
			// The object is activated before it is placed, turned and started on idling.
			model.obj.SetActive(true);
			model.obj.transform.position = pos;
			model.obj.transform.rotation = Quaternion.Euler(0f, 180f, 0f);		// プレイヤーの方を向く
			model.SetVisible(true);
			model.PlayIdling(0f);
		}

		private static void HideObject(MonsterObject model)
		{
			if (!IsReady(model))
			{
				return;
			}
			// The model is made invisible and then deactivated; ShowObject reverses both.
			model.SetVisible(false);
			model.obj.SetActive(false);
		}
	}
}
