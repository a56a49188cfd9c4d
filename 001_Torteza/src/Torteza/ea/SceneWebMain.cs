/*
 * Shows a web page layout as a scene of its own. On start or resume it opens layout 1 at a URL
 * chosen from the layout manager's settings. It then switches between loading mode, while layouts
 * are loading, and home mode, once they finish. The indicator opens when loading mode is entered
 * and closes when it is left, and the layout is closed when the scene ends.
 */
using UnityEngine;
using Gui;
using LitJson;
using Torteza.Scene;
using Web;
using Torteza.Net;

namespace Torteza.ea
{
    public class SceneWebMain : SceneEaBase
    {
        enum Modes
        {
            MODE_INIT,        // 初期化
            MODE_LOADING,            // ローディング画面
            MODE_HOME,              // ホーム表示
            MODE_EXIT,            // シーン終了
        }

        private ProcessStateTransition<Modes> Processes;
        private Gui.LayoutManager lm = Gui.LayoutManager.GetInstance();

        void Init()
        {
            Processes = new ProcessStateTransition<Modes>();
            Processes.Add(Modes.MODE_INIT, ModeInitStart, ModeInitProcess, ModeInitEnd);
            Processes.Add(Modes.MODE_LOADING, ModeLoadingStart, ModeLoadingProcess, ModeLoadingEnd);
            Processes.Add(Modes.MODE_HOME, ModeHomeStart, ModeHomeProcess, ModeHomeEnd);
            // The MODE_EXIT callback does nothing, and no code in this class changes to this mode.
            Processes.Add(Modes.MODE_EXIT, null, ModeExit, null);

            //最初はここから
            Processes.Change(Modes.MODE_INIT);
        }

        public override void OnStart()
        {
            Init();
        }

        public override void OnResume()
        {
            Init();
        }

        public override void OnProcess()
        {
            Processes.Process();

        }

        public override void OnDraw()
        {
        }


        public override void OnSuspend()
        {

        }

        public override void OnEnd()
        {
            //レイアウト撤収
            lm.CloseLayout(null, "SceneWebMain:OnEnd");
        }

        public override void OnBackScene()
        {
            base.OnBackScene();
        }

        /// <summary>
        /// With the DIRECT ID, the URL is built from lm.mainPageUrl; with any other ID, it is built
        /// from the ID itself. BGM starts only when a login ID exists.
        /// </summary>
        private void ModeInitStart()
        {
            //--------------------------------
            // lmから指定されたURLに向かって自分の進化させる。

            if (lm.mainPageUrlID == Web.LayoutUrl.PARTS_URL.DIRECT)
            {
                lm.OpenLayout(1, Web.LayoutUrl.GetUrl(lm.mainPageUrl));
            }
            else
            {
                lm.OpenLayout(1, Web.LayoutUrl.GetUrl(lm.mainPageUrlID));
            }

            if (!string.IsNullOrEmpty(DrateDor.Controller.LoginID))
            {
                CntlAudio.GetInstance().setBgmNo(CntlAudio.BGM_ID.MYPAGE);
                CntlAudio.GetInstance().playBgm(true);
            }

        }

        /// <summary>
        /// Moves to loading on the first process tick, after the start callback has opened the
        /// layout.
        /// </summary>
        private void ModeInitProcess()
        {
            Processes.Change(Modes.MODE_LOADING);
        }

        private void ModeInitEnd()
        {

        }

        private void ModeLoadingStart()
        {
            lm.OpenIndicator();
        }

        private void ModeLoadingProcess()
        {
            // ローディング画面はmanagerが尻ぬぐいする

            if (lm.IsLoadFinishedAll())
            {
                //メッセージ受信画面Closeへ。
                Processes.Change(Modes.MODE_HOME);
            }
        }

        /// <summary>
        /// Closing the indicator here covers every exit from loading mode. When a quest is being
        /// resumed, the footer is also locked.
        /// </summary>
        private void ModeLoadingEnd()
        {
            lm.CloseIndicator("SceneWebMain.ModeLoadingEnd") ;

            if (GameVariables.QuestResume)
            {
                //クエストに行った時の特殊処理
                lm.FooterTouchLock();
            }
        }


        private void ModeHomeStart()
        {
            SetEnabledBackScene(true);
        }

        /// <summary>
        /// Any load that begins while in home mode sends the scene back to loading, which reopens
        /// the indicator until the load finishes.
        /// </summary>
        private void ModeHomeProcess()
        {
            //先にローディングchangeを読んでいるので、、、
            if (!lm.IsLoadFinishedAll())
            {
                Processes.Change(Modes.MODE_LOADING);
            }
        }

        private void ModeHomeEnd()
        {
        }

        private void ModeExit()
        {
        }



    }
}
