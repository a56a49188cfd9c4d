/*
 * Turns a UIButton press into repeated callbacks while the button is held. OnPress starts the
 * timing and can fire actionPress immediately. Update fires actionPress each time the interval
 * elapses, and when boost is on it divides the interval by three every intervalBoost seconds.
 * Release fires actionRelease. With enabledDrag, moving the finger past enabledMoveLength calls
 * ReleaseAction, which stops repeats until the real release.
 */
using UnityEngine;
using System;

/// <summary>
/// 長押し可能なボタンスクリプト.
/// </summary>
[RequireComponent( typeof( UIButton ) )]
public class EaPressButton : MonoBehaviour {
	public bool pressed { get; private set; }

	[SerializeField]
	private bool callActionFirstPress = false;	//最初にボタンが押されたときにコールバックを呼ぶかどうか.

	[SerializeField]
	private float intervalAction = 0.2f;			//実行間隔.
	[SerializeField]
	private float intervalFirst = 0.5f;			//最初の実行間隔.
	[SerializeField]
	private float intervalBoost = 0.5f;			//ブースト時間(0.0で動作しない).

	[SerializeField]
	private bool enabledDrag = false;			//移動を許可するかどうか(ボタン採用時.自分で自分を消したりできなくなるので注意)
	[SerializeField]
	private float enabledMoveLength = 10.0f;	//指を動かすと、ボタンが離れたのと同じように処理(評価開始当初に利用)

	float nextTime = 0;
	Action<EaPressButton> actionPress = null;
	Action<EaPressButton> actionRelease = null;
	
	//ブースト制御
	float pressStartTime = 0;
	float workInterval = 0;

	bool isWaitRelease = false;	//適応したら、リリースするまで何もしない
	Vector2 moveDelta = Vector2.zero;
	UIDragScrollView dragScrollView;	//コンポーネントが存在すれば、それをenabled = falseにして、 その後復帰させる

	void Start(){
		dragScrollView = GetComponent<UIDragScrollView>();
	}

	void Update() {
		//何か起こっている最中は開放を待つだけです
		if(isWaitRelease) { return; }
		
		// Uses realtimeSinceStartup, so repeats continue even when Time.timeScale is zero.
		if(pressed && nextTime < Time.realtimeSinceStartup) {		
			//ブースト加算処理
			if(intervalBoost > 0) {
				if(Time.realtimeSinceStartup - pressStartTime > intervalBoost) {
					// Example: an interval of 0.2 becomes about 0.067, then about 0.022, each step
					// after another intervalBoost seconds held, and it never drops below 0.001.
					workInterval /= 3.0f;
					if(workInterval < 0.001f) {
						workInterval = 0.001f;
					}
					
					pressStartTime = Time.realtimeSinceStartup;
				}
			}		
			
			nextTime = Time.realtimeSinceStartup + workInterval;
			if(actionPress != null) {
				actionPress(this);
			}
		}
	}
	
	void OnPress(bool pressed){
		this.pressed = pressed;
		
		if(pressed){
			// The first-press path waits intervalFirst before the first repeat. Otherwise the
			// first callback comes after intervalAction.
			if(callActionFirstPress && actionPress != null) {
				actionPress(this);
				pressStartTime = Time.realtimeSinceStartup;
				nextTime = Time.realtimeSinceStartup + intervalFirst;
				workInterval = intervalAction;
			}
			else{
				pressStartTime = Time.realtimeSinceStartup;
				nextTime = Time.realtimeSinceStartup + intervalAction;
				workInterval = intervalAction;
			}
			
			if(dragScrollView != null && dragScrollView.enabled == false) {
				dragScrollView.enabled = true;
			}
			
			moveDelta = Vector2.zero;
		}else{
			// Clearing the wait here lets the next press work normally after a drag-triggered
			// release.
			isWaitRelease = false;
			if(actionRelease != null) {
				actionRelease(this);
			}
		}
	}
	
	void OnDrag(Vector2 delta) {
		if(pressed && enabledDrag) {
			moveDelta += delta;
			// Each axis is checked on its own, which makes a square bound. Example: a delta of (8,
			// 8) with a length of 10 does not release.
			if(moveDelta.x < -enabledMoveLength || moveDelta.x > enabledMoveLength
			|| moveDelta.y < -enabledMoveLength || moveDelta.y > enabledMoveLength) {
				ReleaseAction();
			}
		}
	}
	
	public void SetActionPress(Action<EaPressButton> action){
		actionPress = action;
	}
	
	public void SetActionRelease(Action<EaPressButton> action){
		actionRelease = action;
	}

	/// <summary>
	/// actionRelease is not called here; it runs on the real release in OnPress(false).
	/// </summary>
	public void ReleaseAction(){
		isWaitRelease = true;
		pressed = false;
	}
}
