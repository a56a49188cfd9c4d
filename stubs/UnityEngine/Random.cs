// Stand-in for the Unity engine: Random, one shared System.Random.
namespace UnityEngine
{
	public static class Random
	{
		static System.Random generator = new System.Random();

		public static int seed
		{
			set { generator = new System.Random(value); }
		}

		// A float in [0, 1], both ends included.
		public static float value
		{
			get { return (float)System.Math.Min(1.0, generator.Next() / (double)(int.MaxValue - 1)); }
		}

		// min included, max excluded; min itself when the range is empty.
		public static int Range(int min, int max)
		{
			if (max <= min)
			{
				return min;
			}
			return generator.Next(min, max);
		}

		// min and max both included.
		public static float Range(float min, float max)
		{
			return min + (max - min) * value;
		}

		// A point inside the sphere of radius 1, uniformly spread.
		public static Vector3 insideUnitSphere
		{
			get
			{
				while (true)
				{
					Vector3 p = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
					if (p.sqrMagnitude <= 1f)
					{
						return p;
					}
				}
			}
		}
	}
}
