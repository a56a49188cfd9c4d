using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Gui;
using Torteza.Scene;

namespace Torteza.ea
{
	/// <summary>
	/// Daily match, team against team. SceneInitMatchBattle sends MATCH_PREPARE and gives the reply
	/// to StartSetupObject, which builds both teams (members, bosses, stages) and loads the UI atlases
	/// and the effects. The scene then shows them, asks for the battle history every few seconds and
	/// plays it through the team managers (the Match*Action* classes), sends the player's attacks and
	/// skills, and follows the buttons of EaMatchBattleMainUI.
	/// </summary>
	public class SceneMatchMainBattle : SceneBaseBattle
	{
		/// <summary>
		/// Where EaMatchBattleMainUI leaves the battle for.
		/// </summary>
		public enum ExitType
		{
			Home,
			About,
			GateList,
		}

		private enum Modes
		{
			Init,
			Versus,
			Battle,
			History,
			Attack,
			AttackPlay,
			SkillConfirm,
			Skill,
			Reload,
			Error,
			Exit,
		}

		/// <summary>
		/// 履歴を取得する間隔（秒）
		/// </summary>
		private const double HISTORY_INTERVAL_SECONDS = 3.0;

		/// <summary>
		/// 開始時にプレイヤー名を表示しておく時間（秒）
		/// </summary>
		private const float NAME_VIEW_SECONDS = 3.0f;

		/// <summary>
		/// The team keys of the prepare reply, by team number.
		/// </summary>
		private static readonly string[] TEAM_KEYS = { "myTeam", "otherTeam" };

		private ProcessStateTransition<Modes> processes;
		private LayoutManager lm;
		private EaMatchBattleData battleData;
		private EaMatchBattleRequest request;
		private TaskManager taskManager;
		private EaMatchBattleTeamManager[] teamManagers;
		private EaMatchBattleMainUI mainUi;
		private EaMatchBattleCamera battleCamera;
		private Animation versusAnimation;

		/// <summary>
		/// History actions waiting to be played, one list a team. A team plays one action at a
		/// time; the two teams play side by side.
		/// </summary>
		private List<EaMatchBattleHistoryData.BaseAction>[] replayQueues;
		private bool[] isReplaying;

		/// <summary>
		/// Set when new member statuses came for a team; they are shown once its actions have
		/// ended, so no member is hidden or shown in the middle of a cut-in.
		/// </summary>
		private bool[] isStatusChanged;

		/// <summary>
		/// The history ids of the player's own attacks and skills, played when they were sent and
		/// skipped when the history brings them again.
		/// </summary>
		private HashSet<long> ownHistoryIds = new HashSet<long>();

		private DateTime nextHistoryTime;
		private float nameViewTime;
		private bool isVisibleBattleSkip;

		/// <summary>
		/// Asked for by the buttons, taken by the Battle mode.
		/// </summary>
		private int requestedAttackNumber;
		private bool isRequestedSkill;
		private bool isRequestedReload;
		private bool isRequestedSkip;

		/// <summary>
		/// In Reload: false while the current state is asked for, true while the history is.
		/// </summary>
		private bool isReloadHistory;

		private int errorCode;

		// ----------------------------------------
		// SceneBaseBattle (called by SceneInitBaseBattle)
		// ----------------------------------------

		/// <summary>
		/// Takes the MATCH_PREPARE reply: the common data, both teams (battleInfo, bossInfo,
		/// members, memberStatus, monsters) and the history from before the battle, and starts
		/// loading the models, the UI atlases and the effects.
		/// </summary>
		public override void StartSetupObject(IDictionary data)
		{
			battleData = EaMatchBattleData.GetInstance();
			battleData.SetUsed(true);

			// The skill icons are read first: the battle data of the teams keeps only the skills
			// that have one.
			battleData.LoadSkillIconNumberData();

			IDictionary commonInfo = data["commonInfo"] as IDictionary;
			if (commonInfo != null)
			{
				battleData.ParseCommonData(commonInfo);
			}

			// The first battle of a match is the one whose members are not built yet; it opens
			// with the versus cut-in.
			bool isFirstBattle = (battleData.GetMyTeamData().GetMemberMax() == 0);
			battleData.SetFirstBattleFlag(isFirstBattle);
			battleData.LoadAtlasUI(isFirstBattle);
			battleData.LoadEffect();

			if (data.Contains("battleHistorys"))
			{
				battleData.SetFirstHistoryData(data);
			}

			taskManager = new TaskManager();
			request = new EaMatchBattleRequest();
			request.Initialize();

			teamManagers = new EaMatchBattleTeamManager[EaMatchBattleData.TEAM_MAX];
			for (int i = 0; i < teamManagers.Length; i++)
			{
				teamManagers[i] = new EaMatchBattleTeamManager(taskManager);
				teamManagers[i].Initialize(i, data[TEAM_KEYS[i]] as IDictionary);
			}
		}

