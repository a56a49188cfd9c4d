/*
 * Specializes the base quest scene for event quests, adding behavior for the tower event type.
 * Tower quests get two extra modes, floor move and floor boss pop, each driving a shared processor
 * until it finishes and then switching to scenario loading or the raid boss mode. A magic circle
 * model is loaded when the result has a quest-clear event, counted in load progress, parented
 * hidden under the farthest map and freed on teardown. Tower quest parameters reach the web UI as
 * JavaScript calls, and a floor number animation plays when the floor changes.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Torteza.Scene;
using Gui;
using Torteza.ea;

using Boot = AppDebug;

namespace Torteza.ea
{
    public class SceneEventQuest : SceneBaseQuest
    {
        private const int TOWER_SKILL_ETHER_TYPE_1 = 1;
        private const int TOWER_SKILL_ETHER_TYPE_2 = 2;

        private const int TOWER_SKILL_PROGRESS_TYPE_1 = 3;
        private const int TOWER_SKILL_PROGRESS_TYPE_2 = 4;

        private MonsterObject magicCircleObj = null;
        /// <summary>
        /// Floor number read from the current response and the last one animated; both start at -1,
        /// so the first positive floor always differs and plays the animation.
        /// </summary>
        private int currentQuestNumber = -1;
        private int oldQuestNumber = -1;

        public SceneEventQuest ()
		{
			loader = new EaQuestEventLoader();
		}

        protected override void InitializeProcesses (Torteza.Scene.ProcessStateTransition<Torteza.ea.SceneBaseQuest.Modes> _processes)
        {
            base.InitializeProcesses(_processes);

            _processes.Add(Modes.FloorMove, ModeFloorMoveStart, ModeFloorMoveProcess);
            _processes.Add(Modes.FloorBossPop, ModeFloorBossPopStart, ModeFloorBossPopProcess);
        }

		protected override EaQuestBaseLoader.ApiType GetApiLoaderType ()
		{
			return EaQuestBaseLoader.ApiType.EVENT;
		}

        protected override void DestroyScene()
        {
            base.DestroyScene();

            // 塔のマジックサークルの破棄
            if (this.magicCircleObj != null)
            {
                ModelObject.safeClear(ref this.magicCircleObj);
            }
        }

		/// <summary>
		/// Tower quests use the tower setup, which also runs the common setup; other event quests
		/// use the default setup. The base handler runs last in both cases.
		/// </summary>
		protected override void SetQuestParam (System.Collections.IDictionary data)
		{
			if( questEventType == QuestEventType.Tower )
			{
				SetQuestParamTower(data);
			}
			else
			{
				SetQuestParamDefault (data);
			}

			base.SetQuestParam (data);
		}

		protected override void 	ChangeModeNextScenario (int[] finishEvents)
		{
			// A tower floor-clear event sends the scene to floor move; any other list, including
			// null, goes to the base choice.
			if( HasTowerEventFloorClearEvent(finishEvents))
			{
				// 塔の場合は 移動へ
				processes.Change(Modes.FloorMove);
			}
			else
			{
				base.ChangeModeNextScenario(finishEvents);
			}
		}

		protected override void Production3dOfFinishEvent (int[] finishEvents, int currentEvent)
		{
			// Tower quests skip the base 3D production when a floor-clear event is in the list or
			// the current event is the tower finish; everything else falls through.
			if( questEventType == QuestEventType.Tower )
			{
				// 塔のみ、戦闘シーンなので演出無し
				if( HasTowerEventFloorClearEvent(finishEvents) ||
					currentEvent == (int)Constants.QUEST_AREA_EVENT.TOWER_FINISH )
				{
					return;
				}
			}

			base.Production3dOfFinishEvent (finishEvents, currentEvent);
		}

        public override void requestData()
        {
            base.requestData();
            // The circle is created at most once per scene, only for tower quests whose result
            // pack has a quest-clear event; it is a fixed monster model with color 0 and scale 1.
            if (this.questEventType == QuestEventType.Tower && this.magicCircleObj == null)
            {
				if (this.resultPack.hasQuestClearEvent)
				{
					MonsterInfo info = new MonsterInfo();
					info.monsterModelId = 6005;
					info.colorId = 0;
					info.scale = 1.0f;

					this.magicCircleObj = info.Load() as MonsterObject;
				}
            }
        }

        protected override int CountUpLoadMax()
        {
            // Adds one to the load total for the circle under the same tower and quest-clear
            // condition that requestData checks.
            int ret = base.CountUpLoadMax();
            if (this.questEventType == QuestEventType.Tower)
            {
				if (this.resultPack.hasQuestClearEvent)
				{
					ret++;
				}
            }

            return ret;
        }

        protected override int CountUpLoadCurrent()
        {
            // The circle counts toward the current total only once its load is done; e.g. a base
            // count of 4 gives 4 while it loads and 5 after.
            int ret = base.CountUpLoadCurrent();
            if (this.magicCircleObj != null)
            {
                if (this.magicCircleObj.IsLoadDone == false)
                {
                    return ret;
                }

                ret++;
            }

            return ret;
        }

		protected override void StartSetupData ()
		{
			base.StartSetupData ();

			// Creates the circle's object if needed, hides it and parents it to the quest map at
			// mostFarMapIdx; Create runs first because obj is used right after.
			if (this.magicCircleObj != null)
			{
				if (this.magicCircleObj.obj == null)
				{
					this.magicCircleObj.Create();
				}
				
				this.magicCircleObj.SetVisible(false);
                this.magicCircleObj.obj.transform.parent = GameVariables.mapQuest[this.mostFarMapIdx].transform;
			}
		}

		protected override void FinishSetupData ()
		{
			base.FinishSetupData ();

			// The floor animation plays only for a positive number that differs from the last one
			// animated; StartQuest repeats this check, so the same floor does not animate twice.
			if( questEventType == QuestEventType.Tower )
			{
				currentQuestNumber = GetCurrentQuestNumber(loader.response);
				
                if( currentQuestNumber > 0 && currentQuestNumber != oldQuestNumber )
				{
					PlayFloorNumberAnimation( currentQuestNumber );
				}
			}
		}

		protected override void UpdateFooterView (bool finishEvent)
		{
			base.UpdateFooterView (finishEvent);
		}

		protected override void StartQuest ()
		{
			base.StartQuest ();

			if( questEventType == QuestEventType.Tower )
			{
				currentQuestNumber = GetCurrentQuestNumber(loader.response);
				
                if( currentQuestNumber > 0 && currentQuestNumber != oldQuestNumber )
				{
					PlayFloorNumberAnimation( currentQuestNumber );
				}
			}
		}

		/// <summary>
		/// FINISH_AREA_EVENT[RAID_BOSS]の演出開始
		/// </summary>
		protected override void OnOpenLayoutRaidGate(QuestResult.RaidBoss result)
		{
			if( result.bossType == (int)Constants.BossDataType.TOWER )
			{
				// 親クラスの処理を実施しない
			}
			else
			{
				base.OnOpenLayoutRaidGate(result);
			}
		}

		/// <summary>
		/// FINISH_AREA_EVENT[RAID_BOSS]_ゲート演出終了
		/// </summary>
		protected override void OnEndRaidGateAnimation(QuestResult.RaidBoss result)
		{
			// Tower boss results go to the floor boss pop mode in place of the base gate ending,
			// just as OnOpenLayoutRaidGate skips the base gate layout for them.
			if( result.bossType == (int)Constants.BossDataType.TOWER )
			{
				processes.Change(Modes.FloorBossPop, 0.0);
			}
			else
			{
				base.OnEndRaidGateAnimation(result);
			}
		}



		//---------------------------------------------------------------------------

		/// <summary>
		/// エリアクリアの挿入
		/// </summary>
		protected override void OnInsertAreaClear()
		{
			// Tower quests insert the tower-finish event for area clear and quest clear alike;
			// Production3dOfFinishEvent then skips 3D production for that event.
			if( questEventType == QuestEventType.Tower )
			{
				insertFinishEvent((int)Constants.QUEST_AREA_EVENT.TOWER_FINISH);
			}
			else
			{
				base.OnInsertAreaClear();
			}
		}

		/// <summary>
		/// エリアクリア表示
		/// </summary>
		protected override void OnOpenLayoutAreaClear()
		{
			if( questEventType == QuestEventType.Tower )
			{
				QuestOpenLayout( 6, Web.LayoutUrl.GetUrl(Web.LayoutUrl.PARTS_URL.QUEST_AREA_CLEAR_EVENT), false, false, null);
			}
			else
			{
				base.OnOpenLayoutAreaClear();
			}
		}

		/// <summary>
		/// クエストクリア
		/// </summary>
		protected override void OnInsertQuestClear()
		{
			if( questEventType == QuestEventType.Tower )
			{
				insertFinishEvent((int)Constants.QUEST_AREA_EVENT.TOWER_FINISH);
			}
			else
			{
				base.OnInsertQuestClear();
			}
		}

        public MonsterObject GetMagicCircleObject()
        {
            return this.magicCircleObj;
        }


		private void SetQuestParamTower(System.Collections.IDictionary data)
		{
			// Runs the common setup, then drives the web parts only through JavaScript strings
			// passed with the argument 1: progress pushes first, then ether, skill and boss-hint
			// state.
			SetQuestParamCommon (data);

			string jscode = string.Empty;
			// 経験値とプログレス
			IDictionary questResultsDic = data["questResults"] as IDictionary;
			if( questResultsDic != null)
			{
				// Entries are looked up as index0, index1 and so on up to the count; an entry
				// missing any of the three keys is skipped. E.g. addProgress 5, addExp 120, subHp
				// 30 sends pushProgress(5,120,30).
				for (int i = 0; i < questResultsDic.Count; i++)
				{
					IDictionary indexDic = (IDictionary)questResultsDic["index" + i];
	                if (indexDic.Contains("addProgress") &&
	                    indexDic.Contains("addExp") &&
	                    indexDic.Contains("subHp"))
	                {
						jscode = "pushProgress(";
						jscode += (indexDic["addProgress"].ToString()+ ",");
						jscode += (indexDic["addExp"].ToString()+ ",");
						jscode += (indexDic["subHp"]).ToString();
						jscode +=")";
						lm.CallWebPartsJavaScript(1, jscode);
					}
				}
			}

			// タワークエストの進捗情報とスキル情報
			var questInfoDic = data["questInfo"] as System.Collections.IDictionary;
			if( questInfoDic != null)
			{
				// スキルと進捗初期化
				if (!IsSetupedQuestParam())
				{
					// Point count and label are sent only while IsSetupedQuestParam is false, so
					// later updates keep the web count; a missing questEtherCount sends
					// initPoint(0).
					int towerEther = JsonAccessor.TryGetValueJ(questInfoDic, "questEtherCount", 0);
					jscode = "initPoint(" + towerEther + ")";
					lm.CallWebPartsJavaScript(1, jscode);

					string ptLabel = UnityEngine.WWW.UnEscapeURL ("エーテル");
					jscode = "setPointLabel(\"" + ptLabel + "\")";
					lm.CallWebPartsJavaScript(1, jscode);
				}

				jscode = "setEnabledSkillList(true)";
				lm.CallWebPartsJavaScript(1, jscode);

				// Booleans are lower-cased so the script gets true or false instead of True or
				// False; a missing canUseSkill sends false.
				bool canUseSkill = JsonAccessor.TryGetValueJ(questInfoDic, "canUseSkill", false);
				jscode = "setUseSkill(" + canUseSkill.ToString().ToLower() + ")";
				lm.CallWebPartsJavaScript(1, jscode);

				// Skill values are cleared, then each executeSkills entry that parses as an int is
				// added before startSkill; e.g. index0 "3" and index1 "x" send only
				// addSkillValue(3).
				jscode = "clearSkillValues()";
				lm.CallWebPartsJavaScript(1, jscode);
				
	            var executeSkillDic = questInfoDic["executeSkills"] as System.Collections.IDictionary;
	            if (executeSkillDic != null)
	            {
					for (int i = 0; i < executeSkillDic.Count; i++)
					{
						int index2 = 0;
						if( int.TryParse( executeSkillDic["index"+i].ToString(), out index2) )
						{
							jscode = "addSkillValue(" + index2 + ")";
							lm.CallWebPartsJavaScript(1, jscode);
						}
					}
				}

				jscode = "startSkill()";
				lm.CallWebPartsJavaScript(1, jscode);
				
				bool isHintEtherBoss = JsonAccessor.TryGetValueJ(questInfoDic, "isHintEtherBoss", false);
				jscode = "setVisibleHintBoss(" +  isHintEtherBoss.ToString().ToLower() + ")";
				lm.CallWebPartsJavaScript(1, jscode);
			}
		}

		// 塔のイベントクリア終了かを判定
		private bool HasTowerEventFloorClearEvent (int[] finishEvents)
		{
			// False outside tower quests or for a null list; otherwise true when any entry is the
			// floor-clear event.
			if(questEventType != QuestEventType.Tower)
			{
				return false;
			}

			if( finishEvents==null)
			{
				return false;
			}

			for (int i = 0; i < finishEvents.Length; i++)
			{
				if( finishEvents[i] == (int)Constants.QUEST_AREA_EVENT.TOWER_FLOOR_CLEAR)
				{
					return true;
				}
			}

			return false;
		}

		// 塔のイベントエリアクリア終了かを判定
		private bool HasTowerEventAreaClearEvent (int[] finishEvents)
		{
			if(questEventType != QuestEventType.Tower)
			{
				return false;
			}

			for (int i = 0; i < finishEvents.Length; i++)
			{
				if( finishEvents[i] == (int)Constants.QUEST_AREA_EVENT.TOWER_FINISH )
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// フロア数アニメーション表示
		/// </summary>
		/// <param name="floor">表示するフロア数</param>
		private void PlayFloorNumberAnimation( int floor )
		{
			if(uiCtrl != null)
			{
				uiCtrl.PlayAnimationFloorNumber( floor );
			}

			// The last floor is recorded even when uiCtrl is null, so a skipped animation is not
			// retried for the same floor.
			oldQuestNumber = floor;
		}


		// ----------------------------------------------------------------------
		// 塔移動モード

		/// <summary>
		/// 移動の初期化
		/// </summary>
		private void ModeFloorMoveStart()
		{
			EaQuestFloorMoveProcessor.GetInstance().Initialize(this);
		}

		/// <summary>
		/// 移動
		/// </summary>
		private void ModeFloorMoveProcess()
		{
			bool isFinished = EaQuestFloorMoveProcessor.GetInstance().Update();

			// Once the move finishes, the indicator opens, the next scenario is requested and the
			// scene switches to loading it.
			if( isFinished )
			{
				// APIリクエストする
				lm.OpenIndicator();

				requestScenario(true);
				
				processes.Change( Modes.LoadScenario );
			}
		}

		// ----------------------------------------------------------------------
		// 塔ボス出現モード

		/// <summary>
		/// ボス出現の初期化
		/// </summary>
		private void ModeFloorBossPopStart()
		{
			// The boss status string is read with false before the encounter layout opens, then
			// passed with this scene to the shared boss-pop processor.
			string toweStatus = loader.commitUserInfo.GetBossJS( false );

			QuestOpenLayout( 6, Web.LayoutUrl.GetUrl(Web.LayoutUrl.PARTS_URL.QUEST_BOSS_ENCOUNTER), false, false, null);
			EaQuestFloorPopBossProcessor.GetInstance().Initialize(this, toweStatus);
		}

		/// <summary>
		/// ボス出現
		/// </summary>
		private void ModeFloorBossPopProcess()
		{
			bool isFinished = EaQuestFloorPopBossProcessor.GetInstance().Update();

			if( isFinished )
			{
				processes.Change( Modes.RaidBoss );
			}
		}



    }
}
