/*
 * Orders materials by rarity descending, then by GetExpPercent descending; it differs from the
 * lower-rarity comparer only in the rarity direction.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/** レアリティが大きい順での比較用クラス（同レアリティは経験値の高い順） */
public class BoostSortRarityUpperComparer : IComparer<EaMaterialItemInfo> {
	public BoostSortRarityUpperComparer() {}
	
	public int Compare(EaMaterialItemInfo xPartsInfo, EaMaterialItemInfo yPartsInfo) {
		if (xPartsInfo.rarity > yPartsInfo.rarity) {
			return -1;
		}
		else if (xPartsInfo.rarity < yPartsInfo.rarity) {
			return 1;
		}
		else {
			// Example: rarity 3 at 10% precedes rarity 2 at 90%, which precedes rarity 2 at 40%.
			if (xPartsInfo.GetExpPercent() > yPartsInfo.GetExpPercent()) {
				return -1;
			}
			else if (xPartsInfo.GetExpPercent() < yPartsInfo.GetExpPercent()) {
				return 1;
			}
			else  {
				return 0;
			}
		}
	}
}
