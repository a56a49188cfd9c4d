/*
 * Static scene controller holding one current scene, one pending next scene, and a stack of
 * suspended scenes with a matching stack of names. Change, ChangePush, ChangePop and
 * ChangePopToRoot only record a request: they pick the exit and enter effects, arm the exit effect
 * and set ChangeStatus. Update, called once per frame, advances the effects and runs the current
 * scene. When the exit effect is idle or finished, it lets ProcessChangeScene end or suspend the
 * current scene and start or resume the next one. OnGUI draws the effects and the running scene.
 * Null scenes and effects are replaced by shared dummy objects, so the per-frame code can call
 * through them without null checks.
 */
using System;
using System.Collections.Generic;
using Gui;
using UnityEngine;

namespace Torteza.Scene
{
    /// <summary>シーン管理クラス</summary>
    public static class SceneManager
    {
        #region Inner enumeration
        /// <summary>[シーン遷移ステート]</summary>
        private enum ChangeStates
        {
            /// <summary>シーン遷移なし</summary>
            CHANGE_NONE = 0,
            /// <summary>シーン遷移中</summary>
            CHANGE_TRANSITION,
            /// <summary>シーン切り替え</summary>
            CHANGE_PUSH,
            /// <summary>シーンを戻る</summary>
            CHANGE_POP,
            /// <summary>シーンをbottomに戻る</summary>
            CHANGE_ROOT
        };
        #endregion
        #region Members
        /// <summary>現在のシーン</summary>
        private static SceneObject _CurrentScene = null;
        /// <summary>次のシーン</summary>
        private static SceneObject _NextScene = null;
        /// <summary>シーンスタック</summary>
        private static Stack<SceneObject> SceneStack = new Stack<SceneObject>();
        /// <summary>スタックしたシーンの名前</summary>
        private static Stack<string> SceneNameStack = new Stack<string>();
        /// <summary>無効なシーン</summary>
        private static SceneObject DummyScene = new SceneObject();
        /// <summary>無効な遷移エフェクト（フェードイン）</summary>
        private static TransitionEffectBase _DummyEnterTransitionEffect = new TransitionEffectDummy();
        /// <summary>無効な遷移エフェクト（フェードアウト）</summary>
        private static TransitionEffectBase _DummyExitTransitionEffect = new TransitionEffectDummy();
        /// <summary>遷移エフェクト（フェードイン）</summary>
        private static TransitionEffectBase _EnterTransitionEffect = null;
        /// <summary>遷移エフェクト（フェードアウト）</summary>
        private static TransitionEffectBase _ExitTransitionEffect = null;
        /// <summary>シーンＩＤ</summary>
        public static string CurrentSceneName { get; private set; }
        /// <summary>１つめのシーンＩＤ</summary>
        public static string CurrentRootSceneName { get; private set; }
        /// <summary>次のシーンＩＤ</summary>
        public static string NextSceneName { get; private set; }
        /// <summary>シーン遷移ステート</summary>
        private static ChangeStates ChangeStatus { get; set; }
        /// <summary>シーン遷移エフェクト（フェードイン）</summary>
        public static TransitionEffectBase EnterTransitionEffect
        {
            // TransitionEffectCreator.Create returns null for TYPE_NONE, so this getter
            // substitutes the dummy, whose IsProcessing is always false; Update and OnGUI then
            // skip the effect entirely.
            get { return _EnterTransitionEffect == null ? _DummyEnterTransitionEffect : _EnterTransitionEffect; }
            private set { _EnterTransitionEffect = value; }
        }
        /// <summary>シーン遷移エフェクト（フェードアウト）</summary>
        public static TransitionEffectBase ExitTransitionEffect
        {
            get { return _ExitTransitionEffect == null ? _DummyExitTransitionEffect : _ExitTransitionEffect; }
            private set { _ExitTransitionEffect = value; }
        }
        /// <summary>現在のシーン</summary>
        private static SceneObject CurrentScene
        {
            get
            {
                // With no scene set, callers get DummyScene, whose SceneDummy hooks do nothing and
                // whose Status starts at STATE_NONE.
                return _CurrentScene == null ? DummyScene : _CurrentScene;
            }
            set
            {
                _CurrentScene = value;
            }
        }

