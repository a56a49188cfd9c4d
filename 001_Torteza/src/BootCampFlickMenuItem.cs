using UnityEngine;

/// <summary>
/// ブートキャンプ用メニューの各ボタン.
/// </summary>
public class BootCampFlickMenuItem : BaseHomeFlickMenuItem
{
}
