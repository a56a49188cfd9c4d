/*
 * Static gate around the Chartboost SDK. SetEnabled(true) must come before Initialize, which then
 * loads the prefab and marks the manager ready. Until then, ShowInterstitial does nothing.
 */
using System;

public class EaChartboostManager
{
	private static bool isEnabled;
	private static bool isInitialized;

	private static string IOS_APP_ID = "YOUR_IOS_APP_ID";
	private static string IOS_APP_SIGNATURE = "YOUR_IOS_APP_SIGNATURE";
	private static string GOOGLE_FREE_APP_ID = "YOUR_GOOGLE_APP_ID";
	private static string GOOGLE_FREE_APP_SIGNATURE = "YOUR_GOOGLE_APP_SIGNATURE";
	
	private static UnityEngine.GameObject prefabGameObj;
	
	public static void Initialize()
	{
		if (!isEnabled) return;

		// The prefab is instantiated only while prefabGameObj is null, so repeated Initialize
		// calls reuse one object.
		if (prefabGameObj == null)
		{
			prefabGameObj = UnityEngine.Object.Instantiate(UnityEngine.Resources.Load("prefabs/Chartboost")) as UnityEngine.GameObject;
		}

		isInitialized = true;
	}
	
	public static void SetEnabled(bool enabled)
	{
		isEnabled = enabled;
	}
	
	public static void ShowInterstitial(ChartboostSDK.CBLocation location)
	{
		if (!isInitialized) return;
		
		ChartboostSDK.Chartboost.showInterstitial(location);
	}
}
