// Stand-in for NGUI's RealTime: time that does not follow Time.timeScale.
using UnityEngine;

public static class RealTime
{
	// Seconds since the start, unscaled.
	public static float time
	{
		get { return Time.realtimeSinceStartup; }
	}
}
