/*
 * Sorts materials with more important equipment flags first by turning the bit flags in
 * equipmentStatus into a weighted score and comparing scores in descending order.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/** 装備中のものが大きい順の比較用クラス */
public class BoostSortEquipmentComparer : IComparer<EaMaterialItemInfo> {
	public BoostSortEquipmentComparer() {}

	public int Compare(EaMaterialItemInfo xPartsInfo, EaMaterialItemInfo yPartsInfo) {

		int weaponMask = 1;
		int partyMask = 2;
		int deckMask = 4;

		int xSortValue = 0;
		// Weights 100, 10 and 1 make the weapon bit outrank party and party outrank deck: status 6
		// (party and deck) scores 11, status 1 (weapon) scores 100, so the weapon item comes
		// first.
		xSortValue += ((xPartsInfo.equipmentStatus & weaponMask) > 0) ? 100 : 0;
		xSortValue += ((xPartsInfo.equipmentStatus & partyMask) > 0) ? 10 : 0;
		xSortValue += ((xPartsInfo.equipmentStatus & deckMask) > 0) ? 1 : 0;
		
		int ySortValue = 0;
		ySortValue += ((yPartsInfo.equipmentStatus & weaponMask) > 0) ? 100 : 0;
		ySortValue += ((yPartsInfo.equipmentStatus & partyMask) > 0) ? 10 : 0;
		ySortValue += ((yPartsInfo.equipmentStatus & deckMask) > 0) ? 1 : 0;
		
		if (xSortValue > ySortValue) {
			return -1;
		}
		else if (xSortValue < ySortValue) {
			return 1;
		}
		else {
			return 0;
		}
	}
}
