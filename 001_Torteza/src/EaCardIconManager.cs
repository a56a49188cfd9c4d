/*
 * Card image icon manager kept as one lazily created instance; the first GetInstance call builds
 * it and loads its fallback image.
 */
using UnityEngine;
using Torteza.Resource.AssetLoader;
using Torteza.Resource;

/// <summary>
/// Card画像用アイコン管理
/// </summary>
public class EaCardIconManager : EaBaseIconManager  {
		
	public EaCardIconManager() 
	{
		
	}
	
	static EaCardIconManager instance = null;
	public static EaCardIconManager GetInstance() {
		if (instance == null) {
			instance = new EaCardIconManager();
			instance.LoadImageError();
		}
		return instance;
	}
}
