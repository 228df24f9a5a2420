/*
 * Ease-out curves that map 0..1 onto 0..1. GetFunction returns only the cubic and the exponential
 * curves, and any other type falls back to cubic.
 */
using UnityEngine;

namespace Piyo
{
	/// <summary>
	/// イージング関数（0～1 を 0～1 に写す）
	/// </summary>
	public class Easing
	{
		public delegate float Function(float t);

		public enum Type
		{
			easeOutCubic,
			easeOutExpo,
		}

		public static Function GetFunction(Type type) {
			switch (type) {
			case Type.easeOutExpo:
				return easeOutExpo;
			default:
				return easeOutCubic;
			}
		}

		public static float easeOutCubic(float t) {
			t -= 1.0f;
			// Computes (t-1)^3 + 1, e.g. t 0.5 gives 0.875.
			return t * t * t + 1.0f;
		}

		public static float easeOutExpo(float t) {
			// Returns exactly 1 at t 1, because 1 - 2^-10 on its own would stop at about 0.999.
			return t >= 1.0f ? 1.0f : 1.0f - Mathf.Pow(2.0f, -10.0f * t);
		}

		public static float easeOutBack(float t) {
			const float s = 1.70158f;
			t -= 1.0f;
			// The curve overshoots 1 before it settles back to 1 at t 1.
			return t * t * ((s + 1.0f) * t + s) + 1.0f;
		}

		public static float easeOutBounce(float t) {
			// Four parabolic arcs; the last one lands exactly on 1 at t 1.
			if (t < 1.0f / 2.75f) {
				return 7.5625f * t * t;
			} else if (t < 2.0f / 2.75f) {
				t -= 1.5f / 2.75f;
				return 7.5625f * t * t + 0.75f;
			} else if (t < 2.5f / 2.75f) {
				t -= 2.25f / 2.75f;
				return 7.5625f * t * t + 0.9375f;
			}
			t -= 2.625f / 2.75f;
			return 7.5625f * t * t + 0.984375f;
		}

		public static float easeOutElastic(float t) {
			if (t <= 0.0f || t >= 1.0f) {
				return Mathf.Clamp01(t);
			}
			return Mathf.Pow(2.0f, -10.0f * t) * Mathf.Sin((t - 0.075f) * (2.0f * Mathf.PI) / 0.3f) + 1.0f;
		}
	}
}
