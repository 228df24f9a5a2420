// Stand-in for UnityEngine's AnimationCurve and Keyframe: a curve of keys, evaluated by Hermite interpolation.
using System;

namespace UnityEngine {

	/// <summary>
	/// Unlike Unity's Keyframe, this one has no weights or weightedMode, so every segment is
	/// evaluated as an unweighted Hermite curve.
	/// </summary>
	public struct Keyframe {
		float m_Time;
		float m_Value;
		float m_InTangent;
		float m_OutTangent;

		public Keyframe(float time, float value) {
			m_Time = time;
			m_Value = value;
			m_InTangent = 0f;
			m_OutTangent = 0f;
		}

		public Keyframe(float time, float value, float inTangent, float outTangent) {
			m_Time = time;
			m_Value = value;
			m_InTangent = inTangent;
			m_OutTangent = outTangent;
		}

		public float time { get { return m_Time; } set { m_Time = value; } }
		public float value { get { return m_Value; } set { m_Value = value; } }
		public float inTangent { get { return m_InTangent; } set { m_InTangent = value; } }
		public float outTangent { get { return m_OutTangent; } set { m_OutTangent = value; } }
	}

	public class AnimationCurve {
		Keyframe[] m_Keys;

		public AnimationCurve(params Keyframe[] keys) {
			SetKeys(keys);
		}

		// A copy of the keys, in time order; setting replaces them all.
		public Keyframe[] keys {
			get { return (Keyframe[])m_Keys.Clone(); }
			set { SetKeys(value); }
		}

		public int length { get { return m_Keys.Length; } }

		public Keyframe this[int index] { get { return m_Keys[index]; } }

		// From (timeStart, valueStart) to (timeEnd, valueEnd), flat at both ends.
		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) {
			if (timeStart == timeEnd) {
				return new AnimationCurve(new Keyframe(timeStart, valueStart));
			}
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
		}

		// The curve's value at time: the first or last key's value outside the keys (Unity's default clamp),
		// a cubic Hermite spline between two keys, using the left key's outTangent and the right key's inTangent.
		public float Evaluate(float time) {
			int n = m_Keys.Length;
			if (n == 0) return 0f;
			// Outside the keys this always clamps; the curve has no preWrapMode or postWrapMode to
			// loop or ping-pong as Unity's can.
			if (n == 1 || time <= m_Keys[0].time) return m_Keys[0].value;
			if (time >= m_Keys[n - 1].time) return m_Keys[n - 1].value;

			// The last key whose time is <= time.
			int lo = 0;
			int hi = n - 1;
			while (hi - lo > 1) {
				int mid = (lo + hi) / 2;
				if (m_Keys[mid].time <= time) lo = mid;
				else hi = mid;
			}
			Keyframe k0 = m_Keys[lo];
			Keyframe k1 = m_Keys[lo + 1];

			float dt = k1.time - k0.time;
			if (dt <= 0f) return k1.value;
			// An infinite tangent makes the segment a step: it holds the left key's value.
			if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;

			float s = (time - k0.time) / dt;
			float s2 = s * s;
			float s3 = s2 * s;
			float h00 = 2f * s3 - 3f * s2 + 1f;
			float h10 = s3 - 2f * s2 + s;
			float h01 = -2f * s3 + 3f * s2;
			float h11 = s3 - s2;
			return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
		}

		void SetKeys(Keyframe[] keys) {
			Keyframe[] copy = keys == null ? new Keyframe[0] : (Keyframe[])keys.Clone();
			// Stable insertion sort by time, so keys given out of order are still evaluated in order.
			for (int i = 1; i < copy.Length; i++) {
				Keyframe k = copy[i];
				int j = i - 1;
				while (j >= 0 && copy[j].time > k.time) {
					copy[j + 1] = copy[j];
					j--;
				}
				copy[j + 1] = k;
			}
			m_Keys = copy;
		}
	}
}
