/*
 * Prepares a tyrant battle through a per-frame state machine. It opens the Tyrant loading screen
 * and BGM, waits for layout 7, and posts the tyrant prepare request. On resultCode 1 it builds
 * SceneTyrantBattle from the players, monster and map in the response, and reports load progress
 * to layout 7 until creation is done. It then changes to SceneTyrantBattle. A failed request
 * closes the loading screen, shows an error alert and leaves the scene idle in End.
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
    public class SceneInitTyrantBattle : SceneEaBase
    {
        /// <summary>
        /// On success the modes run Init, LoadScenario, CreateBossBattle, LoadData, ToBattle; on
        /// failure they run LoadScenario, PrepareError, End.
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

        ProcessStateTransition<Modes> processes;
        
        /// <summary>
        /// レイアウトマネージャ
        /// </summary>
        private LayoutManager lm;

        /// <summary>
        /// バトル開始API通信
        /// </summary>
        private ApiConnect bossBattleRequest;

        private int LoadingCount;       // ローディングカウント

        public SceneInitTyrantBattle()
        {

        }

        /// <summary>
        /// Both OnStart and OnResume call this, so every entry restarts from Init and sends the
        /// prepare request again.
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
            Loading.end();
        }

        public override void OnProcess()
        {
            processes.Process();
        }

        public override void OnDraw()
        {
        }

        /*===============================================
         * モード   初期化
         =================================================*/
        private void ModeInitStart()
        {
            lm.SetBgGUITextureActive( false );		// バックグラウンド背景テクスチャOFF
			// Loading type and BGM are fixed to Tyrant, with no check of lm.IsTyrant.
			Loading.beginWithType( Loading.Type.Tyrant, false );
            LoadingCount = 0;
            Loading.SetMessage();

            // BGM
            CntlAudio ca = CntlAudio.GetInstance();
            ca.setBgmNo(CntlAudio.BGM_ID.TYRANT);
            ca.playBgm(true);

        }

        private void ModeInitProcess()
        {
            // Polled every frame until layout 7 stops loading.
            if( lm.IsLoading( 7 ) ) { return; }

            processes.Change( Modes.LoadScenario );
        }


        /*===============================================
         * モード   バトル開始API通信
         =================================================*/
        private void ModeLoadScenarioStart() {
            // バトル開始API通信
            bossBattleRequest = new ApiConnect();
            // The request carries no post parameters, whatever the tutorial step.
            bossBattleRequest.Init(ApiUrl.API_ID.TYRANT_PREPARE, true, true);
            bossBattleRequest.Start();
        }

        private void ModeLoadScenarioProcess() {
            // ボス戦API通信
            bossBattleRequest.Process();
            // Only after IsDone does this mode switch, to CreateBossBattle or PrepareError.
            if( bossBattleRequest.IsDone ) {
                // 失敗
                bool isFailure = false;
                // Only STATE_SUCCESS is parsed; any other finished state counts as a communication
                // error.
                if( bossBattleRequest.State == ApiConnect.STATE_SUCCESS ) {
                    // JSON解析
                    string json = bossBattleRequest.ResponseJson;
                    IDictionary data = Json.Deserialize( json ) as IDictionary;

                    // 結果を取得
                    int result = JsonAccessor.TryGetValueJ(data, "resultCode",0);
                    // A missing resultCode reads as 0 and fails like any value other than 1.
                    isFailure = ( result != 1 ); //< 成功時以外は失敗
                }
                else isFailure = true;	// 通信エラー

                if( isFailure == false ) {
                    // フレームワーク -> LoadScenario(10%) 進捗表示
                    string js = string.Format( "progressIndicator({0})", 10 );	// 全体
                    // The first progress value is 10; ModeLoadData sends the rest scaled to 90.
                    lm.CallWebPartsJavaScript( 7, js );
                    processes.Change( Modes.CreateBossBattle );
                } else {
                    // フレームワーク -> LoadScenario エラーが起こった場合はロード中断して、フレームワーク表示
                    Loading.end();
                    // The loading screen closes before the error alert opens.
                    processes.Change( Modes.PrepareError );
                }
            }
        }


        /*===============================================
         * モード   データロード
         =================================================*/
        private void ModeCreateBossBattle() {
            // ボス戦シーン作成
            SceneTyrantBattle scene = SceneTyrantBattle.GetInstance();
            // The response is deserialized again, so bossBattleRequest must still hold the
            // finished request.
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
            bool isCreateScene = SceneTyrantBattle.GetInstance().IsCreateDone();
			
			// ロード状況
			SceneTyrantBattle sbs = SceneTyrantBattle.GetInstance();
			int dataNumber = sbs.getLoadDataNumber();
			int currentNumber = sbs.getLoadDataCount();
			
			// Example: dataNumber 10, LoadingCount 2, currentNumber 5 gives 3*90/10 = 27, and
			// LoadingCount becomes 5. A zero result leaves LoadingCount unchanged, so small steps
			// add up.
			int percent = (currentNumber - this.LoadingCount) * 90 / dataNumber;
			if( percent > 0 ) {
	            // フレームワーク -> 進捗表示
	            lm.CallWebPartsJavaScript( 7,
	                "progressIndicator("+percent+")" );
				LoadingCount = currentNumber;
			}

            // Progress is sent before this check, so the last increase still goes out.
            if( isCreateScene ) {
                // 次の処理へ
                this.processes.Change( Modes.ToBattle );
            }
        }

        /// <summary>
        /// Runs once on entry; no next-scene parameters are added.
        /// </summary>
        private void ModeToBattleStart()
        {
            // ボス戦シーンへ
            SceneManager.Change( "SceneTyrantBattle", TransitionEffectTypes.TYPE_FADEOUT, TransitionEffectTypes.TYPE_FADEIN );
        }

        /// <summary>
        /// Reached only from the error path; its handlers are empty, so the scene idles.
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
        private void ModeApiErrorStart()
        {
            // 結果
            string json = bossBattleRequest.ResponseJson;
            IDictionary data = Json.Deserialize( json ) as IDictionary;
            if( data != null && data.Contains("errorCode") ) {
            	// A readable errorCode goes to the data error alert; a missing code or unparsed
            	// response opens the unlawful access alert.
            	int errCode = JsonAccessor.TryGetValueJ(data, "errorCode",0);
            	
            	// データエラーアラート処理
            	lm.OpenDataErrorAlert( errCode );
            } else {
            	// 不正アクセスのアラートを開く
            	lm.OpenAlert( LayoutUrl.GetUrl( LayoutUrl.PARTS_URL.CONNECT_UNLAWFULACCESS ) );
            }
        }

        private void ModeApiErrorProcess()
        {
            // アラートが閉じられたらバトル終了
            if( lm.IsAlertVisibility() == false ) {
                // Entered once the alert is no longer visible.
                processes.Change( Modes.End );
            }
        }

        /// <summary>
        /// Keys player1 to player3 fill shared slots 0 to 2 by position, skipping absent keys
        /// without shifting. The count grows per key regardless, so the method returns 3 every
        /// time.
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
            // The server percentage is divided by 100, so 50 becomes 0.5.
            monster.HpPercent = JsonAccessor.TryGetValueJ(data, "raidBossHpPercent",0.0f)/100.0f;

            map.Type = MapInfo.Types.TypeBoss;
            map.mapModelId = JsonAccessor.TryGetValueJ(data, "mapModelId",9001);
			return index;
        }
    }
}
