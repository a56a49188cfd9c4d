/*
 * Starts a quest by choosing a quest scene from the quest fields on LayoutManager, then filling
 * that scene's parameters and driving its scenario and data requests from a per-frame state
 * machine. The chosen SceneBaseQuest instance is kept in scene and shared by every mode. Loading
 * progress is sent to layout 7 as it arrives, and finally the game changes to the scene named
 * after the instance's class. A failed scenario result shows an alert, then moves to my page or,
 * for one error code, to SceneWebMain.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using MiniJSON;
using Torteza.Net;
using Torteza.Scene;
using Web;
using Gui;

namespace Torteza.ea
{
    /// <summary>
    /// この時点では画像ダウンロードは行われないため、LoadScenario とLoadStage を分ける必要はない．
    /// </summary>
    public class SceneInitQuest : SceneEaBase
    {
        /// <summary>
        /// Success runs Init, LoadScenario, LoadData, Exit, End. LoadScenario can jump straight to
        /// Exit when loadScenario returns -1, or go to ModeApiError and then End.
        /// </summary>
        private enum Modes
        {
            Init,
            LoadScenario,
            LoadData,
            Exit,
            ModeApiError,
            End
        }

        private enum SceneQuestType {
            Normal,
            Tutorial,
            Event,
            Match,
            BootCamp,
            Daily,
            Emergency
        }
 
        /// <summary>
        /// Fetched once when the object is constructed; Init does not fetch it again.
        /// </summary>
        LayoutManager lm = LayoutManager.GetInstance();
        
        ProcessStateTransition<Modes> processes;

        /// <summary>
        /// Set in ModeInit and used by every later mode; no other mode may run before ModeInit.
        /// </summary>
        SceneBaseQuest scene;

        SceneQuestType sceneQuestType;
        
        /// <summary>
        /// Load count at the last progress report, reset to 0 just before LoadData.
        /// </summary>
        private int LoadingCount;               // ローディングカウント
        
        public SceneInitQuest()
        {
            
        }
        
        /// <summary>
        /// Runs on both start and resume, so a resumed scene picks the quest again and reissues the
        /// scenario request.
        /// </summary>
        private void Init()
        {
            processes=new ProcessStateTransition<Modes>();
            processes.Add( Modes.Init , ModeInit );
            processes.Add( Modes.LoadScenario , ModeLoadScenarioStart,ModeLoadScenarioProcess );
            processes.Add( Modes.LoadData , ModeLoadDataStart , ModeLoadDataProcess );
            // ModeApiError is the only mode given an end handler, and that handler is empty.
            processes.Add( Modes.ModeApiError , ModeApiErrorStart , ModeApiErrorProcess , ModeApiErrorEnd );
            processes.Add( Modes.Exit , ModeExit );
            processes.Add( Modes.End , ModeEnd );
            // モードは初期化から始める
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
            // モードによって処理を分ける
            processes.Process();
        }
        
        public override void OnDraw()
        {
        }
        
        /// <summary>
        /// クエスト種別をもとにQuestSceneを取得
        /// </summary>
        private SceneBaseQuest GetQuestInstance( SceneQuestType type ) {
            // Every defined SceneQuestType has its own case; the default branch gives
            // SceneNormalQuest for any other value.
            SceneBaseQuest scene =null;
            
            switch ( type ) {
                case SceneQuestType.Normal:         // チュートリアル以外の通常クエストに遷移
                    scene =  SceneBaseQuest.GetInstance( typeof( SceneNormalQuest ) );
                    break;
                case SceneQuestType.Tutorial:       // チュートリアルに遷移
                    scene =  SceneBaseQuest.GetInstance( typeof( SceneTutorialQuest ) );
                    break;
                case SceneQuestType.Event:          // イベントクエストに遷移
                    scene =  SceneBaseQuest.GetInstance( typeof( SceneEventQuest ) );
                    break;
                case SceneQuestType.Match:          // デイリーマッチクエストに遷移
                    scene =  SceneBaseQuest.GetInstance( typeof( SceneMatchQuest ) );
                    break;
                case SceneQuestType.BootCamp:       // ブートキャンプクエストに遷移
                    scene =  SceneBaseQuest.GetInstance( typeof( SceneBootCampQuest ) );
                    break;
                case SceneQuestType.Daily:          // デイリークエストに遷移
                    scene =  SceneBaseQuest.GetInstance( typeof( SceneDailyQuest ) );
                    break;
                case SceneQuestType.Emergency:      // エマージェンシーエリアクエストに遷移
                    scene =  SceneBaseQuest.GetInstance( typeof( SceneEmergencyQuest ) );
                    break;
                default:
                    scene =  SceneBaseQuest.GetInstance( typeof( SceneNormalQuest ) );
                    break;
            }

            return scene;
        }

        /*===============================================
         * モード   初期化
         =================================================*/
        private void ModeInit() {
            
            string treasureId = String.Empty;
            string questId = String.Empty;
            string type = String.Empty;     // デフォルトは""
            int level = 1;                  // デフォルトは1
   
            // どのクエストか判別する.
            sceneQuestType = SceneQuestType.Normal;

            type = lm.questType;
            level = lm.questLevel;


            // クエスト情報を求める.
            if( !String.IsNullOrEmpty( lm.TreasureId ) ) {                // 宝取得時、宝箱取得時、任脱時
                treasureId = lm.TreasureId;
            } else if( !String.IsNullOrEmpty( lm.QuestId ) ) {            // その他一般クエストの時
                questId = lm.QuestId;
            }
            
            // An empty questType gives Tutorial or Normal depending on lm.IsTutorial. The four
            // fixed strings map to their own kinds. Any other non-empty value is treated as an
            // event quest.
            if( String.IsNullOrEmpty( lm.questType ) ) {
                if( lm.IsTutorial() ) {
                    sceneQuestType = SceneQuestType.Tutorial;
                }
                else {
                    sceneQuestType = SceneQuestType.Normal;
                }
            } else if( lm.questType.Equals( "daily-match" ) ) {
                sceneQuestType = SceneQuestType.Match;
            } else if( lm.questType.Equals( "boot-camp" ) ) {
                sceneQuestType = SceneQuestType.BootCamp;
            } else if( lm.questType.Equals( "daily" ) ) {
                sceneQuestType = SceneQuestType.Daily;
            } else if( lm.questType.Equals( "emergency" ) ) {
                sceneQuestType = SceneQuestType.Emergency;
            } else {
                sceneQuestType = SceneQuestType.Event;
            }

            scene = GetQuestInstance(sceneQuestType);

            // clear runs before the assignments, so the values set below are the ones the quest
            // uses.
            scene.clear();
            scene.treasureId = treasureId;
            scene.questId = questId;
            scene.questType = type;
            scene.questLevel = level;
            scene.resume = lm.TreasureResume;
            // The resume flag is copied and then cleared on lm, so it applies to this quest start
            // only.
            lm.TreasureResume = false; // resumeフラグをリセット
            // tutorialStep is assigned only when a step is active; otherwise it keeps whatever
            // clear left.
            if (!string.IsNullOrEmpty(GameVariables.tutorialData.CurrentStep)) {
                scene.tutorialStep = GameVariables.tutorialData.CurrentStep;
            }

            // The scenario request is issued here, before LoadScenario opens the loading screen
            // and polls for the result.
            scene.InitilizeParams();
            scene.requestScenario(true);	// シナリオ通信中

            
            // モードを進める
            processes.Change( Modes.LoadScenario );
        }

        /*===============================================
         * モード   シナリオ取得通信中
         =================================================*/
        private void ModeLoadScenarioStart()
        {
            Loading.beginWithType( Loading.Type.Quest );
			Loading.SetMessage();

            // BGM
            CntlAudio ca = CntlAudio.GetInstance();
            ca.setBgmNo(CntlAudio.BGM_ID.QUEST);
            ca.playBgm(true);
        }

        private void ModeLoadScenarioProcess()
        {
            // Polling of loadScenario waits until layout 7 stops loading.
            if( lm.IsLoading( 7 ) ) { return; }

            // loadScenario returning 1 means a response is ready to check. -1 goes straight to
            // Exit, skipping the data load and the error check. Any other value polls again next
            // frame.
            int result = scene.loadScenario(true);	
            if( result == 1 ) {
                IDictionary data = scene.getResponse();
                                
                // 結果を取得
                int resultCode = JsonAccessor.TryGetValueJ(data, "resultCode",0);
                
                // 結果がOKならデータロード
                if( resultCode == 1 ) {	
                    // スタッフロール中にget_black_lackしている処理が残っている.
                    // ロードに重いのはStaffRollなので念のため予防策を取っておく.
                    // 本当はStaffRoll終了時に行いたいがShareクラス内ではレイアウトの終了がリクエストできないため.
                    Resources.UnloadUnusedAssets();
                    
                    // データリクエスト
                    scene.requestData();
                    // Reset before LoadData, so the first progress report counts from zero.
                    this.LoadingCount = 0;
                    
                    // モードを進める
                    this.processes.Change( Modes.LoadData );
                } else {// 結果がNGならエラー表示
                    // The loading screen closes before ModeApiError opens its alert.
                    Loading.end();
                    // エラーアラート表示
                    this.processes.Change( Modes.ModeApiError );
                    return;
                }
                
            } else if( result == -1 ) { // シナリオ通信終了
                this.processes.Change( Modes.Exit );
            }
        }

        /*===============================================
         * モード   データ通信中
         =================================================*/
        private void ModeLoadDataStart() {
            
        }
        
        private void ModeLoadDataProcess()
        {
            bool isLoaded = scene.loadData();	// データ通信中
            
            int dataNumber = scene.LoadDataNumber;
            int currentNumber = scene.LoadDataCount;
            
            // The increase since the last report is sent as a percentage of 100. Example:
            // dataNumber 8, LoadingCount 0, currentNumber 3 gives 300/8 = 37, and LoadingCount
            // becomes 3. An increase too small to reach 1 sends nothing and leaves LoadingCount
            // unchanged, so the steps add up.
            int percent = ( currentNumber - LoadingCount ) * 100 / dataNumber;
            if( percent > 0 ) {
                // フレームワーク -> 進捗表示
                lm.CallWebPartsJavaScript( 7,
                    "progressIndicator("+percent+")" );
                LoadingCount = currentNumber;
            }
            
            // Progress is sent before this check, so the final increase goes out in the same frame
            // as the move to Exit.
            if( isLoaded ) {
                this.processes.Change( Modes.Exit );	// クエストシーンへ
            }
        }
        
        private void ModeExit() {
            
            // The scene name is the runtime class name without the namespace prefix. Example:
            // Torteza.ea.SceneDailyQuest becomes SceneDailyQuest.
            string sceneType = scene.GetType().ToString();
            sceneType = sceneType.Replace("Torteza.ea.", String.Empty );
            
            SceneManager.Change(sceneType, TransitionEffectTypes.TYPE_FADEOUT, TransitionEffectTypes.TYPE_FADEIN );
            // End has an empty handler, so the scene idles after the change has been requested.
            this.processes.Change( Modes.End );	// 終了
        }
        
        private void ModeEnd() {
            
        }
        
        /*===============================================
         * モード   API通信エラー
         =================================================*/
        private void ModeApiErrorStart() {
            int errCode = -1;
            
            // 結果
            IDictionary data = this.scene.getResponse();
            // With an errorCode the data error alert shows that code; without one the unlawful
            // access alert opens.
            if( data.Contains("errorCode") ) {
                errCode = JsonAccessor.TryGetValueJ(data, "errorCode",0);
                // データエラーアラート処理
                lm.OpenDataErrorAlert( errCode );
            }
            else {
                // 不正アクセスのアラートを開く
                lm.OpenAlert( LayoutUrl.GetUrl( LayoutUrl.PARTS_URL.CONNECT_UNLAWFULACCESS ) );
            }	
        }
        
        private void ModeApiErrorProcess() {
            // アラートが閉じられたら
            if( lm.IsAlertVisibility() == false ) {
                // The response is read again once the alert is closed, so getResponse must still
                // return the failed result here.
                IDictionary data = this.scene.getResponse();
                if( data.Contains("errorCode") ) {
                    int errCode = JsonAccessor.TryGetValueJ(data, "errorCode",0);
                    // チュートリアルで削除されていたら
                    if( errCode == 1000 ) {
                        // Code 1000 sets the main page to ITEM before changing to SceneWebMain, so
                        // the value is in place when that scene starts. Every other code goes to
                        // my page.
                        lm.mainPageUrlID = LayoutUrl.PARTS_URL.ITEM;
                        Scene.SceneManager.Change("SceneWebMain");
                    } else {
                        // マイページシーンへ遷移
                        lm.ChangeSceneMypage();
                    }
                    processes.Change( Modes.End );
                }
                else {
                    // errorCodeがない時は
                    lm.ChangeSceneMypage();
                    // Both branches finish in End, so the scene change is requested only once.
                    processes.Change( Modes.End );
                }
            }
        }
        
        private void ModeApiErrorEnd() {
        }
    }
}
