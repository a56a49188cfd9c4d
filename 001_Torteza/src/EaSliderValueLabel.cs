/*
 * Shows the slider position as an integer on the attached label, and refreshes the label only when
 * the slider value changes.
 */
using UnityEngine;

public class EaSliderValueLabel : MonoBehaviour {
	public UISlider slider;

	public int minValue;

	public int maxValue;

	public int currentValue;

	UILabel label;

	float oldValue = -1f;

	void Start() {
		label = this.GetComponent<UILabel>();
	}

	void Update() {
		if(slider != null && slider.value != oldValue) {
			// The result runs from 0 to maxValue - minValue, so with min 10 and max 20, a value of
			// 0.5 gives 5.
			currentValue = (int)(slider.value * (maxValue - minValue));
			oldValue = slider.value;
			if(label != null) {
				label.text = currentValue.ToString();
			}
		}
	}

	public void SetValue(int value) {
		slider.value = value / (float)(maxValue - minValue);
	}
}
