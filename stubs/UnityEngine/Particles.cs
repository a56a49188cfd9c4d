// Stand-in for the Unity engine: ParticleEmitter, ParticleAnimator (legacy particles) and ParticleSystem.
// Nothing is drawn; particles are counted with their lifetimes on game Time.
using System.Collections.Generic;

namespace UnityEngine
{
	public class ParticleEmitter : Component
	{
		// When each live particle dies, in the emitter's own clock: game time plus what Simulate added.
		readonly List<float> deaths = new List<float>();
		float simulatedAhead;
		float syncedAt = Time.time;
		float emissionCarry;
		bool emitting = true;

		public bool enabled { get; set; } = true;

		// Lifetime of a new particle in seconds, between the two.
		public float minEnergy { get; set; } = 3f;

		public float maxEnergy { get; set; } = 3f;

		// Particles made per second, between the two.
		public float minEmission { get; set; } = 50f;

		public float maxEmission { get; set; } = 50f;

		// Whether new particles are made.
		public bool emit
		{
			get { return emitting; }
			set
			{
				Sync();
				emitting = value;
			}
		}

		public int particleCount
		{
			get
			{
				Sync();
				return deaths.Count;
			}
		}

		// Runs the emitter on by that many seconds at once.
		public void Simulate(float deltaTime)
		{
			Sync();
			if (deltaTime <= 0f)
			{
				return;
			}
			Step(Time.time + simulatedAhead, deltaTime);
			simulatedAhead += deltaTime;
		}

		// Catches up with the game time passed since the last look.
		void Sync()
		{
			float now = Time.time;
			if (now > syncedAt)
			{
				Step(syncedAt + simulatedAhead, now - syncedAt);
			}
			syncedAt = now;
		}

		// Emits over [start, start + span] (particles spread evenly over it), then drops the dead.
		void Step(float start, float span)
		{
			bool running = emitting && enabled && gameObject != null && gameObject.activeInHierarchy;
			if (running)
			{
				float count = Random.Range(minEmission, maxEmission) * span + emissionCarry;
				int whole = (int)count;
				emissionCarry = count - whole;
				for (int k = 0; k < whole; k++)
				{
					float born = start + span * (k + 0.5f) / whole;
					deaths.Add(born + Random.Range(minEnergy, maxEnergy));
				}
			}
			float end = start + span;
			deaths.RemoveAll(d => d <= end);
		}
	}

	public class ParticleAnimator : Component
	{
		// A force applied to every particle (world units per second squared).
		public Vector3 force { get; set; }
	}

	public class ParticleSystem : Component
	{
		float playedAt;
		bool playing;

		// Seconds one cycle of emission lasts.
		public float duration { get; set; } = 5f;

		// Whether emission starts again after each cycle.
		public bool loop { get; set; } = true;

		// Seconds a particle lives.
		public float startLifetime { get; set; } = 5f;

		public void Play()
		{
			if (!IsAlive())
			{
				playedAt = Time.time;
			}
			playing = true;
		}

		// After Play: for good when the system loops, else until its last particle has died.
		public bool isPlaying
		{
			get { return IsAlive(); }
		}

		bool IsAlive()
		{
			if (!playing)
			{
				return false;
			}
			if (!loop && Time.time - playedAt >= duration + startLifetime)
			{
				playing = false;
			}
			return playing;
		}
	}
}