        /// <summary>現在のシーンのインスタンスを取得します</summary>
        /// <returns>SceneBase</returns>
        public static SceneBase GetCurrentSceneInstance()
        {
            // Unlike the CurrentScene property, this hands back null rather than the dummy's
            // instance when no scene is current.
            return (_CurrentScene == null) ? null : _CurrentScene.Instance;
        }


		/// <summary>現在シーンがnullかどうかを返す。</summary>
		/// <returns>bool</returns>
		private static bool IsNullCurrentScene()
		{
			return _CurrentScene == null;
		}

        /// <summary>次のシーン</summary>
        private static SceneObject NextScene
        {
            get
            {
                // Same dummy fallback as CurrentScene; IsNullNextScene reads the backing field to
                // tell a real pending scene from the fallback.
                return _NextScene == null ? DummyScene : _NextScene;
            }
            set
            {
                _NextScene = value;
            }
        }
	
		/// <summary>次のシーンがnullかどうかを返す。</summary>
		/// <returns>bool</returns>
		private static bool IsNullNextScene()
		{
			return _NextScene == null;
		}


        /// <summary>[シーン管理初期化]</summary>
        public static void Awake()
        {
            // Resets the names and ChangeStatus only; the scene stacks, the current scene and the
            // timers keep their contents.
            CurrentSceneName = string.Empty;
            NextSceneName = string.Empty;
            CurrentRootSceneName = string.Empty;
            ChangeStatus = ChangeStates.CHANGE_NONE;
        }

        /// <summary>[シーン管理セットアップ]</summary>
        public static void Start()
        {
        }

        /// <summary>[シーン管理中断]</summary>
        public static void Pause()
        {
        }

        /// <summary>[シーン管理終了]</summary>
        public static void Destroy()
        {
            // Assigning null to the effect properties and scenes makes the getters fall back to
            // the dummies again. The stacks, ChangeStatus and the timer tables are left as they
            // are.
            EnterTransitionEffect = null;
            ExitTransitionEffect = null;
            CurrentScene = null;
            NextScene = null;

            CurrentRootSceneName = string.Empty;
            CurrentSceneName = string.Empty;
            NextSceneName = string.Empty;
        }

        /// <summary>
        /// タイマーデリゲートのリスト
        /// </summary>
        private static Dictionary<string, Action> timerFuncList
            = new Dictionary<string, Action>();

        /// <summary>
        /// タイマーの時間のリスト
        /// </summary>
        private static Dictionary<string, DateTime> timerDateTimeList
            = new Dictionary<string, DateTime>();

        /// <summary>
        /// タイマーの時間のリストから、現在時刻を越えたときに実行するデリゲートリスト
        /// </summary>
        private static List<Action> onChangeFuncList
            = new List<Action>();

        /// <summary>デバッグメニューキーの押下回数</summary>
        private static int debugMenuKeyCount = 0;

        /// <summary>デバッグメニューの有効時刻</summary>
        private static DateTime debugMenuEnabledTime = DateTime.MinValue;


        /// <summary>
        /// タイマーを開始する
        /// </summary>
        public static void RegistOnChangeProcess(
            string key,
            DateTime time,
            Action action)
        {
            // Re-registering a key replaces both its action and its time. If the same delegate is
            // already queued in onChangeFuncList because an earlier timer fired, it is taken out,
            // so a due but not yet run action is cancelled and rescheduled for the new time.
            if (timerFuncList.ContainsKey(key))
            {
                timerFuncList.Remove(key);
            }
            if (timerDateTimeList.ContainsKey(key))
            {
                timerDateTimeList.Remove(key);
            }
            if (onChangeFuncList.Contains(action))
            {
                onChangeFuncList.Remove(action);
            }

            // Both tables always gain the key together, which lets ExcTimerProcessList look up the
            // action by the key it finds in the time table.
            timerFuncList.Add(key, action);
            timerDateTimeList.Add(key, time);
        }


