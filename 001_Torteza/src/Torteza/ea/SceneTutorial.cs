/*
 * Runs the tutorial scene as a per-frame state machine: Init registers start, process and end
 * handlers for each mode, and OnProcess lets the current mode run once per frame. The path goes
 * from opening the first page, through waiting for layouts, to a home mode that polls a command
 * from the HTML page. On the new-account command it logs in, calls the first-login API or skips to
 * avatar submission, sends avatar info and then the icon, and finally marks the tutorial finished
 * and leaves for a page command or the main page. SaveProgress records the step reached, and
 * failures end in an error mode that opens a common error window.
 */
using System.Collections;
using System.IO;
using Gui;
using Torteza.Net;
using Torteza.Scene;
using UnityEngine;
using DrateDor;

namespace Torteza.ea
{
    public class SceneTutorial : SceneEaBase
    {
        /// <summary>
        /// 状態
        /// </summary>
        private enum Modes
        {
            MODE_INIT,          //初期化
            MODE_LOADING,       //ローディング
            MODE_HOME,          //表示中
            MODE_LOGIN_CONNECT, //初回起動時の connect api 呼び出し によるログイン　⇒　ゲームログイン呼び出す

            MODE_EXISTLOGIN,	//接続ログイン中
            MODE_LOGIN_GAME,	//ゲームログイン中

            MODE_SUBMIT_AVATAR_INFO,	//アバター情報送信中
            MODE_SUBMIT_AVATAR_ICON,//アバターアイコン送信中

            MODE_EXIT,          //終了
            MODE_ERROR          //エラー
        };

        /// <summary>
        /// Built anew by every Init call, and OnStart and OnResume both call Init, so each start or
        /// resume restarts the flow at MODE_INIT with a fresh handler table.
        /// </summary>
        private ProcessStateTransition<Modes> Processes;
        //接続API
        private ApiConnect ConnectApiTutorial;

        private LayoutManager lm = LayoutManager.GetInstance();
        private AvatarApi avatarApi = AvatarApi.GetInstance();

        /// <summary>
        /// Snapshot of SaveProgress taken in Init, before the login and avatar modes overwrite
        /// SaveProgress, so ModeLoginStart still sees the value from the previous run.
        /// </summary>
        private string continueProgress = string.Empty;
		/// <summary>
		/// Mode entered once login succeeds; ModeLoginStart resets it to MODE_LOGIN_GAME each time,
		/// and it only becomes MODE_SUBMIT_AVATAR_INFO when resuming a saved avatar step.
		/// </summary>
		private SceneTutorial.Modes nextMode = SceneTutorial.Modes.MODE_LOGIN_GAME;

        public SceneTutorial()
        {
        }

        private void Init()
        {
            //シーン処理テーブル
            Processes = new ProcessStateTransition<Modes>();

            Processes.Add(Modes.MODE_INIT, ModeInitStart, ModeInitProcess, ModeInitEnd);
            Processes.Add(Modes.MODE_LOADING, ModeLoadingStart, ModeLoadingProcess, ModeLoadingEnd);
            Processes.Add(Modes.MODE_HOME, ModeHomeStart, ModeHomeProcess, ModeHomeEnd);
            Processes.Add(Modes.MODE_LOGIN_CONNECT, ModeLoginStart, ModeLoginProcess, ModeLoginEnd);
            Processes.Add(Modes.MODE_LOGIN_GAME, ModeGameLoginApiStart, ModeGameLoginApiProcess, ModeLoginApiEnd);
			// The two avatar modes and the exit mode register null for the handlers they do not
			// need.
			Processes.Add(Modes.MODE_SUBMIT_AVATAR_INFO,    ModeSendAvatarInfoStart,   ModeSendAvatarInfoProcess, null);
            Processes.Add(Modes.MODE_SUBMIT_AVATAR_ICON,    ModeSendAvatarIconStart, ModeSendAvatarIconProcess, null);
            Processes.Add(Modes.MODE_ERROR, ModeErrorStart, ModeErrorProcess, ModeErrorEnd);
            Processes.Add(Modes.MODE_EXIT, null, ModeExit, null);

            Processes.Change(Modes.MODE_INIT);

            ConnectApiTutorial = new ApiConnect();

            //BGM設定
            CntlAudio cntlAudio = CntlAudio.GetInstance();
            cntlAudio.setBgmNo(CntlAudio.BGM_ID.MYPAGE);
            cntlAudio.playBgm(true);

            // A value of "save-avatar" here makes a later login skip the first-login API.
            continueProgress = GameVariables.tutorialData.SaveProgress;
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
            this.lm.CloseLayout(null, "SceneTutorial:OnEnd", false);
        }

