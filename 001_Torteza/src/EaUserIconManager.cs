/*
 * Hands out one lazily created instance; LoadImageError runs only when GetInstance first creates
 * it.
 */
using UnityEngine;
using Torteza.Resource.AssetLoader;
using Torteza.Resource;

/// <summary>
/// ユーザーアイコン（サーバー上のアバター画像）管理クラス
/// </summary>
public class EaUserIconManager : EaBaseIconManager  {
	
	public EaUserIconManager() {
		
	}
	
	static EaUserIconManager instance = null;
	public static EaUserIconManager GetInstance() {
		if (instance == null) {
			instance = new EaUserIconManager();
			instance.LoadImageError();
		}
		return instance;
	}	
}
