// Stand-in for the Unity engine: Mathf, float maths in degrees and radians.
namespace UnityEngine
{
	public struct Mathf
	{
		public const float PI = (float)System.Math.PI;
		public const float Infinity = float.PositiveInfinity;
		public const float Deg2Rad = PI / 180f;
		public const float Rad2Deg = 180f / PI;

		public static float Sin(float f)
		{
			return (float)System.Math.Sin(f);
		}

		public static float Cos(float f)
		{
			return (float)System.Math.Cos(f);
		}

		public static float Tan(float f)
		{
			return (float)System.Math.Tan(f);
		}

		public static float Atan2(float y, float x)
		{
			return (float)System.Math.Atan2(y, x);
		}

		public static float Sqrt(float f)
		{
			return (float)System.Math.Sqrt(f);
		}

		public static float Abs(float f)
		{
			return System.Math.Abs(f);
		}

		public static int Abs(int value)
		{
			return System.Math.Abs(value);
		}

		public static float Min(float a, float b)
		{
			return a < b ? a : b;
		}

		public static int Min(int a, int b)
		{
			return a < b ? a : b;
		}

		public static float Max(float a, float b)
		{
			return a > b ? a : b;
		}

		public static int Max(int a, int b)
		{
			return a > b ? a : b;
		}

		public static float Pow(float f, float p)
		{
			return (float)System.Math.Pow(f, p);
		}

		public static float Floor(float f)
		{
			return (float)System.Math.Floor(f);
		}

		public static int CeilToInt(float f)
		{
			return (int)System.Math.Ceiling(f);
		}

		public static float Clamp(float value, float min, float max)
		{
			if (value < min)
			{
				return min;
			}
			if (value > max)
			{
				return max;
			}
			return value;
		}

		public static int Clamp(int value, int min, int max)
		{
			if (value < min)
			{
				return min;
			}
			if (value > max)
			{
				return max;
			}
			return value;
		}

		public static float Clamp01(float value)
		{
			return Clamp(value, 0f, 1f);
		}

		// t is clamped to [0, 1].
		public static float Lerp(float a, float b, float t)
		{
			return a + (b - a) * Clamp01(t);
		}
	}
}
