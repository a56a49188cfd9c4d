/*
 * Holds constants and lookup tables for the avatar equip screen: icon spacing, prefab paths, word
 * keys, icon size, and Y positions for the sort window labels of each tab. GetSpriteNameList
 * forwards to a nested private table that maps each parts category to its list of text sprite
 * names, and returns null for a category the table lacks.
 */
using UnityEngine;
using System.Collections.Generic;

public class EaAvatarEquipUtility : EaAvatarBaseUtility
{
	public const float ICON_LARGE_SPAN_WIDTH = 130f;
	public const float ICON_SMALL_SPAN_WIDTH = 74f;
	public const string PREFAB_ICON_LARGE_FULL_PATH = "prefabs/avatar/equip/AvatarEquipPartsLargeIcon";
	public const string PREFAB_ICON_LARGE_TUTORIAL_FULL_PATH = "prefabs/avatar/tutorial/TutorialAvatarMakePartsLargeIcon";
	public const string PREFAB_ICON_SMALL_FULL_PATH = "prefabs/avatar/AvatarPartsSmallIcon";

	public const int PARAM_UPDATE_FRAME = 60;

	// Word
	public static string WORD_KEY_CONFIRM_SAVE = "avatar_equip_confirm_save";
	public static string WORD_KEY_CONFIRM_EXIT = "avatar_equip_confirm_exit";
	public static string WORD_KEY_WARNING_SAME_EQUIP = "avatar_equip_warning_same_equip";
	public static string WORD_KEY_ERROR_ACCESSORIES_MAX = "avatar_equip_error_accessories_max";

	public static int PARTS_ICON_WIDTH = 110;
	public static int PARTS_ICON_HEIGHT = 110;

	public static int PARTS_MAX = 100;

	/// <summary>
	/// Each list gives label Y positions from top to bottom, about 71 units apart; its length sets
	/// how many sort labels the window shows, and a tab missing here makes the window's indexer
	/// lookup throw KeyNotFoundException.
	/// </summary>
	public static Dictionary<EaAvatarBaseUtility.SortTabType, List<float>> SortLabelPosYTable = 
		new Dictionary<EaAvatarBaseUtility.SortTabType, List<float>>() {
			{ EaAvatarBaseUtility.SortTabType.Clothes, new List<float>() {254, 183, 112, 41, -30}},
			{ EaAvatarBaseUtility.SortTabType.Weapon, new List<float>() {112, 41, -30}},
			{ EaAvatarBaseUtility.SortTabType.Face, new List<float>() {40, -30}},			
	};

	public static List<string> GetSpriteNameList( AvatarInfo.PartsCategory partsCategory )
	{
		return PartsCategorySpriteInfo.GetSpriteNameList( partsCategory );
	}

	/// <summary>
	/// The lists are static and are returned as the same instances, so a caller that changes a
	/// returned list changes it for every later caller.
	/// </summary>
	private class PartsCategorySpriteInfo
	{
		//
		// アバターのパーツカテゴリに対する、スプライト名リスト
		//
		private static List<string> headList = new List<string>() {"text_clothes01"};
		private static List<string> bodyUpperList = new List<string>() {"text_clothes02", "text_clothes03"};
		private static List<string> bodyLowerList = new List<string>() {"text_clothes04", "text_clothes05"};
		private static List<string> accessoriesList = new List<string>() {"text_clothes06", "text_clothes07", "text_clothes08", "text_clothes09"};
		private static List<string> setList = new List<string>() {"text_clothes10"};
		private static List<string> weaponLeftList = new List<string>() {"text_weapon01"};
		private static List<string> weaponRightList = new List<string>() {"text_weapon02"};
		//
		// カテゴリ->スプライト名リスト
		//
		private static Dictionary<AvatarInfo.PartsCategory, List<string>> spriteNameTable = 
		new Dictionary<AvatarInfo.PartsCategory, List<string>>() {
			{ AvatarInfo.PartsCategory.Head, headList },
			{ AvatarInfo.PartsCategory.BodyUpper, bodyUpperList },
			{ AvatarInfo.PartsCategory.BodyLower, bodyLowerList },
			{ AvatarInfo.PartsCategory.Accessories, accessoriesList },
			{ AvatarInfo.PartsCategory.Set, setList },
			{ AvatarInfo.PartsCategory.WeaponMain, weaponLeftList },
			{ AvatarInfo.PartsCategory.WeaponSub, weaponRightList },
		};

		public static List<string> GetSpriteNameList( AvatarInfo.PartsCategory partsCategory )
		{
			// ContainsKey guards the indexer, so a category outside the seven mapped here gives
			// null instead of throwing; callers must check for null.
			if( spriteNameTable.ContainsKey(partsCategory) )
			{
				return spriteNameTable[partsCategory];
			}
			return null;
		}
	}

}
