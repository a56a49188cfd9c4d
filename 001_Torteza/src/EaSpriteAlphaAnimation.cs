/*
 * Blinks a UIWidget by raising and lowering alpha by 0.1 × speedScale per frame. It pauses for
 * viewTime seconds when fully shown and hiddenTime seconds when fully hidden. Play restarts it
 * from invisible and rising.
 */
using UnityEngine;

/// <summary>
/// スプライトアルファアニメーションクラス
/// </summary>
public class EaSpriteAlphaAnimation : MonoBehaviour {
	public float speedScale = 1f;

	public float viewTime = 1f;
	public float hiddenTime = 0.5f;

	private UIWidget widget;
	private float dir = 1f;
	private float waitTime = 0f;

	void Start() {
		widget = this.GetComponent<UIWidget>();
	}

	public void Play() {
		if (widget != null) {
			widget.alpha = 0;
			dir = 1f;
			waitTime = 0f;
		}
	}

	void Update () {
		if (widget != null) {
			if (waitTime > 0f) {
				waitTime -= Time.deltaTime;
				if (waitTime < 0f) {
					waitTime = 0f;
				}
				return;
			}
			float alpha = widget.alpha;
			alpha += (0.1f * speedScale * dir);
			// Example with speedScale 1: alpha climbs from 0 past 1 in about ten frames, then is
			// clamped, reverses and waits for viewTime.
			if (alpha < 0f) {
				alpha = 0f;
				dir = 1f;
				waitTime = hiddenTime;
			} else if (alpha > 1f) {
				alpha = 1f;
				dir = -1;
				waitTime = viewTime;
			}
			widget.alpha = alpha;
		}
	}
}
