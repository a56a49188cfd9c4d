/// <summary>
/// アイテム種別 (the item types of owned equipment: the itemType of EaMaterialItemInfo).
/// </summary>
public class EaItemInfo
{
	/// <summary>武器</summary>
	public const int ITEM_WEAPON	= 1;

	/// <summary>アビリティ</summary>
	public const int ITEM_ABILITY	= 2;
}