        /// <summary>[シーン管理内部イベント]現在シーンのエフェクトOUT処理状態を返します。</summary>
        /// <returns>bool</returns>
        private static bool CheckExitTransit()
        {
			// Returns true when no exit effect is running, or in the frame its effect reports
			// done. Trace for a fade: the request call leaves the effect waiting, and the first
			// Update starts it and calls OnExitTransitionStart on the outgoing scene. A later
			// Update sees it done, calls OnExitTransitionEnd, stops it and arms the enter effect.
			var bRetValue = false;
            if (ExitTransitionEffect.IsProcessing() == false)
            {
                bRetValue = true;
            }
            else
            {
                if (ExitTransitionEffect.IsWaiting())
                {
                    ExitTransitionEffect.OnStart();
                    CurrentScene.Instance.OnExitTransitionStart();
                }
                if (ExitTransitionEffect.IsDone())
                {
                    CurrentScene.Instance.OnExitTransitionEnd();
                    ExitTransitionEffect.OnEnd();
                    // The enter effect is armed only here, after a running exit effect finishes.
                    // When the exit type was TYPE_NONE, the dummy exit effect never reaches this
                    // line, so the enter effect stays idle and is not shown.
                    EnterTransitionEffect.OnInit();
                    bRetValue = true;
                }
            }
			return bRetValue;
        }

        /// <summary>[シーン管理内部イベント]現在シーンのエフェクトIN処理状態を返します。</summary>
        /// <returns>bool</returns>
        private static bool CheckEnterTransit()
        {
			// Mirrors CheckExitTransit for the enter effect. Because ProcessChangeScene has
			// already swapped scenes when this runs, the enter callbacks reach the incoming scene.
			// Update ignores the result.
			var bRetValue = false;
            if (EnterTransitionEffect.IsProcessing() == false)
            {
                bRetValue = true;
            }
            else
            {
                if (EnterTransitionEffect.IsWaiting())
                {
                    EnterTransitionEffect.OnStart();
                    CurrentScene.Instance.OnEnterTransitionStart();
                }
                if (EnterTransitionEffect.IsDone())
                {
                    CurrentScene.Instance.OnEnterTransitionEnd();
                    EnterTransitionEffect.OnEnd();
                    bRetValue = true;
                }
            }
			return bRetValue;
        }

        /// <summary>[シーン管理内部イベント]シーン遷移チェック</summary>
        /// <returns>bool</returns>
        private static bool ProcessChangeScene()
        {
            // Only reached from Update while ChangeStatus is not CHANGE_NONE, so that state needs
            // no case. Each case settles the outgoing scene; PUSH and TRANSITION already have
            // NextScene from the request, while POP and ROOT take it from the stack.
            switch (ChangeStatus)
            {
                case ChangeStates.CHANGE_PUSH:
                    // The suspended scene keeps its object and state and is stacked with its name.
                    // When no scene was current, it is the shared DummyScene that gets pushed.
                    CurrentScene.Instance.OnSuspend();
                    CurrentScene.Status = SceneObject.States.STATE_SUSPEND;
                    SceneStack.Push(CurrentScene);
                    SceneNameStack.Push(CurrentSceneName);
                    break;

                case ChangeStates.CHANGE_TRANSITION:
                    CurrentScene.Instance.OnEnd();
                    CurrentScene.Instance.SetEnabledBackScene(false);
                    CurrentScene.Status = SceneObject.States.STATE_END;
                    break;

                case ChangeStates.CHANGE_POP:
                    CurrentScene.Instance.OnEnd();
                    CurrentScene.Instance.SetEnabledBackScene(false);
                    CurrentScene.Status = SceneObject.States.STATE_END;
                    // The two stacks are pushed and popped together, so the top name always
                    // belongs to the top scene.
                    NextScene = SceneStack.Pop();
                    NextSceneName = SceneNameStack.Pop();
                    break;

                case ChangeStates.CHANGE_ROOT:
                    CurrentScene.Instance.OnEnd();
                    CurrentScene.Instance.SetEnabledBackScene(false);
                    CurrentScene.Status = SceneObject.States.STATE_END;
                    // Ends every stacked scene above the bottom one and resumes the bottom.
                    // Example: a stack of A (bottom), B, C gives popCount 2, so C and B get OnEnd
                    // and A becomes the next scene; the stack is then empty, and A becomes the
                    // root name.
                    int popCount = SceneStack.Count - 1;
                    for (int i = 0; i < popCount; i++)
                    {
                        SceneObject so = SceneStack.Pop();
                        so.Instance.OnEnd();
                        so.Status = SceneObject.States.STATE_END;
                        SceneNameStack.Pop();
                    }
                    NextScene = SceneStack.Pop();
                    NextSceneName = SceneNameStack.Pop();
                    break;
            }

            // Actions whose timers fell due since the last change run here, once, on the
            // transition rather than at their due time.
            foreach (Action act in onChangeFuncList)
            {
                act();
            }
            onChangeFuncList.Clear();

            // メモリ回収。
            System.GC.Collect();

            if (!IsNullNextScene())
            {
                // A scene from the stack is resumed with OnResume; any other gets a fresh
                // SceneStartTime and OnStart. The back flag is forced off after OnStart, so a
                // scene that enables it inside OnStart is overridden.
                if (NextScene.Status == SceneObject.States.STATE_SUSPEND)
                {
                    NextScene.Instance.OnResume();
                }
                else
                {
                    NextScene.Instance.SceneStartTime = System.DateTime.Now;
                    NextScene.Instance.OnStart();
                    NextScene.Instance.SetEnabledBackScene(false);
                }
                NextScene.Status = SceneObject.States.STATE_PROCESS;
                CurrentSceneName = NextSceneName;
                // The root name follows the current name only while the stack is empty, that is,
                // after a plain Change at the bottom or after a pop that emptied the stack.
                if (SceneStack.Count == 0)
                    CurrentRootSceneName = CurrentSceneName;
                CurrentScene = NextScene;
                NextScene = null;
                ChangeStatus = ChangeStates.CHANGE_NONE;
                return true;
            }
            return false;
        }

