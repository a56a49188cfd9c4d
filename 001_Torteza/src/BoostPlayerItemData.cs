using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 強化画面のプレイヤーアイテム情報.
/// The player's owned weapons and abilities (per item type, as the init and have-items replies give them), the
/// special items, the gold, and what the boost screens choose: the base item, up to 10 materials and the special
/// items for build-up or evolution, and the items to sell.
/// </summary>
public class BoostPlayerItemData
{
	/// <summary>
	/// The sale list shares the material limit: the confirm window and the select numbers have that many places.
	/// </summary>
	private const int SALE_ITEM_MAX = EaBoostUtility.MATERIAL_ITEM_MAX;

	//-------------------------------------------------------------

	/// <summary>所持ゴールド</summary>
	public ulong gold = 0;

	/// <summary>選択中のベースアイテム (null while none is chosen)</summary>
	public EaMaterialItemInfo baseItemInfo { get; private set; }

	/// <summary>選択中の素材アイテム (in the order they were chosen)</summary>
	public List<EaMaterialItemInfo> selectedMaterialItems { get; private set; }

	// 所持アイテム (item type → items)
	private Dictionary<int, List<EaMaterialItemInfo>> haveItems = new Dictionary<int, List<EaMaterialItemInfo>>();

	// 所持アイテムを取得済みのアイテム種別 (bit 1 << itemType)
	private int haveItemTypeFlags = 0;

	// 所持特殊アイテム (count = owned)
	private List<EaSpecialItemInfo> haveSpecialItems = new List<EaSpecialItemInfo>();

	// 選択用の特殊アイテム (count = chosen, tempCountMax = owned), for the special item type in selectedSpecialItemType
	private List<EaSpecialItemInfo> selectedSpecialItems = new List<EaSpecialItemInfo>();
	private int selectedSpecialItemType = -1;

	// 売却アイテム
	private List<EaMaterialItemInfo> selectedSaleItems = new List<EaMaterialItemInfo>();

	// ベースアイテム選択前の状態
	private EaMaterialItemInfo backupBaseItemInfo = null;

	// 閲覧モード
	private BoostMainUI.ViewMode viewMode = BoostMainUI.ViewMode.BuildUp;

	//-------------------------------------------------------------
	private static BoostPlayerItemData instance = null;

	/// <summary>
	/// 全体で使い回すインスタンスを取得する
	/// </summary>
	public static BoostPlayerItemData GetInstance()
	{
		if (instance == null)
		{
			instance = new BoostPlayerItemData();
		}
		return instance;
	}

	public BoostPlayerItemData()
	{
		selectedMaterialItems = new List<EaMaterialItemInfo>();
	}

	//-------------------------------------------------------------
	/// <summary>
	/// Drops every item, choice and flag; the view mode goes back to build-up.
	/// </summary>
	public void Clear()
	{
		gold = 0;
		haveItems.Clear();
		haveItemTypeFlags = 0;
		haveSpecialItems.Clear();
		selectedSpecialItems.Clear();
		selectedSpecialItemType = -1;
		baseItemInfo = null;
		backupBaseItemInfo = null;
		selectedMaterialItems.Clear();
		selectedSaleItems.Clear();
		viewMode = BoostMainUI.ViewMode.BuildUp;
	}

	/// <summary>
	/// 初期情報のパース: gold, haveItems {indexN: item} and specialItems {indexN: special item}. The view mode is kept.
	/// </summary>
	public void Parse(JSONObject jObj)
	{
		haveItems.Clear();
		haveItemTypeFlags = 0;
		haveSpecialItems.Clear();
		selectedSpecialItems.Clear();
		selectedSpecialItemType = -1;

		if (jObj == null)
		{
			return;
		}

		JSONObjectWrapper json = new JSONObjectWrapper(jObj);
		gold = json.GetUlong("gold", 0);

		ParseHaveEquipmentItems(jObj);

		JSONObject specialItems = jObj.GetField("specialItems");
		if (specialItems != null && specialItems.list != null)
		{
			foreach (JSONObject itemJson in specialItems.list)
			{
				EaSpecialItemInfo info = new EaSpecialItemInfo();
				info.Parse(itemJson);
				haveSpecialItems.Add(info);
			}
		}
	}

