/*
 * Item icon manager kept as one lazily created instance; its fallback image loads when GetInstance
 * first runs.
 */
using UnityEngine;
using Torteza.Resource.AssetLoader;
using Torteza.Resource;


public class EaItemIconManager : EaBaseIconManager  {
	
	public EaItemIconManager() {
		
	}
	
	static EaItemIconManager instance = null;
	public static EaItemIconManager GetInstance() {
		if (instance == null) {
			instance = new EaItemIconManager();
			instance.LoadImageError();
		}
		return instance;
	}	
}
