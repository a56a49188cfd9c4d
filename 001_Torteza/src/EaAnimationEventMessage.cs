/*
 * Forwards an animation event by name to a public parameterless method on the MonoBehaviour that
 * GetComponent returns from targetObject, invoked through reflection; a missing target or method
 * is silently ignored.
 */
using UnityEngine;
using System.Reflection;

/// <summary>
/// アニメーションイベントメッセージ
/// </summary>
public class EaAnimationEventMessage : MonoBehaviour {
	public GameObject targetObject;

	public void OnAnimationEvent(string function) {
		if (targetObject != null) {
			MonoBehaviour monoBehaviour = targetObject.GetComponent<MonoBehaviour>();
			if (monoBehaviour != null) {
				System.Type type = monoBehaviour.GetType();
				MethodInfo method = type.GetMethod(function);
				if (method != null) {
					method.Invoke(monoBehaviour, null);
				}
			}
		}
	}
}
