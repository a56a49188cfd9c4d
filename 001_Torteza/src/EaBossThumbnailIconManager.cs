/*
 * Boss thumbnail icon manager kept as one lazily created instance; the first GetInstance call
 * creates it and runs LoadImageError once.
 */
using UnityEngine;
using Torteza.Resource.AssetLoader;
using Torteza.Resource;

/// <summary>
/// ボスサムネイルアイコン管理クラス
/// </summary>
public class EaBossThumbnailIconManager : EaBaseIconManager  {
	
	public EaBossThumbnailIconManager() {
		
	}
	
	static EaBossThumbnailIconManager instance = null;
	public static EaBossThumbnailIconManager GetInstance() {
		if (instance == null) {
			instance = new EaBossThumbnailIconManager();
			instance.LoadImageError();
		}
		return instance;
	}
}
