/*
 * EaseByType maps the Type enum to a curve. Every named curve passes its shaping function to Ease,
 * which clamps t and blends from toward to. Curves outside the enum can only be reached by calling
 * them directly.
 */
using System;

namespace ValvaRel {
	/// <summary>
	/// Easing curves: each gives from + (to - from) * f(t), with t clamped to [0, 1] (NaN counts
	/// as 1, the end of a zero-length tween).
	/// </summary>
	public static class Tweening {
		public enum Type {
			Linear,
			EaseOutBack,
			EaseOutBounce
		}

		public static float EaseByType(float from, float to, float t, Type type) {
			switch (type) {
				case Type.EaseOutBack: return EaseOutBack(from, to, t);
				case Type.EaseOutBounce: return Ease(from, to, t, Bounce);
				// Linear, and any enum value not listed here, including an undefined integer cast
				// to Type, falls through to the linear curve.
				default: return Linear(from, to, t);
			}
		}

		public static float Linear(float from, float to, float t) { return Ease(from, to, t, x => x); }
		public static float EaseInQuad(float from, float to, float t) { return Ease(from, to, t, x => x * x); }
		public static float EaseOutQuad(float from, float to, float t) { return Ease(from, to, t, x => x * (2f - x)); }
		public static float EaseOutCubic(float from, float to, float t) { return Ease(from, to, t, x => 1f - Pow(1f - x, 3)); }
		public static float EaseOutQuint(float from, float to, float t) { return Ease(from, to, t, x => 1f - Pow(1f - x, 5)); }
		public static float EaseOutSine(float from, float to, float t) { return Ease(from, to, t, x => (float)Math.Sin(x * Math.PI / 2)); }
		public static float EaseInOutCubic(float from, float to, float t) {
			// The two halves meet at x = 0.5, where both give 0.5: 4·0.125 on the left and 1 − 1/2
			// on the right.
			return Ease(from, to, t, x => x < 0.5f ? 4f * x * x * x : 1f - Pow(2f - 2f * x, 3) / 2f);
		}
		// Back curves overshoot by the usual factor 1.70158.
		public static float EaseInBack(float from, float to, float t) { return Ease(from, to, t, x => x * x * (2.70158f * x - 1.70158f)); }
		public static float EaseOutBack(float from, float to, float t) {
			// This goes past the target before settling. For example, x = 0.5 gives 1 +
			// 0.25·0.35079 ≈ 1.088, so easing 0→10 at t = 0.5 returns about 10.88.
			return Ease(from, to, t, x => 1f + Pow(x - 1f, 2) * (2.70158f * (x - 1f) + 1.70158f));
		}

		/// <summary>
		/// Four parabolas with the factor 7.5625 (2.75²), each reaching 1 at its segment's end. For
		/// example, x = 1/2.75 gives 1, and x = 1 gives 7.5625·(0.125/2.75)² + 0.984375 = 1.
		/// </summary>
		static float Bounce(float x) {
			if (x < 1f / 2.75f) return 7.5625f * x * x;
			if (x < 2f / 2.75f) { x -= 1.5f / 2.75f; return 7.5625f * x * x + 0.75f; }
			if (x < 2.5f / 2.75f) { x -= 2.25f / 2.75f; return 7.5625f * x * x + 0.9375f; }
			x -= 2.625f / 2.75f;
			return 7.5625f * x * x + 0.984375f;
		}

		static float Pow(float x, int n) { return (float)Math.Pow(x, n); }

		static float Ease(float from, float to, float t, Func<float, float> f) {
			// Written as !(t < 1f) so that NaN, for which every comparison is false, becomes 1.
			// For example, t = 1.5 gives 1 and t = −0.2 gives 0.
			t = !(t < 1f) ? 1f : (t < 0f ? 0f : t);
			return from + (to - from) * f(t);
		}
	}
}
