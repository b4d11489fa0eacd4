// Stand-in for Unity's Random: not Unity's code. A seedable xorshift128 generator.
using System;

namespace UnityEngine {
	public static class Random {
		static uint s0, s1, s2, s3;
		static readonly object gate = new object();
		static Random() { InitState(Environment.TickCount); }

		public static void InitState(int seed) {
			lock (gate) {
				s0 = (uint)seed;
				s1 = s0 * 1812433253u + 1u;
				s2 = s1 * 1812433253u + 1u;
				s3 = s2 * 1812433253u + 1u;
			}
		}

		static uint Next() {
			lock (gate) {
				uint t = s0 ^ (s0 << 11);
				s0 = s1; s1 = s2; s2 = s3;
				s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
				return s3;
			}
		}

		/// <summary>A float in [0, 1], both ends included.</summary>
		public static float value { get { return (Next() & 0x7FFFFFu) / 8388607f; } }

		/// <summary>A float in [min, max], both ends included.</summary>
		public static float Range(float min, float max) { return min + (max - min) * value; }

		/// <summary>An int in [min, max): max is excluded (min when they are equal).</summary>
		public static int Range(int min, int max) {
			if (min == max) return min;
			if (min < max) return (int)(min + (long)(Next() % (uint)((long)max - min)));
			return (int)(min - (long)(Next() % (uint)((long)min - max)));
		}
	}
}
