// Stand-in for the Unity engine: Time, advanced by the frame loop by a fixed step per frame.
using System.Diagnostics;

namespace UnityEngine
{
	public static class Time
	{
		static Stopwatch clock = Stopwatch.StartNew();

		// Seconds of game time at the start of this frame.
		public static float time { get; private set; }

		// Seconds since the previous frame: 1 / Application.targetFrameRate.
		public static float deltaTime { get; private set; }

		// Frames begun since the start.
		public static int frameCount { get; private set; }

		// Real seconds since the start, read from the machine's clock.
		public static float realtimeSinceStartup
		{
			get { return (float)clock.Elapsed.TotalSeconds; }
		}

		// Kept: no physics steps here.
		public static float fixedDeltaTime { get; set; } = 0.02f;

		// Kept: the frame step is fixed, so it never needs capping.
		public static float maximumDeltaTime { get; set; } = 0.3333333f;

		internal static void Advance()
		{
			int rate = Application.targetFrameRate > 0 ? Application.targetFrameRate : Application.DefaultFrameRate;
			deltaTime = 1f / rate;
			time += deltaTime;
			frameCount++;
		}

		internal static void Reset()
		{
			time = 0f;
			deltaTime = 0f;
			frameCount = 0;
			fixedDeltaTime = 0.02f;
			maximumDeltaTime = 0.3333333f;
			clock = Stopwatch.StartNew();
		}
	}
}
