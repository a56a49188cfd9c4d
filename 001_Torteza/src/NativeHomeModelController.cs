/*
 * Handles taps and view-mode changes for one character model on the home screen, with behaviour
 * chosen by whether the model is the player, a guest or a party member. Preview and default modes
 * switch the manager's preview on or off and toggle party-member visibility. The lazily built UI
 * component is also chosen by those three roles.
 */
using UnityEngine;

public class NativeHomeModelController : BaseHomeModelController {

	private static Vector3 MEMBER_CLICK_ROTATE =
		new Vector3(0f, -140f, 0f);

	public override void OnClickModel() {
		NativeHomeMainUI homeUI = NativeHomeMainUI.GetInstance();
		HomeMemberInfo memberInfo = GetMemberInfo();

		if (IsMyself()) {
			// 自分
			homeUI.OnClickUserMenu();

		} else if (IsGuest()) {
			// お客様（ゲストユーザー）

			homeUI.OnClickGameNews();
			CancelAction();
			PlayByby();
			// Turns the model to the fixed MEMBER_CLICK_ROTATE angle over 0.2.
			PlayRotateLocalTo(MEMBER_CLICK_ROTATE, 0.2f);

			SetEnabledMark(false);
			SetEnabledUI(true);

		} else {
			// 部隊メンバー

			// ウインドウに情報表示
			NativeHomeMemberInfoWindow window =
				NativeHomeMemberInfoWindow.GetInstance();
			if (window != null) {
				// Tapping a member while the window is open closes it rather than switching it to
				// this member.
				if (window.IsOpened()) {
					window.Close();
				} else {
					window.Open(this);
				}
			}

		}
	}

	public override void ToPreviewMode() {
		mgr.SetVisiblePartyMember(false);
		mgr.SetEnabledPreview(true);

		if (IsMyself()) {
			PlayJump();
			ChangeViewModeUI(BaseHomeModelUI.ViewMode.Focus);
		}

		base.ToPreviewMode();
		CancelChaningMode();
	}

	public override void ToDefaultMode() {
		BaseHomeModelController.LocalTransformInfo beforeInfo =
			GetBeforeTransform();
		BaseHomeModelController.Mode beforeMode = GetMode();

		// Only a return from Preview with a stored transform tweens back. After that 0.2 tween,
		// OnEndToDefaultMode shows the party members again.
		if (beforeMode == BaseHomeModelController.Mode.Preview &&
		    beforeInfo != null
		) {
			ToLocalTransform(beforeInfo.pos, beforeInfo.rot, beforeInfo.scale,
				0.2f, OnEndToDefaultMode);
			beforeInfo = null;
		}

		mgr.SetEnabledPreview(false);
		mgr.SetPreviewTarget(null, null);

		if (IsMyself()) {
			SetEnabledUI(false);
		}

		base.ToDefaultMode();
	}

	public void OnEndToPreviewMode() {
		mgr.SetPreviewTarget(avatarObj, avatarCamera);
	}

	public void OnEndToDefaultMode() {
		mgr.SetVisiblePartyMember(true);
	}

	protected override BaseHomeModelUI GetUIComponent() {
		// Built once per controller and cached in uiComponent. The prefab depends on the model's
		// role, and the name is set only when member info exists.
		if (uiComponent == null) {
			string prefabPath;
			if (IsMyself()) {
				prefabPath = "native-home/sub/FullNativeHomeMyselfModelUI";
			} else if (IsGuest()) {
				prefabPath = "native-home/sub/FullNativeHomeGuestModelUI";
			} else {
				prefabPath = "native-home/sub/FullNativeHomeMemberModelUI";
			}
			GameObject uiObj = PrefabTools.Instantiate(
				prefabPath,
				this.transform,
				useLocalPosition: true
			);
			uiObj.name = "UI";
			uiComponent = uiObj.GetComponent<BaseHomeModelUI>();
			HomeMemberInfo memberInfo = GetMemberInfo();
			if (memberInfo != null) {
				uiComponent.SetName(memberInfo.userName);
			}
		}
		return uiComponent;
	}


}
