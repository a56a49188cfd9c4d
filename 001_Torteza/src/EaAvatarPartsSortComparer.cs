/*
 * Comparers for sorting avatar parts by one key each, for use with List.Sort or similar. Attack,
 * defence, creation time, theme number and weapon type put larger values first, and sale type puts
 * smaller values first. Every comparer returns 0 on a tie, so parts with equal keys have no
 * defined order under an unstable sort.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// 対象部位ソートクラス.
/// 対象部位の攻撃力を比較する
/// </summary>
public class AvatarPartsSortAtkComparer : System.Collections.Generic.IComparer<AvatarInfo.PartsInfo>
{
	/// <summary>
	/// 比較.
	/// </summary>
	public int Compare(AvatarInfo.PartsInfo xPartsInfo, AvatarInfo.PartsInfo yPartsInfo)
	{
		// 攻撃力ソート
		if (xPartsInfo.Atk > yPartsInfo.Atk) {
			// Returning −1 puts x first: Atk 50 against 30 gives −1, so 50 comes before 30.
			return -1;
		}
		else if (xPartsInfo.Atk < yPartsInfo.Atk) {
			return 1;
		}
		
		return 0;
	}
}

/// <summary>
/// 対象部位ソートクラス.
/// 対象部位の販売状態を比較する
/// </summary>
public class AvatarPartsSortAvailableForSaleComparer : System.Collections.Generic.IComparer<AvatarInfo.PartsInfo> {
	/// <summary>
	/// 比較.
	/// </summary>
	public int Compare(AvatarInfo.PartsInfo xPartsInfo, AvatarInfo.PartsInfo yPartsInfo) {
		//販売状態ソート
		if (xPartsInfo.SaleType < yPartsInfo.SaleType) {
			// Ascending, unlike the others: SaleType 1 sorts before 2.
			return -1;
		}
		else if (xPartsInfo.SaleType > yPartsInfo.SaleType) {
			return 1;
		}
		
		return 0;
	}
}

/// <summary>
/// 対象部位ソートクラス.
/// 対象部位の武器種別を比較する
/// </summary>
public class AvatarPartsSortCategoryComparer : System.Collections.Generic.IComparer<AvatarInfo.PartsInfo>
{
	/// <summary>
	/// 比較.
	/// </summary>
	public int Compare(AvatarInfo.PartsInfo xPartsInfo, AvatarInfo.PartsInfo yPartsInfo)
	{
		// カテゴリーソート
		if (xPartsInfo.IsWeaponCategory() && yPartsInfo.IsWeaponCategory())
		{
			Torteza.ea.WeaponObject.Types xType = xPartsInfo.GetWeaponType();
			Torteza.ea.WeaponObject.Types yType = yPartsInfo.GetWeaponType();
			
			if (xType > yType)
			{
				// Higher weapon type comes first, compared as enum values.
				return -1;
			}
			else if (xType < yType)
			{
				return 1;
			}
			
			return 0;
		}
		
		// Any pair in which either part is not a weapon compares as equal.
		return 0;
	}
}

/// <summary>
/// 対象部位ソートクラス.
/// 対象部位の防御力を比較する
/// </summary>
public class AvatarPartsSortDefComparer : System.Collections.Generic.IComparer<AvatarInfo.PartsInfo>
{
	/// <summary>
	/// 比較.
	/// </summary>
	public int Compare(AvatarInfo.PartsInfo xPartsInfo, AvatarInfo.PartsInfo yPartsInfo)
	{
		// 防御力ソート
		if (xPartsInfo.Def > yPartsInfo.Def)
		{
			// Higher defence comes first, as with attack.
			return -1;
		}
		else if (xPartsInfo.Def < yPartsInfo.Def)
		{
			return 1;
		}
		
		return 0;
	}
}

/// <summary>
/// 対象部位ソートクラス.
/// 対象部位の登録日時を比較する
/// </summary>
public class AvatarPartsSortNewComparer : System.Collections.Generic.IComparer<AvatarInfo.PartsInfo>
{
	/// <summary>
	/// 比較.
	/// </summary>
	public int Compare(AvatarInfo.PartsInfo xPartsInfo, AvatarInfo.PartsInfo yPartsInfo)
	{
		// NEWソート
		if (xPartsInfo.CreatedAtDateTime > yPartsInfo.CreatedAtDateTime)
		{
			// The newest CreatedAtDateTime comes first.
			return -1;
		}
		else if (xPartsInfo.CreatedAtDateTime < yPartsInfo.CreatedAtDateTime)
		{
			return 1;
		}
		
		return 0;
	}
}

/// <summary>
/// 対象部位ソートクラス.
/// 対象部位のテーマ番号を比較する
/// </summary>
public class AvatarPartsSortThemeComparer : System.Collections.Generic.IComparer<AvatarInfo.PartsInfo>
{
	/// <summary>
	/// 比較.
	/// </summary>
	public int Compare(AvatarInfo.PartsInfo xPartsInfo, AvatarInfo.PartsInfo yPartsInfo)
	{
		// 登場ゲームソート
		if (xPartsInfo.ThemeNumber > yPartsInfo.ThemeNumber)
		{
			// A higher theme number comes first.
			return -1;
		}
		else if (xPartsInfo.ThemeNumber < yPartsInfo.ThemeNumber)
		{
			return 1;
		}
		
		return 0;
	}
}
