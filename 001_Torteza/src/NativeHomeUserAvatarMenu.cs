/*
 * Shows the player's equipped avatar parts with their attack and defence in the user menu's avatar
 * tab, along with the total attack and defence percentages. SetInfo takes the avatar from
 * NativeHomeMainUI rather than from its argument. It then fills either the single set label, when
 * a Set part is equipped, or the head, upper body, accessory and lower body labels, clearing the
 * unused side.
 */
using System.Collections.Generic;
using UnityEngine;
using Torteza.ea;

public class NativeHomeUserAvatarMenu : NativeHomeBaseUserTabMenu {

	public NativeHomeUserAvatarParamLabel headLabel;
	public NativeHomeUserAvatarParamLabel setLabel;

	public UILabel totalAtkLabel;
	public UILabel totalDefLabel;

	public List<NativeHomeUserAvatarParamLabel> bodyUpperLabels =
		new List<NativeHomeUserAvatarParamLabel>();
	public List<NativeHomeUserAvatarParamLabel> accessoryLabels =
		new List<NativeHomeUserAvatarParamLabel>();
	public List<NativeHomeUserAvatarParamLabel> bodyLowerLabels =
		new List<NativeHomeUserAvatarParamLabel>();

	public override void SetActive(bool _active) {
		base.SetActive(_active);
		// The title is written only when the tab is activated.
		if (_active) {
			// タイトル表示
			titleLabel.text = Torteza.Localize.GetWord(
				"native_home_user_avatar"
			);
		}
	}

	public override void SetInfo(NativeHomeMainInfo homeInfo) {
		base.SetInfo(homeInfo);

		AvatarInfo avatarInfo = NativeHomeMainUI.GetInstance().GetInfo().
			GetMyselfAvatarInfo();
		CharInfo.Sexs sex = avatarInfo.GetSex();

		AvatarInfo.PartsInfo[] armorInfos =
			avatarInfo.FindPartsAllByCategory(AvatarInfo.PartsCategory.Set);
		// A Set part takes over every slot, so only the first Set entry is shown and the per-part
		// labels are cleared.
		if (armorInfos == null) {
			SetAvatarInfo(sex, avatarInfo);
		} else {
			SetArmorInfo(sex, armorInfos[0]);
		}

		// 合算攻撃力・防御力
		totalAtkLabel.text = avatarInfo.GetAtkPercent().ToString() + "%";
		totalDefLabel.text = avatarInfo.GetDefPercent().ToString() + "%";
	}

	private void SetAvatarInfo(CharInfo.Sexs sex, AvatarInfo avatarInfo) {
		// 頭
		AvatarInfo.PartsInfo[] headInfos =
			avatarInfo.FindPartsAllByCategory(AvatarInfo.PartsCategory.Head);
		if (headInfos == null) {
			headLabel.Clear();
		} else {
			headLabel.SetInfo(sex, headInfos[0]);
		}
		// 上半身
		AvatarInfo.PartsInfo[] bodyUpperInfos =
			avatarInfo.FindPartsAllByCategory(AvatarInfo.PartsCategory.BodyUpper);
		// For each category, a null result clears all its labels. Otherwise label i shows part i
		// and labels past the part count are cleared; for example, two upper-body parts over three
		// labels fill labels 0 and 1 and clear label 2. Parts beyond the label count are not
		// shown.
		if (bodyUpperInfos == null) {
			foreach (NativeHomeUserAvatarParamLabel label in bodyUpperLabels) {
				label.Clear();
			}
		} else {
			for (int i = 0; i < bodyUpperLabels.Count; i++) {
				if (i < bodyUpperInfos.Length) {
					bodyUpperLabels[i].SetInfo(sex, bodyUpperInfos[i]);
				} else {
					bodyUpperLabels[i].Clear();
				}
			}
		}
		// アクセサリ
		AvatarInfo.PartsInfo[] accessoryInfos =
			avatarInfo.FindPartsAllByCategory(AvatarInfo.PartsCategory.Accessories);
		if (accessoryInfos == null) {
			foreach (NativeHomeUserAvatarParamLabel label in accessoryLabels) {
				label.Clear();
			}
		} else {
			for (int i = 0; i < accessoryLabels.Count; i++) {
				if (i < accessoryInfos.Length) {
					accessoryLabels[i].SetInfo(sex, accessoryInfos[i]);
				} else {
					accessoryLabels[i].Clear();
				}
			}
		}
		// 下半身
		AvatarInfo.PartsInfo[] bodyLowerInfos =
			avatarInfo.FindPartsAllByCategory(AvatarInfo.PartsCategory.BodyLower);
		if (bodyLowerInfos == null) {
			foreach (NativeHomeUserAvatarParamLabel label in bodyLowerLabels) {
				label.Clear();
			}
		} else {
			for (int i = 0; i < bodyLowerLabels.Count; i++) {
				if (i < bodyLowerInfos.Length) {
					bodyLowerLabels[i].SetInfo(sex, bodyLowerInfos[i]);
				} else {
					bodyLowerLabels[i].Clear();
				}
			}
		}
		// The set label is cleared because this path runs only when no Set part is equipped.
		setLabel.Clear();
	}

	private void SetArmorInfo(CharInfo.Sexs sex,
		AvatarInfo.PartsInfo partsInfo) {
		// アーマー装備時
		setLabel.SetInfo(sex, partsInfo);
		headLabel.Clear();
		foreach (NativeHomeUserAvatarParamLabel label in bodyUpperLabels) {
			label.Clear();
		}
		foreach (NativeHomeUserAvatarParamLabel label in accessoryLabels) {
			label.Clear();
		}
		foreach (NativeHomeUserAvatarParamLabel label in bodyLowerLabels) {
			label.Clear();
		}
	}
}