		public override bool IsCreateDone()
		{
			bool isDone = battleData.IsLoadAtlasUIDone() && battleData.IsLoadEffectDone();
			for (int i = 0; i < teamManagers.Length; i++)
			{
				// Every team is asked each time, as asking moves its model builds on.
				if (!teamManagers[i].IsLoadDone())
				{
					isDone = false;
				}
			}
			return isDone;
		}

		/// <summary>
		/// The models of both teams, the UI atlases and the effect bundle.
		/// </summary>
		public override int getLoadDataMaxCount()
		{
			int count = battleData.getLoadAtlasMax() + 1;
			for (int i = 0; i < teamManagers.Length; i++)
			{
				count += teamManagers[i].getLoadMaxCount();
			}
			return count;
		}

		public override int getLoadDataCurrentCount()
		{
			int count = battleData.getLoadAtlasCurrent() + battleData.getLoadEffectCount();
			for (int i = 0; i < teamManagers.Length; i++)
			{
				count += teamManagers[i].getLoadCurrentCount();
			}
			return count;
		}

		// ----------------------------------------
		// override
		// ----------------------------------------

		private void Init()
		{
			lm = LayoutManager.GetInstance();
			battleData = EaMatchBattleData.GetInstance();

			replayQueues = new List<EaMatchBattleHistoryData.BaseAction>[EaMatchBattleData.TEAM_MAX];
			isReplaying = new bool[EaMatchBattleData.TEAM_MAX];
			isStatusChanged = new bool[EaMatchBattleData.TEAM_MAX];
			for (int i = 0; i < replayQueues.Length; i++)
			{
				replayQueues[i] = new List<EaMatchBattleHistoryData.BaseAction>();
			}
			ownHistoryIds.Clear();
			isVisibleBattleSkip = false;
			requestedAttackNumber = EaMatchBattleData.ATTAK_NUMBER_NONE;
			isRequestedSkill = false;
			isRequestedReload = false;
			isRequestedSkip = false;
			errorCode = EaMatchBattleRequest.ERROR_CODE_NONE;

			processes = new ProcessStateTransition<Modes>();
			processes.Add(Modes.Init,			ModeInit);
			processes.Add(Modes.Versus,			ModeVersusStart,		ModeVersusProcess);
			processes.Add(Modes.Battle,			ModeBattleStart,		ModeBattleProcess);
			processes.Add(Modes.History,		ModeHistoryStart,		ModeHistoryProcess);
			processes.Add(Modes.Attack,			ModeAttackStart,		ModeAttackProcess);
			processes.Add(Modes.AttackPlay,		ModeAttackPlayProcess);
			processes.Add(Modes.SkillConfirm,	ModeSkillConfirmStart,	ModeSkillConfirmProcess);
			processes.Add(Modes.Skill,			ModeSkillStart,			ModeSkillProcess);
			processes.Add(Modes.Reload,			ModeReloadStart,		ModeReloadProcess);
			processes.Add(Modes.Error,			ModeErrorStart,			ModeErrorProcess);
			processes.Add(Modes.Exit,			ModeExit);
			processes.Change(Modes.Init);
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

		/// <summary>
		/// Hides the teams and lets the match data go: the UI, the effects and the bosses are
		/// freed, the members are kept for the next battle of the match (all of it goes once the
		/// data is left unused for its time limit).
		/// </summary>
		public override void OnEnd()
		{
			if (teamManagers != null)
			{
				for (int i = 0; i < teamManagers.Length; i++)
				{
					teamManagers[i].StopBossAutoMotion();
					teamManagers[i].Destory();
				}
			}
			if (taskManager != null)
			{
				taskManager.Clear();
			}
			battleData.SetUsed(false);
			battleData.Destroy();

			// The next battle gets a new scene object from SceneBaseBattle.GetInstance.
			RemoveInstance();
		}

		public override void OnProcess()
		{
			processes.Process();
			if (taskManager != null)
			{
				taskManager.Update();
			}
		}

		public override void OnDraw()
		{
		}

		// ----------------------------------------
		// 初期化
		// ----------------------------------------

		private void ModeInit()
		{
			lm.CloseLayout(null, "SceneMatchMainBattle.ModeInit", false);
			lm.SetBgGUITextureActive(false);

			// The main UI holds the team UIs and the battle cameras; the skill cut-in is a UI of
			// its own.
			battleData.CreateMainUI();
			mainUi = EaMatchBattleMainUI.GetInstance();
			GameObject skillUiObj = battleData.CreateSkillUI();
			if (mainUi.skillUiScript == null)
			{
				mainUi.skillUiScript = skillUiObj.GetComponentInChildren<EaMatchBattleSkillUI>();
			}
			battleCamera = EaMatchBattleCamera.GetInstance();

			for (int i = 0; i < teamManagers.Length; i++)
			{
				teamManagers[i].Create(TEAM_KEYS[i], battleCamera.GetTeamCamera(i));
			}
			battleCamera.myTeamManager = teamManagers[EaMatchBattleData.TEAM_MY_NUMBER];
			battleCamera.otherTeamManager = teamManagers[EaMatchBattleData.TEAM_OTHER_NUMBER];
			battleCamera.SetCenterLineSprite(mainUi.centerLineSprite);

			SetUiCallbacks();

			mainUi.SyncBattleData();
			for (int i = 0; i < teamManagers.Length; i++)
			{
				teamManagers[i].SetupModels();
			}

			// The history from before the battle is in the prepared state already: only its talk
			// is shown, and the history is asked for from its last entry on.
			EaMatchHistoryDataPack firstPack = battleData.GetFirstHistoryPack();
			if (firstPack != null)
			{
				mainUi.AddTalkByHistory(firstPack.GetTalkData());
				long lastHistoryId = 0;
				foreach (EaMatchBattleHistoryData.BaseAction action in firstPack.GetBattleData().GetData())
				{
					lastHistoryId = Math.Max(lastHistoryId, action.historyId);
				}
				battleData.LastHistoryId = lastHistoryId;
				battleData.ClearFirstHistoryPack();
			}

			// The avatars are built; the next prepare of this match leaves them out.
			battleData.isUpdateAvatar = false;

			Loading.end();

			if (battleData.IsFirstBattle())
			{
				processes.Change(Modes.Versus);
			}
			else
			{
				StartBattle();
			}
		}

		private void SetUiCallbacks()
		{
			mainUi.callbackAttackNormal = () => { requestedAttackNumber = EaMatchBattleData.ATTAK_NUMBER_NORMAL; };
			mainUi.callbackAttackBest = () => { requestedAttackNumber = EaMatchBattleData.ATTAK_NUMBER_BEST; };
			mainUi.callbackUseSkill = () => { isRequestedSkill = true; };
			mainUi.callbackReload = () => { isRequestedReload = true; };
			mainUi.callbackBattleSkip = () => { isRequestedSkip = true; };
			mainUi.callbackToQuest = OnToQuest;
			mainUi.callbackToRecoverTp = OnToRecoverTp;
			mainUi.callbackDebugSkill = OnDebugSkill;
			mainUi.callbackDebugVersus = OnDebugVersus;
			mainUi.callbackExit = ExitScene;
			mainUi.callbackCameraChange = (viewType) => { battleCamera.ChangeViewWithAnimation(viewType); };
		}

		// ----------------------------------------
		// VS演出
		// ----------------------------------------

		private void ModeVersusStart()
		{
			GameObject versusObj = battleData.CreateVersusCutIn();
			versusAnimation = (versusObj != null) ? versusObj.GetComponentInChildren<Animation>() : null;
			if (versusAnimation != null && !versusAnimation.isPlaying)
			{
				versusAnimation.Play();
			}
		}

		private void ModeVersusProcess()
		{
			if (versusAnimation != null && versusAnimation.isPlaying)
			{
				return;
			}
			versusAnimation = null;
			battleData.DestroyVersusCutIn();
			StartBattle();
		}

		/// <summary>
		/// The bosses start moving, the member names show for a while, and the history is asked
		/// for at once.
		/// </summary>
		private void StartBattle()
		{
			for (int i = 0; i < teamManagers.Length; i++)
			{
				teamManagers[i].PlayBossAutoMotion();
				teamManagers[i].PlayPopMemberNameAnimation();
			}
			nameViewTime = NAME_VIEW_SECONDS;
			nextHistoryTime = DateTime.Now;
			SetEnabledBackScene(true);
			processes.Change(Modes.Battle);
		}

		// ----------------------------------------
		// バトル
		// ----------------------------------------

		private void ModeBattleStart()
		{
			mainUi.SetEnableOfActionUI(true);
		}

		private void ModeBattleProcess()
		{
			if (!UpdateReplay())
			{
				return;
			}
			UpdateNameView();

			// The time left is counted down by the main UI.
			EaMatchBattleData.CommonData common = battleData.GetCommonData();
			if (common != null && common.remainingTimeSpan <= TimeSpan.Zero)
			{
				ChangeError(EaMatchBattleRequest.ERROR_CODE_TIME_OUT);
				return;
			}

			if (isRequestedSkip)
			{
				// The actions still waiting are dropped and the battle goes on from the server's
				// state.
				isRequestedSkip = false;
				processes.Change(Modes.Reload);
				return;
			}
			if (isRequestedReload || battleData.IsRequestedReload() || battleData.IsReloadScene())
			{
				processes.Change(Modes.Reload);
				return;
			}
			if (requestedAttackNumber != EaMatchBattleData.ATTAK_NUMBER_NONE)
			{
				if (battleData.GetMyTeamData().GetBossData() != null)
				{
					processes.Change(Modes.Attack);
					return;
				}
				requestedAttackNumber = EaMatchBattleData.ATTAK_NUMBER_NONE;
			}
			if (isRequestedSkill)
			{
				processes.Change(Modes.SkillConfirm);
				return;
			}

			// A new history is asked for once the one before has been taken up.
			if (DateTime.Now >= nextHistoryTime && replayQueues[0].Count == 0 && replayQueues[1].Count == 0)
			{
				processes.Change(Modes.History);
			}
		}

		private void UpdateNameView()
		{
			if (nameViewTime <= 0f)
			{
				return;
			}
			nameViewTime -= Time.deltaTime;
			if (nameViewTime <= 0f)
			{
				for (int i = 0; i < teamManagers.Length; i++)
				{
					teamManagers[i].PlayHiddenMemberNameAnimation();
				}
			}
		}

		// ----------------------------------------
		// 履歴
		// ----------------------------------------

		private void ModeHistoryStart()
		{
			request.RequestHistory();
		}

		private void ModeHistoryProcess()
		{
			if (!UpdateReplay())
			{
				return;
			}
			if (!request.IsDone())
			{
				return;
			}
			if (request.HasErrorCode())
			{
				ChangeError(request.GetErrorCode());
				return;
			}
			ApplyHistory(true);
			nextHistoryTime = DateTime.Now.AddSeconds(HISTORY_INTERVAL_SECONDS);
			processes.Change(Modes.Battle);
		}

		/// <summary>
		/// Takes the history reply: the member statuses, the talk, and the battle actions after
		/// LastHistoryId, which are queued to be played when isReplay is set.
		/// </summary>
		private void ApplyHistory(bool isReplay)
		{
			EaMatchHistoryDataPack pack = request.GetHistoryDataPack();
			IDictionary reply = MiniJSON.Json.Deserialize(request.GetJsonString()) as IDictionary;
			if (reply != null)
			{
				pack.ParseMyTeamData(reply);
				pack.ParseOtherTeamData(reply);
				SetMemberStatus(EaMatchBattleData.TEAM_MY_NUMBER, pack.myTeamData);
				SetMemberStatus(EaMatchBattleData.TEAM_OTHER_NUMBER, pack.otherTeamData);
			}
			mainUi.AddTalkByHistory(pack.GetTalkData());

			foreach (EaMatchBattleHistoryData.BaseAction action in pack.GetBattleData().GetData())
			{
				if (action.historyId > battleData.LastHistoryId)
				{
					battleData.LastHistoryId = action.historyId;
				}
				if (ownHistoryIds.Remove(action.historyId))
				{
					continue;
				}
				if (isReplay && action.teamNumber >= 0 && action.teamNumber < replayQueues.Length)
				{
					replayQueues[action.teamNumber].Add(action);
				}
			}
		}

		private void SetMemberStatus(int teamNumber, EaMatchTeamData statusData)
		{
			if (statusData != null && battleData.GetTeamDataAtIndex(teamNumber).SetMemberStatusData(statusData))
			{
				isStatusChanged[teamNumber] = true;
			}
		}

		/// <summary>
		/// Starts the next history action of each team whose action before has ended. False when
		/// the battle has to be prepared again (a boss that was not loaded came up).
		/// </summary>
		private bool UpdateReplay()
		{
			for (int i = 0; i < replayQueues.Length; i++)
			{
				if (isReplaying[i])
				{
					continue;
				}
				// The player's own attack plays on the own team's boss; the team's history waits
				// for it.
				if (i == EaMatchBattleData.TEAM_MY_NUMBER && teamManagers[i].IsPlayingAttackByMyself())
				{
					continue;
				}

				if (replayQueues[i].Count > 0)
				{
					EaMatchBattleHistoryData.BaseAction action = replayQueues[i][0];
					replayQueues[i].RemoveAt(0);
					if (!PlayHistoryAction(i, action))
					{
						if (processes.Next == Modes.Exit)
						{
							return false;
						}
						RefreshTeam(i);
					}
				}
				else if (isStatusChanged[i])
				{
					isStatusChanged[i] = false;
					teamManagers[i].SetupModels();
				}
			}

			// The skip button shows while actions are waiting.
			bool hasWaiting = (replayQueues[0].Count > 0 || replayQueues[1].Count > 0);
			if (hasWaiting != isVisibleBattleSkip)
			{
				isVisibleBattleSkip = hasWaiting;
				mainUi.SetEnabledBattleSkip(hasWaiting);
			}
			return true;
		}

		/// <summary>
		/// Plays one history action on its team; true while it plays (OnEndHistoryAction comes
		/// at its end), false when nothing was played.
		/// </summary>
		private bool PlayHistoryAction(int teamNumber, EaMatchBattleHistoryData.BaseAction action)
		{
			EaMatchBattleTeamManager manager = teamManagers[teamNumber];
			switch (action.actionType)
			{
			case EaMatchBattleHistoryData.ACTION_TYPE_NORMAL_ATTACK:
			case EaMatchBattleHistoryData.ACTION_TYPE_BEST_ATTACK:
				{
					EaMatchBattleHistoryData.BaseAttackAction attack = action as EaMatchBattleHistoryData.BaseAttackAction;
					if (IsVisibleMember(manager, attack.actionMember))
					{
						if (attack.actionType == EaMatchBattleHistoryData.ACTION_TYPE_BEST_ATTACK)
						{
							isReplaying[teamNumber] = manager.AttackBestByHistory(attack, 0f, OnEndHistoryAction, teamNumber);
						}
						else
						{
							isReplaying[teamNumber] = manager.AttackNormalByHistory(attack, 0f, OnEndHistoryAction, teamNumber);
						}
					}
					else
					{
						// A member who is not shown: only the boss takes the blow.
						isReplaying[teamNumber] = manager.PlayBossDamageByHistory(attack, 0f, OnEndHistoryAction, teamNumber);
					}
				}
				break;
			case EaMatchBattleHistoryData.ACTION_TYPE_USE_SKILL:
				if (manager.CanActionByMember(action.actionMember))
				{
					isReplaying[teamNumber] = manager.PlayUseSkill((EaMatchBattleHistoryData.UseSkillAction)action, 0f, OnEndHistoryAction, teamNumber);
				}
				break;
			case EaMatchBattleHistoryData.ACTION_TYPE_ENEMY_POP:
				{
					EaMatchBattleHistoryData.EnemyPopAction pop = (EaMatchBattleHistoryData.EnemyPopAction)action;
					if (pop.bossData != null)
					{
						isReplaying[teamNumber] = manager.PopBoss(pop, 0f, OnEndHistoryAction, teamNumber);
						if (!isReplaying[teamNumber])
						{
							// The boss is not one of those the prepare loaded: the battle is
							// prepared again.
							ReloadScene();
						}
					}
				}
				break;
			default:
				break;
			}
			return isReplaying[teamNumber];
		}

		private bool IsVisibleMember(EaMatchBattleTeamManager manager, int memberIndex)
		{
			if (!manager.CanActionByMember(memberIndex))
			{
				return false;
			}
			EaMatchTeamData.MemberStatus status = manager.GetMemberStatus(memberIndex);
			return status != null && status.IsEnabledView();
		}

		private void OnEndHistoryAction(object param)
		{
			int teamNumber = (int)param;
			isReplaying[teamNumber] = false;
			RefreshTeam(teamNumber);
		}

		/// <summary>
		/// A team without a boss shows the quest mark; the own team's buttons turn to the quest.
		/// </summary>
		private void RefreshTeam(int teamNumber)
		{
			bool hasBoss = (battleData.GetTeamDataAtIndex(teamNumber).GetBossData() != null);
			teamManagers[teamNumber].SetVisibleBossQuestMark(!hasBoss);
			if (teamNumber == EaMatchBattleData.TEAM_MY_NUMBER)
			{
				mainUi.ChangeActionUI(hasBoss ? EaMatchBattleActionUI.Type.Attack : EaMatchBattleActionUI.Type.Quest);
			}
		}

		/// <summary>
		/// Drops the actions waiting and the ones playing (their end callbacks never come).
		/// </summary>
		private void ResetReplay()
		{
			for (int i = 0; i < replayQueues.Length; i++)
			{
				replayQueues[i].Clear();
				isReplaying[i] = false;
				isStatusChanged[i] = false;
			}
			mainUi.StopAniamtion();
		}

		// ----------------------------------------
		// 攻撃
		// ----------------------------------------

		private void ModeAttackStart()
		{
			mainUi.SetEnableOfActionUI(false);
			long bossSerial = battleData.GetMyTeamData().GetBossSerial();
			request.RequestAttack(bossSerial.ToString(), requestedAttackNumber);
			requestedAttackNumber = EaMatchBattleData.ATTAK_NUMBER_NONE;
		}

		private void ModeAttackProcess()
		{
			if (!UpdateReplay())
			{
				return;
			}
			if (!request.IsDone())
			{
				return;
			}
			if (request.HasErrorCode())
			{
				ChangeError(request.GetErrorCode());
				return;
			}

			EaMatchBattleHistoryData.BaseAttackAction action = request.GetPlayerAttackAction();
			// The TP count runs down from the value shown, before the reply's state replaces it.
			if (action != null)
			{
				mainUi.PlayCountDownTp(action.usedTp);
			}
			ApplyCurrentOfReply();

			bool isPlaying = false;
			if (action != null)
			{
				ownHistoryIds.Add(action.historyId);
				EaMatchBattleTeamManager manager = teamManagers[EaMatchBattleData.TEAM_MY_NUMBER];
				if (action.actionType == EaMatchBattleHistoryData.ACTION_TYPE_BEST_ATTACK)
				{
					isPlaying = manager.AttackBestByMyself(action);
				}
				else
				{
					isPlaying = manager.AttackNormalByMyself(action);
				}
			}

			if (isPlaying)
			{
				processes.Change(Modes.AttackPlay);
			}
			else
			{
				mainUi.SyncCommonData();
				processes.Change(Modes.Battle);
			}
		}

		private void ModeAttackPlayProcess()
		{
			if (!UpdateReplay())
			{
				return;
			}
			if (teamManagers[EaMatchBattleData.TEAM_MY_NUMBER].IsPlayingAttackByMyself())
			{
				return;
			}
			mainUi.SyncCommonData();
			RefreshTeam(EaMatchBattleData.TEAM_MY_NUMBER);
			processes.Change(Modes.Battle);
		}

		/// <summary>
		/// Takes the currentInfo of the last reply (attack, skill, current): the common data, the
		/// battle data and the member statuses of both teams. The bosses are left to the history.
		/// </summary>
		private void ApplyCurrentOfReply()
		{
			IDictionary reply = MiniJSON.Json.Deserialize(request.GetJsonString()) as IDictionary;
			if (reply == null || !reply.Contains("currentInfo"))
			{
				return;
			}
			EaMatchBattleData.CommonData common = request.GetCommonBattleData();
			if (common != null)
			{
				battleData.SetCommonData(common);
			}
			battleData.GetMyTeamData().SetBattleData(request.GetMyTeamBattleData());
			battleData.GetOtherTeamData().SetBattleData(request.GetOtherTeamBattleData());
			SetMemberStatus(EaMatchBattleData.TEAM_MY_NUMBER, request.GetMyTeamData());
			SetMemberStatus(EaMatchBattleData.TEAM_OTHER_NUMBER, request.GetOtherTeamData());
		}

		// ----------------------------------------
		// スキル
		// ----------------------------------------

		private void ModeSkillConfirmStart()
		{
			isRequestedSkill = false;
			mainUi.SetEnableOfActionUI(false);
		}

		private void ModeSkillConfirmProcess()
		{
			if (!UpdateReplay())
			{
				return;
			}
			// The confirm page sends dailyMatchState=used_skill with the skill chosen.
			if (battleData.IsUsedSkill())
			{
				lm.CloseSubmain("SceneMatchMainBattle.ModeSkillConfirmProcess");
				processes.Change(Modes.Skill);
				return;
			}
			// The page was closed without a skill (ERROR_CODE_NOT_USE_SKILL): nothing is sent.
			if (!lm.IsSubMainVisibility())
			{
				processes.Change(Modes.Battle);
			}
		}

		private void ModeSkillStart()
		{
			request.RequestUsedSkill();
		}

		private void ModeSkillProcess()
		{
			if (!UpdateReplay())
			{
				return;
			}
			if (!request.IsDone())
			{
				return;
			}
			battleData.ResetUsedSkill();
			if (request.HasErrorCode())
			{
				ChangeError(request.GetErrorCode());
				return;
			}

			ApplyCurrentOfReply();
			EaMatchBattleHistoryData.UseSkillAction action = request.GetPlayerUsedSkillAction();
			if (action != null)
			{
				ownHistoryIds.Add(action.historyId);
				teamManagers[EaMatchBattleData.TEAM_MY_NUMBER].PlayUseSkillByMyself(action);
			}
			mainUi.SyncCommonData();
			// The skill counts of the team UI change.
			teamManagers[EaMatchBattleData.TEAM_MY_NUMBER].SetupUI();
			processes.Change(Modes.Battle);
		}

		// ----------------------------------------
		// 再読み込み
		// ----------------------------------------

		/// <summary>
		/// Asked for by the reload button, by the pages (dailyMatchState=reload), by a changed
		/// people setting and by the skip button: the current state is read and shown as it is,
		/// then the history up to now is read only to go on after it.
		/// </summary>
		private void ModeReloadStart()
		{
			mainUi.SetEnableOfActionUI(false);
			isRequestedReload = false;
			battleData.ResetRequestReload();
			battleData.ResetReloadScene();
			isReloadHistory = false;
			request.RequestCurrent();
		}

		private void ModeReloadProcess()
		{
			if (!request.IsDone())
			{
				return;
			}
			if (request.HasErrorCode())
			{
				ChangeError(request.GetErrorCode());
				return;
			}

			if (!isReloadHistory)
			{
				if (!ApplyReload())
				{
					ReloadScene();
					return;
				}
				isReloadHistory = true;
				request.RequestHistory();
				return;
			}

			ApplyHistory(false);
			nextHistoryTime = DateTime.Now.AddSeconds(HISTORY_INTERVAL_SECONDS);
			processes.Change(Modes.Battle);
		}

		/// <summary>
		/// Shows the state of the MATCH_CURRENT reply, bosses included. False when a team's boss is
		/// not one of the bosses loaded.
		/// </summary>
		private bool ApplyReload()
		{
			ResetReplay();
			ApplyCurrentOfReply();

			EaMatchBattleData.BossData[] bossDatas = { request.GetMyTeamBossData(), request.GetOtherTeamBossData() };
			for (int i = 0; i < bossDatas.Length; i++)
			{
				if (bossDatas[i] == null)
				{
					battleData.ClearBossDataByTeamIndex(i);
				}
				else if (!battleData.SetBossDataByTeamIndex(i, bossDatas[i]))
				{
					return false;
				}
			}

			for (int i = 0; i < teamManagers.Length; i++)
			{
				// Stops every action, puts members and bosses back, and shows the statuses.
				teamManagers[i].SyncBattleData();
				isStatusChanged[i] = false;
			}
			mainUi.SyncBattleData();
			return true;
		}

		/// <summary>
		/// Leaves for SceneInitMatchBattle, which prepares the battle again (with the bosses the
		/// server has now).
		/// </summary>
		private void ReloadScene()
		{
			lm.ChangeSceneMatchBattle(string.Empty);
			processes.Change(Modes.Exit);
		}

		// ----------------------------------------
		// エラー
		// ----------------------------------------

		private void ChangeError(int code)
		{
			errorCode = code;
			processes.Change(Modes.Error);
		}

		/// <summary>
		/// Shows the title and message of the error (json/daily-match-error-message.json).
		/// </summary>
		private void ModeErrorStart()
		{
			mainUi.SetEnableOfActionUI(false);
			EaMatchBattleRequest.ErrorInfo info = request.GetErrorInfo(errorCode);
			string script = "setValues(\"" + EscapeScriptString(info.title) + "\",\"" + EscapeScriptString(info.message) + "\")";
			lm.OpenAlert(Web.LocalUrl.GetLocalUrl(Web.LayoutUrl.PARTS_URL.COMMON_DAILY_MATCH), null, script);
		}

		private void ModeErrorProcess()
		{
			if (lm.IsAlertVisibility())
			{
				return;
			}
			// A boss beaten before the blow reached it: the battle goes on from the server's
			// state. Any other error ends the battle.
			if (errorCode == EaMatchBattleRequest.ERROR_CODE_BOSS_DIE)
			{
				processes.Change(Modes.Reload);
			}
			else
			{
				ExitScene(ExitType.Home);
			}
		}

		/// <summary>
		/// Backslashes go before quotes, as escaping the quotes first would double the
		/// backslashes added for them; line breaks become &lt;br&gt; for the page.
		/// </summary>
		private static string EscapeScriptString(string text)
		{
			return text.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "<br>");
		}

