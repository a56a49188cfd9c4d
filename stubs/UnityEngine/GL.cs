// Stand-in for the Unity engine: GL, immediate-mode drawing. Nothing is drawn here.
namespace UnityEngine
{
	public static class GL
	{
		public const int LINES = 1;
		public const int QUADS = 7;

		public static void PushMatrix()
		{
		}

		public static void PopMatrix()
		{
		}

		public static void LoadPixelMatrix()
		{
		}

		public static void Begin(int mode)
		{
		}

		public static void End()
		{
		}

		public static void TexCoord2(float x, float y)
		{
		}

		public static void Vertex(Vector3 v)
		{
		}
	}
}
