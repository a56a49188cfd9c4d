/*
 * Each frame turns the object toward targetCamera around the vertical axis only, by looking at the
 * camera's position moved to the object's own height.
 */
using UnityEngine;

/// <summary>
/// ビルボードスクリプト
/// </summary>
public class EaBillboardScript : MonoBehaviour {
	public Camera targetCamera;

	void Update() {
		if (targetCamera != null) {
			Vector3 cameraPos = targetCamera.transform.position;
			Vector3 diff = cameraPos - transform.position;
			diff.x = diff.z = 0f;
			transform.LookAt(cameraPos - diff);
		}
	}
}
