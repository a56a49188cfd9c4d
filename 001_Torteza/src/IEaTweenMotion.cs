using UnityEngine;

/// <summary>
/// Tweenモーション終了通知用インタフェース
/// </summary>
public interface IEaTweenMotion
{
	/// <summary>
	/// Called with the object whose tween motion just finished.
	/// </summary>
	void OnEndTweenMotion(GameObject obj);
}
