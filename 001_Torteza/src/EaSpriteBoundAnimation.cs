/*
 * Bounces the object up and down by speedScale units per frame between -boundHeight and
 * +boundHeight local Y, starting from its Start position and moving down first.
 */
using UnityEngine;

/// <summary>
/// スプライトバウンドアニメーションクラス
/// </summary>
public class EaSpriteBoundAnimation : MonoBehaviour {
	public float boundHeight = 10f;
	public float speedScale = 1f;

	private UIWidget widget;
	private float posY;
	private float dir = -1f;

	void Start() {
		widget = this.GetComponent<UIWidget>();
		posY = this.gameObject.transform.localPosition.y;
	}

	void Update () {
		if (widget != null) {
			posY += (1f * speedScale * dir);
			// A start position outside the range snaps to the nearest bound on the first frame and
			// reverses direction there.
			if (posY < -boundHeight) {
				posY = - boundHeight;
				dir = 1f;
			} else if (posY > boundHeight) {
				posY = boundHeight;
				dir = -1;
			}
			Vector3 position = widget.transform.localPosition;
			position.y = posY;
			widget.transform.localPosition = position;
		}
	}
}