	/// <summary>
	/// 所持アイテムのパース: the items of haveItems {indexN: item} join the owned items of their own type.
	/// </summary>
	public void ParseHaveEquipmentItems(JSONObject jObj)
	{
		if (jObj == null)
		{
			return;
		}

		JSONObject items = jObj.GetField("haveItems");
		if (items == null || items.list == null)
		{
			return;
		}

		foreach (JSONObject itemJson in items.list)
		{
			EaMaterialItemInfo info = new EaMaterialItemInfo();
			info.Parse(itemJson);
			GetHaveItemList(info.itemType).Add(info);
		}
	}

	public bool HasItemTypeFlag(int itemType)
	{
		return (haveItemTypeFlags & (1 << itemType)) != 0;
	}

	/// <summary>
	/// Marks the owned items of a type as fetched, so the base window filters them without another request.
	/// </summary>
	public void SetHaveItemTypeFlag(int itemType)
	{
		haveItemTypeFlags |= (1 << itemType);
	}

	public BoostMainUI.ViewMode GetViewMode()
	{
		return viewMode;
	}

	public void SetViewMode(BoostMainUI.ViewMode _viewMode)
	{
		viewMode = _viewMode;
	}

	//-------------------------------------------------------------
	// 所持アイテム

	private List<EaMaterialItemInfo> GetHaveItemList(int itemType)
	{
		List<EaMaterialItemInfo> list;
		if (!haveItems.TryGetValue(itemType, out list))
		{
			list = new List<EaMaterialItemInfo>();
			haveItems.Add(itemType, list);
		}
		return list;
	}

	/// <summary>
	/// The owned item of that type and unique id, or null.
	/// </summary>
	public EaMaterialItemInfo GetHaveItemInfo(int itemType, string uniqueId)
	{
		foreach (EaMaterialItemInfo info in GetHaveItemList(itemType))
		{
			if (info.uniqueId == uniqueId)
			{
				return info;
			}
		}
		return null;
	}

	/// <summary>
	/// A new sorted list of the owned items of the filter's type. Without isInBaseItem (the material list) the base
	/// item is left out, as it cannot be used up on itself.
	/// </summary>
	public List<EaMaterialItemInfo> GetHaveEquipmentByFilterAndSort(EaBoostUtility.Filter filter, EaBoostUtility.Sort sort, bool isInBaseItem)
	{
		int itemType = (filter == EaBoostUtility.Filter.Ability) ? EaItemInfo.ITEM_ABILITY : EaItemInfo.ITEM_WEAPON;

		List<EaMaterialItemInfo> result = new List<EaMaterialItemInfo>();
		foreach (EaMaterialItemInfo info in GetHaveItemList(itemType))
		{
			if (!isInBaseItem && info == baseItemInfo)
			{
				continue;
			}
			result.Add(info);
		}

		result.Sort(GetComparer(sort));
		return result;
	}

	private static IComparer<EaMaterialItemInfo> GetComparer(EaBoostUtility.Sort sort)
	{
		switch (sort)
		{
			case EaBoostUtility.Sort.Equipment:		return new BoostSortEquipmentComparer();
			case EaBoostUtility.Sort.RarityUpper:	return new BoostSortRarityUpperComparer();
			case EaBoostUtility.Sort.RarityLower:	return new BoostSortRarityLowerComparer();
			case EaBoostUtility.Sort.Attribute:		return new BoostSortAttributeComparer();
			case EaBoostUtility.Sort.CanEvolution:	return new BoostSortCanEvolutionComparer();
			default:								return new BoostSortNewComparer();
		}
	}

	//-------------------------------------------------------------
	// ベースアイテム

	public void SetSelectedBaseItem(EaMaterialItemInfo info)
	{
		baseItemInfo = info;
	}

	public void ClearSelectedBaseItem()
	{
		baseItemInfo = null;
	}

	public bool IsSelectedBaseItem(EaMaterialItemInfo info)
	{
		return info != null && info == baseItemInfo;
	}

