// Stand-in for the Unity engine (UnityEngine): Mathf (float math helpers) and Random (seedable).
using System;

namespace UnityEngine {
	public static class Mathf {
		public const float PI = (float)Math.PI;
		public const float Deg2Rad = PI / 180f;
		public const float Rad2Deg = 180f / PI;

		public static float Abs(float f) => Math.Abs(f);
		public static int Abs(int i) => Math.Abs(i);
		public static float Max(float a, float b) => a > b ? a : b;
		public static float Sin(float f) => (float)Math.Sin(f);
		public static float Tan(float f) => (float)Math.Tan(f);
		public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
		public static float Sqrt(float f) => (float)Math.Sqrt(f);
		public static float Pow(float f, float p) => (float)Math.Pow(f, p);
		public static int RoundToInt(float f) => (int)Math.Round(f);
		public static int CeilToInt(float f) => (int)Math.Ceiling(f);

		public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
		public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
		public static float Clamp01(float value) => Clamp(value, 0f, 1f);

		public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);

		// Lerp along the shorter way around the circle (degrees).
		public static float LerpAngle(float a, float b, float t) {
			float d = (b - a) % 360f;
			if (d < 0f)
				d += 360f;
			if (d > 180f)
				d -= 360f;
			return a + d * Clamp01(t);
		}

		public static float MoveTowards(float current, float target, float maxDelta) {
			if (Math.Abs(target - current) <= maxDelta)
				return target;
			return current + Math.Sign(target - current) * maxDelta;
		}
	}

	public static class Random {
		static System.Random _rng = new System.Random();

		// Host: makes the sequence repeatable.
		public static void InitState(int seed) { _rng = new System.Random(seed); }

		// In [0, 1], both ends included.
		public static float value => (float)(_rng.Next() / (double)(int.MaxValue - 1));

		// max excluded; min when the range is empty.
		public static int Range(int min, int max) => max > min ? _rng.Next(min, max) : min;

		// Both ends included.
		public static float Range(float min, float max) => min + (max - min) * value;
	}
}
