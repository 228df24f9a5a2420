// Stand-in for UnityEngine's Random: one seedable generator, so that runs repeat exactly.
using System;

namespace UnityEngine {

	public static class Random {
		// The seed every run starts with, unless the host sets another.
		const int DefaultSeed = 0;

		static int s_Seed = DefaultSeed;
		static System.Random s_Generator = new System.Random(DefaultSeed);

		// Setting the seed restarts the sequence: the same seed gives the same numbers.
		public static int seed {
			get { return s_Seed; }
			set {
				s_Seed = value;
				s_Generator = new System.Random(value);
			}
		}

		// A number in [0, 1], both ends included.
		public static float value {
			get { return s_Generator.Next(0, (1 << 24) + 1) / (float)(1 << 24); }
		}

		// A number in [min, max], both ends included.
		public static float Range(float min, float max) {
			return min + (max - min) * value;
		}

		// A number in [min, max), max excluded; min when the two are equal; in (max, min] when max < min.
		public static int Range(int min, int max) {
			if (min == max) return min;
			if (max > min) return (int)(min + NextLong((long)max - min));
			return (int)(min - NextLong((long)min - max));
		}

		static long NextLong(long range) {
			if (range <= int.MaxValue) return s_Generator.Next((int)range);
			return s_Generator.NextInt64(range);
		}
	}
}
