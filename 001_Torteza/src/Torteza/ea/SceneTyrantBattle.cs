/*
 * Runs a boss battle scene as a state machine of Modes. CreateScene loads the players, weapons,
 * monster, map and effect asset, and IsCreateDone is polled until they are ready; ModeInit reads
 * those objects, so both must come before the first OnProcess. Each frame, OnProcess runs the
 * current mode's handler, then the TaskManager, the boss camera and the name labels. After the
 * player picks a command, the server returns a scenario of actions. RegistAction turns each action
 * into delayed motion, effect, camera and damage-popup tasks, and Action waits on those tasks
 * before moving on. The replay ends in Win or Lose, then Result, then a scene change chosen by
 * NextSceneId.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Gui;
using Torteza.Scene;
using Torteza.Net;
using Torteza.Resource;
using Web;
using MiniJSON;
using Torteza.ea;
using Torteza.ea.eaGui;

namespace Torteza.ea
{
    /// <summary>
    /// Singleton scene. GetInstance creates it lazily and Delete disposes it. Layout buttons talk
    /// to it through lm.RaidCommand strings, and server results reach it through ApiConnect objects
    /// that the modes poll.
    /// </summary>
    public class SceneTyrantBattle : SceneEaBase
    {
        /// <summary>
        /// Added to each player's world y in UpdateHpBar before the point is projected, so the
        /// player HP bar sits 3 units below the stand position.
        /// </summary>
        private const float charaHeight = -3f;
        // シーン切り替え用ID
        private const int NEXT_SCENE_TYRANT_TOP = 0;
        /// <summary>
        /// Read by ModeExit to pick the next scene. Set by the member-change, return and rematch
        /// commands and by ModeResultStart.
        /// </summary>
        private const int NEXT_SCENE_MEMBERCHANGE = 1;
        private const int NEXT_SCENE_REMATCH = 2;

        // 自身のインスタンス参照
        private static SceneTyrantBattle instance = null;

        // シーン処理状態
        private enum Modes
        {
            /// <summary>
            /// Entered once from Init. ModeInit builds every object and then moves to Demo.
            /// </summary>
            Init,
            Demo,
            /// <summary>
            /// Re-entry point that refreshes HP bars and reopens the prepare layout. Reached after
            /// an equipment change and after server error codes 2010–2012.
            /// </summary>
            UpdateBattleGUI,
            SelectCommand,
            /// <summary>
            /// Entered only through ApiProgress, when NextMode was set by the best-equip command.
            /// </summary>
            ChangeEquip,
            ScenarioLoad,
            /// <summary>
            /// Entered after the scenario loads if isUsedPotion is true; otherwise the scenario
            /// goes straight to BattleStart.
            /// </summary>
            UsePotion,
            BattleStart,
            RegistAction,
            /// <summary>
            /// Waits for the queued tasks of the current action to thin out before RegistAction
            /// stages the next one.
            /// </summary>
            Action,
            Win,
            Lose,
            Result,
            /// <summary>
            /// Polls raidApiConnect, then moves to NextMode on success or to ApiError on failure.
            /// Its end handler closes the indicator whichever way it leaves.
            /// </summary>
            ApiProgress,
            ApiError,
            Exit,
        };
        /// <summary>
        /// Maps each mode to its start, process and end handlers. It stays null until Init runs,
        /// and OnResume relies on that to decide whether to set up.
        /// </summary>
        private ProcessStateTransition<Modes> processes = null;
        /// <summary>
        /// Defaults to 0, which is the tyrant top scene.
        /// </summary>
        private int NextSceneId = 0;

        // 参加プレイヤー
        private CharObject[] playerObjRef = null;
        // プレイヤー武器
        private WeaponObject[] weaponObj = null;
        // ボスモンスター
        private MonsterObject monsterObj = null;
        // マップオブジェクト
        private MapObject mapObject = null;
        // 闇
        private GameObject darkSmog = null;

        // プレイヤー名
        private PlayerNameObject[] nameObjs = null;

        // すべてのプレイヤー情報から，対象（ターゲット）となるプレイヤーの集合
        private List<CharObject> targetPlayers;

        // ボスシナリオ情報
        BossScenarioInfo scenarioInfo = null;

        // タスクマネージャ
        private TaskManager taskManager = null;
        private bool isEndTask = false;
        /// <summary>
        /// Picks one of three weapon effect variants (0–2) in SetupActionConfig.
        /// </summary>
        private System.Random rand = new System.Random();
        /// <summary>
        /// Index of the scenario action being staged. It is −1 before the first action;
        /// RegistAction pre-increments it, and it is reset to −1 once every action has played or
        /// the battle is skipped.
        /// </summary>
        private int playingSequenceIndex = -1;

        // Gui
        private LayoutManager lm = LayoutManager.GetInstance();
        /// <summary>
        /// Boss gauge label sprite. It is parented to bossHpBar in ModeInit, so both move together
        /// and dispBossInfo toggles them as a pair.
        /// </summary>
        private DR2DSprite bossHpImage = null;
        private Torteza.ea.eaGui.GuiHpBar bossHpBar = null;
        /// <summary>
        /// One bar per player, indexed like playerObjRef. Positioned every frame by UpdateHpBar.
        /// </summary>
        private Torteza.ea.eaGui.GuiHpBar[] hpBar = null;
        /// <summary>
        /// Damage popups, one per player slot. Index 0 is also used for monster damage.
        /// </summary>
        private Torteza.ea.eaGui.GuiNumPopup[] damageNum = null;

        // ボスカメラ
        private BossCamera bossCamera = null;

        // API通信
        Torteza.Net.ApiConnect scenarioRequest = null;
        /// <summary>
        /// Used for the best-equip call. ApiProgress polls it and ApiError may keep it in
        /// errorRequest.
        /// </summary>
        private Torteza.Net.ApiConnect raidApiConnect = null;
        /// <summary>
        /// The request whose failure led to ApiError. ModeApiErrorProcess waits for it before
        /// reading its errorCode.
        /// </summary>
        private Torteza.Net.ApiConnect errorRequest = null;
        /// <summary>
        /// Mode entered when ApiProgress succeeds.
        /// </summary>
        Modes NextMode = Modes.Init;

        // Effect管理オブジェクト
        EffectAsset effectAsset = null;
        // プレイヤーポジション情報
        Vector3[][] playerPos = new Vector3[][]
        {
            new Vector3[]{ new Vector3(  0, 0,-50) },
            new Vector3[]{ new Vector3( 50, 0,  0), new Vector3(-50, 0,  0) },
            new Vector3[]{ new Vector3(  0, 0,-50), new Vector3( 50, 0,  0), new Vector3(-50, 0,  0) }
        };
        /// <summary>
        /// Single monster slot; monsterAngle turns it 180° about y so it faces the players standing
        /// at negative and side positions.
        /// </summary>
        Vector3[] monsterPos = new Vector3[]{ new Vector3(0, 0, +150) };
        Vector3[] monsterAngle = new Vector3[] { new Vector3(0, 180, 0) };
        /// <summary>
        /// Taken from lm.RaidPoint on "raidapset". It is added to the execute URL when positive,
        /// and the value 3 switches RegistAction and ModeAction to heavier staging and more
        /// overlap.
        /// </summary>
        int usePoint = 0;
        /// <summary>
        /// Set to 2.6 s when the scenario request starts and decremented through both loading and
        /// battle setup. If the server takes 1.0 s, BattleSetup waits roughly 1.6 s more before the
        /// first action.
        /// </summary>
        float waitTimer = 0f;
        float MotionInterval = 0f;
        /// <summary>
        /// Index of the player whose action defeated the monster; the Win camera and jump use it.
        /// It keeps 0 if no defeat is recorded.
        /// </summary>
        int surviving_player_no = 0;
        /// <summary>
        /// Copied from MapInfo in CreateScene and handed to Loading on rematch so the same map
        /// reloads.
        /// </summary>
        int mapModelId = 0;

        /// <summary>
        /// −1 means no recover item. ApiProgress maps 11, 12 and 21 to recover effects after a
        /// successful call and then resets it to −1.
        /// </summary>
        int recoverItemId = -1;
        /// <summary>
        /// Starts true and is overwritten only when the scenario response carries a "usePotion"
        /// key. Without that key the previous value decides whether UsePotion runs.
        /// </summary>
        bool isUsedPotion = true;
        /// <summary>
        /// One cure effect per player, created in ModeUsePotionStart and destroyed when the
        /// sequence ends.
        /// </summary>
        EffectObject[] potionObjs = null;
        /// <summary>
        /// Next potion effect to start. When it reaches potionObjs.Length, every effect has been
        /// started.
        /// </summary>
        int potionCurrentIndex = 0;
        float potionStartTime = 0f;

        /// <summary>
        /// Released in Destroy.
        /// </summary>
        private EaNGUIManager.AtlasLoader nguiAtlasLoader;

        // プレイヤー名の座標調整
        private static Vector3 posOffset = new Vector3(0f, 0, 0f);

        /// <summary>
        /// Skip UI created in BattleStart. Its callback only sets isSkipBattle, and
        /// DestroyPlayingActionUI removes it on win, lose or destroy.
        /// </summary>
        private BossBattlePlayingActionUI playingActionUI = null;
        /// <summary>
        /// Set by the skip button. It is acted on in RegistAction or Action, never in the callback,
        /// so skipping happens on the scene's own update.
        /// </summary>
        private bool isSkipBattle = false;

        /// <summary>
        /// Total number of items to wait for. Both counters are recomputed on every IsCreateDone
        /// call.
        /// </summary>
        int LoadDataNumber = 0;
        int LoadDataCount = 0;

        /// <summary>
        /// Registers the handlers for each mode, then selects Init, so the real setup happens in
        /// ModeInit through the state machine rather than here.
        /// </summary>
        private void Init()
        {
            processes = new ProcessStateTransition<Modes>();
            processes.Add(Modes.Init, ModeInit);
            processes.Add(Modes.Demo, ModeDemoStart, ModeDemo, null);
            processes.Add(Modes.UpdateBattleGUI, ModeUpdateBattleGUI);
            processes.Add(Modes.SelectCommand, ModeSelectCommand);
            processes.Add(Modes.ChangeEquip, ModeChangeEquipStart, ModeChangeEquipProcess, null);
            processes.Add(Modes.ScenarioLoad, ModeScenarioLoadStart, ModeScenarioLoadProcess, null);
            processes.Add(Modes.UsePotion, ModeUsePotionStart, ModeUsePotionProcess, null);
            processes.Add(Modes.BattleStart, ModeBattleSetupStart, ModeBattleSetupProcess, null);
            processes.Add(Modes.RegistAction, ModeRegistAction);
            processes.Add(Modes.Action, ModeAction);
            processes.Add(Modes.Win, ModeWinStart, ModeWinProcess, null);
            processes.Add(Modes.Lose, ModeLoseStart, ModeLoseProcess, null);
            processes.Add(Modes.Result, ModeResultStart, ModeResultProcess, null);
            processes.Add(Modes.ApiProgress, ModeApiProgressStart, ModeApiProgressProcess, ModeApiProgressEnd);
            processes.Add(Modes.ApiError, ModeApiErrorStart, ModeApiErrorProcess, null);
            processes.Add(Modes.Exit, ModeExit, null, null);
            processes.Change(Modes.Init);

            // Created once here and reused by every best-equip request through Init(API_ID) and
            // Start.
            raidApiConnect = new ApiConnect();
        }

        /// <summary>
        /// Lazy singleton. Delete clears the reference, so the next call after a Delete builds a
        /// fresh scene.
        /// </summary>
        public static SceneTyrantBattle GetInstance()
        {
            if (instance == null)
            {
                instance = new SceneTyrantBattle();
            }
            return instance;
        }

        /// <summary>
        /// Disposes before clearing, so the GUI, models and tasks are released even though the
        /// instance reference is dropped.
        /// </summary>
        public static void Delete()
        {
            instance?.DisposeScene();
            instance = null;
        }

        /// <summary>
        ///     シーン開始時の処理
        /// </summary>
        public override void OnStart()
        {
            Init();
        }

        /// <summary>
        ///     シーンが再開された時の処理
        /// </summary>
        public override void OnResume()
        {
            // Resuming keeps the running scene; the full setup runs only if it was never started.
            if (processes == null)
            {
                Init();
            }
        }

        /// <summary>
        ///     シーン中断時の処理
        /// </summary>
        public override void OnSuspend()
        {
        }

        /// <summary>
        ///     シーン終了時の処理
        /// </summary>
        public override void OnEnd()
        {
            // Ending the scene deletes the singleton, so a later GetInstance does not see leftover
            // battle state.
            Delete();
        }

        /// <summary>
        ///     シーン処理
        /// </summary>
        public override void OnProcess()
        {
            // Runs the mode first and the tasks second, so tasks that a mode adds this frame are
            // already in the manager when its Update runs.
            processes.Process();
            if (taskManager != null)
            {
                taskManager.Update();
            }
            if (bossCamera != null)
            {
                bossCamera.Update(Time.deltaTime);
            }

            // Runs every frame because the camera moves and the labels must follow the players on
            // screen.
            UpdatePlayerNames();
        }

        /// <summary>
        ///     シーン描画
        /// </summary>
        public override void OnDraw()
        {
        }

        /// <summary>
        ///     戻るボタン判定（Android専用処理）
        /// </summary>
        public override void OnBackScene()
        {
            // During the demo, prepare and command stages, back is turned into the "raidreturn"
            // command, which ModeSelectCommand handles like the return button. Exit ignores it;
            // battle, API and result modes show the quit dialog instead.
            switch (processes.Current)
            {
                case Modes.Demo:
                case Modes.UpdateBattleGUI:
                case Modes.SelectCommand:
                    lm.RaidCommand = "raidreturn";
                    break;
                case Modes.Exit:
                    break;
                default:
                    this.OpenApplicationQuitDialog();
                    break;
            }
        }

        /// <summary>
        ///     コマンド判定
        /// </summary>
        private bool isCommand(string command)
        {
            // A command stays set in the layout manager until ClearCommand, so each handler that
            // reacts to one clears it itself.
            return string.Compare(lm.RaidCommand, command) == 0;
        }

        /// <summary>
        ///     シーン生成（参加メンバー・対ボスモンスターについて）
        /// </summary>
        public void CreateScene(MonsterInfo monsterInfo, MapInfo mapInfo, int playerCount = 3)
        {
            // プレイヤー読込
            playerObjRef = new CharObject[playerCount];
            // Both arrays are sized by playerCount (default 3). UpdatePlayerNames, UpdateHpBar and
            // ModeInit all pick playerPos[playerCount − 1], whose rows hold 1, 2 and 3 positions.
            weaponObj = new WeaponObject[playerCount];
            for (int i = 0; i < playerCount; i++)
            {
                // These references are fetched again in ModeInit and ModeChangeEquipProcess,
                // because the shared player objects can be replaced.
                CharObject player = GameVariables.GetPlayerObjectAt(i);
                playerObjRef[i] = player;
                weaponObj[i] = GameVariables.GetWeaponObjectAt(i);
            }

            // モンスター読込
            monsterObj = monsterInfo.Load();

            // マップ読込
            mapObject = mapInfo.Load();
            // Kept separately from mapObject so a rematch can pass the id after the map object is
            // cleared.
            mapModelId = mapInfo.mapModelId;

            // The effect asset lives in GameVariables and is created on first use. Destroy clears
            // it, so the next CreateScene loads it again.
            if (GameVariables.effectAsset == null)
            {
                GameVariables.effectAsset = new EffectAsset(ResourceManager.LoadAssetCacheOrDownload(EffectAsset.Path));
            }
            effectAsset = GameVariables.effectAsset;
        }


        /// <summary>
        /// ロード済みデータ数
        /// </summary>
        /// <returns></returns>
        public int getLoadDataNumber()
        {
            return LoadDataNumber;
        }
        /// <summary>
        /// ロード中のデータ数
        /// </summary>
        /// <returns></returns>
        public int getLoadDataCount()
        {
            return LoadDataCount;
        }

        // シーン読込待機終了通知
        public bool IsCreateDone()
        {
            // Total = players + monster + map + effect asset; with 3 players that is 6. The checks
            // run in that order and stop at the first unfinished item, so LoadDataCount counts the
            // leading finished items. A null monster or map counts as loaded.
            LoadDataCount = 0;
            LoadDataNumber = playerObjRef.Length + 1 + 1 + 1;


            for (int i = 0; i < playerObjRef.Length; i++)
            {
                if (!GameVariables.isDoneSharedPlayer(i))
                {
                    return false;
                }
                LoadDataCount++;
            }

            if (monsterObj != null && !monsterObj.IsLoadDone)
            {
                return false;
            }
            LoadDataCount++;

            if (mapObject != null && !mapObject.IsLoadDone)
            {
                return false;
            }
            LoadDataCount++;

            if (!effectAsset.IsLoadDone)
            {
                return false;
            }
            LoadDataCount++;

            return true;
        }

        /// <summary>
        ///     シーン破棄
        /// </summary>
        public void DisposeScene()
        {
            // Also reached through Delete from OnEnd.
            Destroy();
        }

        private void dispBossInfo(bool visibility)
        {
            // Uses display layer 0 of both the gauge sprite and the bar. Both exist only after
            // ModeInit, so this must not run earlier.
            bossHpImage.SetDispFlag(0, visibility);
            bossHpBar.SetDispFlag(0, visibility);
        }

        private void Destroy()
        {
            // Releases scene-owned objects and the shared effect asset. Players are only hidden,
            // not destroyed, since their objects come from GameVariables. UnloadUnusedAssets runs
            // last, after every reference here has been dropped.
            if (darkSmog) { UnityEngine.Object.Destroy(darkSmog); darkSmog = null; }
            if (bossCamera != null) { bossCamera.Destroy(); bossCamera = null; }
            effectAsset = null;
            GameVariables.effectAsset?.Clear(); GameVariables.effectAsset = null;
            ModelObject.safeClear(ref mapObject);
            ModelObject.safeClear(ref monsterObj);
            foreach (CharObject p in playerObjRef) p?.SetVisible(false); playerObjRef = null;
            weaponObj = null;
            if (bossHpImage != null) { bossHpImage.Destroy(); bossHpImage = null; }
            if (bossHpBar != null) { bossHpBar.Destroy(); bossHpBar = null; }
            // The arrays are walked and nulled element by element before the array reference is
            // dropped.
            if (hpBar != null) { for (int i = 0; i < hpBar.Length; i++) { hpBar[i].Destroy(); hpBar[i] = null; } hpBar = null; }
            if (damageNum != null) { for (int i = 0; i < damageNum.Length; i++) { damageNum[i].Destroy(); damageNum[i] = null; } damageNum = null; }
            if (nameObjs != null) { foreach (PlayerNameObject o in nameObjs) o.Destroy(); nameObjs = null; }
            if (taskManager != null) { taskManager.Clear(); taskManager = null; }
            if (nguiAtlasLoader != null) { nguiAtlasLoader.Release(); nguiAtlasLoader = null; }
            DestroyNguiParts();

            // 不要リソースの解放
            Resources.UnloadUnusedAssets();
        }

        /// <summary>
        /// Stops the replay at once and jumps to the result the server already decided. It kills
        /// every queued task, closes the skip layout, hides the boss and player gauges, popups and
        /// names, and snaps the camera to standby.
        /// </summary>
        public void SkipBattle()
        {
            lm.CloseLayout(null, "SceneTyrantBattle:raidskip");
            lm.ClearCommand();

            dispBossInfo(false);
            taskManager.KillAll(true);

            // The outcome comes from the scenario data, so skipping changes only what is shown,
            // not who wins.
            if (scenarioInfo.IsResultWin)
            {
                processes.Change(Modes.Win);
            }
            else
            {
                processes.Change(Modes.Lose);
            }

            // SkipMove ends any camera move in progress before the new standby move (1.6 s)
            // starts, so the camera does not finish an attack shot first.
            bossCamera.SkipMove();
            bossCamera.StopShake();
            bossCamera.ChangeMode(BossCameraMode.CameraBattleStandby, monsterObj.transform.position, 1.6f);

            if (hpBar != null)
            {
                foreach (var h in hpBar)
                {
                    h.SetDispFlag(0, false);
                }
            }
            if (damageNum != null)
            {
                foreach (var d in damageNum)
                {
                    d.SetDispFlag(0, false);
                }
            }
            SetVisiblePlayerNames(false);

            // Reset so a later scenario starts again from action 0.
            playingSequenceIndex = -1;

            isSkipBattle = false;
        }

        /// <summary>
        /// Labels are anchored at the fixed stand positions, not the animated models. With 2
        /// players, row 1 gives (50,0,0) and (−50,0,0); −40 is handed on as the screen-height
        /// offset.
        /// </summary>
        private void UpdatePlayerNames()
        {
            if (playerObjRef != null && nameObjs != null)
            {
                for (int i = 0; i < playerObjRef.Length; i++)
                {
                    Vector3 pos = playerPos[playerObjRef.Length - 1][i] + posOffset;
                    nameObjs[i].SetWorldPositionWithScreenHeight(pos, -40f);
                }
            }
        }

        private void SetVisiblePlayerNames(bool b)
        {
            if (nameObjs != null)
            {
                foreach (PlayerNameObject obj in nameObjs)
                {
                    obj.SetVisible(b);
                }
            }
        }

        /// <summary>
        /// Loads the gauges from the current HP percentages. ResetAnimation makes them show the
        /// value right away, and the boss gauge stays hidden until BattleSetup shows it.
        /// </summary>
        private void setHPBar()
        {
            bossHpBar.Ratio = monsterObj.Info.HpPercent;
            bossHpBar.ResetAnimation();

            dispBossInfo(false);

            for (int i = 0; i < playerObjRef.Length; i++)
            {
                hpBar[i].Ratio = GameVariables.GetPlayerInfoAt(i).HpPercent;
                hpBar[i].ResetAnimation();
            }
        }

        /// <summary>
        /// Projects each player's stand point to screen space and converts it to layer coordinates.
        /// Unity's screen y grows upward, so y is flipped: with Screen.height 1280, scr.y 1000 and
        /// ScreenRateY 2, y = (1280 − 1000) / 2 = 140.
        /// </summary>
        private void UpdateHpBar()
        {
            for (int i = 0; i < hpBar.Length; i++)
            {
                Vector3 pos = playerPos[playerObjRef.Length - 1][i] + posOffset;
                pos.y += charaHeight;
                Vector3 scr = bossCamera.mainCamera.WorldToScreenPoint(pos);
                scr.x /= DRLayer2D.ScreenRateX;
                scr.y = (Screen.height - scr.y) / DRLayer2D.ScreenRateY;
                // A point with depth at or before the near clip plane is behind or too close to
                // the camera, so its bar is hidden instead of drawn at a wrong place.
                hpBar[i].SetDispFlag(0, (scr.z > bossCamera.mainCamera.nearClipPlane));
                hpBar[i].x = scr.x;
                hpBar[i].y = scr.y;
                hpBar[i].Animate();
            }

            bossHpBar.Animate();
        }

        /// <summary>
        /// Returns null when the manager refuses a task. The popup slot is 0 for the monster and
        /// the player index otherwise. The task lives as long as the popup's Animate returns true,
        /// then restores the player bar's dim alpha.
        /// </summary>
        private TaskInfo AddTaskDamagePopup(CharacterID id, int damage, int bonus, float hpPercent, int hp)
        {
            TaskInfo task = taskManager.Add();
            if (task == null)
            {
                return null;
            }

            int idx = BossScenarioInfo.IsMonster(id) ? 0 : (int)id;
            task.OnStart = (t) =>
            {
                Vector3 pos = Vector3.zero;
                GuiSpriteID damageId = GuiSpriteID.SILVER_BIG_NUM_0;
                GuiSpriteID bonusId = GuiSpriteID.RAID_BOSS_BONUS_DAMAGE_NUM0;
                if (BossScenarioInfo.IsMonster(id))
                {
                    pos = monsterPos[0] + posOffset;
                    // The popup rises by the y of the monster's touch node when it exists, so it
                    // shows near the body and not at the feet.
                    if (monsterObj.TouchNull)
                    {
                        pos.y += monsterObj.TouchNull.position.y;
                    }
                    // The cast to float keeps the ratio from rounding to 0 in integer division: hp
                    // 4500 of MaxHP 9000 gives 0.5.
                    bossHpBar.Ratio = (float)hp / (float)monsterObj.Info.MaxHP;
                }
                else if (BossScenarioInfo.IsPlayer(id))
                {
                    pos = playerPos[playerObjRef.Length - 1][(int)id] + posOffset;
                    pos.y += 25f;
                    damageId = GuiSpriteID.RAID_USER_DAMAGE_NUM0;
                    // The server's percentage is used for players, and the bar is brought to full
                    // alpha while the popup is shown.
                    hpBar[(int)id].Ratio = hpPercent;
                    hpBar[(int)id].SetAlpha(1f);
                }
                else
                {
                }
                damageNum[idx].Play(damage, bonus, pos, damageId, bonusId);
            };
            task.OnProgress = (t) =>
            {
                if (!damageNum[idx].Animate(t.ElapsedTime))
                {
                    if (BossScenarioInfo.IsPlayer(id))
                    {
                        hpBar[(int)id].SetAlpha(0.6f);
                    }
                    t.Killed = true;
                }
            };
            return task;
        }

        private TaskInfo AddTaskMotion(CharacterID charaId, string motion)
        {
            return AddTaskMotion(charaId, new string[] { motion });
        }

        /// <summary>
        /// Plays a list of motion names on one character when the task starts and keeps the task
        /// alive for a computed time. Names are compared with the enum ToString values plus a few
        /// literals. OnProgress is attached inside OnStart, so timing begins only after any
        /// SleepTime the caller sets.
        /// </summary>
        private TaskInfo AddTaskMotion(CharacterID charaId, string[] motions)
        {
            TaskInfo task = taskManager.Add();
            if (task != null)
            {
                task.OnStart = (obj) =>
                {
                    GameObject chara = null;
                    float t = 0f;
                    if (BossScenarioInfo.IsPlayer(charaId))
                    {
                        int idx = BossScenarioInfo.ToPlayerIndex(charaId);
                        CharObject player = playerObjRef[idx];
                        foreach (var motion in motions)
                        {
                            if (motion == CharObject.Motions.Damage.ToString())
                            {
                                player.Play(CharObject.Motions.Damage, 0.1f);
                            }
                            else if (motion == "DamageC")
                            {
                                // "DamageC" plays the damage motion at 0, 0.3 and 0.6, giving the
                                // repeated flinch used for area attacks.
                                player.Play(CharObject.Motions.Damage, 0f);
                                player.Play(CharObject.Motions.Damage, 0.3f, true);
                                player.Play(CharObject.Motions.Damage, 0.6f, true);
                            }
                            else if (motion == CharObject.Motions.Death.ToString())
                            {
                                player.PlayDeath(0.1f);
                            }
                            else if (motion == CharObject.Motions.IdlingB.ToString())
                            {
                                player.PlayIdling(0.2f);
                            }
                            else if (motion == CharObject.Motions.Idling.ToString())
                            {
                                player.PlayIdling(0.2f, false, false);
                            }
                            else if (motion == CharObject.Motions.AttackSkill01.ToString())
                            {
                                player.PlaySkill01(0.1f);
                            }
                            else if (motion == CharObject.Motions.Jump.ToString())
                            {
                                player.PlayJump(0.5f);
                                // Jump adds its clip length to the task lifetime. For the monster,
                                // damage, death and attack names each add their clip length + 0.1,
                                // while idling adds nothing.
                                t += player.obj.animation.GetClip(motion).length;
                            }
                            else if (motion == "Attack01")
                            {
                                player.PlayAttack(0.1f, 0);
                            }
                            else if (motion == "Attack02")
                            {
                                player.PlayAttack(0.1f, 1);
                            }
                            else if (motion == "Attack03")
                            {
                                player.PlayAttack(0.1f, 2);
                            }
                        }
                        chara = playerObjRef[idx].obj;
                    }
                    else if (BossScenarioInfo.IsMonster(charaId))
                    {
                        foreach (var motion in motions)
                        {
                            bool isAttack = false;
                            if (motion == MonsterObject.Motions.Damage1.ToString())
                            {
                                monsterObj.Play(MonsterObject.Motions.Damage1, 0.05f);
                                isAttack = true;
                            }
                            else if (motion == MonsterObject.Motions.Damage2.ToString())
                            {
                                monsterObj.Play(MonsterObject.Motions.Damage2, 0.05f);
                                isAttack = true;
                            }
                            else if (motion == MonsterObject.Motions.Death.ToString())
                            {
                                monsterObj.Play(MonsterObject.Motions.Death, 0.5f, true);
                                isAttack = true;
                            }
                            else if (motion == MonsterObject.Motions.Idling.ToString())
                            {
                                monsterObj.Play(MonsterObject.Motions.Idling, 0.5f, true);
                            }
                            else if (motion == MonsterObject.Motions.Attack1.ToString())
                            {
                                monsterObj.PlayAttack1(0.1f);
                                isAttack = true;
                            }
                            else if (motion == MonsterObject.Motions.Attack2.ToString())
                            {
                                monsterObj.PlayAttack2(0.1f, true);
                                isAttack = true;
                            }
                            if (isAttack)
                            {
                                t += monsterObj.obj.animation.GetClip(motion).length + 0.1f;
                            }
                        }
                        chara = monsterObj.obj;
                    }
                    else
                    {
                    }
                    task.UserData = chara;
                    // If the character has a default animation clip, its length replaces the time
                    // summed above.
                    if (chara && chara.animation.clip)
                    {
                        t = chara.animation.clip.length;
                    }

                    task.OnProgress = (obj2) =>
                    {
                        // A character that no longer exists kills the task on its next update
                        // instead of waiting.
                        if (chara)
                        {
                            if (task.ElapsedTime >= t)
                            {
                                obj2.Killed = true;
                            }
                        }
                        else
                        {
                            obj2.Killed = true;
                        }
                    };
                };
            }
            return task;
        }

        /// <summary>
        /// Spawns a named effect on a player or the monster when the task starts and removes it
        /// when its default clip has played. The name prefix decides placement. Player "effect_a_"
        /// and "effect_s_" effects are parented to the character, or to a wrapper when scale &gt;
        /// 0; "effect_cure_" only adds the item's sound at a world position; monster effects are
        /// offset around the touch node.
        /// </summary>
        private TaskInfo AddTaskEffect(string name, CharacterID charaId, ActionConfig ac = null, float scale = 0f)
        {
            TaskInfo task = taskManager.Add();
            if (task != null)
            {
                task.OnStart = (obj) =>
                {
                    EffectObject effect = null;
                    GameObject chara = null;
                    float t = 0f;
                    if (BossScenarioInfo.IsPlayer(charaId))
                    {
                        int idx = BossScenarioInfo.ToPlayerIndex(charaId);
                        chara = playerObjRef[idx].obj;
                    }
                    else if (BossScenarioInfo.IsMonster(charaId))
                    {
                        chara = monsterObj.obj;
                    }

                    if (chara)
                    {
                        effect = effectAsset.Create(name);
                        if (effect != null)
                        {
                            effect.Obj.transform.position = chara.transform.position;
                            effect.Obj.transform.rotation = chara.transform.rotation;

                            // Among "effect_a_" names, "effect_a_0…", "effect_a_11…" and
                            // "effect_a_12…" get different wrappers. Any other "effect_a_" name,
                            // or scale 0, stays parented to the character itself.
                            if (BossScenarioInfo.IsPlayer(charaId) && name.StartsWith("effect_a_"))
                            {
                                effect.Obj.transform.parent = chara.transform;
                                if(0f < scale)
                                {
                                    GameObject wrapper;
                                    int idx = BossScenarioInfo.ToPlayerIndex(charaId);
                                    WeaponObject wobj = weaponObj[idx];
                                    if (name.StartsWith("effect_a_0"))
                                    {
                                        wrapper = AbilityInfo.createCastEffectWrapper("effectW0", chara.transform, scale, wobj);
                                        effect.Obj.transform.parent = wrapper.transform;
                                    }
                                    else if (name.StartsWith("effect_a_11"))
                                    {
                                        wrapper = AbilityInfo.createCastEffectWrapperR("effectW1", wobj.transform.parent, scale, wobj);
                                        effect.Obj.transform.parent = wrapper.transform;
                                    }
                                    else if (name.StartsWith("effect_a_12"))
                                    {
                                        wrapper = AbilityInfo.createImpactEffectWrapperR("effectW2", playerObjRef[idx].transform, ac, wobj);
                                        effect.Obj.transform.parent = wrapper.transform;
                                    }
                                }
                                // After reparenting, the local transform is reset, so the effect
                                // sits at its parent's origin instead of keeping the world pose
                                // copied above.
                                effect.Obj.transform.localPosition = Vector3.zero;
                                effect.Obj.transform.localRotation = Quaternion.identity;
                                effect.Obj.transform.localScale = Vector3.one;


                            }
                            else if (BossScenarioInfo.IsPlayer(charaId) && name.StartsWith("effect_s_") )
                            {
                                effect.Obj.transform.parent = chara.transform;
                                if (0f < scale)
                                {
                                    GameObject wrapper = AbilityInfo.createCastEffectWrapperA("effectWA", chara.transform, scale);
                                    effect.Obj.transform.parent = wrapper.transform;
                                }
                                effect.Obj.transform.localPosition = Vector3.zero;
                                effect.Obj.transform.localRotation = Quaternion.identity;
                                effect.Obj.transform.localScale = Vector3.one;                                

                            }
                            else if (BossScenarioInfo.IsPlayer(charaId) && name.StartsWith("effect_cure_"))
                            {
                                CntlAudio audio = CntlAudio.GetInstance();
                                // The sound is looked up by turning the effect name back into a
                                // recover item type, so cure effect names must match RecoverItem
                                // names.
                                audio.playSe((new RecoverItem(RecoverItem.NameToType(name))).Se, 1.5f);
                            }
                            else if (BossScenarioInfo.IsMonster(charaId))
                            {
                                // Randomizes x within 25% of the touch node's half-width and
                                // pushes z forward 60% of its half-depth, relative to the monster.
                                // With extents.x 10, x falls in [−2.5, 2.5]. "effect_h_0001" is
                                // also raised by half the height.
                                Bounds bound = monsterObj.TouchNull.renderer.bounds;
                                effect.Obj.transform.Translate(new Vector3(
                                    UnityEngine.Random.Range(-bound.extents.x * 0.25f, bound.extents.x * 0.25f),
                                    name.Contains("effect_h_0001") ? bound.extents.y * 0.5f : 0f,
                                    (bound.extents.z * 0.6f)
                                ), chara.transform);
                            }
                        }
                        else
                        {
                        }
                    }
                    else
                    {
                    }


                    task.UserData = effect;
                    // Lifetime is the effect's default clip length. Without a clip t stays 0, so
                    // the task is killed on its first update.
                    if (effect != null && effect.Obj.animation.clip)
                    {
                        t = effect.Obj.animation.clip.length;
                    }
                    task.OnProgress = (obj2) =>
                    {
                        var e = obj2.UserData as EffectObject;
                        if (e != null)
                        {
                            if (obj2.ElapsedTime >= t)
                            {
                                task.Killed = true;
                            }
                        }
                        else
                        {
                            task.Killed = true;
                        }
                    };
                    task.OnKilling = (obj2) =>
                    {
                        if (effect != null)
                        {
                            // Every wrapper built above is named with the "effectW" prefix, so
                            // this check finds the wrapper and destroys it along with the effect.
                            if(effect.Obj.transform.parent != null 
                                && effect.Obj.transform.parent.gameObject.name.StartsWith("effectW")) {
                                UnityEngine.Object.Destroy(effect.Obj.transform.parent.gameObject);
                            }
                            effect.Destroy();
                        }
                    };
                };
            }
            return task;
        }

        /// <summary>
        /// Adds one cure effect task for each of the player1–player3 IDs. Called after a successful
        /// API call that used a recover item.
        /// </summary>
        public void SetRecoverEffect(RecoverItem.Type type)
        {
            RecoverItem item = new RecoverItem(type);
            var name = item.Name;

            AddTaskEffect(name, CharacterID.player1, null);
            AddTaskEffect(name, CharacterID.player2, null);
            AddTaskEffect(name, CharacterID.player3, null);
        }

        /// <summary>
        /// Fills ainfo.Config, the set of motion, effect and sound names that RegistAction stages.
        /// Player weapon attacks use the weapon type, rarity and a random variant 0–2. Abilities
        /// are looked up by the player's ability attributes, with action 0 as the fallback. Monster
        /// attacks are chosen by range and element.
        /// </summary>
        private void SetupActionConfig(BossActionInfo ainfo)
        {
            if (BossScenarioInfo.IsPlayer(ainfo.ActorID))
            {
                // Player IDs are used directly as indexes into playerObjRef and weaponObj.
                CharObject player = playerObjRef[(int)ainfo.ActorID];
                if (ainfo.ActionType == AttackType.weapon)
                {
                    WeaponObject wobj = null;
                    int idx = (int)ainfo.ActorID;
                    // The weapon is fetched again if it was missing. An unloaded or missing weapon
                    // falls back to the Sword type with rarity 0.
                    if (weaponObj[idx] == null)
                    {
                        WeaponObject w = GameVariables.GetWeaponObjectAt(idx);
                        if (w != null)
                        {
                            weaponObj[idx] = w;
                        } else {
                            Main.SendErrorLog("SetupActionConfig weapon null No " + idx, true);                            
                        }
                    }
                    if (weaponObj[idx] != null)
                    {
                        // A weapon whose model is still loading is treated like a missing one for
                        // effect selection.
                        if (weaponObj[idx].IsLoadDone)
                        {
                            wobj = weaponObj[idx];
                        }
                    }
                    var wtype = wobj == null ? WeaponObject.Types.Sword : wobj.Type;
                    ainfo.Config = AbilityInfo.getWeaponEffectConfig(wtype, wobj == null ? 0 : wobj.rarity, rand.Next(3));
                }
                else if (ainfo.ActionType == AttackType.ability)
                {
                    AbilityInfo info = player.Info.Ability;
                    ainfo.Config = AbilityInfo.Find(info.effectId, info.color, info.type, info.rarity);
                    if (ainfo.Config == null)
                    {
                        ainfo.Config = AbilityInfo.FindByActionID(0); // デフォルト
                    }
                }
                else
                {
                }
            }
            else if (BossScenarioInfo.IsMonster(ainfo.ActorID))
            {
                if (ainfo.AttackRange == TargetType.single)
                {
                    // モンスター通常攻撃
                    ainfo.Config = AbilityInfo.FindByActionID(900015 + monsterObj.Info.element);
                }
                else if (ainfo.AttackRange == TargetType.all)
                {
                    // Hommage-FOUR コール・オブ・チェインズ(属性によってEFFECT名を変える）
                    ainfo.Config = AbilityInfo.FindByActionID(900021 + monsterObj.Info.element);
                }
            }
            else
            {
            }
        }

        /// <summary>
        /// Builds the battlefield from the objects loaded by CreateScene. It places the monster,
        /// players and weapons, sets up the sky and the boss camera, and creates HP bars, damage
        /// popups and name labels. It ends loading and creates the TaskManager last, so no task can
        /// be added before this runs.
        /// </summary>
        private void ModeInit()
        {
            // モンスターセットアップ
            monsterObj.Create();
            monsterObj.transform.position = monsterPos[0] + posOffset;
            monsterObj.transform.rotation = Quaternion.Euler(monsterAngle[0]);
            monsterObj.PlayIdling(0f);
            monsterObj.SetEnabledShadow(false);

            // プレイヤーセットアップ
            for (int i = 0; i < playerObjRef.Length; i++)
            {
                playerObjRef[i] = GameVariables.GetPlayerObjectAt(i);
                // Places each shared player at its stand position for the current player count.
                // The player is turned to face the monster and hidden until the demo ends.
                GameVariables.createSharedPlayer(i, playerPos[playerObjRef.Length - 1][i] + posOffset, Quaternion.identity);
                playerObjRef[i]?.transform.LookAt(monsterObj.transform);
                playerObjRef[i].PlayIdling(0);
                playerObjRef[i].SetVisible(false);
            }

            // 武器セットアップ
            for (int i = 0; i < weaponObj.Length; i++)
            {
                weaponObj[i] = GameVariables.GetWeaponObjectAt(i);
            }

            // マップセットアップ
            mapObject.Create();
            // The sky follows the map's clear flags and type so it matches the loaded stage.
            SkyManager.clearFlags = mapObject.clearFlags;
            SkyManager.Type = mapObject.SkyType;
            SkyManager.Enable();

            bossCamera = new BossCamera(80, mapObject.FarClip);
            bossCamera.LoadConfig("BossCameraConfig");
            bossCamera.Center = monsterObj.transform.position;
            bossCamera.ChangeMode(BossCameraMode.CameraDemo1, monsterObj.transform.position);
            // SkipMove snaps to the first demo shot instead of moving from the camera's previous
            // pose.
            bossCamera.SkipMove();

            bossHpBar = new Torteza.ea.eaGui.GuiHpBar(1, new Rect(10, 10, 440, 10));
            // Centered horizontally, one sixteenth of the virtual height down from the viewport
            // top. With a virtual height of 1136 the bar sits 71 units below the viewport's y.
            bossHpBar.x = DRLayer2D.VirtualScreenWidth / 2;
            bossHpBar.y = DRLayer2D.VirtualScreenHeight / 16 + DRLayer2D.viewportRect.y;
            bossHpBar.SetDispFlag(0, true);
            bossHpImage = GuiTextures.CreateSprite(GuiSpriteID.RAID_BOSS_HP);
            bossHpImage.priority = 101;
            // Position is relative to the bar, its parent, and aligns the label's left edge with
            // the bar's. A 440-wide bar and a 100-wide label give (−220 + 50) × ScreenScaleMin.
            bossHpImage.x = (-bossHpBar.w / 2f + bossHpImage.w / 2f) * DRLayer2D.ScreenScaleMin;
            bossHpImage.y = (-bossHpBar.h) * DRLayer2D.ScreenScaleMin;
            bossHpImage.parent = bossHpBar.obj;

            hpBar = new Torteza.ea.eaGui.GuiHpBar[playerObjRef.Length];
            damageNum = new Torteza.ea.eaGui.GuiNumPopup[playerObjRef.Length];
            for (int i = 0; i < playerObjRef.Length; i++)
            {
                hpBar[i] = new Torteza.ea.eaGui.GuiHpBar(0, new Rect(10, 10, 100, 10));
                // Player bars start dimmed to 0.6 alpha. Damage popups and the attacker highlight
                // task raise them to 1 while active.
                hpBar[i].SetAlpha(0.6f);
                damageNum[i] = new Torteza.ea.eaGui.GuiNumPopup();
            }

            nameObjs = new PlayerNameObject[playerObjRef.Length];
            for (int i = 0; i < nameObjs.Length; i++)
            {
                nameObjs[i] = new PlayerNameObject();
                nameObjs[i].Create("Player_" + (i + 1), bossCamera.mainCamera);

                // An empty name falls back to "Player N", with N counted from 1.
                if (string.IsNullOrEmpty(playerObjRef[i].Info.Name))
                {
                    nameObjs[i].SetPlayerName("Player " + (i + 1));
                }
                else
                {
                    nameObjs[i].SetPlayerName(playerObjRef[i].Info.Name);
                }
                nameObjs[i].SetVisible(false);
            }

            // 準備終了
            Loading.end();

            taskManager = new TaskManager();

            processes.Change(Modes.Demo);
        }

        /// <summary>
        /// Opening demo driven by one task: dark smoke at the monster, a widening camera pull from
        /// field of view 115 to 80 over 2.4 s, and a monster Move animation when it has one. The
        /// task ends the demo once the layouts have loaded after at least 2.7 s, or at 4.2 s
        /// regardless. It then reveals the players and goes to SelectCommand.
        /// </summary>
        private void ModeDemoStart()
        {
            this.SetEnabledBackScene(true);
            setHPBar();
            lm.OpenLayout(40, LayoutUrl.GetUrl(LayoutUrl.PARTS_URL.TYRANT_PREPARE));
            lm.OpenIndicator();

            // 演出
            TaskInfo task = taskManager.Add();
            if (task != null)
            {
                Bounds bound = monsterObj.TouchNull.renderer.bounds;
                darkSmog = UnityEngine.Object.Instantiate(Resources.Load("prefabs/particles/effect/darkSmog/darkSmog")) as GameObject;
                Vector3 smogPos = monsterObj.TouchNull.transform.position;
                // The smoke keeps the touch node's x and z but drops to a tenth of its height,
                // near the ground.
                smogPos.y *= 0.1f;
                darkSmog.transform.position = smogPos;
                ParticleEmitter particle = darkSmog.particleEmitter;
                // Low-spec devices get shorter-lived and fewer particles. Prewarm fills the
                // emitter so the smoke is already dense on the first frame.
                if (GameSetting.IsLowSpecDevice())
                {
                    particle.minEnergy = 2.3f;
                    particle.maxEnergy = 3.0f;
                    particle.minEmission = 16;
                    particle.maxEmission = 28;
                }
                ParticleEmitterErrata.prewarm(particle);

                BossCameraConfig demo1Config = bossCamera.getConfig(BossCameraMode.CameraDemo1);
                BossCameraConfig demo2Config = bossCamera.getConfig(BossCameraMode.CameraDemo2);
                float demoDistanceOffset;
                // Both demo shots are pushed back by the monster's size along x, measured from its
                // root to the corner of the touch node's bounds. Larger monsters get a farther
                // camera.
                Vector3 diff = (monsterObj.TouchNull.transform.position + bound.extents) - monsterObj.transform.position;
                demoDistanceOffset = diff.x;
                demo1Config.DistanceOffset = demoDistanceOffset * 1.9f - bossCamera.RotateRadius;
                demo2Config.DistanceOffset = demoDistanceOffset * 1.7f - bossCamera.RotateRadius;
                bossCamera.Update(Time.deltaTime);

                CntlAudio.GetInstance().playSe(CntlAudio.SE_ID.se_ex001, 1.5f);
                bossCamera.ChangeMode(BossCameraMode.CameraDemo2, monsterObj.CameraLookAt + Vector3.up * bound.extents.y * 0.2f, 0.8f);

                AnimationCurve anim = AnimationCurve.EaseInOut(0.0f, 115, 2.4f, 80);
                task.OnProgress = (t) =>
                {
                    GameVariables.cameraManager.setFov(anim.Evaluate(t.ElapsedTime));
                    if ((2.7f <= t.ElapsedTime && lm.IsLoadFinishedAll()) || 4.2f <= t.ElapsedTime)
                    {
                        lm.ClearCommand();
                        // The sound id follows the monster element: element 0 → 26, element n ≥ 1
                        // → 25 + n, so element 3 plays 28.
                        CntlAudio.GetInstance().playSe((CntlAudio.SE_ID)(monsterObj.Info.element == 0 ? 26 : 26 + monsterObj.Info.element - 1), 1.5f);
                        bossCamera.shaker.Start(Shaker.ShakeType.vector, Shaker.Gradation.decrease, 0.4f, new Vector3(0, 3.0f, 12.0f), -0.5f);
                        // Emission stops and the particle force is multiplied by 42, so the
                        // existing smoke is blown away instead of vanishing.
                        darkSmog.particleEmitter.emit = false;
                        ParticleAnimator anime = darkSmog.GetComponent<ParticleAnimator>();
                        anime.force *= 42.0f;
                        foreach (var player in playerObjRef) player.SetVisible(true);
                        SetVisiblePlayerNames(true);
                        processes.Change(Modes.SelectCommand);
                        bossCamera.ChangeMode(BossCameraMode.CameraBattleStandby, monsterObj.transform.position, 3f);
                        t.Killed = true;
                    }
                    return;
                };

                // Runs only if the monster has both Idling and Move clips. Move plays once on
                // layer 1 over the idle, then the clip is put back to layer 0 and Loop.
                if (monsterObj.obj.animation[MonsterObject.Motions.Idling.ToString()] != null
                    && monsterObj.obj.animation[MonsterObject.Motions.Move.ToString()] != null)
                {
                    TaskInfo movetask = taskManager.Add();
                    if (movetask != null)
                    {
                        monsterObj.obj.animation[MonsterObject.Motions.Move.ToString()].layer = 1;
                        monsterObj.obj.animation[MonsterObject.Motions.Move.ToString()].wrapMode = WrapMode.Once;
                        monsterObj.Play(MonsterObject.Motions.Move, 0.4f, true);

                        movetask.OnProgress = (t) =>
                        {
                            if (!monsterObj.IsPlaying(MonsterObject.Motions.Move))
                            {
                                monsterObj.obj.animation[MonsterObject.Motions.Move.ToString()].layer = 0;
                                monsterObj.obj.animation[MonsterObject.Motions.Move.ToString()].wrapMode = WrapMode.Loop;
                                movetask.Killed = true;
                            }
                        };
                    }
                }
            }
        }
        /// <summary>
        /// Empty on purpose. The task created in ModeDemoStart decides when the demo ends.
        /// </summary>
        private void ModeDemo()
        {
        }

        private void ModeUpdateBattleGUI()
        {
            // Re-reads HP because an equipment change or an error can leave the gauges out of
            // date.
            setHPBar();
            lm.OpenLayout(40, LayoutUrl.GetUrl(LayoutUrl.PARTS_URL.TYRANT_PREPARE));
            lm.OpenIndicator();
            processes.Change(Modes.SelectCommand);
        }
        /// <summary>
        /// Waits for every layout to load, throwing away commands meanwhile so clicks made before
        /// loading are not acted on. It then reacts to one command per frame. Only "raidapset"
        /// starts a battle, and it stores the chosen point value first.
        /// </summary>
        private void ModeSelectCommand()
        {
            if (!lm.IsLoadFinishedAll())
            {
                lm.ClearCommand();
                return;
            }

            if (lm.IsIndicatorVisibility())
            {
                lm.CloseIndicator("SceneTyrantBattle.ModeSelectCommand");
            }

            // コマンド判定，不在チェック
            if (isCommand("raidapset"))
            {
                usePoint = lm.RaidPoint;
                lm.ClosePartsAll("ModeSelectCommand");
                lm.ClearCommand();
                processes.Change(Modes.ScenarioLoad);
            }
            else if (isCommand("raidequip"))
            {
                // Opens the layout whose URL the layout manager holds, and stays in this mode.
                lm.OpenLayout(40, LayoutUrl.GetUrl(lm.RaidUrl));
                lm.ClearCommand();
            }
            else if (isCommand("raidmemberchange"))
            {
                lm.CloseLayout(null, "SceneTyrantBattleｐ:raidmemberchange");
                lm.ClearCommand();
                NextSceneId = NEXT_SCENE_MEMBERCHANGE;
                processes.Change(Modes.Exit);
            }
            else if (isCommand("raidbestequip"))
            {
                raidApiConnect.Init(ApiUrl.API_ID.TYRANT_EQUIP_BEST);
                raidApiConnect.Start();
                // The mode after the API succeeds is set before switching, since ApiProgress reads
                // NextMode when the call finishes.
                NextMode = Modes.ChangeEquip;
                lm.ClearCommand();
                processes.Change(Modes.ApiProgress);
            }
            else if (isCommand("raidreturn"))
            {
                lm.CloseLayout(null, "SceneTyrantBattle:raidreturn");
                NextSceneId = NEXT_SCENE_TYRANT_TOP;
                lm.ClearCommand();
                processes.Change(Modes.Exit);
            }
        }

        private void ModeChangeEquipStart()
        {
            // Only player slot 0 is updated from the best-equip response. The result is applied
            // asynchronously, so ModeChangeEquipProcess polls until it is done.
            IDictionary playerCharacter = (IDictionary)Json.Deserialize(raidApiConnect.ResponseJson);

            // 武器更新ありの場合，新武器入手演出は読み込まれた武器モデルが必要であるためモデルの更新完了後
            // に演出計画を進める必要がある
            GameVariables.updateSharedPlayer(playerCharacter, 0);
        }
        private void ModeChangeEquipProcess()
        {
            if (!GameVariables.isDoneSharedPlayer(0))
            {
                return;
            }

            // The shared player may be a new object after the update, so references are fetched
            // again and the model is recreated at the old position and rotation.
            playerObjRef[0] = GameVariables.GetPlayerObjectAt(0);
            weaponObj[0] = GameVariables.GetWeaponObjectAt(0);
            GameVariables.createSharedPlayer(0, playerObjRef[0].transform.position, playerObjRef[0].transform.rotation);
            playerObjRef[0].PlayIdling(0.1f);
            processes.Change(Modes.UpdateBattleGUI);
        }

        private void ModeScenarioLoadStart()
        {
            // シナリオ情報リクエスト
            this.scenarioRequest = new Torteza.Net.ApiConnect();
            // A new request object is made for each battle. usePoint is added as a URL segment
            // only when it is positive, so 0 sends the bare execute call.
            this.scenarioRequest.Init(Web.ApiUrl.API_ID.TYRANT_EXECUTE);
            if (usePoint > 0) this.scenarioRequest.AddUrl(usePoint.ToString());
            this.scenarioRequest.Start();
            lm.OpenIndicator();
            bossCamera.ChangeMode(BossCameraMode.CameraDefault, monsterObj.CameraLookAt);
            // The 2.6 s wait starts now and continues into BattleSetup, so the opening camera move
            // gets at least that long, however fast the server is.
            waitTimer = 2.6f;
        }
        private void ModeScenarioLoadProcess()
        {
            waitTimer -= Time.deltaTime;
            this.scenarioRequest.Process();
            if (this.scenarioRequest.IsDone)
            {
                bool isError = false;
                // The indicator opened at the start is closed whether the request failed or
                // succeeded.
                lm.CloseIndicator("SceneTyrantBattle.ModeScenarioLoadProgress");
                scenarioInfo = new BossScenarioInfo();
                // Only STATE_SUCCESS with resultCode 1 counts as success; anything else goes to
                // ApiError.
                if (this.scenarioRequest.State == ApiConnect.STATE_SUCCESS)
                {
                    IDictionary param = (IDictionary)Json.Deserialize(this.scenarioRequest.ResponseJson);
                    int result = JsonAccessor.TryGetValueJ(param, "resultCode", 0);
                    isError = result != 1;
                    if (result == 1)
                    {
                        if (param.Contains("usePotion"))
                        {
                            isUsedPotion = JsonAccessor.TryGetValueJ(param, "usePotion", 0) != 0;
                        }
                        scenarioInfo.Load(param);
                        
                        // Every action gets its config resolved before playback, so RegistAction
                        // only reads Config and skips staging when it is null.
                        foreach (var action in scenarioInfo.ActionInfo)
                        {
                            SetupActionConfig(action);
                        }
                    }
                }
                else
                {
                    isError = true;
                }
                if (isError)
                {
                    errorRequest = this.scenarioRequest;
                    processes.Change(Modes.ApiError);
                }
                else
                {
                    if (isUsedPotion)
                    {
                        processes.Change(Modes.UsePotion);
                    }
                    else
                    {
                        processes.Change(Modes.BattleStart);
                    }
                }
            }
        }

        /// <summary>
        /// Creates one cure effect per player, inactive and reset to the player's origin. The first
        /// one starts 0.25 s after entering the mode.
        /// </summary>
        private void ModeUsePotionStart()
        {
            string potion = "effect_cure_0004_01";

            potionObjs = new EffectObject[playerObjRef.Length];
            for (int i = 0; i < potionObjs.Length; i++)
            {
                EffectObject effectObj = effectAsset.Create(potion);
                effectObj.Obj.SetActive(false);
                effectObj.Obj.transform.parent = playerObjRef[i].transform;
                effectObj.Obj.transform.localPosition = Vector3.zero;
                effectObj.Obj.transform.localRotation = Quaternion.identity;
                effectObj.Obj.transform.localScale = Vector3.one;
                potionObjs[i] = effectObj;
            }

            potionCurrentIndex = 0;
            potionStartTime = Time.time + 0.25f;
        }

        /// <summary>
        /// Starts one potion effect every 0.25 s (about +0.25, +0.5 and +0.75 s for three players)
        /// and deactivates each one when its animation stops. Once all have started and none is
        /// active, the effects are destroyed and the battle begins.
        /// </summary>
        private void ModeUsePotionProcess()
        {
            if (potionStartTime < Time.time && potionCurrentIndex < potionObjs.Length)
            {
                EffectObject effectObj = potionObjs[potionCurrentIndex];
                effectObj.Obj.SetActive(true);
                effectObj.Obj.animation.Play();

                potionCurrentIndex++;
                potionStartTime = Time.time + 0.25f;
            }

            int activeCount = 0;
            for (int i = 0; i < potionObjs.Length; i++)
            {
                EffectObject effectObj = potionObjs[i];

                if (effectObj.Obj.activeInHierarchy && !effectObj.Obj.animation.isPlaying)
                {
                    effectObj.Obj.SetActive(false);
                }

                if (effectObj.Obj.activeInHierarchy)
                {
                    activeCount++;
                }
            }

            if (activeCount == 0 && potionCurrentIndex >= potionObjs.Length)
            {
                for (int i = 0; i < potionObjs.Length; i++)
                {
                    UnityEngine.Object.Destroy(potionObjs[i].Obj);
                }
                potionObjs = null;

                processes.Change(Modes.BattleStart);
            }
        }

        private void ModeBattleSetupStart()
        {
            isSkipBattle = false;

            // The skip UI exists only while actions play. Win and Lose destroy it through
            // DestroyPlayingActionUI.
            GameObject playingActionUIObj = PrefabTools.InstantiateInNguiTransform("boss-battle/BossBattlePlayingActionUI");
            playingActionUI = playingActionUIObj.GetComponent<BossBattlePlayingActionUI>();
            playingActionUI.SetCallbackSkip(OnSkipBattle);
        }

        /// <summary>
        /// Keeps the player bars tracking the camera and shows the boss gauge while the rest of the
        /// 2.6 s wait runs out.
        /// </summary>
        private void ModeBattleSetupProcess()
        {
            UpdateHpBar();

            dispBossInfo(true);
            waitTimer -= Time.deltaTime;
            if (waitTimer < 0f)
            {
                processes.Change(Modes.RegistAction);
            }
        }

        /// <summary>
        /// Stages one scenario action per call as timed tasks, then hands control to ModeAction.
        /// Most timings come from one action length and one impact ratio. For a player (length
        /// 1.0666667) with ratio 0.5, the hit lands at 0.533 s, the hit effect at 0.555 s and the
        /// damage number at 0.587 s. When every action has played, it picks Win or Lose from the
        /// scenario result.
        /// </summary>
        private void ModeRegistAction()
        {
            // Without a scenario the mode stays here and tries again next frame.
            if (scenarioInfo == null)
            {
                return;
            }
            else if (isSkipBattle)
            {
                SkipBattle();
                return;
            }

            playingSequenceIndex++;

            // シナリオ情報のすべてを再生し終えたら，終了し勝敗の演出開始へ移行
            if (playingSequenceIndex >= scenarioInfo.CountAction)
            {
                bossCamera.ChangeMode(BossCameraMode.CameraBattleStandby, monsterObj.transform.position, 1.6f);
                // モンスターのHPゲージを非表示
                dispBossInfo(false);
                if (scenarioInfo.IsResultWin)
                {
                    processes.Change(Modes.Win);
                }
                else
                {
                    processes.Change(Modes.Lose);
                }

                if (hpBar != null)
                {
                    foreach (var h in hpBar)
                    {
                        h.SetDispFlag(0, false);
                    }
                }
                SetVisiblePlayerNames(false);

                playingSequenceIndex = -1;
                return;
            }

            // API通信によって取得した行動情報の取得
            BossActionInfo ainfo = scenarioInfo.ActionInfo[playingSequenceIndex];
            if (ainfo.Config != null)
            {
                // 各GameObjectのアニメーションフレーム数を取得し，タイミング配分に利用
                ActionTiming atime = ActionTiming.selectTemplate(ainfo.ActorID, monsterObj.Info.monsterModelId, 1f);
                // プレイヤー（攻撃者）が3名，モンスターが攻撃対象であり，複数人攻撃か1名攻撃であるかによる
                // 攻撃タイミング時点（'0'~全体の攻撃時点の時間`impactFactorAllRange`が'1'の時点がモンスターの最大攻撃アニメーション）
                float attackTimingRatio = ainfo.AttackRange == TargetType.all
                                            ? atime.impactFactorAllRange
                                            : atime.impactFactor;

                // 攻撃者（プレイヤー）は1人の招待者として演出を行う．はじめ4人分の演出を実施していたことから分岐
                // 招待者以外のプレイヤーが攻撃する場合がある
                float actionLength = BossScenarioInfo.IsPlayer(ainfo.ActorID)
                            ? 1.0666667f
                            : ainfo.AttackRange == TargetType.all
                                ? monsterObj.obj.animation[MonsterObject.Motions.Attack2.ToString()].length
                                : monsterObj.obj.animation[MonsterObject.Motions.Attack1.ToString()].length;

                float attackStartTime = actionLength * attackTimingRatio;
                float hitTimeOffset = actionLength * (attackTimingRatio + 0.02f);
                float damageTimeOffset = actionLength * (attackTimingRatio + 0.05f);

                {
                    // 攻撃モーション（振りかぶる，腕を振る等）
                    string castMotionName = ainfo.Config.CastMotion.ToString();
                    if (!string.IsNullOrEmpty(castMotionName))
                    {
                        TaskInfo castMotionTask = AddTaskMotion(ainfo.ActorID, castMotionName);
                        castMotionTask.SleepTime = atime.start;
                    }
                }
                // プレイヤーの攻撃での経過時間
                if (BossScenarioInfo.IsPlayer(ainfo.ActorID))
                {
                    TaskInfo task = taskManager.Add();
                    int idx = (int)ainfo.ActorID;
                    // Keeps the attacker's bar at full alpha until 0.85 s after the damage number.
                    // With the numbers above that is 0.587 + 0.85 ≈ 1.437 s.
                    float endTiming = damageTimeOffset + 0.85f;
                    task.OnStart = (info) =>
                    {
                        // 演出が終了しゲージを見やすく
                        hpBar[idx].SetAlpha(1f);
                    };
                    task.OnProgress = (info) =>
                    {
                        if (endTiming <= info.ElapsedTime)
                        {
                            // 演出が終了しゲージを見にくく
                            hpBar[idx].SetAlpha(0.6f);
                            task.Killed = true;
                        }
                    };
                }

                // チャージ時間と並行処理演出実施 [First-- 3段階目の演出実施の場合]
                if (!BossScenarioInfo.IsPlayer(ainfo.ActorID) ||
                    usePoint != 3 ||
                    !(0f < ainfo.Config.scaleR) ||
                    weaponObj[BossScenarioInfo.ToPlayerIndex(ainfo.ActorID)].Type != WeaponObject.Types.Gun)
                {

                    // キャストエフェクト名（モンスターの攻撃前チャージ，キャラクターの魔法詠唱） 「Cast」
                    string castEffectName = ainfo.Config.CastEffectName;
                    if (!string.IsNullOrEmpty(castEffectName))
                    {
                        TaskInfo task = AddTaskEffect(castEffectName, ainfo.ActorID, ainfo.Config, ainfo.Config.scale);
                        task.SleepTime = atime.start;
                        // Weapon casts carry the config's sound unless the right-hand variant is
                        // active, which plays its own seId_R instead.
                        if (ainfo.ActionType == AttackType.weapon)
                        {
                            if (usePoint != 3 || !(0f < ainfo.Config.scaleR))
                            {
                                task.seID = ainfo.Config.seId;
                            }
                        }
                    }
                }
                // チャージ時間と並行処理演出実施 [First-- 3段階目の演出実施の場合：右手装備の魔法を利用する演出]
                if (usePoint == 3 && 0f < ainfo.Config.scaleR)
                {
                    string castEffectNameR = ainfo.Config.castEffectNameR;
                    if (!string.IsNullOrEmpty(castEffectNameR))
                    {
                        TaskInfo task = AddTaskEffect(castEffectNameR, ainfo.ActorID, ainfo.Config, ainfo.Config.scaleR);
                        task.SleepTime = atime.start;
                    }
                    string impactEffectNameR = ainfo.Config.impactEffectNameR;
                    if (!string.IsNullOrEmpty(impactEffectNameR))
                    {
                        TaskInfo task = AddTaskEffect(impactEffectNameR, ainfo.ActorID, ainfo.Config, ainfo.Config.scaleR);
                        task.SleepTime = atime.start;
                        task.seID = ainfo.Config.seId_R;
                    }
                }
                // 攻撃者が選択
                {
                    if (BossScenarioInfo.IsPlayer(ainfo.ActorID))
                    {
                        // 攻撃時のカメラ制御
                        int idx = (int)ainfo.ActorID;
                        Vector3 pos = playerObjRef[idx].CameraLookAt + (playerObjRef[idx].transform.forward * 20f);
                        // Players 0 and 1 use the first attack shot and player 2 the second.
                        BossCameraMode mode = (idx <= 1) ? BossCameraMode.CameraAttack1 : BossCameraMode.CameraAttack2;
                        bossCamera.ChangeMode(mode, pos);

                        // 演出が終了し終わる前にカメラ移動の演出を行う（攻撃演出後）
                        TaskInfo task = taskManager.Add(attackStartTime - 0.12f);
                        task.OnStart = (info) =>
                        {
                            bossCamera.ChangeMode(
                                (idx <= 1) ? BossCameraMode.CameraAttack1_2 : BossCameraMode.CameraAttack2_2
                                , monsterObj.CameraLookAt
                            );
                            info.Killed = true;
                        };
                    }
                    else if (BossScenarioInfo.IsMonster(ainfo.ActorID))
                    {
                        // モンスター攻撃 ターゲットが指定されていなければノーマル，
                        // あれば忌わしき～やメビウスフェニックスの演出
                        if (ainfo.AttackRange == TargetType.single)   // ノーマル
                        {
                            bossCamera.ChangeMode(BossCameraMode.CameraMonsterAttack1, monsterObj.CameraLookAt);

                            // The monster turns to its first target and back within the Attack1
                            // clip. With clip length 2.0, actionLength 2.0 and ratio 0.6:
                            // lookAtTime 0.86, returnLength 0.46 and returnStartTime 0.766. The
                            // task starts at 0.774, so the turn back ends at 0.774 + 0.766 + 0.46
                            // = 2.0, the end of the clip.
                            float lookAtTime = actionLength * (attackTimingRatio - 0.17f);
                            float returnLength = monsterObj.obj.animation[MonsterObject.Motions.Attack1.ToString()].length * 0.23f;
                            float returnStartTime = monsterObj.obj.animation[MonsterObject.Motions.Attack1.ToString()].length
                                                                - (lookAtTime * 0.9f) - returnLength;
                            // モンスターの向いている角度調整
                            int targetIndex = (int)ainfo.TargetInfo[0].TargetID;
                            Quaternion lookat_from = monsterObj.transform.rotation;
                            Vector3 lookat = playerObjRef[targetIndex].transform.position - monsterObj.transform.position;
                            Quaternion lookat_to = Quaternion.LookRotation(lookat);
                            TaskInfo monsterLookAtTask = taskManager.Add(lookAtTime * 0.9f);
                            monsterLookAtTask.OnStart = (info) =>
                            {
                                CntlAudio.GetInstance().playSe(CntlAudio.SE_ID.s002, 2f);
                            };
                            monsterLookAtTask.OnProgress = (info) =>
                            {
                                var time = info.ElapsedTime - returnStartTime;
                                if (time <= 0f)
                                {
                                    // Lerp clamps its factor to 1, so the turn completes after a
                                    // tenth of lookAtTime (0.086 s above) and then holds until the
                                    // turn back starts.
                                    monsterObj.transform.rotation = Quaternion.Lerp(lookat_from, lookat_to, info.ElapsedTime / (lookAtTime * 0.1f));
                                }
                                else if (0f < time)
                                {
                                    monsterObj.transform.rotation = Quaternion.Lerp(lookat_to, lookat_from, time / returnLength);
                                    if (1f <= (time / returnLength))
                                    {
                                        info.Killed = true;
                                    }
                                }
                            };
                            TaskInfo monsterLookAtTask2 = taskManager.Add(lookAtTime * 1.1f);
                            monsterLookAtTask2.OnStart = (info) =>
                            {
                                Vector3 pos = playerObjRef[targetIndex].CameraLookAt;
                                bossCamera.ChangeMode(BossCameraMode.CameraMonsterAttack1, pos);
                                info.Killed = true;
                            };
                        }
                        else if (ainfo.AttackRange == TargetType.all)  // 全体 (メビウスフェニックス)
                        {
                            // Area attack: a roar at 10% of the attack, then at 50% a second roar
                            // and a cut to the first target.
                            TaskInfo monsterRoarTask = taskManager.Add(actionLength * 0.1f);
                            monsterRoarTask.OnStart = (info) =>
                            {
                                CntlAudio.GetInstance().playSe(CntlAudio.SE_ID.s002, 2f);
                                info.Killed = true;
                            };
                            bossCamera.ChangeMode(BossCameraMode.CameraMonsterAttack2, monsterObj.CameraLookAt);

                            TaskInfo monsterRoarTask2 = taskManager.Add(actionLength * 0.5f);
                            monsterRoarTask2.OnStart = (info) =>
                            {
                                CntlAudio.GetInstance().playSe(CntlAudio.SE_ID.s003, 2f);
                                int targetIndex = (int)ainfo.TargetInfo[0].TargetID;
                                Vector3 pos = playerObjRef[targetIndex].CameraLookAt + (playerObjRef[targetIndex].transform.forward * 20f);
                                bossCamera.ChangeMode(BossCameraMode.CameraMonsterAttack2_2, pos, 0.8f);
                                info.Killed = true;
                            };
                        }
                    }
                }

                // 被ダメージ側のリアクション
                for (int i = 0; i < ainfo.CountTarget; i++)
                {
                    ActionTargetInfo a = ainfo.TargetInfo[i];

                    // 被弾エフェクト
                    string impactEffectName = ainfo.Config.ImpactEffectName;
                    if (!string.IsNullOrEmpty(impactEffectName))
                    {
                        TaskInfo task = AddTaskEffect(impactEffectName, a.TargetID);
                        task.SleepTime = attackStartTime;
                        task.seID = ainfo.Config.seId;

                        if ((ainfo.AttackRange != TargetType.all))
                        {
                            CntlAudio cntlAudio = CntlAudio.GetInstance();

                            // For single-target attacks, the last two characters of the impact
                            // effect name must be digits. That number minus 1 is the count of
                            // extra sound repeats, spaced by growing gaps 0.3 × 1.15ⁿ. A name
                            // ending in "03" repeats at +0.3 and +0.645 s; one ending in "01" adds
                            // none.
                            int hitVoiceCnt = Int32.Parse(impactEffectName.Substring(impactEffectName.Length - 2)) - 1;
                            float plusTime = 0f;
                            for (int seCnt = 0; seCnt < hitVoiceCnt; seCnt++)
                            {
                                plusTime += 0.3f * UnityEngine.Mathf.Pow(1.15f, seCnt);
                                TaskInfo ts = taskManager.Add(attackStartTime + plusTime);
                                ts.OnStart = (tSE) =>
                                {
                                    cntlAudio.playSe(ainfo.Config.seId, 1.5f);
                                    tSE.Killed = true;
                                };
                            }
                        }
                    }

                    // 被弾時のモーション（体勢を崩す・倒れる等）
                    string[] hitMotionNames = null;
                    if (BossScenarioInfo.IsPlayer(a.TargetID))
                    {
                        // A defeated player plays damage then death. Area hits use the triple
                        // flinch, and other hits return to the combat idle after the damage
                        // motion.
                        hitMotionNames = a.Defeated
                            ? new string[] { CharObject.Motions.Damage.ToString(), CharObject.Motions.Death.ToString() }
                            : (ainfo.AttackRange == TargetType.all
                                ? new string[] { "DamageC" }
                                : new string[] { CharObject.Motions.Damage.ToString(), CharObject.Motions.IdlingB.ToString() }); // 被弾モーション
                        if (ainfo.AttackRange == TargetType.all)
                        {   // プレイヤー全体攻撃
                            // Monster model ids from 9511 up get a random shake that grows, then a
                            // vertical drop shake at 63.6% of the attack. Other area attacks get a
                            // single decaying shake.
                            if (9511 <= monsterObj.Info.monsterModelId)
                            { // Gカイザーモブ攻撃
                                bossCamera.shaker.Start(Shaker.ShakeType.random, Shaker.Gradation.increase, actionLength * 0.306f, new Vector3(8f, 8f, 8f), 0f, actionLength * 0.2f);
                                TaskInfo mobshakedead = taskManager.Add(actionLength * 0.636f);
                                mobshakedead.OnStart = (info) =>
                                {
                                    bossCamera.shaker.Start(Shaker.ShakeType.vector, Shaker.Gradation.decrease, actionLength * 0.364f + 0.5f, new Vector3(0f, 12f, 0f), 4.0f, 0f);
                                    info.Killed = true;
                                };
                            }
                            else
                            { // 忌わしきメビウスのカメラ演出
                                bossCamera.shaker.Start(Shaker.ShakeType.vector, Shaker.Gradation.decrease, actionLength * 0.55f, new Vector3(2f, 8f, -12f), 5f, actionLength * 0.47f);
                            }
                        }
                        else
                        {   // プレイヤー通常攻撃
                            bossCamera.shaker.Start(Shaker.ShakeType.vector, Shaker.Gradation.none, 0.3f, new Vector3(1f, 3f, -15f), -0.8f, attackStartTime);
                        }
                    }
                    else if (BossScenarioInfo.IsMonster(a.TargetID))
                    {
                        if (a.Defeated)
                        {
                            // The last action that defeats the monster decides which player the
                            // win shot shows.
                            surviving_player_no = (int)ainfo.ActorID;
                        }
                        hitMotionNames = a.Defeated
                            ? new string[] { MonsterObject.Motions.Damage2.ToString(), MonsterObject.Motions.Death.ToString() }
                            : usePoint == 3
                                ? new string[] { MonsterObject.Motions.Damage2.ToString(), MonsterObject.Motions.Idling.ToString() }
                                : new string[] { MonsterObject.Motions.Damage1.ToString(), MonsterObject.Motions.Idling.ToString() };  // 被弾モーション

                        if (ainfo.ActionType == AttackType.weapon)
                        {
                            // Weapon hits at usePoint 3 shake longer and harder: 0.2 + 0.18 = 0.38
                            // s with z 35 instead of 0.2 s with z 10.
                            bossCamera.shaker.Start(Shaker.ShakeType.vector, Shaker.Gradation.decrease, 0.2f + (usePoint == 3 ? 0.18f : 0f), new Vector3(0, -2.0f, 10.0f + (usePoint == 3 ? 25 : 0)), 0.8f, attackStartTime);
                        }
                        else if (ainfo.ActionType == AttackType.ability)
                        {
                            // Ability shakes grow with the effect scale. Scale 0.5 gives 0.8,
                            // which becomes 0.8 s at usePoint 3 or 0.4 s with half the vector
                            // otherwise.
                            float shakeAmp = (0.3f + ainfo.Config.scale);
                            bossCamera.shaker.Start(Shaker.ShakeType.vector, Shaker.Gradation.decrease, shakeAmp / (usePoint == 3 ? 1.0f : 2.0f), new Vector3(0, 8.0f, 5.0f) * (usePoint == 3 ? 1.0f : 0.5f), 0.5f, attackStartTime);
                        }
                    }
                    // 被弾時のモーション発生
                    TaskInfo hitMotionTask = AddTaskMotion(a.TargetID, hitMotionNames);
                    hitMotionTask.SleepTime = attackStartTime;

                    // 被弾エフェクト「Hit」
                    string hitEffectName = ainfo.Config.HitEffectName;
                    if (!string.IsNullOrEmpty(hitEffectName))
                    {
                        TaskInfo task = AddTaskEffect(hitEffectName, a.TargetID);
                        task.SleepTime = hitTimeOffset;
                    }
                    // ダメージ数の表示
                    TaskInfo damageTask = AddTaskDamagePopup(a.TargetID, a.DamagePoint, a.BonusDamagePoint, a.HpPercent, a.Hp);
                    damageTask.SleepTime = damageTimeOffset;
                }
            }
            else
            {
            }
            // The mode changes even when Config is null, so an action with no config is skipped
            // instead of blocking the replay.
            processes.Change(Modes.Action);
        }
        /// <summary>
        /// Decides when the next action may start while the current action's tasks are still
        /// running. The last action waits until the task list is empty, so Win or Lose starts only
        /// after everything has played.
        /// </summary>
        private void ModeAction()
        {
            UpdateHpBar();

            if (isSkipBattle)
            {
                SkipBattle();
                return;
            }

            // すべてのタスク完了時に，
            // または，最終タスクでないタスク発動中（何かしら攻撃演出中＝タスク管理数大）の場合に
            // 次コマンドへ移行（モーション，エフェクトがかぶってもだいじょぶだいじょぶ）
            if (taskManager.Count == 0 ||
                ((playingSequenceIndex + 1 < scenarioInfo.CountAction) &&
                  (taskManager.Count < (usePoint == 3 ? 3 : 2))))
            {
                processes.Change(Modes.RegistAction);
            }
        }

        /// <summary>
        /// Win sequence: the camera snaps to the defeating player and the field of view narrows
        /// from 80 to 40 over 1.8 s. After 3 s the win layout opens and the mode moves to Result.
        /// The monster is hidden and the BGM gives way to the win sound.
        /// </summary>
        private void ModeWinStart()
        {
            DestroyPlayingActionUI();

            bossCamera.ChangeMode(BossCameraMode.CameraWin, playerObjRef[surviving_player_no].CameraLookAt);
            bossCamera.SkipMove();
            TaskInfo tinfo = taskManager.Add();
            if (tinfo != null)
            {
                AnimationCurve anim = AnimationCurve.EaseInOut(0.0f, 80, 1.8f, 40);
                tinfo.OnProgress = (t) =>
                {
                    GameVariables.cameraManager.setFov(anim.Evaluate(t.ElapsedTime));

                    if (3.0f <= t.ElapsedTime)
                    {
                        lm.OpenIndicator();
                        lm.OpenLayout(43, LayoutUrl.GetUrl(LayoutUrl.PARTS_URL.TYRANT_RESULT_WIN));
                        processes.Change(Modes.Result);
                        t.Killed = true;
                    }
                    return;
                };
            }
            monsterObj.SetVisible(false);
            playerObjRef[surviving_player_no].PlayJump(0.5f, false, 1.0f);

            CntlAudio cntlAudio = CntlAudio.GetInstance();
            cntlAudio.stopBgm();
            cntlAudio.playSe(CntlAudio.SE_ID.WIN_RAID, 1.5f);
        }

        /// <summary>
        /// Empty; the task added in ModeWinStart moves the scene on.
        /// </summary>
        private void ModeWinProcess()
        {
            // シーン演出待機
        }

        private void ModeLoseStart()
        {
            DestroyPlayingActionUI();
        }

        /// <summary>
        /// Opens the lose layout on the first frame and moves to Result at once, so this runs a
        /// single time.
        /// </summary>
        private void ModeLoseProcess()
        {
            lm.OpenIndicator();
            lm.OpenLayout(42, LayoutUrl.GetUrl(LayoutUrl.PARTS_URL.TYRANT_RESULT_LOSE));
            processes.Change(Modes.Result);
        }

        private void ModeApiProgressStart()
        {
            lm.OpenIndicator();
        }

        /// <summary>
        /// Polls the best-equip or item request every frame. On success it plays any pending
        /// recover effect and continues to NextMode; any other state or result code goes to
        /// ApiError.
        /// </summary>
        private void ModeApiProgressProcess()
        {
            this.raidApiConnect.Process();
            if (this.raidApiConnect.IsDone)
            {
                // Success needs both STATE_SUCCESS and resultCode 1; otherwise the error mode shows an
                // alert.
                if (this.raidApiConnect.State == ApiConnect.STATE_SUCCESS
                    && this.raidApiConnect.resultCode == 1)
                {
                    switch (recoverItemId)
                    {
                        case 11:
                            SetRecoverEffect(RecoverItem.Type.PURPLE_SMALL);
                            break;
                        case 12:
                            SetRecoverEffect(RecoverItem.Type.PURPLE_BIG);
                            break;
                        case 21:
                            SetRecoverEffect(RecoverItem.Type.BLUE);
                            break;
                        default:
                            break;
                    }
                    recoverItemId = -1;
                    processes.Change(NextMode);
                }
                else
                {
                    errorRequest = this.raidApiConnect;
                    processes.Change(Modes.ApiError);
                }
            }
        }

        private void ModeApiProgressEnd()
        {
            lm.CloseIndicator("SceneTyrantBattle.ModeApiProgressEnd");
        }

        /// <summary>
        /// Chooses the alert from the scenario request's response. An errorCode in the JSON shows
        /// the data-error alert for that code; no request, an empty response or no code shows the
        /// unlawful-access alert.
        /// </summary>
        private void ModeApiErrorStart()
        {
            if (this.scenarioRequest == null || string.IsNullOrEmpty(this.scenarioRequest.ResponseJson))
            {
                lm.OpenAlert(LayoutUrl.GetUrl(LayoutUrl.PARTS_URL.CONNECT_UNLAWFULACCESS));
            }
            else
            {
                int errorCode = -1;
                IDictionary json = Json.Deserialize(this.scenarioRequest.ResponseJson) as IDictionary;
                if (json != null && json.Contains("errorCode"))
                {
                    errorCode = JsonAccessor.TryGetValueJ(json, "errorCode", 0);
                    lm.OpenDataErrorAlert(errorCode);
                }
                else
                {
                    lm.OpenAlert(LayoutUrl.GetUrl(LayoutUrl.PARTS_URL.CONNECT_UNLAWFULACCESS));
                }
            }
        }
        /// <summary>
        /// Waits until the alert is closed and the failed request is done. Error codes 2010, 2011
        /// and 2012 return to the battle GUI; any other code, or no code, leaves the scene in
        /// ApiError.
        /// </summary>
        private void ModeApiErrorProcess()
        {
            int errorCode = -1;
            if (!lm.IsAlertVisibility() && (this.errorRequest != null && this.errorRequest.IsDone))
            {
                IDictionary json = Json.Deserialize(this.errorRequest.ResponseJson) as IDictionary;
                if (json != null && json.Contains("errorCode"))
                {
                    errorCode = JsonAccessor.TryGetValueJ(json, "errorCode", 0);
                    switch (errorCode)
                    {
                        case 2010:
                        case 2011:
                        case 2012:
                            processes.Change(Modes.UpdateBattleGUI);
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        private void ModeResultStart()
        {
            // Return to the tyrant top is the default unless the result screen asks for a rematch.
            NextSceneId = NEXT_SCENE_TYRANT_TOP;
        }
        /// <summary>
        /// Like ModeSelectCommand, it ignores commands until the layouts have loaded. The indicator
        /// is closed only while layout 5 is not visible. The handled commands are rematch and
        /// return.
        /// </summary>
        private void ModeResultProcess()
        {
            if (!lm.IsLoadFinishedAll())
            {
                lm.ClearCommand();
                return;
            }

            if (lm.IsIndicatorVisibility() && !lm.Visibility(5))
            {
                lm.CloseIndicator("SceneTyrantBattle.ModeResultProgress");
            }

            // コマンド判定，不在チェック
            if (isCommand("raidrematch"))
            {
                lm.CloseLayout(null, "SceneTyrantBattle:raidrematch");
                lm.ClearCommand();
                NextSceneId = NEXT_SCENE_REMATCH;
                processes.Change(Modes.Exit);
            }
            else if (isCommand("raidreturn"))
            {
                lm.CloseLayout(null, "SceneTyrantBattle:raidreturn");
                NextSceneId = NEXT_SCENE_TYRANT_TOP;
                lm.ClearCommand();
                processes.Change(Modes.Exit);
            }
        }

        /// <summary>
        /// Registered as the start handler only, so the scene change is requested once. A rematch
        /// reloads the tyrant battle with the saved map id instead of going through the layout
        /// manager.
        /// </summary>
        private void ModeExit()
        {
            switch (NextSceneId)
            {
                case NEXT_SCENE_TYRANT_TOP:
                    lm.ChangeSceneTyrantTop();
                    break;
                case NEXT_SCENE_MEMBERCHANGE:
                    lm.ChangeSceneRaidMemberChange();
                    break;
                case NEXT_SCENE_REMATCH:
                    Loading.MapModelId = mapModelId.ToString();
                    Loading.RequestSync(Loading.Type.Tyrant, true);
                    break;
                default:
                    break;
            }
        }

        private void DestroyNguiParts()
        {
            DestroyPlayingActionUI();
        }

        /// <summary>
        /// Null-checked so Win, Lose and Destroy can each call it without destroying the UI twice.
        /// </summary>
        private void DestroyPlayingActionUI()
        {
            if (playingActionUI != null)
            {
                playingActionUI.Destroy();
                playingActionUI = null;
            }
        }

        /// <summary>
        /// Only raises the flag. SkipBattle then runs from RegistAction or Action on the scene's
        /// next update.
        /// </summary>
        private void OnSkipBattle()
        {
            isSkipBattle = true;
        }
    }
}
