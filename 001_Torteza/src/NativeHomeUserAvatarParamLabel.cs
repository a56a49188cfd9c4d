/*
 * Shows one avatar part's name and its attack and defence as percentages, or dash placeholders
 * when cleared or given a null part.
 */
using UnityEngine;
using Torteza.ea;

public class NativeHomeUserAvatarParamLabel : MonoBehaviour
{
	public UILabel nameLabel;
	public UILabel paramLabel;

	public void Clear() {
		nameLabel.text = "-----------------";
		paramLabel.text = "-% -%";
	}

	public void SetInfo(CharInfo.Sexs sex,
		AvatarInfo.PartsInfo partsInfo) {
		if (partsInfo == null) {
			nameLabel.text = "-----------------";
			paramLabel.text = "-% -%";
		} else {
			// The name depends on sex; for example, Atk 5 and Def 3 show as 5% 3%.
			nameLabel.text = partsInfo.GetPartsName(sex);
			paramLabel.text = string.Format("{0}% {1}%",
				partsInfo.Atk, partsInfo.Def);
		}
	}
}
