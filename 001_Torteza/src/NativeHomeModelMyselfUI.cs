/*
 * Shows the mark on the player's own model in Default mode until the native-home-opened-user-menu
 * local flag is set, and hides the whole UI object in Focus mode.
 */
using Torteza.ea;

public class NativeHomeModelMyselfUI : BaseHomeModelUI {
	public override void ChangeViewMode(BaseHomeModelUI.ViewMode _viewMode) {
		base.ChangeViewMode(_viewMode);
		bool isOpenedUserMenu = Torteza.GameSetting.GetLocalFlag("native-home-opened-user-menu");
		switch (_viewMode) {
			case BaseHomeModelUI.ViewMode.Default:
				SetActiveName(false);
				if (isOpenedUserMenu) {
					SetActiveMark(false);
				} else {
					SetActiveMark(true);
				}
				break;

			case BaseHomeModelUI.ViewMode.Focus:
				// ユーザーメニューフォーカス時は表示しない
				gameObject.SetActive(false);
				break;
		}
	}
}