        /// <summary>[シーン管理内部イベント]シーン更新</summary>
        /// <returns>void</returns>
        public static void Update()
        {
            if (ExitTransitionEffect.IsProcessing())
            {
                ExitTransitionEffect.OnProcess();
            }
            if (EnterTransitionEffect.IsProcessing())
            {
                EnterTransitionEffect.OnProcess();
            }
            // The current scene updates before the transition checks. After that, CheckExitTransit
            // runs every frame for its side effects, and the swap happens only if it returns true
            // and a change is pending. Because ExcTimerProcessList runs last, timers that fall due
            // this frame run at the next change, not at one made in this frame.
            CurrentScene.Instance.OnProcess();

            // 現在シーンの退場処理結果と次のシーンの有無で状態遷移
            if (CheckExitTransit() && ChangeStatus != ChangeStates.CHANGE_NONE) ProcessChangeScene();
            // 現在シーンの入場処理結果で状態遷移
            if (CheckEnterTransit()) { }

            // Androidのみ。
            ProcessForBackKey();

            ProcessForMenuKey();

            //--------------------------------------------------
            // タイマー最優先。
            ExcTimerProcessList();
            //--------------------------------------------------
        }

        /// <summary>
        /// バックキーの処理を実行する
        /// </summary>
        private static void ProcessForBackKey()
        {
            // Android only; Unity reports the device back button as KeyCode.Escape. The current
            // scene must have enabled back handling.
            if (Application.platform == RuntimePlatform.Android)
            {
                LayoutManager ui = LayoutManager.GetInstance();

                if (Input.GetKeyUp(KeyCode.Escape) && CurrentScene.Instance.IsEnabledBackScene())
                {
                    // One press does exactly one thing, in priority order: close the application
                    // menu; open the quit dialog during the tutorial; close the footer menu; step
                    // back in the info view; close the sub-main view; and, only if no alert is
                    // showing, ask the scene to go back.
                    if (ui.Visibility(LayoutManager.Menu.APPLICAION))
                    {
                        ui.CloseApplicationMenu("ProcessForBackKey");
                    }
                    else if(ui.IsTutorial() == true)
                    {
                        // チュートリアル中のみ、終了ダイアログを表示する。
                        CurrentScene.Instance.OpenApplicationQuitDialog();
                    }
                    else if(ui.IsOpenFooterMenu() == true)
                    {
                        ui.CloseFooterMenu();
                    }
                    else if (ui.IsInfoVisibility())
                    {
                        ui.GoBackInfo();
                    }
                    else if(ui.IsSubMainVisibility())
                    {
                        ui.CloseSubmain("ProcessForBackKey");
                    }
                    else if (ui.IsAlertVisibility() == false)
                    {
                        CurrentScene.Instance.OnBackScene();
                    }
                }
            }
        }

