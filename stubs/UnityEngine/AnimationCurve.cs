// Stand-in for the Unity engine: Keyframe and AnimationCurve, a curve through keys with tangents (cubic Hermite).
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Keyframe
	{
		float m_Time;
		float m_Value;
		float m_InTangent;
		float m_OutTangent;

		public Keyframe(float time, float value)
		{
			m_Time = time;
			m_Value = value;
			m_InTangent = 0f;
			m_OutTangent = 0f;
		}

		public Keyframe(float time, float value, float inTangent, float outTangent)
		{
			m_Time = time;
			m_Value = value;
			m_InTangent = inTangent;
			m_OutTangent = outTangent;
		}

		public float time
		{
			get { return m_Time; }
			set { m_Time = value; }
		}

		public float value
		{
			get { return m_Value; }
			set { m_Value = value; }
		}

		// Slope arriving at the key.
		public float inTangent
		{
			get { return m_InTangent; }
			set { m_InTangent = value; }
		}

		// Slope leaving the key.
		public float outTangent
		{
			get { return m_OutTangent; }
			set { m_OutTangent = value; }
		}
	}

	public class AnimationCurve
	{
		readonly List<Keyframe> m_Keys = new List<Keyframe>();

		public AnimationCurve(params Keyframe[] keys)
		{
			if (keys != null)
			{
				foreach (Keyframe k in keys)
				{
					AddKey(k);
				}
			}
		}

		public AnimationCurve()
		{
		}

		// Inserts the key in time order; returns its index, or -1 when a key has that time already.
		public int AddKey(Keyframe key)
		{
			int i = 0;
			while (i < m_Keys.Count && m_Keys[i].time < key.time)
			{
				i++;
			}
			if (i < m_Keys.Count && m_Keys[i].time == key.time)
			{
				return -1;
			}
			m_Keys.Insert(i, key);
			return i;
		}

		// Before the first key and after the last the curve holds their values.
		public float Evaluate(float time)
		{
			int n = m_Keys.Count;
			if (n == 0)
			{
				return 0f;
			}
			if (n == 1 || time <= m_Keys[0].time)
			{
				return m_Keys[0].value;
			}
			if (time >= m_Keys[n - 1].time)
			{
				return m_Keys[n - 1].value;
			}
			int i = 1;
			while (m_Keys[i].time < time)
			{
				i++;
			}
			Keyframe k0 = m_Keys[i - 1];
			Keyframe k1 = m_Keys[i];
			float dt = k1.time - k0.time;
			if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
			{
				// An infinite tangent makes a step: the value holds until the next key.
				return k0.value;
			}
			float s = (time - k0.time) / dt;
			float s2 = s * s;
			float s3 = s2 * s;
			float h00 = 2f * s3 - 3f * s2 + 1f;
			float h10 = s3 - 2f * s2 + s;
			float h01 = -2f * s3 + 3f * s2;
			float h11 = s3 - s2;
			return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
		}

		// From valueStart to valueEnd with a flat start and end.
		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
		}

		// A straight line from valueStart to valueEnd.
		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			float slope = timeEnd != timeStart ? (valueEnd - valueStart) / (timeEnd - timeStart) : 0f;
			return new AnimationCurve(new Keyframe(timeStart, valueStart, slope, slope), new Keyframe(timeEnd, valueEnd, slope, slope));
		}
	}
}
