// Stand-in for the Unity engine: Screen, the size of the device's screen in pixels.
namespace UnityEngine
{
	public static class Screen
	{
		const int DefaultWidth = 640;
		const int DefaultHeight = 960;

		// A portrait phone screen unless the start sets another size through SetResolution.
		public static int width { get; private set; } = DefaultWidth;

		public static int height { get; private set; } = DefaultHeight;

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
		}

		internal static void Reset()
		{
			width = DefaultWidth;
			height = DefaultHeight;
		}
	}
}
