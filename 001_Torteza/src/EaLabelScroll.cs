/*
 * Scrolls a UILabel to the left by speedScale units per frame. Once the label has moved its own
 * text width past x = 0, it jumps back to the start position. That position is the synced panel's
 * view width, or else the text width. The scroll then repeats, or stops when isLoop is false.
 */
using UnityEngine;

/// <summary>
/// ラベルスクロールクラス
/// </summary>
public class EaLabelScroll : MonoBehaviour {
	public UILabel label;

	public UIPanel syncPanel;

	public bool isLoop = false;

	public float speedScale = 1f;

	private float minPositionX = 0f;
	private bool isPlaying = false;
	private float labelTextWidth = 0f;

	void Start() {
		// Only when no label is assigned does Start look one up, measure it and start looping; an
		// assigned label waits for an explicit Play.
		if (label == null) {
			label = this.GetComponent<UILabel>();
	
			UpdatetLabelTextWidth();

			Play(true);
		}
	}

	void Update() {
		if (isPlaying) {
			Vector3 labelPos = label.transform.localPosition;
			labelPos.x -= 1f * speedScale;
			if (labelPos.x < minPositionX) {
				labelPos.x = GetScrollStartX();
				if (!isLoop) {
					isPlaying = false;
				}
			}
			label.transform.localPosition = labelPos;
		}
	}

	/// <summary>
	/// Remeasuring moves the reset point to fit the new text and leaves the current scroll position
	/// unchanged.
	/// </summary>
	public void SetLabelText(string _text) {
		if (label != null) {
			label.text = _text;
			UpdatetLabelTextWidth();
		}
	}

	public void Play(bool _isLoop = true) {
		Vector3 labelPos = label.transform.localPosition;
		labelPos.x = GetScrollStartX();
		label.transform.localPosition = labelPos;

		isLoop = _isLoop;

		isPlaying = true;
	}

	private void UpdatetLabelTextWidth() {
		NGUIText.fontSize = label.fontSize;
		Vector2 printedSize = NGUIText.CalculatePrintedSize(label.text);
		
		minPositionX = -printedSize.x;
		labelTextWidth = printedSize.x;
	}

	private float GetScrollStartX() {
		float pos = 0f;
		if (syncPanel != null) {
			pos = syncPanel.GetViewSize().x;
		} else {
			pos = labelTextWidth;
		}
		return pos;
	}
}
