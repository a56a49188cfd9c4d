/*
 * Runs a quest boss fight as a state machine that advances one step per frame. Start sets up the
 * player and the hidden boss and enters the first mode. Each Process call updates the mode timer,
 * runs the handler that ChangeMode took from the modeProcess table, then moves name labels, the
 * nested CameraManager and the TaskManager, checks the quit command and returns a RESULT_* code.
 * The fight arrives from the server as a scenario, and each scenario action becomes timed tasks:
 * motions, effects, camera moves, shakes and damage popups. Message windows, layouts and result
 * screens go through the shared LayoutManager, and scene commands move the flow on until End
 * releases the references and publishes the final result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Torteza.ea.eaGui;
using Torteza.Net;
using Torteza.Resource;
using MiniJSON;

namespace Torteza.ea
{
    /// <summary>
    /// クエストボスバトルマネージャ
    /// </summary>
    internal class QuestBossBattleManager
    {
        /// <summary>
        /// モードの定義
        /// </summary>
        private enum Mode
        {
            /// <summary>
            /// None is the only mode with no entry in modeProcess, so ChangeMode(Mode.None) leaves
            /// currentProcess null and Process then runs no mode step.
            /// </summary>
            None,
            WaitDash,              //練気解放演出ウェイト
            WaitEncounterLoad,     //「BOSS出現」ロード
            WaitEncounterAniamtion, //「BOSS出現」ウェイト
            PopBoss,               //ボス出現演出
            Prepare,               //戦闘準備
            LoadingScenario,       //シナリオDL
            LoadingPartnerData,    //パートナーモデルロード
            StartPartnerAnimation, //パートナー位置へダッシュ
            PlayingPartnerAnimation, //パートナーダッシュ演出
            StartBattle,     //バトル開始ロード
            RegistAction,    //行動指示(個別)
            PlayingAction,   //戦闘アクション再生中
            StartDeathMonster, //トドメ演出開始
            WaitDeathMonster,  //トドメ演出終了
            StartBonusItem, //アイテムドロップ 開始
            PlayingBonusItem, //アイテムドロップ 再生中
            HiddenBonusItem, //アイテムドロップ 非表示
            ResultWin,       //勝ち終了(メッセージ常時表示)
            ResultLose,      //負けた終了(メッセージ常時表示)
            WaitMessage,     //メッセージ終了待ち(フリック等で全データをとじるまでウェイト)
            End,             //終了
        }

        /// <summary>
        /// カメラ管理
        /// </summary>
        private class CameraManager
        {
            private const float BASE_POSITION_Y = 35f;

            /// <summary>
            /// シェイクの種類
            /// </summary>
            public enum ShakeType
            {
                /// <summary>
                /// _UpdateShake acts only on Damage; None leaves the camera position to the move
                /// logic.
                /// </summary>
                None,
                Damage,
            }

            //ボスに対するカメラ座標
            private static Vector3[] objPosition = {
                                            new Vector3 (70f, 35f, 100f),   //プレイヤー1
                                            new Vector3 (90f, 55f, 85f),    //プレイヤー2
                                            new Vector3 (60f, 45f, 85f),    //プレイヤー3
                                            new Vector3 (65, 60, 100f),     //敵
                                        };
            //注視点
            private static Vector3 objCenter = new Vector3(0, 10, -80f);

            //アニメーション終了後にデフォルト位置へ
            private static Vector3[] defaultMovePositions = {
                                new Vector3(70f, 30f, 90f), //定位置
                                new Vector3(0f, 0f, -80f),  //注目点
                            };
            /// <summary>
            /// Shake state. ChangeShakeType fills these fields, Update counts shakeWaitTime down,
            /// and _UpdateShakeDamage then runs until the scaled time since shakeStartTime reaches
            /// shakeTimeLength. The manager holds a single shake, so each ChangeShakeType call
            /// replaces any shake already running or waiting.
            /// </summary>
            private ShakeType type = ShakeType.None;
            private int workCount = 0;
            private float rangeAmp;
            //シェイク
            private float shakeStartTime;	// 開始時間を指定する
            private float shakeWaitTime;	//開始までの演出待ち時間
            private float shakeTimeLength;	//開始から終了までの時間
            private float shakeBasePosY;
            //移動 - 初期要素
            private Vector3 moveStartPos;           //移動開始座標
            private Vector3 moveEndPos;             //移動終了座標
            private Vector3 moveCenterPos;          //注視点
            private int centerPosIndex;             //ローカル座標テーブルのインデクス
            private float moveStartTime;            //移動開始時間
            private float moveTimeLength;           //移動時間
            private bool isMoving;                  //移動中

            /// <summary>
            /// Random source for the shake amplitude picked in ChangeShakeType and for the angle
            /// step taken on each shake frame.
            /// </summary>
            private System.Random rnd = new System.Random();
            /// <summary>
            /// Multiplies elapsed time for both moves and shakes. SetBattleSpeedMode sets it to 1
            /// or 3, so at boost a 0.3 s move completes after about 0.1 s of real time.
            /// </summary>
            private float timeScale = 1f;
            /// <summary>
            /// Phase carried from one shake frame to the next. _UpdateShakeDamage derives the next
            /// start angle from it and stores the new angle back.
            /// </summary>
            private float beforeAngle = 90;         //前回の位相
            private float length = 7;              //円の半径

            public CameraManager()
            {
                type = ShakeType.None;
            }

            /// <summary>
            /// Arms a shake. modeTime is the shake length and waitTime is the delay before it
            /// starts. rnd.Next(-4, 4) returns -4..3 because the upper bound is exclusive, so
            /// rangeAmp falls in 4..11. The camera's current Y is saved so the shake can put the
            /// height back when it ends. _lookAt is not stored.
            /// </summary>
            public void ChangeShakeType(ShakeType _type, Vector3 _lookAt, float modeTime = 5, float waitTime = 0.0f)
            {
                this.type = _type;
                this.shakeWaitTime = waitTime;
                this.shakeStartTime = UnityEngine.Time.time;
                this.shakeTimeLength = modeTime;
                rangeAmp = rnd.Next(-4, 4) + 8.0f;
                shakeBasePosY = UnityEngine.Camera.mainCamera.transform.position.y;
                workCount = 0;
            }

            /// <summary>
            /// Casts the character ID to an index into objPosition and always aims at objCenter. An
            /// ID whose integer value is outside 0..3 throws IndexOutOfRangeException.
            /// </summary>
            public void ToMoveCharactor(CharacterID charId, float moveTime = 0.3f)
            {
                SetMovePoint(objPosition[(int)charId], objCenter, moveTime);
            }

            /// <summary>
            /// Returns the camera to the resting spot in defaultMovePositions, where entry 0 is the
            /// position and entry 1 is the point to look at.
            /// </summary>
            public void ToMoveDefault(float moveTime = 1.0f)
            {
                SetMovePoint(defaultMovePositions[0], defaultMovePositions[1], moveTime);
            }
            
            public void SetTimeScale(float _timeScale)
            {
                timeScale = _timeScale;
            }
            
            /// <summary>
            /// The move step runs every frame, even while a shake waits. While shakeWaitTime is
            /// positive it drops by the scaled frame time and the shake step is skipped, so the
            /// shake begins on the frame after the countdown hits zero. For example, a wait of 0.5
            /// at timeScale 3 lasts about 0.167 s of real time.
            /// </summary>
            public void Update()
            {
                if (isMoving)
                {
                    _UpdateMove();
                }
                if (shakeWaitTime > 0)
                {
                    shakeWaitTime -= UnityEngine.Time.deltaTime * timeScale;
                    if (shakeWaitTime <= 0)
                    {
                        shakeWaitTime = 0;
                    }
                    return;
                }
                _UpdateShake();
            }

            private void _UpdateMove()
            {
                // Linear move from the position recorded in SetMovePoint toward moveEndPos. With
                // moveTime 0.3 at timeScale 1, the camera is halfway after 0.15 s. Once the scaled
                // time passes the length, the camera snaps to the end and isMoving clears. The
                // rotation is recomputed every frame so the camera keeps facing moveCenterPos
                // while it travels.
                UnityEngine.Vector3 pos = UnityEngine.Camera.mainCamera.transform.position;
                
                float deltaTime = (UnityEngine.Time.time - moveStartTime) * timeScale;
                if (deltaTime < moveTimeLength)
                {
                    float timeRate = deltaTime / moveTimeLength;
                    pos = UnityEngine.Vector3.Lerp(moveStartPos, moveEndPos, timeRate);
                }else{
                    pos = moveEndPos;
                    isMoving = false;
                }
                UnityEngine.Camera.mainCamera.transform.position = pos;
                UnityEngine.Vector3 p = moveCenterPos - pos;
                UnityEngine.Camera.mainCamera.transform.rotation = UnityEngine.Quaternion.LookRotation(p);
            }

            /// <summary>
            /// カメラシェイク処理
            /// </summary>
            private void _UpdateShake()
            {
                // Only ShakeType.Damage has a handler. Any other type leaves the position
                // untouched.
                switch (type)
                {
                    case ShakeType.Damage:
                        _UpdateShakeDamage();
                        break;
                }
            }
            
            /// <summary>
            /// カメラシェイク DAMAGE
            /// </summary>
            private void _UpdateShakeDamage()
            {
                // Each frame builds a new angle from the previous one. Starting from beforeAngle
                // 90, startAngle is (270 % 360) - 90 = 180 and nextAngle is 181..269. The offsets
                // are cos and sin of 2π/nextAngle*rangeAmp, added to x and y. With nextAngle 200
                // and rangeAmp 8 the argument is about 0.251 rad, so x moves by about 0.97 and y
                // by about 0.25. When the window ends, only Y is restored to shakeBasePosY and the
                // type goes back to None.
                UnityEngine.Vector3 pos = UnityEngine.Camera.mainCamera.transform.position;

                float deltaTime = (UnityEngine.Time.time - shakeStartTime) * timeScale;
                if (deltaTime < shakeTimeLength)
                {
                    float startAngle = ((beforeAngle + 180) % 360.0f) - 90;    //始角
                    float nextAngle = startAngle + rnd.Next(1, 90);
					
					double hi = Math.Cos(2 * Math.PI / nextAngle * rangeAmp);
					double yi = Math.Sin(2 * Math.PI / nextAngle * rangeAmp);
					
                    pos.x += (float)hi;
					pos.y += (float)yi;
					
                    beforeAngle = nextAngle;
                    workCount++;
                }
                else
                {
                    pos.y = shakeBasePosY;
                    type = ShakeType.None;
                }
                UnityEngine.Camera.mainCamera.transform.position = pos;
            }

            /// <summary>
            /// 移動座標登録
            /// 開始地点から終了地点に
            /// </summary>
            /// <param name="movePosition"></param>
            /// <param name="centerPosition"></param>
            /// <param name="moveTime"></param>
            private void SetMovePoint(UnityEngine.Vector3 movePosition, UnityEngine.Vector3 centerPosition, float moveTime = 0.3f)
            {
                // Records the start time and takes the camera's current position as the start
                // point. A new call during a move therefore continues from wherever the camera is,
                // with no jump.
                moveStartTime = UnityEngine.Time.time;
                moveTimeLength = moveTime;
                //カメラが現在向いている先
                moveStartPos = UnityEngine.Camera.mainCamera.transform.position;
                moveEndPos = movePosition;
                moveCenterPos = centerPosition;
                isMoving = true;
            }
        }

        /// <summary>
        /// speedScale used for BattleSpeedMode.Boost. Animations, tasks and camera timing all run
        /// three times faster.
        /// </summary>
        private const float BATTLE_SPEED_BOOST = 3f;

        /// <summary>
        /// バナーガチャ シェア・カード画像サイズ
        /// </summary>
        private const int CARD_WIDTH = 480;
        /// <summary>
        /// Starting size of the texture created in CreateBonusAbilityCardView. Texture2D.LoadImage
        /// then resizes the texture to the size of the decoded image.
        /// </summary>
        private const int CARD_HEIGHT = 480;

        /// <summary>
        /// ボスの開始位置
        /// </summary>
        private const float BOSS_START_POSITION_Z = -2000;

        /// <summary>
        /// ボスの終了位置
        /// </summary>
        private const float BOSS_END_POSITION_Z = -200;

        /// <summary>
        /// アクションコマンド
        /// </summary>
        private const string COMMAND_FIGHT = "quest-boss-start";
        /// <summary>
        /// Scene commands checked with scene.isCommand: FIGHT in Prepare, SPEED in PlayingAction,
        /// MESSAGE_END in WaitMessage, QUIT in every ready frame through _ProcessCommonInput, and
        /// TO_WIN / TO_LOSE on the result screens.
        /// </summary>
        private const string COMMAND_SPEED = "quest-boss-speed";
        private const string COMMAND_MESSAGE_END = "quest-boss-message-end";
        private const string COMMAND_QUIT = "questreturn";
        private const string COMMAND_TO_WIN = "quest-boss-win";
        private const string COMMAND_TO_LOSE = "quest-boss-lose";

        /// <summary>
        /// パートナーの出現位置 - 開始地点のZ座標値
        /// </summary>
        private const int PARTNER_START_POSITION_Z = 200;

        /// <summary>
        /// パートナーの出現位置 - 終了地点のZ座標値
        /// </summary>
        private const int PARTNER_END_POSITION_Z = -50;
        
        /// <summary>
        /// パートナーバトル位置
        /// </summary>
        private Vector3[] partnerBattlePos = {
                    new Vector3(0, 0, 0),       //プレイヤー
                    new Vector3(50, 0, -50f),   //パートナー1
                    new Vector3(-50, 0, -50f),  //パートナー2
                };
        /// <summary>
        /// Index 1 and 2 match the partner slots in partyObjs. Partners are placed at these
        /// coordinates as absolute world positions when their dash begins. partnerBattlePos is
        /// added to the player's position when a partner is created, but the dash uses it as an
        /// absolute target.
        /// </summary>
        private Vector3[] partnerStartPos = {
                    new Vector3(0, 0, 0),       //プレイヤー
                    new Vector3(95, 0, 100f),   //パートナー1
                    new Vector3(-95, 0, 100f),  //パートナー2
                };
        /// <summary>
        /// Value that Process returns. Start sets it to RESULT_CONTINUE, and End replaces it with
        /// endResult, so the scene sees the final code on the frame the End mode runs.
        /// </summary>
        private int currentResult = 0;
        /// <summary>
        /// Set by ToEndMode before the End mode runs. End copies it into currentResult and then
        /// resets it to RESULT_CONTINUE.
        /// </summary>
        private int endResult = QuestBossBattleManager.RESULT_QUIT;
        /// <summary>
        /// True before the first Start and after End, which makes a second End call return at once.
        /// </summary>
        private bool isEnd = true;
        private Gui.LayoutManager lm;
        private SceneBaseQuest scene;
        private EffectAsset effectAsset;
        // プレイヤー
        private CharObject playerObj;
        /// <summary>
        /// Slot 0 holds the player and slots 1..partnerCount hold the partners created in
        /// _ProcessLoadingPartnerData. Loops over party members use partnerCount or
        /// partyMemberCount, not the array length.
        /// </summary>
        private CharObject[] partyObjs;
        private WeaponObject[] weaponObjs;
        // 敵キャラ
        private MonsterObject monsterObj;
        // 黒パーティクル
        private UnityEngine.GameObject darkSmog;
        // 撃破演出用
        private EffectObject deathEffectObj;

        //モードタイマー
        private float modeStartTime;
        /// <summary>
        /// modeWaitTime delays the current mode's first step. modeDeltaTime is the time since the
        /// mode started, recomputed in UpdateModeTime. modeOpenLayout and modeOpenMainUrl hold a
        /// layout that opens once the wait is over, and -1 means none.
        /// </summary>
        private float modeWaitTime;
        private float modeDeltaTime;
        private int modeOpenLayout;
        private string modeOpenMainUrl;

        /// <summary>
        /// Maps each Mode to its handler. ChangeMode copies the matching entry into currentProcess,
        /// and Process calls that handler.
        /// </summary>
        private Dictionary<Mode, Action> modeProcess;
        private Mode modeCurrent;
        private Action currentProcess;

        /// <summary>
        /// Mode and layout that _ProcessWaitMessage switches to once the message is dismissed.
        /// ShowMessageWindow sets them.
        /// </summary>
        private Mode modeNextFromMessage;
        private int layoutNextFromMessage;

        //通信
        private ApiConnect connect;
        //シナリオ情報
        private BossScenarioInfo scenarioInfo;
        //パーティの人数
        private int partyMemberCount;
        //パートナーフレンドの数
        private int partnerCount = 0;
        //パートナーの読み込み済み数
        private int partnerLoaded = 0;
        
        /// <summary>
        /// Picks one of three effect variants, 0..2, for weapon attacks in SetupActionConfig.
        /// </summary>
        private System.Random rand = new System.Random();

        //シナリオ内の作業用
        private float workTime;
        //カメラ管理クラス
        private CameraManager cameraManager = new CameraManager();
        //シナリオ内の再生インデクス
        private int playingSequenceIndex = -1;

        //ボスの体力バー表示用
        private Gui.DR2DSprite bossHpImage;
        /// <summary>
        /// bossHpBar is created in CreateUI and destroyed in DestroyUI, so it exists only from
        /// StartBattle until the last scenario action.
        /// </summary>
        private GuiHpBar bossHpBar;
        //自分のHPバーと攻撃力表示
        private GuiHpBar[] hpBar;
        /// <summary>
        /// One popup per party member, indexed like hpBar. Damage dealt to the monster also uses
        /// slot 0.
        /// </summary>
        private GuiNumPopup[] damageNum;
        private PlayerNameObject[] nameObjs;
        //タスクマネージャ
        private TaskManager taskManager;
        //バトルスピード
        private GameSetting.BattleSpeedMode speedMode = GameSetting.BattleSpeedMode.Normal;
        //モーションスピードのスケール
        private float speedScale = 1f;
        //デバッグ用バトル結果
        private int paramDebugResult = RESULT_QUIT;
        //バナーガチャ見せる能力シェア用
        private Base2DViewBehaviour bonusAbilityView = null;
        //バナーガチャ見せる能力シェア用ロード
        private int bonusAbilityId = -1;
        /// <summary>
        /// Both are -1 unless the fight response supplies them. The card image is downloaded only
        /// when both are set.
        /// </summary>
        private int bonusAbilityRarity = -1;
        private Resource.AssetLoader.IAssetLoader bonusAbilityLoader;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public QuestBossBattleManager()
        {
            // Registers a handler for every mode except None. A mode missing from this table would
            // leave the state machine stuck, since ChangeMode would set currentProcess to null.
            lm = Gui.LayoutManager.GetInstance();
            modeProcess = new Dictionary<Mode, Action>();
            modeProcess.Add(Mode.WaitDash, this._ProcessWaitDash);
            modeProcess.Add(Mode.WaitEncounterLoad, this._ProcessWaitEncounterLoad);
            modeProcess.Add(Mode.WaitEncounterAniamtion, this._ProcessWaitEncounterAnimation);
            modeProcess.Add(Mode.PopBoss, this._ProcessPopBoss);
            modeProcess.Add(Mode.Prepare, this._ProcessPrepare);
            modeProcess.Add(Mode.LoadingScenario, this._ProcessLoadingScenario);
            modeProcess.Add(Mode.LoadingPartnerData, this._ProcessLoadingPartnerData);
            modeProcess.Add(Mode.StartPartnerAnimation, this._ProcessStartPartnerAnimation);
            modeProcess.Add(Mode.PlayingPartnerAnimation, this._ProcessPlayingPartnerAnimation);
            modeProcess.Add(Mode.StartBattle, this._ProcessStartBattle);
            modeProcess.Add(Mode.RegistAction, this._ProcessRegistAction);
            modeProcess.Add(Mode.PlayingAction, this._ProcessPlayingAction);
            modeProcess.Add(Mode.WaitMessage, this._ProcessWaitMessage);
            modeProcess.Add(Mode.StartDeathMonster, this._ProcessStartDeathMonster);
            modeProcess.Add(Mode.WaitDeathMonster, this._ProcessWaitDeathMonster);
            modeProcess.Add(Mode.StartBonusItem, this._ProcessStartBonusItem);
            modeProcess.Add(Mode.PlayingBonusItem, this._ProcessPlayingBonusItem);
            modeProcess.Add(Mode.HiddenBonusItem, this._ProcessHiddenBonusItem);
            modeProcess.Add(Mode.ResultWin, this._ProcessResultWin);
            modeProcess.Add(Mode.ResultLose, this._ProcessResultLose);
            modeProcess.Add(Mode.End, this._ProcessEnd);
        }

        /// <summary>
        /// 開始
        /// </summary>
        public void Start(SceneBaseQuest _scene, MonsterObject _monsterObj, UnityEngine.Transform bossParent, EffectAsset _effectAsset)
        {
            // Order matters: the player's dash-out starts here and _ProcessWaitDash waits for it
            // to end. The boss is placed at BOSS_END_POSITION_Z in world space before it is
            // parented, and it stays inactive and hidden until _ProcessPopBoss reveals it.
            scene = _scene;
            monsterObj = _monsterObj;
            playerObj = GameVariables.GetPlayerObjectAt(0);
            partyObjs = GameVariables.GetPlayerObjectList();
            effectAsset = _effectAsset;

            playerObj.PlayDashOut(0.2f);

            // エネミーの初期化
            monsterObj.transform.position = new Vector3(0, 0, BOSS_END_POSITION_Z);
            monsterObj.transform.localRotation = Quaternion.identity;
            monsterObj.transform.parent = bossParent;
            // 最初は非表示の準備をしておく
            monsterObj.obj.SetActive(false);
            monsterObj.SetVisible(false);

            ChangeMode(Mode.WaitDash);
            // The bonus ability values reset here so that an earlier fight's card cannot carry
            // over. They change again only if the new fight response supplies them.
            currentResult = QuestBossBattleManager.RESULT_CONTINUE;
            bonusAbilityId = -1;
            bonusAbilityRarity = -1;
            isEnd = false;
        }

        /// <summary>
        /// 終了処理
        /// </summary>
        public void End()
        {
            // Drops the object references and removes the bonus card. UI, names and tasks are torn
            // down separately, in _ProcessRegistAction.
            if (isEnd)
            {
                return;
            }
            effectAsset = null;
            playerObj = null;
            partyObjs = null;
            weaponObjs = null;
            monsterObj = null;
            // Publishes the result chosen through ToEndMode, so the Process call that runs
            // _ProcessEnd returns it.
            currentResult = endResult;
            endResult = QuestBossBattleManager.RESULT_CONTINUE;

            //バナーガチャ見せる能力表示終了
            DestroyBonusAbilityCardView();

            isEnd = true;
        }

        /// <summary>
        /// 描画
        /// </summary>
        public void OnDraw()
        {
            // Draws IMGUI buttons for the current mode; each rectangle is a fraction of the screen
            // size. In Prepare the three buttons set paramDebugResult to 0, 1 or 2, and that value
            // is sent as the debug-result parameter when the fight request starts.
            switch (modeCurrent)
            {
                case Mode.Prepare:
                    if (UnityEngine.GUI.Button(
                        new UnityEngine.Rect(
                        UnityEngine.Screen.width * 0.0f,
                        UnityEngine.Screen.height * 0.5f,
                        UnityEngine.Screen.width * 0.4f,
                        UnityEngine.Screen.height * 0.1f),
                        COMMAND_FIGHT))
                    {
                        paramDebugResult = 0;
                        SetEmulatorCommand(COMMAND_FIGHT);
                    }
                    if (UnityEngine.GUI.Button(
                        new UnityEngine.Rect(
                        UnityEngine.Screen.width * 0.0f,
                        UnityEngine.Screen.height * 0.6f,
                        UnityEngine.Screen.width * 0.4f,
                        UnityEngine.Screen.height * 0.1f),
                        "quest-boss-start-win"))
                    {
                        paramDebugResult = 1;
                        SetEmulatorCommand(COMMAND_FIGHT);
                    }
                    if (UnityEngine.GUI.Button(
                        new UnityEngine.Rect(
                        UnityEngine.Screen.width * 0.0f,
                        UnityEngine.Screen.height * 0.7f,
                        UnityEngine.Screen.width * 0.4f,
                        UnityEngine.Screen.height * 0.1f),
                        "quest-boss-start-lose"))
                    {
                        paramDebugResult = 2;
                        SetEmulatorCommand(COMMAND_FIGHT);
                    }
                    break;
                case Mode.RegistAction:
                case Mode.PlayingAction:
                    if (UnityEngine.GUI.Button(
                        new UnityEngine.Rect(
                        UnityEngine.Screen.width * 0.6f,
                        UnityEngine.Screen.height * 0.9f,
                        UnityEngine.Screen.width * 0.4f,
                        UnityEngine.Screen.height * 0.1f),
                        COMMAND_SPEED))
                    {
                        SetEmulatorCommand(COMMAND_SPEED);
                    }
                    break;
                case Mode.WaitMessage:
                    if (UnityEngine.GUI.Button(
                        new UnityEngine.Rect(
                        UnityEngine.Screen.width * 0.0f,
                        UnityEngine.Screen.height * 0.5f,
                        UnityEngine.Screen.width * 0.4f,
                        UnityEngine.Screen.height * 0.1f),
                        COMMAND_MESSAGE_END))
                    {
                        SetEmulatorCommand(COMMAND_MESSAGE_END);
                    }
                    break;
                case Mode.ResultWin:
                    if (UnityEngine.GUI.Button(
                        new UnityEngine.Rect(
                        UnityEngine.Screen.width * 0.0f,
                        UnityEngine.Screen.height * 0.5f,
                        UnityEngine.Screen.width * 0.4f,
                        UnityEngine.Screen.height * 0.1f),
                        COMMAND_QUIT))
                    {
                        SetEmulatorCommand(COMMAND_QUIT);
                    }
                    break;
                case Mode.ResultLose:
                    if (UnityEngine.GUI.Button(
                        new UnityEngine.Rect(
                        UnityEngine.Screen.width * 0.0f,
                        UnityEngine.Screen.height * 0.5f,
                        UnityEngine.Screen.width * 0.4f,
                        UnityEngine.Screen.height * 0.1f),
                        COMMAND_QUIT))
                    {
                        SetEmulatorCommand(COMMAND_QUIT);
                    }
                    break;
            }
        }

        /// <summary>
        /// 処理
        /// </summary>
        /// <returns></returns>
        public int Process()
        {
            // While a mode wait is running, UpdateModeTime returns false, and this frame then
            // skips the mode step, names, camera, tasks and the quit check. Otherwise the mode
            // handler runs first, so a ChangeMode made inside it takes effect on the next call.
            bool ready = this.UpdateModeTime();
            if (!ready)
            {
                return QuestBossBattleManager.RESULT_CONTINUE;
            }
            if (currentProcess != null)
            {
                currentProcess();
            }
            UpdatePlayerNames();
            UpdateCamera();
            UpdateTaskManager();
            _ProcessCommonInput();
            return currentResult;
        }

        /// <summary>
        /// 処理 - 練気ダッシュ表示
        /// </summary>
        private void _ProcessWaitDash()
        {
            // Waits for the Dashout motion started in Start to finish, then opens the
            // boss-encounter web view and waits for it to load.
            if (!playerObj.IsPlaying(CharObject.Motions.Dashout))
            {
                lm.OpenWebView(0, Web.LayoutUrl.GetUrl(Web.LayoutUrl.PARTS_URL.QUEST_BOSS_ENCOUNTER), null);
                ChangeMode(Mode.WaitEncounterLoad);
            }
        }

        /// <summary>
        /// 処理 - 「BOSS出現」ロード完了待ち
        /// </summary>
        private void _ProcessWaitEncounterLoad()
        {
            // While the layouts are still loading, modeStartTime is pushed to the current time
            // each frame, so the 2 s count starts only once loading is finished. The layout is
            // closed after 2 s of display, and WaitEncounterAniamtion then waits a further 2 s.
            if (lm.IsLoadFinishedAll())
            {
                if (this.modeDeltaTime >= 2.0f)
                {
                    lm.CloseLayout(null, "[QuestBossBattleManager]");
                    ChangeMode(Mode.WaitEncounterAniamtion);
                }
            }else{
                modeStartTime = UnityEngine.Time.time;
            }
        }

        /// <summary>
        /// 処理 - 「BOSS出現」表示 待ち
        /// </summary>
        private void _ProcessWaitEncounterAnimation()
        {
            float waitTime = 2;
            if (this.modeDeltaTime >= waitTime)
            {
                lm.CloseLayout(null, "[QuestBossBattleManager]");
                ChangeMode(Mode.PopBoss);
            }
        }

        /// <summary>
        /// 処理 - ボスの出現
        /// </summary>
        private void _ProcessPopBoss()
        {
            // Timeline measured from the start of the mode. From 0 to 0.15 s the smoke is created
            // once. From 0.15 to 0.25 s the boss is made active and starts idling. After 0.25 s
            // the smoke is blown away and Prepare begins, opening layout 61 on the next ready
            // frame.
            float smogTimingTime = 0.15f;
            float popTimingTime = smogTimingTime + 0.1f;
            if (this.modeDeltaTime <= smogTimingTime)
            {
                //パーティクルエフェクト処理
                if (darkSmog == null)
                {
                    CreateSmog();
                }
            }
            else if (this.modeDeltaTime <= popTimingTime)
            {
                //エフェクトが掛かり始めたらモデル出現
                if (!monsterObj.obj.activeSelf)
                {
                    monsterObj.obj.SetActive(true);
                    monsterObj.SetVisible(true);
                    monsterObj.PlayIdling(0.1f);
                }
            }
            else
            {
                MoveOutSmog();
                ChangeMode(Mode.Prepare, 61);
            }
        }

        /// <summary>
        /// 処理 - 戦闘準備
        /// </summary>
        private void _ProcessPrepare()
        {
            // The fight begins only on COMMAND_FIGHT. The smoke is destroyed, the prepare layout
            // closed and the loading indicator opened before the API request is sent. The
            // indicator stays open until the partner dash finishes or the battle starts.
            if (scene.isCommand(COMMAND_FIGHT))
            {
                DeleteSmog();
                lm.CloseLayout(string.Empty, string.Empty);
                ChangeMode(Mode.LoadingScenario);
                lm.OpenIndicator();

                connect = new ApiConnect();
                connect.Init(Web.ApiUrl.API_ID.QUEST_BOSS_FIGHT, true, true, false);
                connect.AddGetParam("debug-result", paramDebugResult);
                connect.Start();
            }
        }

        /// <summary>
        /// バトル用API通信
        /// </summary>
        private void _ProcessLoadingScenario()
        {
            // Polls the request once per frame. Only a finished and successful response moves the
            // flow on; any other state keeps polling. The response sets up the scenario, the
            // partner data, optional boss overrides and the bonus card download, and
            // partyMemberCount becomes partnerCount + 1 because the player is always counted.
            connect.Process();
            if (connect.IsDone && connect.State == ApiConnect.STATE_SUCCESS)
            {
                IDictionary root = Json.Deserialize(connect.ResponseJson) as IDictionary;
                scenarioInfo = new BossScenarioInfo();
                scenarioInfo.Load(root);
                // Partners are numbered from slot 1 in the order the dictionary lists its keys.
                // Slot 0 is the player. Both branches go to LoadingPartnerData; without partners
                // the count is 0 and that mode finishes at once.
                if (root.Contains("partners"))
                {
                    //パートナーフレンドの取得
                    IDictionary partners = root["partners"] as IDictionary;
                    int _index = 0;
                    foreach (object key in partners.Keys)
                    {
                        IDictionary _player = partners[key] as IDictionary;
                        GameVariables.updateSharedPlayer(_player, _index + 1);
                        _index++;
                    }
                    partnerCount = partners.Count;
                    partnerLoaded = 0;
                    ChangeMode(Mode.LoadingPartnerData);    //パートナーが居る
                }
                else
                {
                    partnerCount = 0;
                    ChangeMode(Mode.LoadingPartnerData);   //パートナーが居ない
                }

                // Values in bossInfo override local data. maxHp replaces the boss's MaxHP, which
                // is later used as the divisor for the boss HP bar ratio.
                if (root.Contains("bossInfo"))
                {
                    IDictionary bossInfo = root["bossInfo"] as IDictionary;
                    //以下は無理やり上書き
                    if (bossInfo.Contains("maxHp"))
                    {
                        monsterObj.Info.MaxHP = JsonAccessor.TryGetValueJ(bossInfo, "maxHp", monsterObj.Info.MaxHP);
                    }
                    if (bossInfo.Contains("abilityId"))
                    {
                        bonusAbilityId = JsonAccessor.TryGetValueJ(bossInfo, "abilityId", -1);
                    }
                    if (bossInfo.Contains("abilityRarity"))
                    {
                        bonusAbilityRarity = JsonAccessor.TryGetValueJ(bossInfo, "abilityRarity", -1);
                    }
                    if (bonusAbilityId != -1 && bonusAbilityRarity != -1)
                    {
                        // For example, abilityId 12 and abilityRarity 3 give the path
                        // "card/ability/l/a_l_12_3". _ProcessLoadingPartnerData waits for this
                        // download before it builds the card view.
                        string bonusAbilityImageUrl = "card/ability/l/" + String.Format("a_l_{0}_{1}", bonusAbilityId, bonusAbilityRarity);
                        this.bonusAbilityLoader = ResourceManager.LoadImagesDownload(bonusAbilityImageUrl, string.Empty, true);
                    }
                    else
                    {
                        bonusAbilityLoader = null;
                    }
                    
                }
                //プレイヤーは必ず入る
                partyMemberCount = partnerCount + 1;
            }
        }

        /// <summary>
        /// 処理 - パートナーフレンドの読み込み完了を検知
        /// </summary>
        private void _ProcessLoadingPartnerData()
        {
            // Blocks until the card image download and every partner model in slots
            // 1..partnerCount report that they are loaded.
            if (bonusAbilityLoader != null && !bonusAbilityLoader.IsDone)
            {
                return;
            }
            int _start = 1;
            for (int i = _start; i <= partnerCount; i++)
            {
                if (!partyObjs [i].IsLoadDone)
                {
                    return;
                }
            }

            // Creates one partner per frame, hidden, at the player's position plus its
            // partnerBattlePos offset. It returns after each one, so the load check above runs
            // again for every partner.
            if (partnerLoaded < partnerCount)
            {
                int viewSlotIndex = partnerLoaded + 1;
                //パートナーの生成
                Vector3 pos = playerObj.transform.position + partnerBattlePos[viewSlotIndex];
                GameVariables.createSharedPlayer(viewSlotIndex, pos, Quaternion.identity);
                partyObjs[viewSlotIndex].SetVisible(false);
                this.partnerLoaded++;
            }
            else
            {
                // All partners exist, so the remaining setup runs once. It creates the name labels
                // and card view, resets to normal speed without calling the web view, creates a
                // new TaskManager, collects the weapons and fills in each action's effect config.
                CreatePlayerNames();
                CreateBonusAbilityCardView();
                SetBattleSpeedMode(GameSetting.BattleSpeedMode.Normal, false);

                this.taskManager = new TaskManager();
                // The weapons are taken once the partners' own are made (from the fight reply).
                weaponObjs = new WeaponObject[partyObjs.Length];
                for (int i=0;i< weaponObjs.Length;i++)
                {
                    weaponObjs[i] = GameVariables.GetWeaponObjectAt(i);
                }
                foreach (BossActionInfo ainfo in scenarioInfo.ActionInfo)
                {
                    SetupActionConfig(ainfo);
                }
                // With partners the dash sequence runs first. A solo player starts the battle
                // after a 1 s pause, and layout 63 opens when that pause ends.
                if (this.partyMemberCount >= 2)
                {
                    ChangeMode(Mode.StartPartnerAnimation);
                }
                else
                {
                    SetVisiblePlayerNames(true);
                    //1秒遅れてバトル開始（ポーズ演出）
                    ChangeMode(Mode.StartBattle, 63, null, 1.0f);
                }
            }
        }

        /// <summary>
        /// 処理 パートナーフレンド ダッシュアニメ開始
        /// </summary>
        private void _ProcessStartPartnerAnimation()
        {
            // Partners are shown facing the same way as the player, start their dash motion and
            // are moved to their entry positions. The dash itself is animated in
            // _ProcessPlayingPartnerAnimation.
            for (int i = 1; i <= partnerCount; i++)
            {
                partyObjs[i].PlayDash(0.1f, false);
                partyObjs[i].SetVisible(true);
                partyObjs[i].obj.transform.rotation = partyObjs[0].obj.transform.rotation;
                partyObjs[i].obj.transform.position = partnerStartPos[i];
            }
            SetVisiblePlayerNames(true);
            ChangeMode(Mode.PlayingPartnerAnimation);
        }

        /// <summary>
        /// 処理 パートナーフレンド ダッシュアニメ中
        /// </summary>
        private void _ProcessPlayingPartnerAnimation()
        {
            // Partners move linearly toward their battle spots over 0.5 s while turning toward the
            // boss. At 0.25 s the rate is 0.5, so partner 1 goes from (95,0,100) toward (50,0,-50)
            // and stands at (72.5,0,25).
            float waitTime = 0.5f;
            UnityEngine.Vector3 rotatePos = monsterObj.obj.transform.position;
            if (this.modeDeltaTime <= waitTime)
            {
                float rate = this.modeDeltaTime / waitTime;
                for (int i = 1; i <= partnerCount; i++)
                {
                    CharObject obj = partyObjs[i];
                    Vector3 posStart = partnerStartPos[i];
                    Vector3 posEnd = partnerBattlePos[i];
                    Vector3 posDiff = (posEnd - posStart) * rate;
                    Vector3 posCurrent = posStart + posDiff;
                    obj.obj.transform.position = posCurrent;

                    Vector3 p = rotatePos - posCurrent;
                    obj.obj.transform.rotation = UnityEngine.Quaternion.LookRotation(p);
                }
            }
            else
            {
                for (int i = 1; i <= partnerCount; i++)
                {
                    CharObject obj = partyObjs[i];
                    obj.obj.transform.position = partnerBattlePos[i];
                    obj.PlayDashOut(0.1f);
                }
                lm.CloseIndicator("[QuestBossBattleManager]");
                // After the dash, partners snap to their spots and dash out, the indicator closes,
                // and the start message (layout 62) is shown. Dismissing it opens StartBattle with
                // layout 63.
                ShowMessageWindow(62, Web.LayoutUrl.GetUrl(Web.LayoutUrl.PARTS_URL.QUEST_BOSS_MESSAGE_START), Mode.StartBattle, 63);
            }

        }

        /// <summary>
        /// 戦闘準備待ち
        /// </summary>
        private void _ProcessStartBattle()
        {
            // The battle HUD is created only once all layouts have loaded. The user's speed
            // setting is applied only from this point, through SetBattleSpeedMode, which also
            // updates the web view.
            if (!lm.IsLoadFinishedAll())
            {
                return;
            }
            CreateUI();
            ChangeMode(Mode.RegistAction);
            SetBattleSpeedMode(GameSetting.SpeedMode);

        }

        /// <summary>
        /// 処理 - 行動指令
        /// </summary>
        private void _ProcessRegistAction()
        {
            // Each call moves to the next scenario action. A scenario that is not yet set leaves
            // the mode waiting. An action with no Config schedules nothing, and PlayingAction then
            // finds no tasks and comes straight back here.
            if (scenarioInfo == null)
            {
                return;
            }
            this.playingSequenceIndex++;
            // Past the last action, the HUD, names and task manager are destroyed, the speed goes
            // back to normal and the camera returns home. A win message leads to the boss death
            // sequence; a loss message leads to ResultLose with layout 65. The index resets to -1
            // for a later run.
            if (scenarioInfo.CountAction <= this.playingSequenceIndex)
            {
                DestroyUI();
                DestroyPlayerNames();
                SetBattleSpeedMode(GameSetting.BattleSpeedMode.Normal, false);
                cameraManager.ToMoveDefault(1f);
                if (scenarioInfo.IsResultWin)
                {
                    //勝利
                    ShowMessageWindow(62, Web.LayoutUrl.GetUrl(Web.LayoutUrl.PARTS_URL.QUEST_BOSS_MESSAGE_WIN), Mode.StartDeathMonster);
                }else{
                    //敗北
                    ShowMessageWindow(62, Web.LayoutUrl.GetUrl(Web.LayoutUrl.PARTS_URL.QUEST_BOSS_MESSAGE_LOSE), Mode.ResultLose, 65);
                }
                playingSequenceIndex = -1;
                return;
            }else{
                BossActionInfo ainfo = scenarioInfo.ActionInfo[this.playingSequenceIndex];
                if (ainfo.Config != null)
                {
                    // Timing values come from a template chosen by actor, boss model and speed.
                    // All-range attacks use their own impact factor.
                    ActionTiming timing = ActionTiming.selectTemplate(ainfo.ActorID, monsterObj.Info.monsterModelId, speedScale);

                    float _commandTiming = (ainfo.AttackRange == TargetType.all) ? timing.impactFactorAllRange : timing.impactFactor;
                    // A player's action lasts a fixed 1.0666667 s divided by speedScale. A
                    // monster's action lasts the length of its Attack2 clip (all-range) or Attack1
                    // clip, also divided by speedScale.
                    float actionLength = (BossScenarioInfo.IsPlayer (ainfo.ActorID)
                        ? 1.0666667f / this.speedScale
                        : ((ainfo.AttackRange == TargetType.all)
                            ? monsterObj.obj.animation["Attack2"].length / this.speedScale
                            : monsterObj.obj.animation["Attack1"].length / this.speedScale
                        )
                        );
                    // Worked example for a player action at speedScale 1 with an impact factor of
                    // 0.5: actionLength 1.0667 s, hit at 0.533 s, hit effect at 0.555 s, HP gauge
                    // update at 0.587 s. At boost (3) every value is one third of this.
                    float timingHit = actionLength * _commandTiming;        //ヒットモーションの開始タイミング
                    float timingEffect = actionLength * (_commandTiming + 0.02f);          //モーションから起算してエフェクトイベントを起動するまでの時間
                    float timingHpGauge = actionLength * (_commandTiming + 0.05f); //モーションから起算してHPゲージを動かしてよいタイミング

                    TaskInfo task;
                    // The cast motion is queued to start at timing.start. An empty name queues
                    // nothing.
                    string modifierMotion = ainfo.Config.CastMotion.ToString();
                    if (!string.IsNullOrEmpty(modifierMotion))
                    {
                        task = this.AddTaskMotion(ainfo.ActorID, modifierMotion);
                        task.SleepTime = timing.start;
                    }
                    if (BossScenarioInfo.IsPlayer(ainfo.ActorID))
                    {
                        {
                            // Turns the acting player's HP bar fully opaque and dims it back to
                            // 0.6 when 0.85 s have passed after the gauge update time. The task
                            // then kills itself.
                            var taskHpAlphaToZero = this.taskManager.Add();
                            int idx = (int)ainfo.ActorID;
                            float endTiming = timingHpGauge + 0.85f;
                            taskHpAlphaToZero.OnStart =
                                delegate(TaskInfo info)
                                {
                                    hpBar[idx].SetAlpha(1);
                                };
                            taskHpAlphaToZero.OnProgress =
                                delegate(TaskInfo info)
                                {
                                    if (endTiming <= info.ElapsedTime)
                                    {
                                        hpBar[idx].SetAlpha(0.6f);
                                        taskHpAlphaToZero.Killed = true;
                                    }
                                };
                        }
                    }

                    //エフェクト名
                    //発動エフェクトの開始タイミングの設定項目
                    if (!(BossScenarioInfo.IsPlayer(ainfo.ActorID) && 0 < ainfo.Config.scaleR && weaponObjs[BossScenarioInfo.ToPlayerIndex(ainfo.ActorID)].Type == WeaponObject.Types.Gun))
                    {
                        // This block is skipped when the actor is a player, the action has an R
                        // scale and the player's weapon is a gun; in that case only the R effects
                        // below are used. A weapon action without an R variant attaches its sound
                        // to the cast effect.
                        string effectNameCast = ainfo.Config.CastEffectName;
                        if (!string.IsNullOrEmpty(effectNameCast))
                        {
                            task = this.AddTaskEffect(effectNameCast, ainfo.ActorID, ainfo.Config, ainfo.Config.scale);
                            task.SleepTime = timing.start;
                            if ((ainfo.ActionType == AttackType.weapon) && !(0 < ainfo.Config.scaleR))
                            {
                                task.seID = ainfo.Config.seId;
                            }
                        }
                    }
                    // R variants queue both the cast and the impact effect at timing.start with
                    // scaleR. The impact effect carries seId_R.
                    if (0 < ainfo.Config.scaleR)
                    {
                        string effectNameCastR = ainfo.Config.castEffectNameR;
                        if (!string.IsNullOrEmpty(effectNameCastR))
                        {
                            task = this.AddTaskEffect(effectNameCastR, ainfo.ActorID, ainfo.Config, ainfo.Config.scaleR);
                            task.SleepTime = timing.start;
                        }
                        string effectNameImpactR = ainfo.Config.impactEffectNameR;
                        if (!string.IsNullOrEmpty(effectNameImpactR))
                        {
                            task = this.AddTaskEffect(effectNameImpactR, ainfo.ActorID, ainfo.Config, ainfo.Config.scaleR);
                            task.SleepTime = timing.start;
                            task.seID = ainfo.Config.seId_R;    //SEは着弾と同タイミング
                        }
                    }

                    // Player actions aim the camera at the actor and switch to the boss 0.12 s
                    // before the hit. A single-target monster action turns the boss toward its
                    // target and back. An all-range action plays two sounds and moves from the
                    // boss view to player1.
                    if (BossScenarioInfo.IsPlayer(ainfo.ActorID))
                    {
                        //一連のカメラ移動
                        cameraManager.ToMoveCharactor(ainfo.ActorID, 0.3f);
                        //プレイヤー攻撃モーション中カメラ切り替えタイミングの指定。// プレイヤーのみ。
                        TaskInfo taskForPlayerOrDefence = this.taskManager.Add (timingHit - 0.12f);
                        taskForPlayerOrDefence.OnStart =
                            delegate (TaskInfo info)
                            {
                                cameraManager.ToMoveCharactor(CharacterID.enemy1, 0.3f);
                                info.Killed = true;
                            };
                    }else if (BossScenarioInfo.IsMonster(ainfo.ActorID))
                    {
                        //敵単体
                        if (ainfo.AttackRange == TargetType.single){
                            //敵単体攻撃
                            cameraManager.ToMoveCharactor(ainfo.ActorID, 0.3f);
                            //敵が見るタイミング
                            float lookAtTime = actionLength * (_commandTiming - 0.17f);
                            // The turn back is timed to end with the Attack1 clip. If Attack1
                            // lasts 2 s at speed 1 with an impact factor of 0.5, lookAtTime is
                            // 0.66 and task1 starts at 0.594. The boss faces the target after
                            // 0.066 s, and returnLength is 0.46. The turn back starts at an
                            // elapsed time of 0.946 and ends at 0.594 + 0.946 + 0.46 = 2.0 s. The
                            // clip lengths here are not divided by speedScale.
                            float returnLength = monsterObj.obj.animation[MonsterObject.Motions.Attack1.ToString()].length * 0.23f;
                            float returnStartTime = monsterObj.obj.animation[MonsterObject.Motions.Attack1.ToString()].length - (lookAtTime * 0.9f) - returnLength;
                            int targetIndex = (int)ainfo.TargetInfo [0].TargetID;
                            //lookatの起点
                            Quaternion _from = monsterObj.transform.rotation;
                            //lookatの終点
                            Vector3 _p = partyObjs [targetIndex].transform.position - monsterObj.transform.position;
                            Quaternion _to = UnityEngine.Quaternion.LookRotation(_p);

                            // Quaternion.Lerp clamps its factor, so after the short turn the boss
                            // holds its facing until returnStartTime. The task ends itself only
                            // after the turn back is done.
                            var task1 = this.taskManager.Add (lookAtTime * 0.9f);
                            task1.OnStart =
                                delegate (TaskInfo info)
                                {
                                    //とりあえずSE
                                    CntlAudio.GetInstance().playSe(CntlAudio.SE_ID.s002, 2);
                                };
                            task1.OnProgress =
                                delegate (TaskInfo info)
                                {
                                    float deltaTime = info.ElapsedTime - returnStartTime;
                                    if (deltaTime <= 0) {
                                        monsterObj.transform.rotation = UnityEngine.Quaternion.Lerp (_from, _to, info.ElapsedTime / (lookAtTime * 0.1f));
                                    }else if(0 < deltaTime){
                                        monsterObj.transform.rotation = UnityEngine.Quaternion.Lerp (_to, _from, deltaTime / returnLength);
                                        if (1 <= deltaTime / returnLength) {
                                            info.Killed = true;
                                        }
                                    }
                                };
                            // Moves the camera to the first target shortly after the boss starts
                            // turning toward it.
                            var task2 = this.taskManager.Add (lookAtTime * 1.1f);
                            task2.OnStart =
                                delegate (TaskInfo info)
                                {
                                    cameraManager.ToMoveCharactor(ainfo.TargetInfo[0].TargetID, 0.3f);
                                info.Killed = true;
                                };
                        }
                        else if (ainfo.AttackRange == TargetType.all)
                        {
                            //敵範囲
                            var task1 = this.taskManager.Add(actionLength * 0.1f);
                            task1.OnStart =
                                delegate(TaskInfo info)
                                {
                                    //とりあえず振りかぶる時SE
                                    CntlAudio.GetInstance().playSe(CntlAudio.SE_ID.s002, 2);
                                    info.Killed = true;
                                };
                            // All-range attacks start on the boss view and move to player1 halfway
                            // through the action, together with the attack sound.
                            cameraManager.ToMoveCharactor(CharacterID.enemy1, 0.3f);
                            var taskAttack = this.taskManager.Add(actionLength * 0.5f);
                            taskAttack.OnStart =
                                delegate(TaskInfo info)
                                {
                                    //とりあえず攻撃時SE
                                    CntlAudio.GetInstance().playSe(CntlAudio.SE_ID.s003, 2);
                                    //敵単体ターゲット
                                    int targetIndex = (int)ainfo.TargetInfo[0].TargetID;
                                    Vector3 lookAt = partyObjs[targetIndex].CameraLookAt;
                                    lookAt += partyObjs[targetIndex].transform.forward * 20;
                                    cameraManager.ToMoveCharactor(CharacterID.player1, 0.3f);
                                    info.Killed = true;
                                };
                        }
                    }

                    //ターゲット数分ループ
                    for (int j=0; j < ainfo.CountTarget; j++)
                    {
                        // Every target gets an impact effect at the hit time, a reaction motion
                        // and camera shake, an optional hit effect, and a damage popup timed with
                        // the HP gauge.
                        ActionTargetInfo targetInfo = ainfo.TargetInfo[j];
                        string effectNameImpact = ainfo.Config.ImpactEffectName;
                        if (!string.IsNullOrEmpty(effectNameImpact))
                        {
                            //命中エフェクト
                            task = this.AddTaskEffect(effectNameImpact, targetInfo.TargetID);
                            task.SleepTime = timingHit;
                            task.seID = ainfo.Config.seId;
                            //単体攻撃に複数ヒットSEがある場合、指定数までSEを鳴らす
                            if (ainfo.AttackRange != TargetType.all)
                            {
                                CntlAudio _se = CntlAudio.GetInstance();
                                // For attacks that are not all-range, the last two characters of
                                // the impact effect name give the hit count. The name must end in
                                // two digits, or int.Parse throws. A name ending in "03" adds 2
                                // extra sounds, at timingHit + 0.3 and timingHit + 0.645, since
                                // each gap grows by a factor of 1.15.
                                int _max = (int.Parse(effectNameImpact.Substring(effectNameImpact.Length - 2, 2))) - 1;
                                float _effectStartTimeImpact = 0;
                                for (int _i = 0; _i < _max; _i++) {
                                    _effectStartTimeImpact += 0.3f * Mathf.Pow(1.15f, _i);
                                    var task2 = this.taskManager.Add(timingHit + _effectStartTimeImpact);
                                    task2.OnStart =
                                        delegate(TaskInfo tSE)
                                        {
                                            _se.playSe(ainfo.Config.seId, 1.5f);
                                            tSE.Killed = true;
                                        };
                                }
                            }
                        }

                        // プレイヤーキャラの攻撃、ヒットエフェクト表示
                        string[] motions = null;

                        if (BossScenarioInfo.IsPlayer(targetInfo.TargetID))
                        {
                            // Motion choice for a player target: if defeated, Damage then Death;
                            // for an all-range hit, the "DamageC" sequence; otherwise Damage then
                            // IdlingB, which AddTaskMotion plays in order.
                            motions = targetInfo.Defeated ? new string[] { CharObject.Motions.Damage.ToString(), CharObject.Motions.Death.ToString() } : (ainfo.AttackRange == TargetType.all) ? new string[] { "DamageC" } : new string[] { CharObject.Motions.Damage.ToString(), CharObject.Motions.IdlingB.ToString() };

                            if (ainfo.AttackRange == TargetType.all)
                            {
                                //敵全体打撃の衝撃シェイク
                                if (9511 <= monsterObj.Info.monsterModelId)
                                {
                                    // Boss model ids of 9511 and above use two shakes. The first
                                    // lasts 0.306 of actionLength after a wait of one
                                    // actionLength. The second is armed by a task at 0.636 of
                                    // actionLength, lasts 0.364 of actionLength plus 0.5 s, and
                                    // waits 4 s. Since the camera keeps one shake, a later call
                                    // replaces an earlier one that has not ended.
                                    cameraManager.ChangeShakeType(CameraManager.ShakeType.Damage,
                                        monsterObj.CameraLookAt, actionLength * 0.306f, actionLength);
                                    var task2 = this.taskManager.Add (actionLength * 0.636f);
                                    task2.OnStart = delegate(TaskInfo info)
                                    {
                                        cameraManager.ChangeShakeType(CameraManager.ShakeType.Damage,
                                            monsterObj.CameraLookAt, actionLength * 0.36400002f + 0.5f, 4.000000f);
                                        info.Killed = true;
                                    };
                                }
                                else
                                {
                                    // Other all-range hits shake for 0.55 of actionLength after a
                                    // delay of 0.47 of actionLength. Each target in the loop
                                    // re-arms the same shake.
                                    cameraManager.ChangeShakeType(CameraManager.ShakeType.Damage,
                                        monsterObj.CameraLookAt, actionLength * 0.55f, actionLength * 0.47f);
                                }
                            }
                            else
                            {
                                // A single-target hit on a player gives a 0.3 s shake that waits
                                // timingHit.
                                cameraManager.ChangeShakeType(CameraManager.ShakeType.Damage, monsterObj.CameraLookAt, 0.3f,
                                    timingHit);
                            }
                        }
                        else if (BossScenarioInfo.IsMonster(targetInfo.TargetID))
                        {
                            // A boss that is hit plays Damage2 and then returns to Idling. Weapon
                            // and ability hits both arm a 0.5 s shake after timingHit.
                            motions = new string[] { MonsterObject.Motions.Damage2.ToString(), MonsterObject.Motions.Idling.ToString() };
                            if (ainfo.ActionType == AttackType.weapon)
                            {
                                cameraManager.ChangeShakeType(CameraManager.ShakeType.Damage, monsterObj.CameraLookAt, 0.5f, timingHit);
                            }
                            else if (ainfo.ActionType == AttackType.ability)
                            {
                                cameraManager.ChangeShakeType(CameraManager.ShakeType.Damage, monsterObj.CameraLookAt, 0.5f, timingHit);
                            }
                        }

                        // The reaction motion starts at the hit time. If the target matches
                        // neither the player nor the monster test, motions stays null and
                        // AddTaskMotion's loop throws when the task starts.
                        task = this.AddTaskMotion(targetInfo.TargetID, motions);
                        task.SleepTime = timingHit;

                        string effectNameHit = ainfo.Config.HitEffectName;
                        if (!string.IsNullOrEmpty(effectNameHit))
                        {
                            task = this.AddTaskEffect(effectNameHit, targetInfo.TargetID);
                            task.SleepTime = timingEffect;
                        }

                        // The popup task also updates the HP bars, so the bars change when the
                        // number appears, at timingHpGauge.
                        task = this.AddTaskDamagePopup(
                            targetInfo.TargetID, targetInfo.DamagePoint, targetInfo.BonusDamagePoint,
                            targetInfo.HpPercent, targetInfo.Hp, targetInfo.DamageType);
                        task.SleepTime = timingHpGauge;
                    }
                }
            }
            // Reached for every action, including ones with no Config. The tasks queued above play
            // while PlayingAction waits.
            ChangeMode(Mode.PlayingAction);
        }

        /// <summary>
        /// 処理 - 行動の終了を待ち受ける
        /// </summary>
        private void _ProcessPlayingAction()
        {
            // The speed toggle works only while actions play. SwitchBattleSpeedMode switches
            // between Normal and Boost and updates the web view.
            if(scene.isCommand(COMMAND_SPEED)){
                SwitchBattleSpeedMode();
            }
            UpdateHpBar();
            // With no tasks left, the next action is queued. If more actions remain and fewer than
            // 3 tasks are still running, the next action is queued early so that actions overlap.
            // The last action must finish all its tasks before the end message appears.
            if (taskManager.Count == 0)
            {
                ChangeMode(Mode.RegistAction);
            }else if( ((playingSequenceIndex+1) < scenarioInfo.CountAction ) && (taskManager.Count < 3) ){
                ChangeMode(Mode.RegistAction);
            }
        }

        /// <summary>
        /// 処理 - メッセージ終了を待ち受ける
        /// </summary>
        private void _ProcessWaitMessage()
        {
            // The message is dismissed only after its layout has loaded. The stored next mode and
            // layout are used once and then cleared.
            if(lm.IsLoadFinishedAll()){
                if (scene.isCommand(COMMAND_MESSAGE_END))
                {
                    lm.ClosePartsAll("_ProcessWaitMessage");
                    ChangeMode(modeNextFromMessage, layoutNextFromMessage);
                    this.modeNextFromMessage = Mode.None;
                    this.layoutNextFromMessage = -1;
                }
            }
        }

        /// <summary>
        /// 処理 - とどめを刺される演出開始
        /// </summary>
        private void _ProcessStartDeathMonster()
        {
            // The death motion starts here, and WaitDeathMonster polls until it stops before the
            // bonus sequence begins.
            monsterObj.PlayDeath(0f, 1f);
            ChangeMode(Mode.WaitDeathMonster);
        }

        /// <summary>
        /// 処理 - とどめを刺される演出の終了待ち
        /// </summary>
        private void _ProcessWaitDeathMonster()
        {
            if (monsterObj.IsPlaying(MonsterObject.Motions.Death))
            {
                return;
            }
            ChangeMode(Mode.StartBonusItem);
        }

        /// <summary>
        /// 処理 - ボーナス演出：演出開始待ち
        /// </summary>
        private void _ProcessStartBonusItem()
        {
            //バナーガチャ見せる能力
            if (null != bonusAbilityView)
            {
                // The bonus card appears raised to local y 5 and _ProcessPlayingBonusItem slides
                // it down.
                bonusAbilityView.gameObject.SetActive(true);
                Vector3 pos = bonusAbilityView.gameObject.transform.localPosition;
                pos.y = 5f;
                bonusAbilityView.gameObject.transform.localPosition = pos;
            }
            // The defeat effect is placed 50 units further along z than the boss and copies the
            // boss's rotation. PlayingBonusItem watches its animation.
            deathEffectObj = effectAsset.Create("effect_quest_0001_01");
            Vector3 effectPos = monsterObj.obj.transform.position;
            effectPos.z += 50;
            deathEffectObj.Obj.transform.position = effectPos;
            deathEffectObj.Obj.transform.rotation = monsterObj.obj.transform.rotation;
            ChangeMode(Mode.PlayingBonusItem);
        }

        /// <summary>
        /// 処理 - ボーナス演出：演出中
        /// </summary>
        private void _ProcessPlayingBonusItem()
        {
            float timing = 1.2f;
            // While the defeat effect plays, the boss sinks after 1.2 s. Math.Pow(1, x) is 1, so
            // it drops 5.5 units every frame. Once the effect stops, the card moves down 0.2 per
            // frame from 5 to 0 (25 frames) and is clamped at 0.
            if (deathEffectObj.Obj.animation.isPlaying)
            {
                if (this.modeDeltaTime >= timing)
                {
                    Vector3 pos = monsterObj.obj.transform.localPosition;
                    pos.y -= (5.5f * (float)System.Math.Pow(1, (this.modeDeltaTime - timing) * 3));
                    monsterObj.obj.transform.localPosition = pos;
                }
            }
            else
            {
                Vector3 pos = bonusAbilityView.gameObject.transform.localPosition;
                if (pos.y > 0)
                {
                    pos.y -= 0.2f;
                    if (pos.y < 0)
                    {
                        pos.y = 0;
                    }
                }
                else
                {
                    pos.y = 0;
                    // After the card lands there is a 2 s wait; the fade in HiddenBonusItem starts
                    // when it ends. Process does nothing during the wait, including the quit
                    // check.
                    ChangeMode(Mode.HiddenBonusItem, -1, null, 2f);
                }
                bonusAbilityView.gameObject.transform.localPosition = pos;
            }
        }

        /// <summary>
        /// 処理 - ボーナス演出：特典アイテム非表示
        /// </summary>
        private void _ProcessHiddenBonusItem()
        {
            float timing = 1.5f;
            // The card fades linearly over 1.5 s. At 0.75 s the alpha is 0.5. The win result
            // screen (layout 64) then opens after a 0.5 s wait.
            if (this.modeDeltaTime >= timing)
            {
                this.bonusAbilityView.SetAlpha(0);
                ChangeMode(Mode.ResultWin, 64, null, 0.5f);
            }
            else
            {
                float rate = 1 - (this.modeDeltaTime / timing);
                this.bonusAbilityView.SetAlpha(rate);
            }
        }

        /// <summary>
        /// 処理 - 終了（勝ち）
        /// </summary>
        private void _ProcessResultWin()
        {
            // The result screens only wait for their command. ToEndMode sets the result and the
            // End mode returns it through Process.
            if(scene.isCommand(COMMAND_TO_WIN)){
                ToEndMode(QuestBossBattleManager.RESULT_TO_WIN);
            }
        }

        /// <summary>
        /// 処理 - 終了（負け）
        /// </summary>
        private void _ProcessResultLose()
        {
            if(scene.isCommand(COMMAND_TO_LOSE)){
                ToEndMode(QuestBossBattleManager.RESULT_TO_LOSE);
            }
        }

        /// <summary>
        /// 処理 - 終了
        /// </summary>
        private void _ProcessEnd()
        {
            // Releases the references and parks the manager in Mode.None, so later Process calls
            // keep returning the final result and run no mode step.
            End();
            ChangeMode(Mode.None);
        }

        /// <summary>
        /// 処理 - モード別を処理の外で処理するもの
        /// 汎用コマンド
        /// </summary>
        private void _ProcessCommonInput()
        {
            // Checked in every ready frame after the mode step. A quit command in any mode goes to
            // End with RESULT_QUIT.
            if (scene.isCommand(COMMAND_QUIT))
            {
                ToEndMode(QuestBossBattleManager.RESULT_QUIT);
            }
        }
        /// <summary>
        /// 体力ゲージ値を随時更新する
        /// </summary>
        private void UpdateHpBar()
        {
            //プレイヤーの力ゲージを、頭上に重畳する座標を計算する
            for (int i = 0; i < hpBar.Length; i++)
            {
                // Projects a point 3 units below each member onto the screen and converts it to
                // the virtual 2D layer: x is divided by ScreenRateX, and y is flipped because
                // screen y points up, then divided by ScreenRateY. On a 1920-high screen with a
                // rate of 2, a point at screen y 960 becomes (1920 - 960) / 2 = 480.
                UnityEngine.Vector3 posOverlay = partyObjs[i].transform.position;
                posOverlay.y += -3;
                UnityEngine.Vector3 hpWorldPos = UnityEngine.Camera.mainCamera.WorldToScreenPoint (posOverlay);
                hpWorldPos.x /= Gui.DRLayer2D.ScreenRateX;
                hpWorldPos.y = (UnityEngine.Screen.height - hpWorldPos.y) / Gui.DRLayer2D.ScreenRateY;
                // Hides a bar when its point lies behind the camera's near plane, where the
                // projected position would not be valid.
                hpBar[i].SetDispFlag(0, (hpWorldPos.z > UnityEngine.Camera.mainCamera.near));
                hpBar[i].x = hpWorldPos.x;
                hpBar[i].y = hpWorldPos.y;
                hpBar[i].Animate();
            }
            //ボスのヘルスバー
            bossHpBar.Animate();
        }

        /// <summary>
        /// Queues a task that, when it starts, shows the damage number above the target and updates
        /// its HP bar. The task keeps animating the popup until it ends. Damage to the monster uses
        /// popup slot 0; a player uses its own ID cast to int.
        /// </summary>
        private TaskInfo AddTaskDamagePopup(CharacterID id, int damage, int bonus, float hpPercent, int hp, int damageType)
        {

            TaskInfo task = this.taskManager.Add();

            if (task == null) return null;

            int idx = (BossScenarioInfo.IsMonster(id)) ? 0 : (int)id;
            task.OnStart =
                delegate(TaskInfo t)
                {
                    UnityEngine.Vector3 eyeHeight = Vector3.zero;
                    GuiSpriteID normal = GuiSpriteID.SILVER_BIG_NUM_0;
                    GuiSpriteID bonusNum = GuiSpriteID.RAID_BOSS_BONUS_DAMAGE_NUM0;
                    if (BossScenarioInfo.IsMonster(id))
                    {
                        eyeHeight = monsterObj.transform.position;
                        if (monsterObj.TouchNull)
                        {
                            eyeHeight.y += monsterObj.TouchNull.position.y;
                        }
                        // Damage types 0, 1 and 2 pick silver, red or blue big digits for the
                        // boss; any other value keeps silver. The boss bar ratio is hp / MaxHP, so
                        // hp 3000 of 12000 gives 0.25.
                        switch (damageType) {
                        case 0:
                            normal = GuiSpriteID.SILVER_BIG_NUM_0;
                            break;
                        case 1:
                            normal = GuiSpriteID.RED_SHINY_BIG_NUM_0;
                            break;
                        case 2:
                            normal = GuiSpriteID.BLUE_BIG_NUM_0;
                            break;
                        default:
                            break;
                        }
                        //体力ゲージを減らす
                        bossHpBar.Ratio = (hp / (float)monsterObj.Info.MaxHP);
                    }
                    else if (BossScenarioInfo.IsPlayer(id))
                    {
                        // Player popups start 25 units above the character. The player bar takes
                        // hpPercent directly and turns fully opaque. Types 0, 1 and 2 pick silver,
                        // red or blue small digits; other values keep RAID_USER_DAMAGE_NUM0.
                        eyeHeight = partyObjs[(int)id].transform.position;
                        eyeHeight.y += 25;
                        normal = GuiSpriteID.RAID_USER_DAMAGE_NUM0;
                        //体力ゲージを減らす
                        hpBar[(int)id].Ratio = (hpPercent);
                        hpBar[(int)id].SetAlpha(1);
                        switch (damageType) {
                        case 0:
                            normal = GuiSpriteID.SILVER_SMALL_NUM_0;
                            break;
                        case 1:
                            normal = GuiSpriteID.RED_SHINY_SMALL_NUM_0;
                            break;
                        case 2:
                            normal = GuiSpriteID.BLUE_SMALL_NUM_0;
                            break;
                        default:
                            break;
                        }
                    }
                    damageNum[idx].Play(damage, bonus, eyeHeight, normal, bonusNum);
                };
            task.OnProgress =
                delegate(TaskInfo t)
                {
                    // When the popup's animation reports it is finished, the player's bar dims
                    // back to 0.6 and the task ends.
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

        /// <summary>
        /// キャラモーション用タスク追加
        /// </summary>
        /// <param name="charaId"></param>
        /// <param name="motion"></param>
        /// <returns></returns>
        private TaskInfo AddTaskMotion(CharacterID charaId, string motion)
        {
            // Wraps a single motion name in an array. Callers set SleepTime on the returned task.
            return AddTaskMotion(charaId, new string[] { motion });
        }

        /// <summary>
        /// キャラモーション用タスク追加
        /// </summary>
        /// <param name="charaId"></param>
        /// <param name="motions"></param>
        /// <returns></returns>
        private TaskInfo AddTaskMotion(CharacterID charaId, string[] motions)
        {
            // The motions play when the task starts, in array order. Names that match no branch
            // play nothing. OnProgress is attached inside OnStart because the duration is known
            // only after the motions are played.
            TaskInfo task = this.taskManager.Add();

            if (task != null)
            {
                task.OnStart =
                    delegate(TaskInfo obj)
                    {
                        UnityEngine.GameObject chara = null;
                        float length = 0;
                        if (BossScenarioInfo.IsPlayer(charaId))
                        {
                            int playerIndex = BossScenarioInfo.ToPlayerIndex(charaId);
                            CharObject p = partyObjs[playerIndex];
                            foreach (string motion in motions)
                            {
                                if (motion == CharObject.Motions.Damage.ToString())
                                {
                                    p.Play(CharObject.Motions.Damage, 0.1f, false, this.speedScale);
                                }else if (motion == "DamageC"){
                                    // "DamageC" plays Damage three times, with fade values 0, 0.3
                                    // and 0.6, as the reaction to an all-range hit.
                                    p.Play(CharObject.Motions.Damage, 0, false, this.speedScale);
                                    p.Play(CharObject.Motions.Damage, 0.3f, true, this.speedScale);
                                    p.Play(CharObject.Motions.Damage, 0.6f, true, this.speedScale);
                                }
                                else if (motion == CharObject.Motions.Death.ToString())
                                {
                                    p.PlayDeath(0.1f, this.speedScale);
                                }
                                else if (motion == CharObject.Motions.IdlingB.ToString())
                                {
                                    p.PlayIdling(0.2f, false, true);
                                }else if (motion == CharObject.Motions.Idling.ToString()){
                                    p.PlayIdling(0.2f, false, false);
                                }
                                else if (motion == CharObject.Motions.AttackSkill01.ToString())
                                {
                                    p.PlaySkill01(0.1f, true, this.speedScale);
                                }
                                else if (motion == CharObject.Motions.Jump.ToString())
                                {
                                    p.PlayJump(0.5f, true, this.speedScale);
                                    // Only Jump adds to length for players. For the monster, each
                                    // attack, damage or death motion adds its clip length plus 0.1
                                    // s.
                                    length += p.obj.animation.GetClip(motion).length;
                                }
                                else if (motion == "Attack01")
                                {
                                    p.PlayAttack(0.1f, 0, this.speedScale, true);
                                }
                                else if (motion == "Attack02")
                                {
                                    p.PlayAttack(0.1f, 1, this.speedScale, true);
                                }
                                else if (motion == "Attack03")
                                {
                                    p.PlayAttack(0.1f, 2, this.speedScale, true);
                                }
                            }
                            chara = partyObjs[playerIndex].obj;
                        }
                        else if (BossScenarioInfo.IsMonster(charaId))
                        {
                            foreach (string motion in motions)
                            {
                                bool fAttack = false;
                                if (motion == MonsterObject.Motions.Damage1.ToString())
                                {
                                    monsterObj.Play(MonsterObject.Motions.Damage1, 0.05f, false, this.speedScale);
                                    fAttack = true;
                                }
                                else if (motion == MonsterObject.Motions.Damage2.ToString())
                                {
                                    monsterObj.Play(MonsterObject.Motions.Damage2, 0.05f, false, this.speedScale);
                                    fAttack = true;
                                }
                                else if (motion == MonsterObject.Motions.Death.ToString())
                                {
                                    monsterObj.Play(MonsterObject.Motions.Death, 0.5f, true, this.speedScale);
                                    fAttack = true;
                                }
                                else if (motion == MonsterObject.Motions.Idling.ToString())
                                {
                                    monsterObj.Play(MonsterObject.Motions.Idling, 0.5f, true, 1.0f);
                                }
                                else if (motion == MonsterObject.Motions.Attack1.ToString())
                                {
                                    monsterObj.PlayAttack1(0.1f, this.speedScale);
                                    fAttack = true;
                                }
                                else if (motion == MonsterObject.Motions.Attack2.ToString())
                                {
                                    monsterObj.PlayAttack2(0.1f, true, this.speedScale);
                                    fAttack = true;
                                }
                                if (fAttack)
                                {
                                    length += monsterObj.obj.animation.GetClip(motion).length + 0.1f;
                                }
                            }
                            chara = monsterObj.obj;
                        }
                        task.UserData = chara;
                        // If the character has a default animation clip, its length divided by
                        // speedScale replaces the sum built above. The sum is used only when there
                        // is no such clip.
                        if (chara && chara.animation.clip)
                        {
                            length = chara.animation.clip.length / this.speedScale;
                        }


                        // The task ends once it has lasted length, or at once if the character
                        // object has been destroyed.
                        task.OnProgress =
                            delegate(TaskInfo obj2)
                            {
                                if (chara)
                                {
                                    if (task.ElapsedTime >= length)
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
        /// Queues a task that, when it starts, creates the named effect at the actor's position and
        /// rotation and lets it play for its clip length. The name prefix decides where the effect
        /// is attached and whether a scaling wrapper is added. Callers leave ac and scale at their
        /// defaults for impact and hit effects.
        /// </summary>
        private TaskInfo AddTaskEffect(string name, CharacterID charaId, ActionConfig ac = null, float scale = 0) {

            TaskInfo task = this.taskManager.Add();

            if (task != null)
            {
                task.OnStart =
                    delegate(TaskInfo obj)
                    {
                        EffectObject effect = null;
                        UnityEngine.GameObject basePosObj = null;
                        float length = 0;
                        if (BossScenarioInfo.IsPlayer(charaId))
                        {
                            int playerIndex = BossScenarioInfo.ToPlayerIndex(charaId);
                            basePosObj = partyObjs[playerIndex].obj;
                        }
                        else if (BossScenarioInfo.IsMonster(charaId))
                        {
                            basePosObj = monsterObj.obj;
                        }

                        // If the ID matches neither side, or the effect cannot be created, effect
                        // stays null and OnProgress ends the task the first time it runs.
                        if (basePosObj)
                        {
                            effect = effectAsset.Create(name);
                            if (effect != null)
                            {
                                effect.Obj.transform.position = basePosObj.transform.position;
                                effect.Obj.transform.rotation = basePosObj.transform.rotation;
                                // Player ability effects follow the actor. When a scale is given
                                // they sit under a wrapper chosen by prefix: "effect_a_0" goes on
                                // the actor, "effect_a_11" on the weapon's parent, "effect_a_12"
                                // on the player using the action config. The local transform is
                                // reset so the effect sits exactly at its parent.
                                if (BossScenarioInfo.IsPlayer(charaId) && name.StartsWith("effect_a_"))
                                {
                                    effect.Obj.transform.parent = basePosObj.transform;
                                    if (0 < scale)
                                    {
                                        int playerIndex = BossScenarioInfo.ToPlayerIndex(charaId);
                                        WeaponObject weapon = weaponObjs[playerIndex];
                                        if (name.StartsWith("effect_a_0"))
                                        {
                                            UnityEngine.GameObject parentEffectObj = AbilityInfo.createCastEffectWrapper("effectW0", basePosObj.transform, scale, weapon);

                                            effect.Obj.transform.parent = parentEffectObj.transform;
                                        }
                                        else if (name.StartsWith("effect_a_11"))
                                        {
                                            UnityEngine.GameObject parentEffectObj = AbilityInfo.createCastEffectWrapperR("effectW1", weapon.transform.parent, scale, weapon);
                                            effect.Obj.transform.parent = parentEffectObj.transform;
                                        }
                                        else if (name.StartsWith("effect_a_12"))
                                        {
                                            UnityEngine.GameObject parentEffectObj = AbilityInfo.createImpactEffectWrapperR(
                                                "effectW2", partyObjs[playerIndex].transform, ac, weapon);

                                            effect.Obj.transform.parent = parentEffectObj.transform;
                                        }
                                    }
                                    effect.Obj.transform.localPosition = UnityEngine.Vector3.zero;
                                    effect.Obj.transform.localRotation = Quaternion.identity;
                                    effect.Obj.transform.localScale = Vector3.one;
                                }
                                else if (BossScenarioInfo.IsPlayer(charaId) && name.StartsWith("effect_s_"))
                                {
                                    // "effect_s_" effects also follow the actor, and a positive
                                    // scale adds the "effectWA" wrapper.
                                    effect.Obj.transform.parent = basePosObj.transform;
                                    if (0 < scale)
                                    {
                                        UnityEngine.GameObject parentEffectObj = AbilityInfo.createCastEffectWrapperA("effectWA", basePosObj.transform, scale);

                                        effect.Obj.transform.parent = parentEffectObj.transform;
                                    }
                                    effect.Obj.transform.localPosition = UnityEngine.Vector3.zero;
                                    effect.Obj.transform.localRotation = Quaternion.identity;
                                    effect.Obj.transform.localScale = Vector3.one;
                                }
                                else if (BossScenarioInfo.IsPlayer(charaId) && name.StartsWith("effect_cure_"))
                                {
                                    //プレイヤーの回復はサウンドを起動
                                    CntlAudio _se = CntlAudio.GetInstance();
                                    // Cure effects play the sound of the recovery item named by
                                    // the effect. The effect itself stays where it was placed.
                                    _se.playSe(new RecoverItem(RecoverItem.NameToType(name)).Se, 1.5f);
                                }
                                else if (BossScenarioInfo.IsMonster(charaId))
                                {
                                    //敵の場合は頭に表示する
                                    UnityEngine.Bounds bound = monsterObj.TouchNull.renderer.bounds;
                                    // Effects on the boss move in the boss's local space, using
                                    // the TouchNull renderer bounds. With extents (40,30,20), x is
                                    // random in -10..10, y is 15 for "effect_h_0001" names and 0
                                    // otherwise, and z is 12.
                                    effect.Obj.transform.Translate(new UnityEngine.Vector3(
                                        UnityEngine.Random.Range(-bound.extents.x * 0.25f, +bound.extents.x * 0.25f),
                                        (name.Contains("effect_h_0001")) ? bound.extents.y * 0.5f : 0,
                                        bound.extents.z * 0.6f
                                            ), basePosObj.transform);
                                }
                            }
                        }
                        task.UserData = effect;
                        // Every animation state is sped up by speedScale and the task length is
                        // shortened to match, so effects keep pace with the boost. An effect with
                        // no default clip keeps length 0 and ends on the first OnProgress.
                        if (effect != null && effect.Obj.animation.clip)
                        {
                            foreach (AnimationState AS in effect.Obj.animation)
                            {
                                AS.speed = this.speedScale;
                            }
                            length = effect.Obj.animation.clip.length / this.speedScale;
                        }

                        task.OnProgress =
                            delegate(TaskInfo obj2)
                            {
                                EffectObject eff = obj2.UserData as EffectObject;
                                if (eff != null)
                                {
                                    if (obj2.ElapsedTime >= length)
                                    {
                                        task.Killed = true;
                                    }
                                }
                                else
                                {
                                    task.Killed = true;
                                }
                            };
                        // Wrappers are named "effectW0", "effectW1", "effectW2" or "effectWA", all
                        // beginning with "effectW", so a parent with that prefix is destroyed
                        // together with its child before the effect itself is destroyed.
                        task.OnKilling =
                            delegate(TaskInfo obj2)
                            {
                                if (effect != null)
                                {
                                    if((effect.Obj.transform.parent != null) && effect.Obj.transform.parent.gameObject.name.StartsWith("effectW"))
                                    {
                                        //エフェクト用親ラッパーが名称ルールに従っているならば、親ラッパーを破棄して子供を破棄される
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
        /// コンフィグ情報修正
        /// </summary>
        private void SetupActionConfig(BossActionInfo ainfo)
        {
            //武器種別は固定値をここで設定する
            if (BossScenarioInfo.IsPlayer(ainfo.ActorID))
            {
                //プレイヤー
                CharObject p = partyObjs[(int)ainfo.ActorID];
                // Fills in each action's Config before the battle starts. Player weapon attacks
                // use the weapon's type and rarity; without a loaded weapon they use Gun and
                // rarity 1. The variant is random, 0..2.
                if (ainfo.ActionType == AttackType.weapon)
                {
                    WeaponObject weaponInfo = null;
                    if (weaponObjs [(int)ainfo.ActorID].IsLoadDone) {
                        weaponInfo = weaponObjs [(int)ainfo.ActorID];
                    }
                    // With no loaded weapon, the gun type and rarity 1 are used.
                    WeaponObject.Types wType = (WeaponObject.Types)((weaponInfo == null) ? (int)WeaponObject.Types.Gun : (int)weaponInfo.Type);
                    ainfo.Config = AbilityInfo.getWeaponEffectConfig(wType, (weaponInfo == null) ? 1 : weaponInfo.rarity, rand.Next(3));
                }
                else if(ainfo.ActionType == AttackType.ability)
                {
                    AbilityInfo abilityInfo = p.Info.Ability;
                    // Ability actions look up the config by the player's ability fields and fall
                    // back to action ID 0 when there is no match.
                    ainfo.Config = AbilityInfo.Find(
                        abilityInfo.effectId,
                        abilityInfo.color,
                        abilityInfo.type,
                        abilityInfo.rarity
                    );
                    if (ainfo.Config == null) {
                        ainfo.Config = AbilityInfo.FindByActionID (0);
                    }
                }
            }else if (BossScenarioInfo.IsMonster(ainfo.ActorID)){
                //敵対処理時は敵の属性をメインに
                if (ainfo.AttackRange == TargetType.single){
                    // Boss actions add the boss element to a base ID, so element 2 gives 900017
                    // for single-target attacks and 900023 for all-range ones. Other ranges keep
                    // their Config unchanged.
                    ainfo.Config = AbilityInfo.FindByActionID(900015 + monsterObj.Info.element);
                }else if (ainfo.AttackRange == TargetType.all){
                    ainfo.Config = AbilityInfo.FindByActionID(900021 + monsterObj.Info.element);
                }
            }
        }

        private void CreateUI()
        {
            // The boss bar is centred horizontally, one sixteenth of the virtual height down from
            // the viewport top.
            bossHpBar = new GuiHpBar(1, new Rect(10, 10, 440, 10));
            bossHpBar.x = (Gui.DRLayer2D.VirtualScreenWidth) / 2;
            bossHpBar.y = (Gui.DRLayer2D.VirtualScreenHeight / 16) + Gui.DRLayer2D.viewportRect.y;
            bossHpBar.SetDispFlag(0, true);

            //ヘルスバーに重畳するボス画像
            bossHpImage = GuiTextures.CreateSprite(GuiSpriteID.RAID_BOSS_HP);
            this.bossHpImage.priority = 101;
            // The boss portrait is a child of the bar, aligned to its left edge and raised by one
            // bar height. With a bar width of 440 and a portrait width of 100, x is (-220 + 50) ×
            // ScreenScaleMin.
            this.bossHpImage.x = (-bossHpBar.w / 2f + bossHpImage.w / 2f) * Gui.DRLayer2D.ScreenScaleMin;
            this.bossHpImage.y = -bossHpBar.h * Gui.DRLayer2D.ScreenScaleMin;
            this.bossHpImage.parent = bossHpBar.obj;

            // One HP bar and one damage popup per party member, sized by partyMemberCount. Bars
            // start at alpha 0.6 and become fully opaque only while their owner acts or is hit.
            hpBar = new GuiHpBar[partyMemberCount];
            damageNum = new GuiNumPopup[partyMemberCount];
            for (int i = 0; i < partyMemberCount; i++)
            {
                hpBar[i] = new GuiHpBar(0, new Rect(10, 10, 100, 10));
                hpBar[i].SetAlpha(0.6f);
                damageNum[i] = new GuiNumPopup();
            }
        }

        private void DestroyUI()
        {
            // Each part is null-checked, so a repeat call is harmless.
            if (bossHpImage != null) {
                bossHpImage.Destroy();
                bossHpImage = null;
            }
            if (bossHpBar != null) {
                bossHpBar.Destroy();
                bossHpBar = null;
            }
            if (hpBar != null)
            {
                for (int i=0;i<hpBar.Length;i++)
                {
                    hpBar[i].Destroy();
                    hpBar[i] = null;
                }
                hpBar = null;
            }
            if (damageNum != null)
            {
                for (int i = 0; i < damageNum.Length; i++)
                {
                    damageNum[i].Destroy();
                    damageNum[i] = null;
                }
                damageNum = null;
            }
            // The task manager is cleared and dropped here as well, so tasks still pending after
            // the last action are discarded. UpdateTaskManager then skips its update.
            if (taskManager != null)
            {
                taskManager.Clear();
                taskManager = null;
            }
        }

        private void CreateBonusAbilityCardView()
        {
            // The card prefab is always instantiated, but inactive; _ProcessStartBonusItem shows
            // it. A texture is applied only when a download was started.
            GameObject localObj = (GameObject)GameObject.Instantiate(Resources.Load("test/card_quest_ability"));
            localObj.SetActive(false);
            bonusAbilityView = localObj.GetComponent<Base2DViewBehaviour>();
            if (this.bonusAbilityLoader != null)
            {
                // Decodes the downloaded bytes into a new texture named after the asset and
                // uploads it.
                Texture2D texture = new Texture2D(CARD_WIDTH, CARD_HEIGHT);
                texture.LoadImage(this.bonusAbilityLoader.GetAsset as byte[]);
                texture.name = this.bonusAbilityLoader.Name;
                texture.Apply();
                bonusAbilityView.SetTexture(texture);
                texture = null;
            }
        }

        private void DestroyBonusAbilityCardView() {
            // Called from End, so the card is removed whichever way the fight ends.
            if (bonusAbilityView != null) {
                GameObject.DestroyObject(bonusAbilityView.gameObject);
                bonusAbilityView = null;
            }
        }

        private void CreatePlayerNames()
        {
            // Labels are created hidden, one per party member. SetVisiblePlayerNames requires this
            // to have run first, since it does not check for null.
            nameObjs = new PlayerNameObject[partyMemberCount];
            for (int i = 0; i < nameObjs.Length; i++)
            {
                nameObjs[i] = new PlayerNameObject();
                nameObjs[i].Create("Player_" + (i + 1), UnityEngine.Camera.mainCamera);
                // Members without a name show "Player n", counting from 1.
                if (string.IsNullOrEmpty(partyObjs[i].Info.Name))
                {
                    nameObjs[i].SetPlayerName("Player " + (i + 1));
                }
                else
                {
                    nameObjs[i].SetPlayerName(partyObjs[i].Info.Name);
                }
                nameObjs[i].SetVisible(false);

            }
        }

        private void DestroyPlayerNames()
        {
            if (nameObjs != null)
            {
                foreach (PlayerNameObject obj in nameObjs)
                {
                    obj.Destroy();
                }
                nameObjs = null;
            }
        }

        private void SetVisiblePlayerNames(bool b)
        {
            // Loops over nameObjs without a null check, so it can only be called after
            // CreatePlayerNames and before DestroyPlayerNames.
            for (int i = 0; i < nameObjs.Length; i++)
            {
                nameObjs[i].SetVisible(b);
            }
        }

        private void UpdatePlayerNames()
        {
            // Runs in every ready frame and keeps each label over its character with a
            // screen-height offset of -40. It does nothing after DestroyPlayerNames or End.
            if (partyObjs != null && nameObjs != null)
            {
                for (int i = 0; i < partyMemberCount; i++)
                {
                    UnityEngine.Vector3 pos = partyObjs[i].transform.position;
                    nameObjs[i].SetWorldPositionWithScreenHeight(pos, -40f);
                }
            }
        }

        private void UpdateCamera()
        {
            if (cameraManager != null)
            {
                cameraManager.Update();
            }
        }

        private void UpdateTaskManager()
        {
            if (taskManager != null)
            {
                taskManager.Update();
            }
        }

        private void ShowMessageWindow(int layoutType, string mainUrl, Mode nextMode, int nextLayoutType = -1)
        {
            // Opens the message window by entering WaitMessage with the layout and URL. The layout
            // opens in UpdateModeTime on the next frame, and the next mode waits until the message
            // is dismissed.
            ChangeMode(Mode.WaitMessage, layoutType, mainUrl);
            modeNextFromMessage = nextMode;
            layoutNextFromMessage = nextLayoutType;
        }

        /// <summary>
        /// ボスのパーティクルを起動
        /// </summary>
        private void CreateSmog()
        {
            // Creates the smoke particles at a fixed position near the boss and prewarms them so
            // that particles are visible on the first frame.
            darkSmog = UnityEngine.Object.Instantiate(UnityEngine.Resources.Load("prefabs/particles/effect/darkSmog/darkSmogQuest")) as UnityEngine.GameObject;
            UnityEngine.Vector3 pos = new UnityEngine.Vector3(20, 0f, -90);
            darkSmog.transform.position = pos;
            UnityEngine.ParticleEmitter emitter = darkSmog.particleEmitter;
            ParticleEmitterErrata.prewarm(emitter);
        }
        private void MoveOutSmog()
        {
            // Stops new particles and multiplies the animator force by 42, which drives the
            // existing particles out quickly. DeleteSmog later removes the object.
            darkSmog.particleEmitter.emit = false;
            UnityEngine.ParticleAnimator anim = darkSmog.GetComponent<UnityEngine.ParticleAnimator>();
            anim.force *= 42;
        }

        private void DeleteSmog()
        {

            if (darkSmog != null)
            {
                // DestroyImmediate removes the smoke in the same frame, and the null reset allows
                // CreateSmog to run again.
                UnityEngine.Object.DestroyImmediate(darkSmog);
                darkSmog = null;
            }


        }

        /// <summary>
        /// モード切替
        /// </summary>
        /// <param name="_mode"></param>
        /// <param name="withOpenLayoutType"></param>
        /// <param name="openMainUrl"></param>
        private void ChangeMode(Mode _mode, int withOpenLayoutType = -1, string openMainUrl = null, float _waitTime = 0f)
        {
            // Resets the mode timer and stores the wait and the pending layout, which
            // UpdateModeTime applies on later frames. The handler is not called here; Process
            // calls it.
            this.modeCurrent = _mode;
            this.modeStartTime = UnityEngine.Time.time;
            this.modeWaitTime = _waitTime;
            this.modeOpenLayout = withOpenLayoutType;
            this.modeOpenMainUrl = openMainUrl;
            if (modeProcess.ContainsKey(_mode))
            {
                this.currentProcess = modeProcess[_mode];
            }
            else
            {
                this.currentProcess = null;
            }
        }

        /// <summary>
        /// 終了
        /// </summary>
        /// <param name="_result"></param>
        private void ToEndMode(int _result)
        {
            // Records the result and enters End. _ProcessEnd hands the result to the scene on a
            // later ready frame.
            endResult = _result;
            ChangeMode(Mode.End);
        }

        /// <summary>
        /// モードチェンジ共通処理
        /// </summary>
        private bool UpdateModeTime()
        {
            // A positive modeWaitTime holds the mode. Once the wait is over, the timer restarts
            // from that frame, so modeDeltaTime in the handler counts from the end of the wait.
            // For example, after ChangeMode(Mode.StartBattle, 63, null, 1.0f) nothing runs for 1
            // s, then layout 63 opens and the handler runs.
            this.modeDeltaTime = UnityEngine.Time.time - this.modeStartTime;
            if (modeWaitTime > 0)
            {
                if (this.modeDeltaTime >= modeWaitTime)
                {
                    this.modeDeltaTime = 0;
                    this.modeStartTime = UnityEngine.Time.time;
                    this.modeWaitTime = 0;
                }
                else
                {
                    //待ち時間未満はすぐ戻す
                    return false;
                }
            }
            // The pending layout opens once, on the first ready frame of the mode, before the
            // handler runs.
            if (modeOpenLayout != -1)
            {
                lm.OpenLayout(modeOpenLayout, modeOpenMainUrl);
                this.modeOpenLayout = -1;
                this.modeOpenMainUrl = null;
            }
            return true;
        }

        /// <summary>
        /// バトルスピード変更
        /// </summary>
        /// <param name="mode"></param>
        private void SetBattleSpeedMode(GameSetting.BattleSpeedMode mode, bool withWebView = true){
            // Normal sets speedScale to 1 and Boost to 3. The web view is told of the change only
            // when withWebView is true. The new scale is then passed to the party members up to
            // partyMemberCount, the boss, the task manager and the camera, whichever of them
            // exist.
            string script = null;
            this.speedMode = mode;
            switch (mode) {
                case GameSetting.BattleSpeedMode.Normal:
                    this.speedScale = 1;
                    script = "switchSpeed(false)";
                    break;
                case GameSetting.BattleSpeedMode.Boost:
                    this.speedScale = QuestBossBattleManager.BATTLE_SPEED_BOOST;
                    script = "switchSpeed(true)";
                    break;
            }
            if(withWebView && !string.IsNullOrEmpty(script)){
                lm.CallWebPartsJavaScript(1, script);
            }
            if(this.partyObjs != null){
                for(int i=0;i<this.partyMemberCount;i++){
                    partyObjs[i].SetBaseAnimationSpeed(speedScale);
                }
            }
            if(this.monsterObj !=null)
            {
                monsterObj.SetAnimationSpeedAll(this.speedScale);
            }
            if(this.taskManager!=null){
                taskManager.SetTimeScale(this.speedScale);
            }
            if(this.cameraManager != null){
                this.cameraManager.SetTimeScale(this.speedScale);
            }
        }
        private void SwitchBattleSpeedMode(){
            // Any mode other than Normal switches to Normal.
            if (this.speedMode == GameSetting.BattleSpeedMode.Normal) {
                SetBattleSpeedMode (GameSetting.BattleSpeedMode.Boost);
            }else{
                SetBattleSpeedMode (GameSetting.BattleSpeedMode.Normal);
            }
        }

        private void SetEmulatorCommand(string cmd)
        {
        }
        /// <summary>
        /// 戻り値定数
        /// </summary>
        public const int RESULT_CONTINUE = 0;
        /// <summary>
        /// Codes returned by Process: CONTINUE while the fight runs, QUIT when the quit command
        /// ends it, and TO_WIN / TO_LOSE from the result screens.
        /// </summary>
        public const int RESULT_QUIT = 1;
        public const int RESULT_TO_WIN = 2;
        public const int RESULT_TO_LOSE = 3;
    }
}
