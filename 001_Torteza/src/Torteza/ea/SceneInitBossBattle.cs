/*
 * Prepares a raid boss battle before the battle scene runs, through a state machine that OnProcess
 * advances once per frame. It opens the loading screen and BGM, waits for layout 7, then posts the
 * prepare request. On resultCode 1 it reads players, monster and map from the response into
 * SceneBossBattle, and reports load progress to layout 7 until that scene reports creation done.
 * It then changes to SceneBossBattle and forwards serialId. A failed request closes the loading
 * screen, shows an error alert and leaves the scene idle in End once the alert closes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using Torteza.Net;
using Torteza.Scene;
using Web;
using Gui;

namespace Torteza.ea
{
    /// <summary>
    /// ボス戦シーン(初期化用)
    /// </summary>
    public class SceneInitBossBattle : SceneEaBase
    {
        /// <summary>
        /// On success the modes run Init, LoadScenario, CreateBossBattle, LoadData, ToBattle; a
        /// failed request runs LoadScenario, PrepareError, End.
        /// </summary>
        enum Modes
        {
            Init,
            LoadScenario,
            CreateBossBattle,
            PrepareError,
            LoadData,
			ToBattle,
            End
        }

        /// <summary>
        /// レイアウトマネージャ
        /// </summary>
        private LayoutManager lm;

        /// <summary>
        /// バトル開始API通信
        /// </summary>
        private ApiConnect bossBattleRequest;

        /// <summary>
        /// ローディングカウント
        /// </summary>
        private int LoadingCount;

        private ProcessStateTransition<Modes> processes;

        /// <summary>
        /// Stored from Params in OnStart and forwarded in ToBattle; OnResume does not touch it, so
        /// a resumed scene keeps the earlier value.
        /// </summary>
        private string serialId = string.Empty;


        public SceneInitBossBattle()
        {

        }

        /// <summary>
        /// Called from both OnStart and OnResume, so each entry builds a fresh state machine from
        /// Init, which reopens the loading screen and sends the prepare request again.
        /// </summary>
        private void Init()
        {
            lm = LayoutManager.GetInstance();

            processes = new ProcessStateTransition<Modes>();
            processes.Add( Modes.Init, ModeInitStart, ModeInitProcess );	// 初期化
            processes.Add( Modes.LoadScenario, ModeLoadScenarioStart, ModeLoadScenarioProcess);	// シナリオロード中
            processes.Add( Modes.CreateBossBattle, ModeCreateBossBattle );
            processes.Add( Modes.PrepareError, ModeApiErrorStart, ModeApiErrorProcess );	// エラー表示
            processes.Add( Modes.LoadData, ModeLoadData );
            // ToBattle gets only a start handler, so its scene change runs once on entry and
            // nothing runs per frame afterwards.
            processes.Add( Modes.ToBattle, ModeToBattleStart, null );
            processes.Add( Modes.End, ModeEndStart, ModeEndProcess );	// メッセージ待ち

            processes.Change( Modes.Init );
        }

        /// <summary>
        /// シーン開始
        /// </summary>
        public override void OnStart()
        {
            Init();
            // When Params is null or has no serialId key, serialId stays empty and ToBattle
            // forwards nothing.
            if (Params != null && Params.Contains("serialId")) {
                serialId = Params["serialId"].ToString();
            } else {
                serialId = string.Empty;
            }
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
            // The failure path in ModeLoadScenarioProcess closes the loading screen earlier; this
            // call covers the success path when the scene is left.
            Loading.end();
        }

        public override void OnProcess()
        {
            processes.Process();
        }

        public override void OnDraw()
        {
        }

        public override void OnBackScene()
        {
            OpenApplicationQuitDialog();
        }

        /*===============================================
         * モード   初期化
         =================================================*/
        private void ModeInitStart()
        {
            lm.SetBgGUITextureActive( false );		// バックグラウンド背景テクスチャOFF
			Loading.beginWithType( Loading.Type.Raid, false );
            LoadingCount = 0;
            Loading.SetMessage();

            // BGM
            CntlAudio ca = CntlAudio.GetInstance();
            // The track follows lm.IsTyrant: TYRANT when true, RAID otherwise.
            if (lm.IsTyrant) {
                ca.setBgmNo(CntlAudio.BGM_ID.TYRANT);
            } else {
                ca.setBgmNo(CntlAudio.BGM_ID.RAID);
            }
            ca.playBgm(true);
        }

        private void ModeInitProcess()
        {
            // Polled every frame; the prepare request is not sent until layout 7 stops loading.
            if( lm.IsLoading( 7 ) ) { return; }

            processes.Change( Modes.LoadScenario );
        }


        /*===============================================
         * モード   バトル開始API通信
         =================================================*/
        private void ModeLoadScenarioStart()
        {
            // バトル開始API通信
            bossBattleRequest = new ApiConnect();
            // A non-empty tutorial step selects the tutorial variant of the prepare API; both
            // variants get the same optional serialId parameter.
            if (string.IsNullOrEmpty(GameVariables.tutorialData.CurrentStep)) {
                bossBattleRequest.Init(ApiUrl.API_ID.RAID_PREPARE, true, true );
            } else {
                bossBattleRequest.Init(ApiUrl.API_ID.RAID_PREPARE_TUTORIAL, true, true);
            }
            if (Params != null && Params.Contains("serialId")) {
                bossBattleRequest.AddPostParam("serialId", Params["serialId"].ToString());
            }
            bossBattleRequest.Start();
        }

        private void ModeLoadScenarioProcess()
        {
            // ボス戦API通信
            bossBattleRequest.Process();
            // Nothing happens until IsDone; after that exactly one mode change is made, to
            // CreateBossBattle or to PrepareError.
            if( bossBattleRequest.IsDone ) {
                // 失敗
                bool isFailure = false;
                // Only STATE_SUCCESS carries a response body worth parsing; every other finished state
                // counts as a communication error.
                if( bossBattleRequest.State == ApiConnect.STATE_SUCCESS ) {
                    // JSON解析
                    string json = bossBattleRequest.ResponseJson;
                    IDictionary data = Json.Deserialize( json ) as IDictionary;

                    // 結果を取得
                    int result = JsonAccessor.TryGetValueJ(data, "resultCode",0);
                    // Any resultCode other than 1, including the default 0 when the key is
                    // missing, counts as failure.
                    isFailure = ( result != 1 ); //< 成功時以外は失敗
                }
                else isFailure = true;	// 通信エラー

                if( isFailure == false ) {
                    // フレームワーク -> LoadScenario(10%) 進捗表示
                    string js = string.Format( "progressIndicator({0})", 10 );	// 全体
                    // The first progress value is 10; ModeLoadData later sends the rest scaled to
                    // 90.
                    lm.CallWebPartsJavaScript( 7, js );
                    processes.Change( Modes.CreateBossBattle );
                } else {
                    // フレームワーク -> LoadScenario エラーが起こった場合はロード中断して、フレームワーク表示
                    Loading.end();
                    // Loading.end runs before the change, so the loading screen is gone before
                    // ModeApiErrorStart opens the alert.
                    processes.Change( Modes.PrepareError );
                }
            }
        }


        /*===============================================
         * モード   データロード
         =================================================*/
        private void ModeCreateBossBattle() {
            // ボス戦シーン作成
            SceneBossBattle scene = SceneBossBattle.GetInstance();
            // The response is deserialized again from bossBattleRequest, so that field must still
            // hold the finished request when this mode runs.
            string json = bossBattleRequest.ResponseJson;
            IDictionary data = Json.Deserialize( json ) as IDictionary;

            MonsterInfo monster = new MonsterInfo();
            MapInfo map = new MapInfo();
            int index = this.ParseBossBattleInfo(data, ref monster, ref map);

            // ボス戦シーン作成
            scene.CreateScene(monster, map, index);

            // 次の処理へ
            processes.Change(Modes.LoadData);
        }

        private void ModeLoadData()
        {
            // ボス戦シーン作成完了確認
            bool isCreateScene = SceneBossBattle.GetInstance().IsCreateDone();

            // ロード状況
            SceneBossBattle sbs = SceneBossBattle.GetInstance();
            int dataNumber = sbs.getLoadDataNumber();
            int currentNumber = sbs.getLoadDataCount();

            // Sends only the increase since the last report, scaled to 90. Example: dataNumber 20,
            // LoadingCount 0, currentNumber 3 gives 3*90/20 = 13. With dataNumber 200, one step
            // gives 90/200 = 0. In that case nothing is sent and LoadingCount stays put, so the
            // steps add up until the increase reaches a whole percent.
            int percent = (currentNumber - this.LoadingCount) * 90 / dataNumber;
            if( percent > 0 ) {
                // フレームワーク -> 進捗表示
                lm.CallWebPartsJavaScript( 7,
                    "progressIndicator("+percent+")" );
                LoadingCount = currentNumber;
            }

            // Progress is reported before this check, so the last increase is still sent in the
            // frame the creation is found done.
            if( isCreateScene ) {
                // 次の処理へ
                this.processes.Change( Modes.ToBattle );
            }
        }

        private void ModeToBattleStart()
        {
            // serialId is added as a next-scene parameter only when it is non-empty, before the
            // scene change.
            if (string.IsNullOrEmpty(serialId) == false) {
                lm.AddNextSceneParams("serialId", serialId);
            }
            // ボス戦シーンへ
			SceneManager.Change( "SceneBossBattle", TransitionEffectTypes.TYPE_FADEOUT, TransitionEffectTypes.TYPE_FADEIN );
        }

        /// <summary>
        /// End has empty handlers: after the error path the scene stays idle here.
        /// </summary>
        private void ModeEndStart()
        {
        }

        private void ModeEndProcess()
        {
        }

        /*===============================================
         * モード   API通信エラー
         =================================================*/
        private void ModeApiErrorStart() {
            // 結果
            string json = bossBattleRequest.ResponseJson;
            IDictionary data = Json.Deserialize( json ) as IDictionary;
            // A response that failed to parse (data null) is treated like one without an errorCode.
            if( data != null && data.Contains("errorCode") ) {
                // A readable errorCode goes to the data error alert (0 if it cannot be read);
                // otherwise the unlawful access alert page opens.
                int errCode = JsonAccessor.TryGetValueJ(data, "errorCode",0);

                // データエラーアラート処理
                lm.OpenDataErrorAlert( errCode );
            } else {
                // 不正アクセスのアラートを開く
                lm.OpenAlert( LayoutUrl.GetUrl( LayoutUrl.PARTS_URL.CONNECT_UNLAWFULACCESS ) );
            }
        }

        /// <summary>
        /// Checked each frame in PrepareError; End is entered once the alert is no longer visible.
        /// </summary>
        private void ModeApiErrorProcess() {
            // アラートが閉じられたらバトル終了
            if( lm.IsAlertVisibility() == false ) {
                processes.Change( Modes.End );
            }
        }

        /// <summary>
        /// Keys player1 to player3 fill shared-player slots 0 to 2 by position. index grows for
        /// every key, present or not, so a missing player2 still leaves player3 in slot 2, and the
        /// method returns 3 every time.
        /// </summary>
        private int ParseBossBattleInfo(IDictionary data, ref MonsterInfo monster, ref MapInfo map)
        {
            int index = 0;
            IDictionary currentPlayers = (IDictionary)data["players"];
            // GameVariables.sharedPlayersの更新
            string[] playerArray = new string[]{"player1", "player2", "player3"};
            foreach (string pkey in playerArray) {
                if (currentPlayers.Contains(pkey)) {
					GameVariables.updateSharedPlayer((IDictionary)currentPlayers[pkey], index);
                }
                ++index;
            }

            // 敵データ初期化
            monster.monsterModelId = JsonAccessor.TryGetValueJ(data, "monsterModelId",1052);
            monster.scale = JsonAccessor.TryGetValueJ(data, "monsterScale",1.0f);
            monster.colorId = JsonAccessor.TryGetValueJ(data, "monsterColor",0);
            monster.element = JsonAccessor.TryGetValueJ(data, "raidBossElement",1);
            monster.MaxHP = JsonAccessor.TryGetValueJ(data, "raidBossMaxHp",0);
            monster.HP = JsonAccessor.TryGetValueJ(data, "raidBossHp",0);
            // The server percentage is divided by 100, so 75 becomes 0.75.
            monster.HpPercent = JsonAccessor.TryGetValueJ(data, "raidBossHpPercent",0.0f)/100.0f;

            // The map type is fixed; only the map model id comes from the response.
            map.Type = MapInfo.Types.TypeBoss;
            map.mapModelId = JsonAccessor.TryGetValueJ(data, "mapModelId",9001);
			return index;
        }
    }
}