	/// <summary>
	/// Keeps the current base item, so that IsChangedBaseItem tells whether another one was chosen since.
	/// </summary>
	public void BackupBaseItem()
	{
		backupBaseItemInfo = baseItemInfo;
	}

	public bool IsChangedBaseItem()
	{
		return backupBaseItemInfo != baseItemInfo;
	}

	/// <summary>
	/// The result item of a build-up or evolution takes the base item's place, in the owned items too.
	/// </summary>
	public void ReplaceSelectedBaseItem(JSONObject json)
	{
		EaMaterialItemInfo result = new EaMaterialItemInfo();
		result.Parse(json);

		List<EaMaterialItemInfo> list = GetHaveItemList(result.itemType);
		int index = (baseItemInfo != null) ? list.IndexOf(baseItemInfo) : -1;
		if (index >= 0)
		{
			list[index] = result;
		}
		else
		{
			list.Add(result);
		}

		baseItemInfo = result;
	}

	//-------------------------------------------------------------
	// 素材アイテム

	public bool IsSelectedMaterialItem(EaMaterialItemInfo info)
	{
		return selectedMaterialItems.Contains(info);
	}

	public int GetSelectedMaterialItemIndex(EaMaterialItemInfo info)
	{
		return selectedMaterialItems.IndexOf(info);
	}

	/// <summary>
	/// At most 10 materials; in evolution no more once the base would reach its last evolution.
	/// </summary>
	public bool CanAddSelectedMaterialItem()
	{
		if (selectedMaterialItems.Count >= EaBoostUtility.MATERIAL_ITEM_MAX)
		{
			return false;
		}

		if (viewMode == BoostMainUI.ViewMode.Evolution && IsLimitUpperBaseItemResult())
		{
			return false;
		}

		return true;
	}

	public void AddSelectedMaterialItem(EaMaterialItemInfo info)
	{
		if (info != null && !selectedMaterialItems.Contains(info))
		{
			selectedMaterialItems.Add(info);
		}
	}

	public void RemoveSelectedMaterialItem(EaMaterialItemInfo info)
	{
		selectedMaterialItems.Remove(info);
	}

	/// <summary>
	/// Drops the chosen materials and the chosen counts of the special items.
	/// </summary>
	public void ClearSelectedMaterialItems()
	{
		selectedMaterialItems.Clear();

		foreach (EaSpecialItemInfo special in selectedSpecialItems)
		{
			special.count = 0;
		}
	}

	/// <summary>
	/// True when at least one material (not counting special items) is chosen.
	/// </summary>
	public bool HasSelectedMaterialItems()
	{
		return selectedMaterialItems.Count > 0;
	}

