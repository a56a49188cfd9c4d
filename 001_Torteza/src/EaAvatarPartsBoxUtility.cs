/*
 * Holds layout constants for the large parts icons and a table of sort label y positions for each
 * sort tab. GetIconHeight picks the row height according to the device class.
 */
using System.Collections.Generic;
using Torteza;

/// <summary>
/// 着せ替え倉庫に使用するユーティリティークラス。
/// </summary>
public class EaAvatarPartsBoxUtility : EaAvatarBaseUtility
{
	// アイコン部分の幅。
	public const float ICON_LARGE_SPAN_WIDTH = 130f;
	// アイコン部分の高さ。
	public const float ICON_LARGE_SPAN_HEIGHT_DEFAULT = 140f;
	// アイコン部分の高さの最低機種時。
	public const float ICON_LARGE_SPAN_HEIGHT_MINIMUM_DEVICE = 155f;
    // アイコン部分のマージン。
    public const float ICON_LARGE_SPAN_MARGIN_Y = 5f;
	// アイコンプレハブのパス。
	public const string PREFAB_ICON_LARGE_FULL_PATH = "prefabs/avatar/box/AvatarPartsLargeBoxIcon";

    /// <summary>
    /// Clothes has five label positions and ClothesBox six, each 71 units apart; Weapon and Face
    /// map to null.
    /// </summary>
    public static Dictionary<SortTabType, List<float>> SortLabelPosYTable = new Dictionary<SortTabType, List<float>> {
        { SortTabType.Clothes, new List<float>() { -160f, -231f, -302f, -373f, -444f } },
        { SortTabType.ClothesBox, new List<float>() { -160f, -231f, -302f, -373f, -444f, -515f } },
        { SortTabType.Weapon, null },
        { SortTabType.Face, null }
    };

	// アイコン１つ分の高さを取得
	public static float GetIconHeight()
	{
        // 最低機種である場合はアイコン高さは大きく。
        if (GameSetting.IsMinimumSpecDevice ()) {
			// Minimum-spec devices get 155 instead of 140. The scroll grid uses this value for
			// both row placement and the top-index calculation.
			return ICON_LARGE_SPAN_HEIGHT_MINIMUM_DEVICE;
        }
			return ICON_LARGE_SPAN_HEIGHT_DEFAULT;
	}

}