        public override void OnProcess()
        {
            Processes.Process();
        }

        public override void OnDraw()
        {
        }

        /// <summary>
        /// 初期化開始
        /// </summary>
        private void ModeInitStart()
        {
            // Chooses the first page. DIRECT opens the raw mainPageUrl, NONE falls back to the
            // tutorial movie with a different first argument, and any other ID is mapped through
            // GetUrl.
            if (this.lm.mainPageUrlID == Web.LayoutUrl.PARTS_URL.DIRECT)
            {
                this.lm.OpenLayout(12, Web.LayoutUrl.GetUrl(this.lm.mainPageUrl), false, null);
            }
            else if (this.lm.mainPageUrlID == Web.LayoutUrl.PARTS_URL.NONE)
            {
                //ホームが指定されていない場合は、チュートリアル動画にする
                this.lm.OpenLayout(4, Web.LayoutUrl.GetUrl(Web.LayoutUrl.PARTS_URL.TUTORIAL_MOVIE), false, null);
            }
            else
            {
                this.lm.OpenLayout(12, Web.LayoutUrl.GetUrl(this.lm.mainPageUrlID), false, null);
            }
        }

        /// <summary>
        /// 初期化処理
        /// </summary>
        private void ModeInitProcess()
        {
            // Init does all its work in its start handler, so it hands over to loading on its
            // first process call.
            Processes.Change(Modes.MODE_LOADING);
        }

        /// <summary>
        /// 初期化終了
        /// </summary>
        private void ModeInitEnd()
        {
        }

        /// <summary>
        /// ローディング開始
        /// </summary>
        private void ModeLoadingStart()
        {
            this.lm.OpenIndicator();
        }

        /// <summary>
        /// ローディング処理
        /// </summary>
        private void ModeLoadingProcess()
        {
            // Polled every frame until every layout reports finished; the indicator opened in
            // ModeLoadingStart stays up until then.
            if (this.lm.IsLoadFinishedAll() == true)
            {
                Processes.Change(Modes.MODE_HOME);
            }
        }

        /// <summary>
        /// ローディング終了
        /// </summary>
        private void ModeLoadingEnd()
        {
            // Runs on every exit from loading, including the return from a header reload, so the
            // footer lock and indicator close repeat each time.
            this.lm.FooterTouchLock();

            this.lm.CloseIndicator("SceneTutorial.ModeLoadingEnd");
        }

        /// <summary>
        /// ホーム開始
        /// </summary>
        private void ModeHomeStart()
        {
            // Back-scene handling is on only while in home; ModeHomeEnd turns it off on any exit.
            SetEnabledBackScene(true);
        }

        /// <summary>
        /// ホーム処理
        /// </summary>
        private void ModeHomeProcess()
        {
            //HTML上からコマンドを発行する
            string command = GameVariables.tutorialData.Command;
            // The command is checked before the load state, so a pending login command wins over a
            // reload. ClearCommand is called before leaving home.
            if (string.Compare(command, "tutorialloginnewaccount") == 0)
            {
                this.lm.ClearCommand();
                Processes.Change(Modes.MODE_LOGIN_CONNECT);
            }
            else if (!this.lm.IsLoadFinishedAll())
            {
                //チュートリアル共通のヘッダーを読み直す
                this.lm.ReloadTutorialHeader();
                Processes.Change(Modes.MODE_LOADING);
            }
        }

        /// <summary>
        /// ホーム終了
        /// </summary>
        private void ModeHomeEnd()
        {
            SetEnabledBackScene(false);
        }

