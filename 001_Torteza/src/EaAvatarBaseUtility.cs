/*
 * Static lookup tables for the avatar equipment screens, all filled once by the static
 * constructor: the sort options each sort tab offers, the language key and comparer for each sort
 * option, and the sub-tabs of each main tab. Callers pass a SortTabType to GetSortTabNameList to
 * label sort buttons, map a pressed button index back through GetSortCategory, then fetch that
 * category's comparer. GetTabInfo plays the same index role for the equip tabs. Localized sort
 * names are fetched on first use and then cached.
 */
using UnityEngine;
using System.Collections.Generic;

public class EaAvatarBaseUtility {
	public enum IconType {
		Model = 0,
		Color,
	}


	/// <summary>
	/// Describes one sub-tab. Fields left unset keep their defaults: positionList is null, iconType
	/// is Model and enabledRemove is false, unless the table in the static constructor sets them.
	/// </summary>
	public class TabInfo {
		/// <summary>
		/// パーツ部位.
		/// </summary>
		public AvatarInfo.PartsCategory category;
		/// <summary>
		/// 取り付け場所.
		/// </summary>
		public List< AvatarInfo.AttachPosition > positionList;
		/// <summary>
		/// icon タイプ.
		/// </summary>
		public IconType iconType;
		/// <summary>
		/// 削除ボタン表示可否.
		/// </summary>
		public bool enabledRemove;
	}


	// メインタブのカテゴリ.
	public enum MainTabCategory {
		Clothes = 0,
		Weapon,
		Face,
		TutorialHair,
		TutorialFace,
	}
	
	/// <summary>
	/// First tab index of each kind in the Face tab list: face up/down from Type, hair type/color
	/// from Hair.
	/// </summary>
	public static class FaceTab {
		public const int Type = 0;
		public const int Hair = 2;
	}
	
	// ソート系の定義テーブル.
	public enum SortTabType {
		/// <summary>
		/// Default is assigned Face, so both names share the value 2 and resolve to the same entry
		/// in sortTabTable. Max has no entry, so looking it up throws KeyNotFoundException.
		/// </summary>
		Default = Face,
		Face = 2,
		Weapon = 3,
		Clothes = 5,
		ClothesBox = 6,
		Max = 7,
	}
	// ソートカテゴリ.
	public enum SortCategoryType {
		None = -1,
		New = 0,
		Equip,
		Category,
		Atk,
		Def,
		Theme,
		AvailableForSale,
	}
	
	public static int SET_GROUP_MAX = 3; // ※0スタートなので、要素は3つ存在することに鳴っています.
	/// <summary>
	/// First set group; groups run from here up to SET_GROUP_MAX.
	/// </summary>
	public static int SET_GROUP1 = 1;

	/// <summary>
	/// The order of each list is the on-screen order of the sort buttons, and GetSortCategory
	/// relies on it to turn a button index into a category.
	/// </summary>
	private static Dictionary< SortTabType, List< SortCategoryType > > sortTabTable;
	private static Dictionary< SortCategoryType, string > sortTypeNameTable;
	private static Dictionary< SortCategoryType, string > sortTypeKeyTable;
	/// <summary>
	/// None and Equip map to null, so callers get no comparer for them and must handle that case.
	/// </summary>
	private static Dictionary< SortCategoryType, IComparer< AvatarInfo.PartsInfo > > sortComparerTable;

	private static Dictionary< MainTabCategory, List< TabInfo > > tabInfoGroup;