		// ----------------------------------------
		// 終了
		// ----------------------------------------

		private void ExitScene(ExitType exitType)
		{
			switch (exitType)
			{
			case ExitType.About:
				lm.ChangeSceneWebmain(Web.LayoutUrl.GetUrl("daily-match/about"));
				break;
			case ExitType.GateList:
				lm.ChangeSceneWebmain(Web.LayoutUrl.GetUrl("daily-match/gate-list"));
				break;
			default:
				lm.ChangeSceneMypage();
				break;
			}
			processes.Change(Modes.Exit);
		}

		/// <summary>
		/// The own team has no boss: its members go on daily match quests, chosen in the area
		/// select.
		/// </summary>
		private void OnToQuest()
		{
			lm.ChangeSceneAreaSelect(null);
			processes.Change(Modes.Exit);
		}

		/// <summary>
		/// TP is recovered with an item; the item page asks for a reload when it is used.
		/// </summary>
		private void OnToRecoverTp()
		{
			lm.OpenSubmain(Web.LayoutUrl.GetUrl(Web.LayoutUrl.PARTS_URL.ITEM), 200);
		}

		/// <summary>
		/// Debug: one of the own team's skills at random, played on the player without a request.
		/// </summary>
		private void OnDebugSkill()
		{
			EaMatchBattleHistoryData.UseSkillAction action = request.GetPlayerUsedDummySkillAction();
			EaMatchBattleData.SkillData[] skills = battleData.GetMyTeamData().GetBattleData().SkillDatas;
			if (skills != null)
			{
				action.skillNumber = skills[UnityEngine.Random.Range(0, skills.Length)].Number;
			}
			teamManagers[EaMatchBattleData.TEAM_MY_NUMBER].PlayUseSkillByMyself(action);
		}

		/// <summary>
		/// Debug: the match again, on the debug APIs.
		/// </summary>
		private void OnDebugVersus()
		{
			EaMatchBattleRequest.IsDebugMode = true;
			lm.StartSceneMatchBattle(string.Empty);
			processes.Change(Modes.Exit);
		}

		private void ModeExit()
		{
		}
	}
}
