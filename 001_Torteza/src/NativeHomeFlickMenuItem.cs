using UnityEngine;

/// <summary>
/// Native Home Flickメニューアイテム
/// </summary>
public class NativeHomeFlickMenuItem : BaseHomeFlickMenuItem 
{
}