        /// <summary>
        /// 初回起動時の ログイン開始
        /// </summary>
        private void ModeLoginStart()
        {
            nextMode = Modes.MODE_LOGIN_GAME;

            // With an avatar and stored account data, the existing account logs in, and a saved
            // "save-avatar" step resumes straight at avatar info. Otherwise, with no avatar or no
            // stored account, a new account is created.
            if ( GameVariables.IsUsedAvatar == true )
            {
            	if ( DrateDor.Controller.ExitsAccountData() == true )
                {
            		DrateDor.Controller.StartLogin();
                    if (continueProgress.Equals("save-avatar"))
                    {
                        nextMode = Modes.MODE_SUBMIT_AVATAR_INFO;
                    }
                }
            	else
                {
            		DrateDor.Controller.StartLoginNewAccount();
            	}
            }
            else
            {
            	DrateDor.Controller.StartLoginNewAccount();
            }
            this.lm.OpenIndicator();
        }

        /// <summary>
        /// 初回起動時の ログイン　⇒　ゲームログイン呼び出す
        /// </summary>
        private void ModeLoginProcess()
        {
            // Polls the login result each frame, and stays in this mode until CheckLogin returns
            // true.
            if( DrateDor.Controller.CheckLogin() == true)
            {
            	this.lm.SetTutorialFinished( false ) ;
                Processes.Change(nextMode);
            }
        }

        /// <summary>
        /// 初回起動時の ログイン終了
        /// </summary>
        private void ModeLoginEnd()
        {
        }

        /// <summary>
        /// 初回ログインAPI
        /// </summary>
        private void ModeGameLoginApiStart()
        {
            // Recorded before the request so the saved progress shows this step even if the call
            // fails.
            GameVariables.tutorialData.SaveProgress = "game-login";

            // Posts the login ID, the connect session ID and the device UUID gathered below.
            ConnectApiTutorial.Init(Web.ApiUrl.API_ID.FIRST_LOGIN, true, true, false);

            // ログインパラメータ (Post)
            ConnectApiTutorial.AddPostParam(DrateDor.Controller.COOKIE_GAME_ID, DrateDor.Controller.LoginID);
            ConnectApiTutorial.AddPostParam(DrateDor.Controller.COOKIE_GAME_SESSION, DrateDor.Controller.ConnectSessionID);
            string uuId = NativeSystemInfo.GetInstance(AppConfig.BuildTarget, -1).GetUUID(); 
            ConnectApiTutorial.AddPostParam("uuId", uuId);

            // 開始
            ConnectApiTutorial.Start();
        }

        /// <summary>
        /// 初回ログインAPI
        /// </summary>
        private void ModeGameLoginApiProcess()
        {
            ConnectApiTutorial.Process();
            // Process must be called every frame to drive the request; nothing is decided until
            // IsDone.
            if (ConnectApiTutorial.IsDone)
            {
                if (ConnectApiTutorial.State == ApiConnect.STATE_SUCCESS)
                {
                    string jsonText = ConnectApiTutorial.ResponseJson;
                    IDictionary json = (IDictionary)MiniJSON.Json.Deserialize(jsonText);
                    // Only a result code of exactly 1 succeeds. For example, {"resultCode":1}
                    // passes, while a response without the key reads the default 0 and goes to
                    // error, as does any non-success connection state.
                    int resultCode = JsonAccessor.TryGetValueJ(json, "resultCode", 0);
                    if (resultCode == 1)
                    {
                        if (GameVariables.IsUsedAvatar)
                        {
                            Processes.Change(Modes.MODE_SUBMIT_AVATAR_INFO);
                        }
                        else
                        {
                            // Finishing always takes the same three steps: clear CurrentStep, save
                            // "end" and flag the tutorial finished, before ChangeNextScene.
                            GameVariables.tutorialData.CurrentStep = string.Empty;
                            GameVariables.tutorialData.SaveProgress = "end";
                            this.lm.SetTutorialFinished(true);
                            ChangeNextScene();
                        }
                    }
                    else
                    {
                        Processes.Change(Modes.MODE_ERROR);
                    }
                }
                else
                {
                    Processes.Change(Modes.MODE_ERROR);
                }
            }
        }

        /// <summary>
        /// 初回ログインAPI
        /// </summary>
        private void ModeLoginApiEnd()
        {
        }

