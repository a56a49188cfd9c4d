/// <summary>
/// In Default mode, hides the name and shows the mark only if isEnabledMark is set; in Focus mode,
/// shows the name and hides the mark.
/// </summary>
public class NativeHomeModelGuestUI : BaseHomeModelUI {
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
}
