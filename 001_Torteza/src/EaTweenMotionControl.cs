/*
 * Forwards the end of a tween motion to each IEaTweenMotion component on targetObj, passing this
 * object.
 */
using UnityEngine;

public class EaTweenMotionControl : MonoBehaviour
{
	public GameObject targetObj;
	/// <summary>
	/// Matches the OnEndMotion method name, so both must be renamed together.
	/// </summary>
	public const string END_CALLBACK = "OnEndMotion";

	/// <summary>
	/// モーション終了コールバックを呼び出します
	/// </summary>
	private void OnEndMotion()
	{
		// With no target set, the callback does nothing.
		if( targetObj != null )
		{
			MonoBehaviour[] comps = targetObj.GetComponents<MonoBehaviour>();
			foreach( MonoBehaviour c in comps )
			{
				if( c is IEaTweenMotion )
				{
					IEaTweenMotion target = (IEaTweenMotion)c;
					target.OnEndTweenMotion( gameObject );
				}
			}
		}
	}
}
