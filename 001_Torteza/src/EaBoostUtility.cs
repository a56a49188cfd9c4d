/*
 * Constants and lookup tables shared by the boost and evolution screens. They cover slot limits of
 * ten materials and four special items, which match the slots BoostSelectedMaterialItemUI.Start
 * looks up, along with the filter and sort choices and the sort orders for each list type.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/** 合成、進化共通でのユーティリティ */
public class EaBoostUtility {
	/// <summary>
	/// スキルレベル最大
	/// </summary>
	public const int SKILL_LEVEL_MAX = 20;
	
	public enum Filter {
		Weapon,		// 武器
		Ability,	// アビリティ
	};
	/** ソートリスト用 */
	public static List<Filter> FilterList = new List<Filter>() {
		Filter.Weapon,
		Filter.Ability,
	};

	public enum Sort {
		New,				// 新着順
		Equipment,			// 装備済み優先
		RarityUpper,		// レア度高い
		RarityLower,		// レア度低い
		Attribute,			// 属性別
		CanEvolution,		// 進化優先
	};

	public enum SortListType {
		Default,				// デフォルト
		EvolutionMaterial	,	//	進化用
	};

	/** ソート順 */
	public static List<Sort> DefaultSortList = new List<Sort>() {
		Sort.New,
		Sort.Equipment,
		Sort.RarityUpper,
		Sort.RarityLower,
		Sort.Attribute,
	};

	/// <summary>
	/// Differs from DefaultSortList only in its first entry, CanEvolution instead of New.
	/// </summary>
	public static List<Sort> EvolutionSortList = new List<Sort>() {
		Sort.CanEvolution,
		Sort.Equipment,
		Sort.RarityUpper,
		Sort.RarityLower,
		Sort.Attribute,
	};

	/// <summary>
	/// The dictionary holds the same list instances declared above. They must stay earlier in the
	/// text so static initialization has them ready instead of null.
	/// </summary>
	public static Dictionary<SortListType, List<Sort>> SortListDictionary = new Dictionary<SortListType, List<Sort>> {
		{SortListType.Default, DefaultSortList},
		{SortListType.EvolutionMaterial, EvolutionSortList},
	};

	/** 素材のマックスサイズ */
	public const int MATERIAL_ITEM_MAX = 10;
	/** 特殊素材のマックスサイズ */
	public const int SPECIAL_ITEM_MAX = 4;

	/** アーティファクトタイプ　→　フィルタ */
	private static Dictionary<int , Filter> FilterItemTypeTable = new Dictionary<int, Filter> {
		{EaItemInfo.ITEM_WEAPON, Filter.Weapon},
		{EaItemInfo.ITEM_ABILITY, Filter.Ability},
	};

	/** アーティファクトタイプから　フィルタを取得 */
	public static Filter GetFilterByItemType(int itemType) {
		// Item types missing from the table fall back to Filter.Weapon.
		if (EaBoostUtility.FilterItemTypeTable.ContainsKey(itemType)) {
			return EaBoostUtility.FilterItemTypeTable[itemType];
		}
		return Filter.Weapon;
	}
}
