/*
 * Puts materials that BoostPlayerItemData reports as evolvable ahead of all others, asking the
 * shared singleton on every comparison.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/** 進化可能なものを優先する比較用クラス */
public class BoostSortCanEvolutionComparer : IComparer<EaMaterialItemInfo> {
	public BoostSortCanEvolutionComparer() {}

	public int Compare(EaMaterialItemInfo xPartsInfo, EaMaterialItemInfo yPartsInfo) {
		BoostPlayerItemData playerItemData = BoostPlayerItemData.GetInstance();
		if (playerItemData.CanEvolutionMaterialItem(xPartsInfo)) {
			if (playerItemData.CanEvolutionMaterialItem(yPartsInfo)) {
				// Among evolvable items the lower evolutionCount comes first; two non-evolvable
				// items always compare equal, whatever their counts.
				if (xPartsInfo.evolutionCount < yPartsInfo.evolutionCount) {
					return -1;
				}
				else if (xPartsInfo.evolutionCount > yPartsInfo.evolutionCount) {
					return 1;
				}
				else {
					return 0;
				}
			}
			return -1;
		}
		else {
			if (playerItemData.CanEvolutionMaterialItem(yPartsInfo)) {
				return 1;
			}
			return 0;
		}
	}
}
