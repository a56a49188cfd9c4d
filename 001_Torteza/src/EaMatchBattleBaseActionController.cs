/*
 * Runs queued battle actions for one character or monster and gives subclasses helpers to build
 * them. Callers push an ArrayList of MatchActionBase objects onto actionPresetStack. Each frame,
 * Update advances the head action of every list side by side and drops heads that have finished.
 * When a list empties, its one-shot end callback from endCallbackStack fires. In auto mode with
 * nothing queued, OnAutoAction is called once autoStartTime passes, and its return value sets the
 * wait before the next call, counted from when the queue next empties. A separate
 * delayFunctionStack runs callbacks after a number of seconds, and the tween helpers route iTween
 * update and completion messages back to the action that asked for them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;


/// <summary>
/// マッチキャラ、ボスのアクション関数郡
/// キャラ、モンスターのポインタを取得して、様々なアクションを再生する関数郡
/// 
/// キャラに使用されるもの : EaMatchBattleCharActionController
/// ボスに使用されるもの :   EaMatchBattleBossActionController
/// </summary>
public class EaMatchBattleBaseActionController : MonoBehaviour
{
	#region Variables

	/// <summary>
	/// Pairs an end callback with the argument it is invoked with; one is stored per preset list in
	/// endCallbackStack.
	/// </summary>
	protected class EndCallbackData
	{
		public Action<object> func = null;
		public object param = null;


		public EndCallbackData(Action<object> _func, object _param)
		{
			func = _func;
			param = _param;
		}
	}


	// 次のアクションが開始されるまで待つ秒数
	protected const float NEXT_AUTO_DELAY_SECONDS = 5.0f;

	// 取得するキャラのルートゲームオブジェクトのポインタ
	public GameObject charRootGameObj = null;

	// 取得するキャラのポインタ
	public Torteza.ea.CharObject charObj = null;
	public Torteza.ea.CharInfo charInfo = null;

	// 取得するモンスターのルートゲームオブジェクトのポインタ
	public GameObject monsterRootGameObj = null;

	// 取得するモンスターのポインタ
	public Torteza.ea.MonsterObject monsterObj = null;

	// タスク管理インスタンス
	public Torteza.ea.TaskManager taskManager = null;

	// チームメンバー番号
	public int memberIndex = 0;

	// チーム番号
	public int teamNumber = 0;


	// アクション一覧
	protected List<ArrayList> actionPresetStack = new List<ArrayList>();

	// アクション一覧の終了時に実行する関数
	protected Dictionary<ArrayList, EndCallbackData> endCallbackStack = new Dictionary<ArrayList, EndCallbackData>();



	// 自動アクション
	protected bool isAutoAction = false;
	/// <summary>
	/// DateTime.MaxValue means auto start is disarmed: UpdateAutoAction's time check cannot pass
	/// until SetEnabledAuto or the end of the last preset list sets a real time.
	/// </summary>
	protected DateTime autoStartTime = DateTime.MaxValue;
	/// <summary>
	/// Seconds returned by the last OnAutoAction; UpdatePresetAction applies it once every preset
	/// list has finished.
	/// </summary>
	protected double nextAutoDelaySecond = 0.0;


	// 行動開始時の初期位置
	protected Vector3 defaultPosition = Vector3.zero;


	// 行動開始時の初期回転
	protected Vector3 defaultRotation = Vector3.zero;


	// バトル中はChar.obj.go の座標が固定されるため、

	// キャラクタの現状ルートの位置
	public Vector3 charMotionRootPosition = Vector3.zero;

	
	// 指定秒数経過後に実行する関数
	protected Dictionary<Action, double> delayFunctionStack = new Dictionary<Action, double>();


	// UpdateDelayFunction関数で使用するワーク変数
	// 本来はローカル変数でよいのだが、マッチの毎フレームの更新を速くするため、除去クラスのフィールドに置いています
	private Dictionary<Action, double> workFunctionStack = new Dictionary<Action, double>();
	private List<Action> workList = new List<Action>();

	// 一時停止
	private bool isPauseAction = false;


	// iTweenValueTo で使用される参照コールバック
	private MatchActionBase valueToAction = null;

	#endregion


	#region Sets

	/// <summary>
	/// 初期位置を設定する
	/// </summary>
	/// <param name="pos"></param>
	public void SetDefaultPosition(Vector3 pos)
	{
		this.defaultPosition = pos;
	}


	/// <summary>
	/// 初期回転を設定する
	/// </summary>
	/// <param name="rot"></param>
	public void SetDefaultRotation(Vector3 rot)
	{
		this.defaultRotation = rot;
	}

	#endregion


	#region Actions

	/// <summary>
	/// 行動を初期化する
	/// </summary>
	public virtual void ResetPosition()
	{
	}


	/// <summary>
	/// 行動を初期化する
	/// </summary>
	public virtual void ResetRotation()
	{
	}


	/// <summary>
	/// アクションを停止する
	/// </summary>
	public void StopAction()
	{
		// The true flag also stops tweens on child objects, so movement or value tweens started on
		// this object end together with the queue.
		iTween.Stop(gameObject, true);

		foreach(ArrayList presetList in actionPresetStack)
		{
			// Every queued action in every list gets Stop, whether or not it has reached the head.
			foreach(MatchActionBase action in presetList)
			{
				action.Stop();
			}

		}
		actionPresetStack.Clear();
		// Pending end callbacks are discarded, not invoked, so a stopped list never reports
		// completion.
		endCallbackStack.Clear();


		if(charObj != null)
		{
			charObj.PlayIdling(0.0f, false, true);
		}


		// Resetting the pause flag lets the next queued list run straight away.
		isPauseAction = false;
	}



	/// <summary>
	/// アクション一時停止
	/// </summary>
	public void PauseAction()
	{
		// Only preset actions and tweens halt; UpdateDelayFunction keeps counting down with
		// Time.deltaTime, so delayed callbacks still fire during a pause.
		iTween.Pause(gameObject, true);
		isPauseAction = true;
	}


	/// <summary>
	/// アクション再開
	/// </summary>
	public void ResumeAction()
	{
		iTween.Resume(gameObject, true);
		isPauseAction = false;
	}

	#endregion


	#region Clears

	private void Clear()
	{
	}

	#endregion



	#region Sets

	public void SetMemberIndex(int index)
	{
		memberIndex = index;
	}


	public void SetTeamNumber(int _teamNumber)
	{
		teamNumber = _teamNumber;
	}


	public void SetObjects(Torteza.ea.CharObject _charObj, Torteza.ea.MonsterObject _monsterObj)
	{
		// charRootGameObj is taken from the parent of charObj.obj's transform, so that object is
		// expected to sit under a parent.
		if(_charObj != null) {
			charObj = _charObj;

			if(charObj != null)
				charRootGameObj = charObj.obj.transform.parent.gameObject;
		}
		else {
			charObj = null;
		}

		// The monster goes through SetMonsterObject so its root object is set or cleared in the
		// same way.
		SetMonsterObject(_monsterObj);
	}

	
	public void SetCharInfo(Torteza.ea.CharInfo _charInfo)
	{
		charInfo = _charInfo;
	}

	
	public void SetMonsterObject(Torteza.ea.MonsterObject _monsterObj)
	{
		if(_monsterObj != null) {
			monsterObj = _monsterObj;
			// The monster root is likewise the parent of monsterObj.obj.
			monsterRootGameObj = monsterObj.obj.transform.parent.gameObject;
		}
		else {
			monsterObj = null;
			monsterRootGameObj = null;
		}
	}


	public void SetTaskManager(Torteza.ea.TaskManager _taskManager)
	{
		taskManager = _taskManager;
	}

	
	/// <summary>
	/// 終了コールバック関数のセット
	/// </summary>
	public void SetEndCallback(ArrayList key, Action<object> callback, object param = null)
	{
		// 終了時のコールバックを登録
		if(endCallbackStack.ContainsKey(key) == true)
			endCallbackStack.Remove(key);
		
		// Keys compare by list reference, so registering again for the same list replaces the
		// earlier callback. The callback fires once, when UpdatePresetAction finds that list
		// empty.
		EndCallbackData value = new EndCallbackData(callback, param);
		endCallbackStack.Add(key, value);
	}

	
	public void SetEnabledAuto(bool isAuto, float delaySeconds = -1.0f)
	{
		// Turning auto off only clears the flag; autoStartTime keeps its value.
		this.isAutoAction = isAuto;

		if(isAutoAction == true) {


			// 行動を遅らせる必要がある場合は指定
			if(delaySeconds < 0.0f) {
				// Example: SetEnabledAuto(true) picks a random start between 0.5 and 2.5 s from
				// now, while SetEnabledAuto(true, 0) can start on the next frame that has nothing
				// queued.
				delaySeconds = UnityEngine.Random.Range(0.5f, 2.5f);
			}


			autoStartTime = DateTime.Now.AddSeconds(delaySeconds);
		}

	}

	#endregion



	#region Gets

	/// <summary>
	/// キャラアクションが終了したか
	/// </summary>
	/// <returns></returns>
	public bool IsEndAction()
	{
		// Only preset lists count; pending delay functions or tweens started outside a list do not
		// keep this false.
		if(actionPresetStack.Count > 0) {
			return false;
		}


		return true;
	}


	/// <summary>
	/// 指定したアクション再生クラスのインスタンスを作成して、セットアップする
	/// </summary>
	/// <param name="type"></param>
	/// <param name="paramTable"></param>
	/// <param name="isWaitCurrentPreset"></param>
	/// <returns></returns>
	protected MatchActionBase CreateActionProcess(Type type, Hashtable paramTable = null, bool isWaitCurrentPreset=false)
	{
		// インスタンス作成
		object obj = Activator.CreateInstance(type);

		// Activator.CreateInstance needs a public parameterless constructor; a type that is not a
		// MatchActionBase gives null here, and that null is returned unchanged.
		MatchActionBase action = obj as MatchActionBase;
		if(action != null) {
			action.SetActionControl(this);
			action.paramTable = paramTable;
			action.ChangeStartState(isWaitCurrentPreset);
		}

		
		return action;
	}

	#endregion

	#region Adds

	/// <summary>
	/// 待機用の行動を追加する
	/// </summary>
	protected void AddWaitAction(ArrayList presetList, float delay)
	{
		// Example: AddWaitAction(list, 1.5f) appends a MatchActionWait that reads waitTime 1.5, so
		// the following action in the list begins about 1.5 s later.
		presetList.Add(CreateActionProcess(typeof(MatchActionWait), new Hashtable() { { "waitTime", delay }}));
	}

	#endregion


	#region Updates

	/// <summary>
	/// 参照を開放する
	/// </summary>
	void OnDestroy()
	{
		this.charObj = null;
	}


	void Update()
	{
		// Presets update before delay functions, so a delayed callback that queues a list gets
		// that list's first Execute on the next frame.
		UpdatePresetAction();
		UpdateDelayFunction();
	}




	/// <summary>
	/// プリセットアクションの更新
	/// </summary>
	private void UpdatePresetAction()
	{
		// ポーズ中は更新処理を行わない
		if(isPauseAction == true) {
			return ;
		}

		// アクション中
		if(actionPresetStack.Count > 0) {


			// 全てのプリセットアクションがアクティブになることを想定している
			ArrayList removeList = new ArrayList();

			// Each frame, every list advances only its head action, so actions within a list play
			// in order while separate lists overlap.
			for(int i=0; i<actionPresetStack.Count; i++)
			{
				ArrayList presetList = actionPresetStack[i];


				// 全てのプリセットスタックが終了したかどうかを保持する
				bool isEndAll = true;


				// An empty list skips this block and counts as finished, so it fires its callback
				// and is removed on its first frame.
				if(presetList.Count > 0)
				{
					isEndAll = false;
					MatchActionBase action = presetList[0] as MatchActionBase;

					// 未開始の場合は行動を開始
					action.Execute(i);


					// 終了時処理
					if(action.IsEnd() == true)
					{
						// The new head is not executed until the following frame. Example: [Wait
						// 1.0, Attack] runs Wait for about 1 s, removes it, and Attack gets its
						// first Execute one frame later.
						presetList.RemoveAt(0);
						if(presetList.Count <= 0) {
							isEndAll = true;
						}
					}
				}


				// プリセット終了時の処理
				if(isEndAll == true)
				{
					// 終了コールバック処理が登録されていた場合は実行する
					if(endCallbackStack.ContainsKey(presetList) == true) {
						EndCallbackData func = endCallbackStack[presetList];
						// A callback that queues a new list appends it, and because the loop
						// rechecks Count, that list gets its first Execute in this same frame.
						func.func.Invoke(func.param);


						// 関数は1度のみ実行されるため、登録情報はここで削除する
						endCallbackStack.Remove(presetList);
					}


					// 削除用リストに登録
					removeList.Add(presetList);
				}
			}


			// プリセットスタックから、終了したプリセットを削除する
			foreach(ArrayList removeObj in removeList)
			{
				// Finished lists are removed only after the loop, so the indices passed to Execute
				// stay stable while iterating.
				actionPresetStack.Remove(removeObj);
			}


			// 行動が終了したら待機時間をセットする
			if(actionPresetStack.Count <= 0 && isAutoAction == true) {
				// Auto play re-arms only when the last list finishes, counting nextAutoDelaySecond
				// from now. If OnAutoAction queued nothing, autoStartTime stays MaxValue and auto
				// play waits for another SetEnabledAuto call.
				autoStartTime = DateTime.Now.AddSeconds(nextAutoDelaySecond);
			}
		}

		// 一定時間待機後、次の行動を再生する
		else if(isAutoAction == true) {
			UpdateAutoAction();
		}
	}



	protected void UpdateAutoAction()
	{
		// 自動再生中の場合は、指定秒数待機した後に待機処理を行う
		if(autoStartTime <= DateTime.Now) {
			
			// 次の行動までに必要となる時間を取得する
			double delayTime = OnAutoAction();
			// Example: the boss controller queues an attack and returns 3.0, so each attack is
			// followed by 3 s of idle once its list ends.
			nextAutoDelaySecond = delayTime;

			// この行動開始を終了させた状態にして、次の行動が開始するまで除外させる
			autoStartTime = DateTime.MaxValue;
		}
	}




	/// <summary>
	/// 遅延関数の更新
	/// </summary>
	private void UpdateDelayFunction()
	{
		if(delayFunctionStack.Count <= 0)
			return ;


		// 事前に用意しておいた変数を使用する
		workFunctionStack.Clear();
		workList.Clear();

		foreach(KeyValuePair<Action, double> element in delayFunctionStack)
		{
			// Remaining seconds are counted down by frame time, so a 0.5 s delay at 60 fps fires
			// after about 30 frames.
			double time = element.Value - Time.deltaTime;

			// 時間経過時は終了コールバックを実行、削除リストに登録して削除
			if(time <= 0.0)
			{
				// Expired callbacks run after the stack is rebuilt, so they may add new delays.
				workList.Add(element.Key);
			}
			else
			{
				workFunctionStack.Add(element.Key, time);
			}
		}


		// この関数内で予約された関数を考慮して、時間計算した値を
		// 元のスタックへ移行させる
		foreach(Action key in workList) {
			delayFunctionStack.Remove(key);
		}


		// The stack is rebuilt from only the surviving entries, each carrying its reduced time.
		delayFunctionStack.Clear();
		foreach(KeyValuePair<Action, double> element in workFunctionStack)
			delayFunctionStack.Add(element.Key, element.Value);

		foreach(Action key in workList)
			key.Invoke();
	}




	/// <summary>
	/// 指定秒後に関数を実行する
	/// </summary>
	protected void AddDelayFunction(double delay, Action func)
	{
		// Keys use delegate equality, so adding the same method on the same target again restarts
		// its timer instead of scheduling it twice.
		if(delayFunctionStack.ContainsKey(func))
			delayFunctionStack.Remove(func);


		delayFunctionStack.Add(func, delay);
	}



	/// <summary>
	/// 自動アクションの再生
	/// </summary>
	/// <returns>次のアクションまで必要な時間(秒数)</returns>
	protected virtual double OnAutoAction()
	{
		// The base auto action queues nothing and only returns 5 seconds.
		return NEXT_AUTO_DELAY_SECONDS;
	}

	#endregion



	#region Tweens

	/// <summary>
	/// iTween.MoveTo() の代用関数です
	/// MoveToTweenを使用したコールの終了時は、Action型の行動代理クラスを送る必要があります
	/// </summary>
	/// <param name="action"></param>
	public void MoveToTween(MatchActionBase action, GameObject targetObj, Hashtable table, bool useOnComplete=true)
	{
		// The caller's table is changed in place; any completion keys already in it are replaced.
		if(table.ContainsKey("oncomplete")) {
			table.Remove("oncomplete");
		}

		if(table.ContainsKey("oncompletetarget")) {
			table.Remove("oncompletetarget");
		}

		// With useOnComplete false, oncomplete and oncompletetarget are still removed, so the
		// tween finishes without sending a completion message.
		if(useOnComplete && table.ContainsKey("oncompleteparams")) {
			table.Remove("oncompleteparams");
		}


		if(useOnComplete) {
			// iTween sends the oncomplete message by name to oncompletetarget, so CompleteTween on
			// this controller receives the action as its argument.
			table.Add("oncomplete", "CompleteTween");
			table.Add("oncompletetarget", gameObject);
			table.Add("oncompleteparams", action);
		}

		iTween.MoveTo(targetObj, table);
	}



	public void ValueToTween(MatchActionBase action, Hashtable table, bool useOnComplete=true)
	{
		if(table.ContainsKey("onupdate")) {
			table.Remove("onupdate");
		}

		if(table.ContainsKey("onupdatetarget")) {
			table.Remove("onupdatetarget");
		}

		if(table.ContainsKey("oncomplete")) {
			table.Remove("oncomplete");
		}

		if(table.ContainsKey("oncompletetarget")) {
			table.Remove("oncompletetarget");
		}



		// Update messages are always routed here, whatever the caller put in the table, and
		// UpdateValueTo forwards each value to valueToAction.
		table.Add("onupdate", "UpdateValueTo");
		table.Add("onupdatetarget", gameObject);

		if(useOnComplete) {
			table.Add("oncomplete", "CompleteValueTo");
			table.Add("oncompletetarget", gameObject);
		}

		iTween.ValueTo(gameObject, table);


		// Only one ValueTo target is held, so a second ValueToTween sends the updates and
		// completion of both tweens to the newer action.
		this.valueToAction = action;

	}

	
	/// <summary>
	/// iTween reaches this private method by message name.
	/// </summary>
	private void UpdateValueTo(float value)
	{
		if(this.valueToAction != null) {
			this.valueToAction.UpdateValueTween(value);
		}
	}



	private void CompleteValueTo()
	{
		if(this.valueToAction != null) {
			this.valueToAction.CompleteTween();
			// The reference is cleared so later value messages are ignored.
			this.valueToAction = null;
		}
	}




	private void CompleteTween(object obj)
	{

		// oncompleteparams may be an action or a plain Action delegate; anything else is ignored.
		MatchActionBase action = obj as MatchActionBase;
		Action func = obj as Action;
		if(action != null) {
			action.CompleteTween();
		}
		else if(func != null) {
			func();
		}
	}

	#endregion
}
