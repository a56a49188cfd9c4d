// Stand-in for the Unity engine: Screen, the size of the device's screen in pixels.
namespace UnityEngine
{
	public static class Screen
	{
		// A portrait phone screen.
		public static int width
		{
			get { return 640; }
		}

		public static int height
		{
			get { return 960; }
		}
	}
}
