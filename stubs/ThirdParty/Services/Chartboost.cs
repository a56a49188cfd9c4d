// Stand-in for the Chartboost SDK (interstitial ads): no ad service here, so nothing is shown.
namespace ChartboostSDK
{
	// A place in the game where an ad may be shown.
	public sealed class CBLocation
	{
	}

	public static class Chartboost
	{
		public static void showInterstitial(CBLocation location)
		{
		}
	}
}
