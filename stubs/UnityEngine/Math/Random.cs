// Part of the stand-in for the Unity engine's value types: the global random generator
// (Unity 4 API), seedable, backed by System.Random.
using System;

namespace UnityEngine
{
	public static class Random
	{
		static int s_Seed = Environment.TickCount;
		static System.Random s_Random = new System.Random(s_Seed);

		public static int seed
		{
			get { return s_Seed; }
			set { s_Seed = value; s_Random = new System.Random(value); }
		}

		// 0..1, both ends included.
		public static float value { get { return (float)(s_Random.Next(0x1000001) / (double)0x1000000); } }

		// min..max, both ends included.
		public static float Range(float min, float max) { return min + (max - min) * value; }

		// min included, max excluded; with max < min, max excluded and min included.
		public static int Range(int min, int max)
		{
			if (min < max) return (int)(min + s_Random.NextInt64((long)max - min));
			if (min > max) return (int)(min - s_Random.NextInt64((long)min - max));
			return min;
		}

		// A point inside the sphere of radius 1, uniform in volume.
		public static Vector3 insideUnitSphere
		{
			get
			{
				Vector3 p;
				do
				{
					p = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
				}
				while (p.sqrMagnitude > 1f);
				return p;
			}
		}
	}
}
