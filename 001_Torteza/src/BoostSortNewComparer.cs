/*
 * Orders materials newest first by createdAtDateTime; equal timestamps compare as 0.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/** 新着順の比較用クラス */
public class BoostSortNewComparer : IComparer<EaMaterialItemInfo> {
	public BoostSortNewComparer() {}
	
	public int Compare(EaMaterialItemInfo xPartsInfo, EaMaterialItemInfo yPartsInfo) {
		// The later time returns -1, reversing ascending order.
		if (xPartsInfo.createdAtDateTime > yPartsInfo.createdAtDateTime) {
			return -1;
		}
		else if (xPartsInfo.createdAtDateTime < yPartsInfo.createdAtDateTime) {
			return 1;
		}
		else {
			return 0;
		}
	}
}