	static EaAvatarBaseUtility() {
		// ソートカテゴリ一覧構築.
		sortTabTable = new Dictionary<SortTabType, List<SortCategoryType>>();
		sortTabTable.Add( SortTabType.Clothes, new List< SortCategoryType >(){
			SortCategoryType.New,
			SortCategoryType.Equip,
			SortCategoryType.Theme,
			SortCategoryType.Atk,
			SortCategoryType.Def,
		});
		sortTabTable.Add( SortTabType.ClothesBox, new List< SortCategoryType >(){
			SortCategoryType.New,
			SortCategoryType.Equip,
			SortCategoryType.Theme,
			SortCategoryType.Atk,
			SortCategoryType.Def,
			SortCategoryType.AvailableForSale,
		});
		sortTabTable.Add( SortTabType.Weapon, new List< SortCategoryType >(){
			SortCategoryType.New,
			SortCategoryType.Equip,
			SortCategoryType.Category,
		});
		sortTabTable.Add( SortTabType.Face, new List< SortCategoryType >(){
			SortCategoryType.New,
			SortCategoryType.Equip,
		});
		
		// ソートタイプの名称テーブル.
		sortTypeNameTable = null; // 言語設定が含まれるので起動時に取得しておく.
		// ソートタイプの言語キー名テーブル.
		sortTypeKeyTable = new Dictionary<SortCategoryType, string>();
		sortTypeKeyTable.Add( SortCategoryType.None, "avatar_sort_none" );
		sortTypeKeyTable.Add( SortCategoryType.New, "avatar_sort_new" );
		sortTypeKeyTable.Add( SortCategoryType.Equip, "avatar_sort_equip" );
		sortTypeKeyTable.Add( SortCategoryType.Category, "avatar_sort_category" );
		sortTypeKeyTable.Add( SortCategoryType.Atk, "avatar_sort_atk" );
		sortTypeKeyTable.Add( SortCategoryType.Def, "avatar_sort_def" );
		sortTypeKeyTable.Add( SortCategoryType.Theme, "avatar_sort_theme" );
		sortTypeKeyTable.Add( SortCategoryType.AvailableForSale, "avatar_sort_available_for_Sale" );
		
		// ソートに用いるComparerのテーブル.
		sortComparerTable = new Dictionary<SortCategoryType, IComparer<AvatarInfo.PartsInfo>>();
		sortComparerTable.Add( SortCategoryType.None, null );
		sortComparerTable.Add( SortCategoryType.New, new AvatarPartsSortNewComparer() );
		sortComparerTable.Add( SortCategoryType.Equip, null ); // データ側のソートインデックスでソート.
		sortComparerTable.Add( SortCategoryType.Category, new AvatarPartsSortCategoryComparer() );
		sortComparerTable.Add( SortCategoryType.Atk, new AvatarPartsSortAtkComparer() );
		sortComparerTable.Add( SortCategoryType.Def, new AvatarPartsSortDefComparer() );
		sortComparerTable.Add( SortCategoryType.Theme, new AvatarPartsSortThemeComparer() );
		sortComparerTable.Add( SortCategoryType.AvailableForSale, new AvatarPartsSortAvailableForSaleComparer() );


		// メインタブの定義テーブル.
		tabInfoGroup = new Dictionary<MainTabCategory, List<TabInfo>>();
		// The Clothes tabs split BodyUpper and BodyLower by attach position, each listing None
		// plus one extra position. Head, Accessories and Set keep positionList null.
		tabInfoGroup.Add( MainTabCategory.Clothes, new List<TabInfo>() {
			new TabInfo() {
				category = AvatarInfo.PartsCategory.Head,
				enabledRemove = true,
			},
			new TabInfo() {
				category = AvatarInfo.PartsCategory.BodyUpper,
				positionList = new List< AvatarInfo.AttachPosition >() {
					AvatarInfo.AttachPosition.None,
					AvatarInfo.AttachPosition.Shoulder,
				},
				enabledRemove = true,
			},
			new TabInfo() {
				category = AvatarInfo.PartsCategory.BodyLower,
				positionList = new List< AvatarInfo.AttachPosition >() {
					AvatarInfo.AttachPosition.None,
					AvatarInfo.AttachPosition.Waist,
				},
				enabledRemove = true,
			},
			new TabInfo() {
				category = AvatarInfo.PartsCategory.Accessories,
				enabledRemove = true,
			},
			new TabInfo() {
				category = AvatarInfo.PartsCategory.Set,
				enabledRemove = true,
			},
		});
		tabInfoGroup.Add( MainTabCategory.Weapon, new List<TabInfo>(){
			new TabInfo() {
				// WeaponMain is the only Clothes or Weapon tab that leaves enabledRemove false.
				category = AvatarInfo.PartsCategory.WeaponMain,
			},
			new TabInfo() {
				category = AvatarInfo.PartsCategory.WeaponSub,
				enabledRemove = true,
			},
		});
		// The order here must match FaceTab: index 0 is FaceUp and index 2 is HairType.
		tabInfoGroup.Add( MainTabCategory.Face, new List<TabInfo>(){
			new TabInfo() {
				category = AvatarInfo.PartsCategory.FaceUp,
			},
			new TabInfo() {
				category = AvatarInfo.PartsCategory.FaceDown,
			},
			new TabInfo() {
				category = AvatarInfo.PartsCategory.HairType,
			},
			new TabInfo() {
				category = AvatarInfo.PartsCategory.HairColor,
				iconType = IconType.Color,
			},
		});
		tabInfoGroup.Add( MainTabCategory.TutorialHair, new List<TabInfo>(){
			new TabInfo() {
				category = AvatarInfo.PartsCategory.HairType,
			},
			new TabInfo() {
				category = AvatarInfo.PartsCategory.HairColor,
				iconType = IconType.Color,
			},
		});
		tabInfoGroup.Add( MainTabCategory.TutorialFace, new List<TabInfo>(){
			new TabInfo() {
				category = AvatarInfo.PartsCategory.FaceUp,
			},
			new TabInfo() {
				category = AvatarInfo.PartsCategory.FaceDown,
			},
		});
	}

