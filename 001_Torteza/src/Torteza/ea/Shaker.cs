/*
 * Produces a per-frame camera offset for a timed shake. Start sets the type, gradation, duration,
 * range, direction and an optional delay. Process, called once per frame, counts down the delay
 * and then the duration, both scaled by timeScale. It returns the offset, or zero when idle or
 * finished.
 */
using UnityEngine;

namespace Torteza.ea
{
	public class Shaker
	{
		public enum Gradation
		{
			none,
			increase,
			decrease,
		}

		public enum ShakeType
		{
			random,
			vector,
		}

		public Shaker()
		{
			time = 0f;
			timeScale = 1f;
		}

		public void Start( ShakeType t, Gradation g, float l, Vector3 r, float d, float w = 0f)
		{
			type = t;
			gradation = g;
			// time counts down while endTime keeps the full duration for progress ratios.
			endTime = time = l;
			elapsedTime = 0f;
			range = r;
			direction = d;
			startWait = w;
		}

		public void Stop()
		{
			elapsedTime = startWait = time = 0f;
		}

		public Vector3 Process()
		{
			float deltaTime = Time.deltaTime * timeScale;
			if( 0f < startWait)
			{
				startWait -= deltaTime;
				if( startWait <= 0f)
				{
					startWait = 0f;
				}
			}
			else if( 0f < time)
			{
				elapsedTime += deltaTime;
				time -= deltaTime;
				if( time < 0f)
				{
					Stop();
					return Vector3.zero;
				}

				float amplitude = 1f;
				float bias = 1f;
				switch( gradation)
				{
				case Gradation.increase:
					// With endTime 1 at 0.25 seconds, amplitude and bias are both 0.25. At 0.75
					// seconds amplitude stays 1 while bias is 0.75, because amplitude ramps only
					// in the first half.
					if( elapsedTime / endTime < 0.5f)
					{
						amplitude *= elapsedTime / endTime;
					}
					bias *= elapsedTime / endTime;
					break;
				case Gradation.decrease:
					if( 0.5f < elapsedTime / endTime)
					{
						amplitude *= time / endTime;
					}
					bias *= time / endTime;
					break;
				default:
					break;
				}

				switch( type)
				{
				case ShakeType.random:
					// A new random offset is drawn at most about 60 times per real second; between
					// draws the previous one is returned. Time.time here ignores timeScale.
					if( prev + 1f / 60f < Time.time)
					{
						prev = Time.time;
						ret = Random.insideUnitSphere * amplitude;
						ret.Scale( range);
						// direction pushes the offset further outward along its own direction.
						ret += ret.normalized * direction;
					}
					break;
				case ShakeType.vector:
					// A 50 rad/s sine scaled by amplitude and 1 - direction/2, plus a steady term
					// direction * bias / 2, all multiplied by range.
					ret = range * (amplitude * Mathf.Sin( elapsedTime * 50f) * (1f - direction * 0.5f) + direction * bias * 0.5f);
					break;
				default:
					break;
				}
				return ret;
			}
			return Vector3.zero;
		}

		public void SetTimeScale( float scale)
		{
			timeScale = scale;
		}

		//=========================================================

		private ShakeType type;
		private Gradation gradation;
		private float time;
		private float endTime;
		private float elapsedTime;
		private float startWait;
		private Vector3 range;
		private float direction;
		private float prev;
		private Vector3 ret = Vector3.zero;
		private float timeScale = 1f;
	}
}