        /// <summary>
        /// アバターAPI共通
        /// </summary>
        private void ModeSendAvatarInfoStart()
        {
            // Saved before the request, so a restart that reads this value in Init resumes here
            // through ModeLoginStart.
            GameVariables.tutorialData.SaveProgress = "save-avatar";

            avatarApi.RequestTutorialSubmitAvatarInfo();
        }

        private void ModeSendAvatarInfoProcess()
        {
            // IsDone is tested first, so a request reporting both done and error moves on to the
            // icon. An error is noticed even when the request is not done.
            if (avatarApi.IsDone())
            {
                Processes.Change(Modes.MODE_SUBMIT_AVATAR_ICON);
            }
            else if (avatarApi.IsError())
            {
                Processes.Change(Modes.MODE_ERROR);
            }
        }

        /// <summary>
        /// A true result only means the upload request was issued; its outcome is polled in
        /// ModeSendAvatarIconProcess.
        /// </summary>
        private void ModeSendAvatarIconStart()
        {
            // When no captured icon file exists, the upload is skipped. In that case the
            // tutorial is marked finished and ChangeNextScene is called directly.
            bool avatarFlg = UploadTutorialAvatarIcon();
            //送信中...
            if (!avatarFlg)
            {
                GameVariables.tutorialData.CurrentStep = string.Empty;
                GameVariables.tutorialData.SaveProgress = "end";
                this.lm.SetTutorialFinished(true);
                ChangeNextScene();
            }
        }

        private void ModeSendAvatarIconProcess()
        {
            // Unlike the info step, errors are examined only after IsDone becomes true, so a
            // request that errors without reporting done keeps this mode polling.
            if (avatarApi.IsDone())
            {
                if (avatarApi.IsError())
                {
                    Processes.Change(Modes.MODE_ERROR);
                }
                else
                {
                    GameVariables.tutorialData.CurrentStep = string.Empty;
                    GameVariables.tutorialData.SaveProgress = "end";
                    this.lm.SetTutorialFinished(true);
                    ChangeNextScene();
                }
            }
        }

        /// <summary>
        /// エラー開始
        /// </summary>
        private void ModeErrorStart()
        {
            // The error process and end handlers are empty, so the scene stays in error mode after
            // the window opens.
            OpenErrorCommonWindow();
        }

        /// <summary>
        /// エラー処理
        /// </summary>
        private void ModeErrorProcess()
        {
        }

        /// <summary>
        /// エラー終了
        /// </summary>
        private void ModeErrorEnd()
        {
        }

        /// <summary>
        /// 終了
        /// </summary>
        private void ModeExit()
        {
        }

        /// <summary>
        /// 次のシーンに変更
        /// </summary>
        private void ChangeNextScene()
        {
            if (!string.IsNullOrEmpty(this.lm.pageAppCommand))
            {
                AppCommand appCommand = new AppCommand("appcommand://page=" + this.lm.pageAppCommand);
                appCommand.Execute();
                this.lm.pageAppCommand = null;

                Processes.Change(Modes.MODE_EXIT);
            }
            else
            {
                this.lm.OpenLayout(12, Web.LayoutUrl.GetUrl(this.lm.mainPageUrl), false, null);
                Processes.Change(Modes.MODE_HOME);
            }

            // Cleared on both branches.
            this.lm.DebugTutorialEnableFlag = false;
        }

        /// <summary>
        /// Tutorial時、アバターアイコンがローカル保存用で保存されているなら、その画像をサーバに送る。
        /// 保存されていなければ単眼表情を表示した際に保存されるため、送信はしない。
        /// 送信した場合はtrueを、していない場合はfalseを返す。
        /// </summary>
        private bool UploadTutorialAvatarIcon()
        {
            // Reads capture slot 1 and returns false without a request when no file exists there.
            string uploadPath = EaAvatarIconCaptureView.GetCaptureIconFullPath(1);
            if (!File.Exists(uploadPath))
            {
                return false;
            }

            // The whole icon file is read into memory and handed to the avatar API in one call.
            byte[] file = File.ReadAllBytes(uploadPath);
            avatarApi.RequestTutorialUploadAvatarIcon(file);
            return true;
        }
    }
}
