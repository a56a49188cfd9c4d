using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// モノビヘイビアの基底クラス
/// </summary>
public class EaBaseMonoBehaviour : MonoBehaviour {
	/// <summary>
	/// 遅延実行の開始
	/// </summary>
	/// <param name="action">行動デリゲート</param>
	/// <param name="seconds">時間（秒）</param>
	protected void ExecutreDelayAction(Action action, float seconds) {
		// The coroutine runs on this component, so the action is dropped if the object is disabled
		// or destroyed first.
		StartCoroutine(_ExecutreDelayAction(action, seconds));
	}

	private IEnumerator _ExecutreDelayAction(Action action, float seconds) {
		yield return new WaitForSeconds(seconds);
		action();
	}
}
