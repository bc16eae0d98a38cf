// Stand-in for UnityEngine.Random: a seedable pseudo-random source.
namespace UnityEngine {
	public static class Random {
		static System.Random rng = new System.Random();
		static int currentSeed;

		// the host sets it for repeatable runs
		public static int seed {
			get { return currentSeed; }
			set { currentSeed = value; rng = new System.Random(value); }
		}

		// in [0, 1], both ends included
		public static float value { get { return (float)(rng.Next(0, 0x1000001) / (double)0x1000000); } }

		public static float Range(float min, float max) { return min + (max - min) * value; }

		// max excluded
		public static int Range(int min, int max) { return max > min ? rng.Next(min, max) : min; }
	}
}
