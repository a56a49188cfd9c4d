/*
 * Orders materials by rarity ascending; within one rarity, the higher GetExpPercent value comes
 * first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/** レアリティが小さい順での比較用クラス（同レアリティは経験値の高い順） */
public class BoostSortRarityLowerComparer : IComparer<EaMaterialItemInfo> {
	public BoostSortRarityLowerComparer() {}
	
	public int Compare(EaMaterialItemInfo xPartsInfo, EaMaterialItemInfo yPartsInfo) {
		if (xPartsInfo.rarity < yPartsInfo.rarity) {
			return -1;
		}
		else if (xPartsInfo.rarity > yPartsInfo.rarity) {
			return 1;
		}
		else {
			// Only the experience tiebreak is descending: rarity 1 at 80% precedes rarity 1 at
			// 20%, and both precede rarity 2.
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
