/*
 * Orders materials by attribute ascending, and within one attribute by rarity descending; items
 * equal in both compare as 0.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/** 属性別の比較用クラス */
public class BoostSortAttributeComparer : IComparer<EaMaterialItemInfo> {
	public BoostSortAttributeComparer() {}

	public int Compare(EaMaterialItemInfo xPartsInfo, EaMaterialItemInfo yPartsInfo) {
		if (xPartsInfo.attribute < yPartsInfo.attribute) {
			return -1;
		}
		else if (xPartsInfo.attribute > yPartsInfo.attribute) {
			return 1;
		}
		else {
			// Rarity is reversed here, so higher rarity sorts first.
			if (xPartsInfo.rarity > yPartsInfo.rarity) {
				return -1;
			}
			else if (xPartsInfo.rarity < yPartsInfo.rarity) {
				return 1;
			}
			else {
				return 0;
			}
		}
	}
}