        /// <summary>
        /// メニューキーの処理を実行する
        /// </summary>
        private static void ProcessForMenuKey()
        {
            LayoutManager ui;
        }

        /// <summary>
        /// シーン遷移に伴って、デリゲートを実行する
        /// </summary>
        private static void ExcTimerProcessList()
        {
            // タイマーの時間に達したら、実行する。

            // 先に、今メソッドで実行しないので、そのキーを消しとく。
            List<string> delList = new List<string>();

            // Due keys are collected first and removed after the loop, because removing from a
            // dictionary while enumerating it throws InvalidOperationException. A timer set to
            // DateTime.Now.AddSeconds(5) is queued on the first Update more than five seconds
            // later and runs at the following scene change.
            foreach(var node in timerDateTimeList)
            {
                if(DateTime.Now > node.Value)
                {
                    // 時刻を越えたので、デリゲートを実行
                    var timer = timerFuncList[node.Key];
                    
                    // 次のシーンに実行するため権限あず
                    onChangeFuncList.Add(timer);

                    delList.Add(node.Key);
                }
            }

            // 次のシーンに実行するため権限あず中のタイマーを消す
            foreach (var node in delList)
            {
                timerFuncList.Remove(node);
                timerDateTimeList.Remove(node);
            }
        }

        /// <summary>[シーン管理内部イベント]GUI更新処理</summary>
        /// <returns>void</returns>
        public static void OnGUI()
        {
            // Effects draw before the scene. The color fade also advances its clock inside OnDraw,
            // so its progress depends on OnGUI being called. The scene draws only while in
            // STATE_PROCESS, which excludes the dummy and any scene not yet started.
            if (ExitTransitionEffect.IsProcessing())
            {
                ExitTransitionEffect.OnDraw();
            }
            if (EnterTransitionEffect.IsProcessing())
            {
                EnterTransitionEffect.OnDraw();
            }
            if (CurrentScene.Status == SceneObject.States.STATE_PROCESS)
            {
                CurrentScene.Instance.OnDraw();
            }
        }

        /// <summary>
        /// シーン切り替え
        /// </summary>
        public static bool ChangePush(string name)
        {
            return ChangePush(name, TransitionEffectTypes.TYPE_NONE, TransitionEffectTypes.TYPE_NONE);
        }

        /// <summary>
        /// シーン切り替え
        /// </summary>
        public static bool ChangePush(string name, TransitionEffectTypes exitTransitionEffectType, TransitionEffectTypes enterTransitionEffectType)
        {
            // An unregistered name returns false with no state changed. Unlike Change, this sets
            // neither FromSceneName nor Params on the new scene. A second request made before
            // Update processes the first overwrites the pending scene and status.
            SceneObject nextScene = SceneCreator.Create(name);
            if (nextScene == null)
            {
                return false;
            }
            EnterTransitionEffect = TransitionEffectCreator.Create(enterTransitionEffectType);
            ExitTransitionEffect = TransitionEffectCreator.Create(exitTransitionEffectType);
            // Only the exit effect is armed now; the enter effect waits for CheckExitTransit to
            // arm it.
            ExitTransitionEffect.OnInit();
            NextScene = nextScene;
            NextSceneName = name;
            ChangeStatus = ChangeStates.CHANGE_PUSH;
            return true;
        }

        /// <summary>
        /// シーンを戻る
        /// </summary>
        public static bool ChangePop()
        {
            return ChangePop(TransitionEffectTypes.TYPE_NONE, TransitionEffectTypes.TYPE_NONE);
        }

        /// <summary>
        /// シーンを戻る
        /// </summary>
        public static bool ChangePop(TransitionEffectTypes exitTransitionEffectType, TransitionEffectTypes enterTransitionEffectType)
        {
            // Needs at least one stacked scene. The scene to return to is not chosen here;
            // ProcessChangeScene pops it when the exit effect ends.
            if (SceneStack.Count < 1)
            {
                return false;
            }
            EnterTransitionEffect = TransitionEffectCreator.Create(enterTransitionEffectType);
            ExitTransitionEffect = TransitionEffectCreator.Create(exitTransitionEffectType);
            ExitTransitionEffect.OnInit();
            ChangeStatus = ChangeStates.CHANGE_POP;
            return true;
        }