	/// <summary>
	/// True when anything is chosen to feed the base: a material or a special item.
	/// </summary>
	public bool HasSelectedMaterialItemAnyOne()
	{
		if (selectedMaterialItems.Count > 0)
		{
			return true;
		}

		foreach (EaSpecialItemInfo special in GetSelectedSpecialItems())
		{
			if (special.count > 0)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// An evolution material is another unequipped copy of the base item (same type and item id).
	/// </summary>
	public bool CanEvolutionMaterialItem(EaMaterialItemInfo info)
	{
		if (baseItemInfo == null || info == null || info == baseItemInfo)
		{
			return false;
		}

		if (info.equipmentStatus != EaMaterialItemInfo.EQUIPMENT_STATUS_NONE)
		{
			return false;
		}

		return info.itemType == baseItemInfo.itemType && info.itemId == baseItemInfo.itemId;
	}

	/// <summary>
	/// After a build-up or evolution: the chosen materials leave the owned items, the chosen special items are
	/// taken from the owned counts, and nothing stays chosen.
	/// </summary>
	public void RemoveHaveSelectedMaterialItems()
	{
		foreach (EaMaterialItemInfo info in selectedMaterialItems)
		{
			GetHaveItemList(info.itemType).Remove(info);
		}
		selectedMaterialItems.Clear();

		foreach (EaSpecialItemInfo special in selectedSpecialItems)
		{
			if (special.count <= 0)
			{
				continue;
			}

			EaSpecialItemInfo owned = haveSpecialItems.Find(s => s.itemType == special.itemType && s.itemId == special.itemId);
			if (owned != null)
			{
				owned.count -= special.count;
				if (owned.count <= 0)
				{
					haveSpecialItems.Remove(owned);
				}
			}
		}

		// 選択用リストは次回取得時に作り直す
		selectedSpecialItems.Clear();
		selectedSpecialItemType = -1;
	}

	//-------------------------------------------------------------
	// 特殊アイテム

	/// <summary>
	/// The special item type that fits the base item and the view mode (0 without a base item).
	/// </summary>
	private int GetSpecialItemType()
	{
		if (baseItemInfo == null)
		{
			return 0;
		}

		bool isWeapon = (baseItemInfo.itemType == EaItemInfo.ITEM_WEAPON);
		if (viewMode == BoostMainUI.ViewMode.Evolution)
		{
			return isWeapon ? EaUtility.ITEM_TYPE_WEAPON_EVOLUTION : EaUtility.ITEM_TYPE_ABILITY_EVOLUTION;
		}
		return isWeapon ? EaUtility.ITEM_TYPE_WEAPON_BOOSTER : EaUtility.ITEM_TYPE_ABILITY_BOOSTER;
	}

	/// <summary>
	/// The owned special items that fit the base item and the view mode (at most 4 kinds, the places on the
	/// screen): count is the number chosen, tempCountMax the number owned. The list is made again, with nothing
	/// chosen, when the fitting type changes.
	/// </summary>
	public List<EaSpecialItemInfo> GetSelectedSpecialItems()
	{
		int itemType = GetSpecialItemType();
		if (itemType != selectedSpecialItemType)
		{
			selectedSpecialItems.Clear();
			foreach (EaSpecialItemInfo owned in haveSpecialItems)
			{
				if (owned.itemType != itemType || owned.count <= 0)
				{
					continue;
				}
				if (selectedSpecialItems.Count >= EaBoostUtility.SPECIAL_ITEM_MAX)
				{
					break;
				}

				EaSpecialItemInfo choice = owned.Clone();
				choice.count = 0;
				choice.tempCountMax = owned.count;
				selectedSpecialItems.Add(choice);
			}
			selectedSpecialItemType = itemType;
		}
		return selectedSpecialItems;
	}

	/// <summary>
	/// Wizard stones raise the skill level one each, up to SKILL_LEVEL_MAX.
	/// </summary>
	public bool IsLimitUpperWizardStone()
	{
		if (baseItemInfo == null)
		{
			return true;
		}
		return GetResultSkillLevel() >= EaBoostUtility.SKILL_LEVEL_MAX;
	}

	/// <summary>
	/// Build-up: the chosen experience already fills the base item. Evolution: the chosen materials already take it
	/// to its last evolution.
	/// </summary>
	public bool IsLimitUpperBaseItemResult()
	{
		if (baseItemInfo == null)
		{
			return true;
		}

		if (viewMode == BoostMainUI.ViewMode.Evolution)
		{
			return GetSelectedTotalMaterialItems() >= EaMaterialItemInfo.EVOLUTION_MAX;
		}

		return baseItemInfo.expCurrent + GetBoostExp() >= baseItemInfo.expMax;
	}

	//-------------------------------------------------------------
	// 結果の予測

	/// <summary>
	/// The experience the choice gives in build-up: the materials' boostExp and the special items' exp; none in
	/// evolution.
	/// </summary>
	public ulong GetBoostExp()
	{
		if (baseItemInfo == null || viewMode != BoostMainUI.ViewMode.BuildUp)
		{
			return 0;
		}

		ulong exp = 0;
		foreach (EaMaterialItemInfo info in selectedMaterialItems)
		{
			exp += info.boostExp;
		}
		foreach (EaSpecialItemInfo special in GetSelectedSpecialItems())
		{
			if (special.count > 0 && special.exp > 0)
			{
				exp += (ulong)special.exp * (ulong)special.count;
			}
		}
		return exp;
	}

	// 結果の経験値 (up to expMax)
	private ulong GetResultExp()
	{
		ulong exp = baseItemInfo.expCurrent + GetBoostExp();
		return (exp > baseItemInfo.expMax) ? baseItemInfo.expMax : exp;
	}

	/// <summary>
	/// A value grows from min at no experience to max at expMax: the growth from the current experience to the
	/// result's.
	/// </summary>
	private long GetGrowth(long min, long max)
	{
		if (baseItemInfo.expMax == 0)
		{
			return 0;
		}

		long range = max - min;
		long expMax = (long)baseItemInfo.expMax;
		return (range * (long)GetResultExp() / expMax) - (range * (long)baseItemInfo.expCurrent / expMax);
	}

	public long GetResultAtk()
	{
		if (baseItemInfo == null)
		{
			return 0;
		}
		return baseItemInfo.atkCurrent + GetGrowth(baseItemInfo.atkMin, baseItemInfo.atkMax);
	}

	public long GetResultDef()
	{
		if (baseItemInfo == null)
		{
			return 0;
		}
		return baseItemInfo.defCurrent + GetGrowth(baseItemInfo.defMin, baseItemInfo.defMax);
	}

	/// <summary>
	/// The skill level after build-up: one more for each chosen wizard stone, up to SKILL_LEVEL_MAX.
	/// </summary>
	public int GetResultSkillLevel()
	{
		if (baseItemInfo == null)
		{
			return 0;
		}

		int level = baseItemInfo.skillLevel;
		if (viewMode == BoostMainUI.ViewMode.BuildUp)
		{
			foreach (EaSpecialItemInfo special in GetSelectedSpecialItems())
			{
				if (special.count > 0 && special.IsWizardStone())
				{
					level += special.count;
				}
			}
		}
		return Mathf.Min(level, EaBoostUtility.SKILL_LEVEL_MAX);
	}

	/// <summary>
	/// The base item's evolutions after this evolution: the ones it has, one for each chosen material and each
	/// chosen evolution item, up to EVOLUTION_MAX.
	/// </summary>
	public int GetSelectedTotalMaterialItems()
	{
		int total = selectedMaterialItems.Count;
		if (baseItemInfo != null)
		{
			total += baseItemInfo.evolutionCount;
		}

		if (viewMode == BoostMainUI.ViewMode.Evolution)
		{
			foreach (EaSpecialItemInfo special in GetSelectedSpecialItems())
			{
				total += special.count;
			}
		}
		return Mathf.Min(total, EaMaterialItemInfo.EVOLUTION_MAX);
	}

	// 選択した特殊アイテムのゴールド
	private ulong GetSelectedSpecialItemsGold()
	{
		ulong price = 0;
		foreach (EaSpecialItemInfo special in GetSelectedSpecialItems())
		{
			if (special.count > 0)
			{
				price += special.gold * (ulong)special.count;
			}
		}
		return price;
	}

	/// <summary>
	/// Gold left after build-up (negative when it is not enough): each material costs its boostPrice, each special
	/// item its gold.
	/// </summary>
	public long GetResultBoostGold()
	{
		ulong price = GetSelectedSpecialItemsGold();
		foreach (EaMaterialItemInfo info in selectedMaterialItems)
		{
			price += info.boostPrice;
		}
		return (long)gold - (long)price;
	}

	/// <summary>
	/// Gold left after evolution (negative when it is not enough): the base item's evolutionPrice and each special
	/// item's gold.
	/// </summary>
	public long GetResultEvolutionGold()
	{
		ulong price = GetSelectedSpecialItemsGold();
		if (baseItemInfo != null)
		{
			price += baseItemInfo.evolutionPrice;
		}
		return (long)gold - (long)price;
	}

	/// <summary>
	/// Build-up needs a base item, at least one material and enough gold.
	/// </summary>
	public bool CanExecuteBuildUp()
	{
		return baseItemInfo != null && HasSelectedMaterialItems() && GetResultBoostGold() >= 0;
	}

	/// <summary>
	/// Evolution needs a base item below its last evolution, at least one material and enough gold.
	/// </summary>
	public bool CanExecuteEvolution()
	{
		return baseItemInfo != null && !baseItemInfo.IsLimitUpperEvolution() && HasSelectedMaterialItems() && GetResultEvolutionGold() >= 0;
	}

	/// <summary>
	/// itemInfo of the build-up and evolution requests:
	/// {"itemInfo":{"baseItem":{uniqueId, itemType}, "materialItems":{indexN:{uniqueId}}, "specialItems":{indexN:{itemId, count}}}}.
	/// </summary>
	public string GetSelectedBoostInfoJsonString()
	{
		JSONObject jObj = new JSONObject();

		if (baseItemInfo != null)
		{
			JSONObject baseJson = new JSONObject();
			baseJson.AddField("uniqueId", baseItemInfo.uniqueId);
			baseJson.AddField("itemType", baseItemInfo.itemType);
			jObj.AddField("baseItem", baseJson);
		}

		JSONObject materialsJson = new JSONObject();
		for (int i = 0; i < selectedMaterialItems.Count; i++)
		{
			JSONObject itemJson = new JSONObject();
			itemJson.AddField("uniqueId", selectedMaterialItems[i].uniqueId);
			materialsJson.AddField("index" + i, itemJson);
		}
		jObj.AddField("materialItems", materialsJson);

		JSONObject specialsJson = new JSONObject();
		int specialIndex = 0;
		foreach (EaSpecialItemInfo special in GetSelectedSpecialItems())
		{
			if (special.count <= 0)
			{
				continue;
			}
			JSONObject itemJson = new JSONObject();
			itemJson.AddField("itemId", special.itemId);
			itemJson.AddField("count", special.count);
			specialsJson.AddField("index" + specialIndex, itemJson);
			specialIndex++;
		}
		jObj.AddField("specialItems", specialsJson);

		JSONObjectWrapper wrapper = new JSONObjectWrapper(jObj);
		return wrapper.ToJsonString("itemInfo");
	}

	//-------------------------------------------------------------
	// 売却アイテム

	public bool HasSelectedSaleItem(EaMaterialItemInfo info)
	{
		return selectedSaleItems.Contains(info);
	}

	public int GetSelectedSaleItemIndex(EaMaterialItemInfo info)
	{
		return selectedSaleItems.IndexOf(info);
	}

	public bool CanAddSelectedSaleItem()
	{
		return selectedSaleItems.Count < SALE_ITEM_MAX;
	}

	public void AddSelectedSaleItem(EaMaterialItemInfo info)
	{
		if (info != null && !selectedSaleItems.Contains(info))
		{
			selectedSaleItems.Add(info);
		}
	}

	public void RemoveSelectedSaleItem(EaMaterialItemInfo info)
	{
		selectedSaleItems.Remove(info);
	}

	public void ClearSelectedSaleItems()
	{
		selectedSaleItems.Clear();
	}

	public List<EaMaterialItemInfo> GetSelectedSaleItemList()
	{
		return selectedSaleItems;
	}

	/// <summary>
	/// 売却価格: the sum of the chosen items' salePrice.
	/// </summary>
	public ulong GetSelectedSaleResultPrice()
	{
		ulong price = 0;
		foreach (EaMaterialItemInfo info in selectedSaleItems)
		{
			price += info.salePrice;
		}
		return price;
	}

	/// <summary>
	/// After a sale: the sold items leave the owned items, and stop being the base item or a material. The sale
	/// choice itself stays until ClearSelectedSaleItems.
	/// </summary>
	public void RemoveHaveSelectedSaleItems()
	{
		foreach (EaMaterialItemInfo info in selectedSaleItems)
		{
			GetHaveItemList(info.itemType).Remove(info);
			selectedMaterialItems.Remove(info);
			if (info == baseItemInfo)
			{
				baseItemInfo = null;
			}
		}
	}

	/// <summary>
	/// saleItems of the sale request: {"saleItems":{indexN:{uniqueId}}}.
	/// </summary>
	public string GetSelectedSaleInfoJsonString()
	{
		JSONObject jObj = new JSONObject();
		for (int i = 0; i < selectedSaleItems.Count; i++)
		{
			JSONObject itemJson = new JSONObject();
			itemJson.AddField("uniqueId", selectedSaleItems[i].uniqueId);
			jObj.AddField("index" + i, itemJson);
		}

		JSONObjectWrapper wrapper = new JSONObjectWrapper(jObj);
		return wrapper.ToJsonString("saleItems");
	}
}
