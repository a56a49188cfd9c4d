// Stand-in for the Partytrack SDK (install tracking): no tracking service here, so nothing is reported.
public static class Partytrack
{
	public static void start(int appId, string appKey)
	{
	}
}