        /// <summary>
        /// シーンをbottomまで戻る
        /// </summary>
        public static bool ChangePopToRoot()
        {
            return ChangePopToRoot(TransitionEffectTypes.TYPE_NONE, TransitionEffectTypes.TYPE_NONE);
        }

        /// <summary>
        /// シーンをbottomまで戻る
        /// </summary>
        public static bool ChangePopToRoot(TransitionEffectTypes exitTransitionEffectType, TransitionEffectTypes enterTransitionEffectType)
        {
            // With exactly one stacked scene this behaves like ChangePop, since ProcessChangeScene
            // then ends nothing extra.
            if (SceneStack.Count < 1)
            {
                return false;
            }
            EnterTransitionEffect = TransitionEffectCreator.Create(enterTransitionEffectType);
            ExitTransitionEffect = TransitionEffectCreator.Create(exitTransitionEffectType);
            ExitTransitionEffect.OnInit();
            ChangeStatus = ChangeStates.CHANGE_ROOT;
            return true;
        }

        /// <summary>[シーン管理イベント]</summary>
        /// <param name="name">シーン名</param>
        public static bool Change(string name)
        {
            return Change(name, TransitionEffectTypes.TYPE_NONE, TransitionEffectTypes.TYPE_NONE);
        }

        /// <summary>[シーン管理イベント]</summary>
        /// <param name="name">シーン名</param>
        public static bool Change(string name, TransitionEffectTypes exitTransitionEffectType, TransitionEffectTypes enterTransitionEffectType)
        {
            if (name == null)
            {
                return false;
            }
            SceneObject nextScene = SceneCreator.Create(name);
            if (nextScene == null)
            {
                return false;
            }
            string fromSceneName = null;
            
            // FromSceneName is derived from the outgoing name. Replace with null removes every
            // occurrence of Scene, and the result is lower-cased, so BattleScene becomes battle.
            // With no current name it stays null.
            if(!string.IsNullOrEmpty(CurrentSceneName))
            {
                fromSceneName = CurrentSceneName.Replace("Scene", null);
                fromSceneName = fromSceneName.ToLower();
            }
            nextScene.Instance.FromSceneName = fromSceneName;
            // Params are taken from LayoutManager when the request is made, not when the scene
            // starts.
            nextScene.Instance.Params = LayoutManager.GetInstance().PopNextSceneParams();
            EnterTransitionEffect = TransitionEffectCreator.Create(enterTransitionEffectType);
            ExitTransitionEffect = TransitionEffectCreator.Create(exitTransitionEffectType);
            ExitTransitionEffect.OnInit();
            NextScene = nextScene;
            NextSceneName = name;
            ChangeStatus = ChangeStates.CHANGE_TRANSITION;
            return true;
        }

        public static void Add(string name, SceneObject scene)
        {
            // ここでは、何もしない。
        }

        /// <summary>[シーン管理イベント]</summary>
        public static void CloseCurrentSceneLayout()
        {
            // The CurrentScene getter never yields null, so with no real scene this calls the
            // dummy's empty OnCloseLayout.
            if (CurrentScene != null)
            {
                CurrentScene.Instance.OnCloseLayout();
            }
        }

        static System.Collections.Generic.Dictionary<string, object> sceneParam
            = new System.Collections.Generic.Dictionary<string, object>();

        /// <summary>[シーン管理内部イベント]シーンパラメータのクリア</summary>
        /// <returns>void</returns>
        public static void ClearSceneParam()
        {
            sceneParam.Clear();
        }

        /// <summary>[シーン管理内部イベント]シーンパラメータのプッシュ</summary>
        /// <param name="param">パラメータ</param>
        /// <returns>void</returns>
        public static void PushSceneParam(string key, object param)
        {
            // Dictionary.Add throws ArgumentException for a key already pushed since the last
            // clear.
            sceneParam.Add(key, param);
        }

        /// <summary>[シーン管理内部イベント]シーンパラメータの送信</summary>
        /// <returns>void</returns>
        public static void SendSceneParam()
        {
            // The scene receives the shared dictionary itself, which is cleared right after the
            // call, so a scene that keeps the reference later sees it empty.
            if (CurrentScene != null)
            {
                CurrentScene.Instance.OnReceivedParams(sceneParam);
            }
            ClearSceneParam();
        }
        #endregion
    }
}
