/*
 * Holds shared constants: rarity values, item types and ids, and an avatar layer name. It also
 * provides helpers that pick per-platform save and cache directories, cache the UI shader, and
 * find the front 3D camera.
 */
using UnityEngine;
using Gui;
using Torteza;
using Torteza.Net;


public class EaUtility
{
	#region Rarity
	public enum Rarity
	{
		/// <summary>
		/// Values start at 1, so a 0 cast to Rarity has no named member.
		/// </summary>
		N = 1,	//!< N
		N_PLUS,	//!< N+
		R,		//!< R
		R_PLUS,	//!< R+
		SR,		//!< SR
		SR_PLUS,//!< SR+
		HR,		//!< HR
		HR_PLUS,//!< HR+
		LD,		//!< 伝説
		UR,		//!< 超レア
	}
	#endregion
	
	
	//--- ItemType
	public const int ITEM_TYPE_WEAPON_BOOSTER   = 5;  //!< 武器強化
	public const int ITEM_TYPE_ABILITY_BOOSTER  = 6;  //!< アビリティ強化
	public const int ITEM_TYPE_WEAPON_EVOLUTION = 12; //!< 武器進化
	public const int ITEM_TYPE_ABILITY_EVOLUTION= 13; //!< アビリティ進化

	//--- ItemId
	public const int ITEM_ID_WIZARD_STORE = 100; //!< ウィザードストア

	#region Path
	public static string GetSavePath() {
		string path = null;
		// Every branch returns a path ending in a slash, so callers can append a file name
		// directly.
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			return NativeSystemInfo.DocumentsPath + "/";
		}
		else if (Application.platform == RuntimePlatform.Android) {
			path = NativeSystemInfo.GetInstance(AppConfig.BuildTarget, -1).GetAndroidDataPath();
			if (path == null) {
				return Application.persistentDataPath + "/";
			}
			else {
				return path + "/";
			}
		}
		else {
			// Here dataPath ends in Assets; cutting that off gives, for example, /proj/Assets
			// becoming /proj/Save/.
			return Application.dataPath.Substring(0, Application.dataPath.Length - "Assets".Length) + "Save/";
		}
	}
	
	public static string GetCachePath() {
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			return Application.temporaryCachePath + "/";
		}
		else if (Application.platform == RuntimePlatform.Android) {
			return Application.persistentDataPath + "/";
		}
		else {
			return Application.dataPath.Substring(0, Application.dataPath.Length - "Assets".Length) + "CacheData/";
		}
	}
	#endregion Path

	#region レンダーキュー対策面倒 UIDefaultShader
	private static Shader uiDefaultShader;
	public static Shader GetUiDefaultShader()
	{
		// Shader.Find is called again on each call until it returns a shader; after that the
		// cached one is reused.
		if (uiDefaultShader == null) {
			uiDefaultShader = Shader.Find("Unlit/Transparent Colored");
		}
		return uiDefaultShader;
	}
	#endregion

	public static string LAYER_AVATAR = "Avatar";
	
	
	public static UnityEngine.Camera GetFront3DCamera()
	{
		// Looks the camera up by name on every call and returns null if no object is named
		// Front3DCamera.
		GameObject go = GameObject.Find("Front3DCamera");
		if (go != null) {
			return go.GetComponent<UnityEngine.Camera>();
		}
		return null;
	}
}
