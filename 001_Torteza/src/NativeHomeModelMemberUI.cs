/*
 * Switches a party member's name and mark for the view mode, and sizes the name background to fit
 * the name.
 */
using UnityEngine;

public class NativeHomeModelMemberUI : BaseHomeModelUI {
	public override void ChangeViewMode(BaseHomeModelUI.ViewMode _viewMode) {
		base.ChangeViewMode(_viewMode);
		switch (_viewMode) {
			case BaseHomeModelUI.ViewMode.Default:
				SetActiveName(false);
				if (isEnabledMark) {
					SetActiveMark(true);
				} else {
					SetActiveMark(false);
				}
				break;

			case BaseHomeModelUI.ViewMode.Focus:
				SetActiveName(true);
				SetActiveMark(false);
				break;
		}
	}

	public override void SetName(string name) {
		if (labelName != null && 0 != labelName.text.CompareTo(name)) {

			labelName.text = name;
			if (nameBgSprite != null) {
				NGUIText.fontSize = labelName.fontSize;
				Vector2 scaleVec =
					NGUIText.CalculatePrintedSize(labelName.text);
				// NGUIText.fontSize is set first because CalculatePrintedSize measures with it.
				// The width is the printed width plus two font sizes of padding, times 0.3; for
				// example, (100 + 2 * 20) * 0.3 = 42.
				float space = labelName.fontSize * 2f;
				float realWidth = (scaleVec.x + space) * 0.3f;
				nameBgSprite.SetDimensions((int)realWidth, nameBgSprite.height);
			}
		}
	}
}