	// ============================================
	// ソート系メソッド.
	// ============================================
	// ソート用Comparerの取得.
	public static IComparer<AvatarInfo.PartsInfo> GetSortComparer( SortCategoryType categoryType ) {
		// This is a plain dictionary lookup: an unknown category throws, and None or Equip returns
		// null.
		return sortComparerTable[categoryType];
	}
	



	/// <summary>
	/// ソートのタブ名称リスト.
	/// </summary>
	public static List< string > GetSortTabNameList( SortTabType tabType ) {
		// なければ取る.
		if( sortTypeNameTable == null ) {
			// Built on the first call only, with words from Torteza.Localize for every key in
			// sortTypeKeyTable. Later calls reuse these words.
			sortTypeNameTable = new Dictionary<SortCategoryType, string>();
			foreach( KeyValuePair< SortCategoryType, string > keyValue in sortTypeKeyTable ) {
				string word = Torteza.Localize.GetWord( keyValue.Value, null );
				sortTypeNameTable.Add( keyValue.Key, word );
			}
		}

		List< string > list = new List< string >();
		// Names follow the tab's list order. For example, Weapon yields the words for New, Equip
		// and Category, in that order.
		List< SortCategoryType > types = sortTabTable[ tabType ];
		foreach( SortCategoryType type in types ) {
			list.Add( sortTypeNameTable[ type ] );
		}
		return list;
	}

	/// <summary>
	/// ソートタブタイプ+インデックスからソートカテゴリを取得.
	/// </summary>
	public static SortCategoryType GetSortCategory( SortTabType tabType, int index ) {
		List< SortCategoryType > categories = sortTabTable[ tabType ];
		// The index is the position in the tab's list. For example, (Clothes, 2) gives Theme,
		// while (Face, 2) throws ArgumentOutOfRangeException because Face lists only two
		// categories.
		return categories[ index ];
	}

	/// <summary>
	/// ステータスの比較結果から文字用のカラーを取得.
	/// </summary>
	/// <returns>The param compare color.</returns>
	/// <param name="compareResult">Compare result.</param>
	public static Color GetParamCompareColor( int compareResult ) {
		Color color = Color.white;
		// Expects the sign of a comparison: 1 gives yellow-green, -1 gives red, and 0 or any other
		// value leaves white.
		switch( compareResult ) {
		case 1: // おおきい.
			color = new Color( 158f/255, 226f/255, 27f/255, 1f );
			break;
		case -1: // 小さい.
			color = new Color( 255f/255, 0, 0, 1f );
			break;
		case 0:
			color = Color.white;
			break;
		default:
			break;			
		}
		return color;
	}

	// ============================================
	// 装備系
	// ============================================
	/// <summary>
	/// タブ情報を取得する.
	/// </summary>
	/// <returns>The tab info.</returns>
	/// <param name="tabCategory">Tab category.</param>
	/// <param name="tabIndex">Tab index.</param>
	public static TabInfo GetTabInfo( MainTabCategory tabCategory, int tabIndex ) {
		// Both lookups throw on bad input: a missing category raises KeyNotFoundException, and an
		// index past the end of the list, such as index 2 of Weapon, raises
		// ArgumentOutOfRangeException.
		return tabInfoGroup[ tabCategory ][ tabIndex ];
	}
}
