// Stand-in for the Unity engine: Animation (legacy), AnimationState, AnimationClip and their enums.
// Nothing moves: a played clip runs on game Time and is 'playing' until its length has elapsed.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode
	{
		Default = 0,
		Once = 1,
		Clamp = 1,
		Loop = 2,
		PingPong = 4,
		ClampForever = 8,
	}

	public enum PlayMode
	{
		StopSameLayer = 0,
		StopAll = 4,
	}

	public enum AnimationCullingType
	{
		AlwaysAnimate = 0,
		BasedOnRenderers = 1,
	}

	public class AnimationClip : Object
	{
		// Seconds the clip lasts (set by whatever loads the clip).
		public float length { get; internal set; }

		public WrapMode wrapMode { get; set; }
	}

	// One clip of an Animation, with its playing state.
	public class AnimationState
	{
		internal Animation animation;
		float stateTime;
		bool stateEnabled;

		internal AnimationState(Animation animation, AnimationClip clip, string name)
		{
			this.animation = animation;
			this.clip = clip;
			this.name = name;
			speed = 1f;
			weight = 1f;
			wrapMode = clip != null ? clip.wrapMode : WrapMode.Default;
		}

		internal AnimationState CopyFor(Animation owner)
		{
			AnimationState copy = (AnimationState)MemberwiseClone();
			copy.animation = owner;
			return copy;
		}

		public AnimationClip clip { get; private set; }

		public string name { get; set; }

		public float speed { get; set; }

		public float weight { get; set; }

		public int layer { get; set; }

		public WrapMode wrapMode { get; set; }

		public float length
		{
			get { return clip != null ? clip.length : 0f; }
		}

		// Seconds into the clip.
		public float time
		{
			get
			{
				animation.Sync();
				return stateTime;
			}
			set
			{
				animation.Sync();
				stateTime = value;
			}
		}

		// time in lengths of the clip.
		public float normalizedTime
		{
			get
			{
				float l = length;
				return l > 0f ? time / l : 0f;
			}
			set { time = value * length; }
		}

		// Whether the state is playing.
		public bool enabled
		{
			get
			{
				animation.Sync();
				return stateEnabled;
			}
			set
			{
				animation.Sync();
				stateEnabled = value;
			}
		}

		// The raw values, for the Animation that runs the clock.
		internal float RawTime
		{
			get { return stateTime; }
			set { stateTime = value; }
		}

		internal bool RawEnabled
		{
			get { return stateEnabled; }
			set { stateEnabled = value; }
		}

		// The wrap mode in force: the state's, else the Animation's, else Once.
		internal WrapMode EffectiveWrapMode
		{
			get
			{
				if (wrapMode != WrapMode.Default)
				{
					return wrapMode;
				}
				return animation.wrapMode != WrapMode.Default ? animation.wrapMode : WrapMode.Once;
			}
		}

		// Whether the clip stops by itself at its end.
		internal bool StopsAtEnd
		{
			get { return EffectiveWrapMode == WrapMode.Once && speed > 0f; }
		}
	}

	public class Animation : Behaviour, IEnumerable
	{
		List<AnimationState> states = new List<AnimationState>();
		// Names waiting for everything else to stop (PlayQueued).
		List<string> queued = new List<string>();
		float syncedAt = Time.time;

		public AnimationClip clip { get; set; }

		public bool playAutomatically { get; set; } = true;

		public WrapMode wrapMode { get; set; }

		public AnimationCullingType cullingType { get; set; } = AnimationCullingType.BasedOnRenderers;

		// Instantiate copies the list but not the states in it: a copy of the component takes states of its own.
		List<AnimationState> States
		{
			get
			{
				for (int i = 0; i < states.Count; i++)
				{
					if (states[i].animation != this)
					{
						List<AnimationState> own = new List<AnimationState>();
						foreach (AnimationState s in states)
						{
							own.Add(s.animation == this ? s : s.CopyFor(this));
						}
						states = own;
						break;
					}
				}
				return states;
			}
		}

		AnimationState Find(string name)
		{
			foreach (AnimationState s in States)
			{
				if (s.name == name)
				{
					return s;
				}
			}
			return null;
		}

		public AnimationState this[string name]
		{
			get
			{
				Sync();
				return Find(name);
			}
		}

		public IEnumerator GetEnumerator()
		{
			Sync();
			return States.ToArray().GetEnumerator();
		}

		// Adds the clip as a state called newName (replacing a state of that name).
		public void AddClip(AnimationClip clip, string newName)
		{
			Sync();
			AnimationState old = Find(newName);
			if (old != null)
			{
				States.Remove(old);
			}
			States.Add(new AnimationState(this, clip, newName));
		}

		// Removes every state that plays the clip.
		public void RemoveClip(AnimationClip clip)
		{
			Sync();
			States.RemoveAll(s => s.clip == clip);
			if (this.clip == clip)
			{
				this.clip = null;
			}
		}

		public AnimationClip GetClip(string name)
		{
			AnimationState s = Find(name);
			return s != null ? s.clip : null;
		}

		// Plays the default clip.
		public bool Play()
		{
			if (clip == null)
			{
				return false;
			}
			AnimationState state = null;
			foreach (AnimationState s in States)
			{
				if (s.clip == clip && (state == null || s.name == clip.name))
				{
					state = s;
				}
			}
			return state != null && Play(state.name, PlayMode.StopSameLayer);
		}

		public bool Play(string animation)
		{
			return Play(animation, PlayMode.StopSameLayer);
		}

		// Starts the state from its beginning unless it is playing already, and stops the others of its layer (or all).
		public bool Play(string animation, PlayMode mode)
		{
			Sync();
			AnimationState state = Find(animation);
			if (state == null)
			{
				Debug.LogWarning("Animation: there is no state named " + animation + " to play.");
				return false;
			}
			foreach (AnimationState s in States)
			{
				if (s != state && (mode == PlayMode.StopAll || s.layer == state.layer))
				{
					s.RawEnabled = false;
					s.RawTime = 0f;
				}
			}
			if (!state.RawEnabled)
			{
				state.RawEnabled = true;
				state.RawTime = 0f;
			}
			state.weight = 1f;
			return true;
		}

		// Nothing is blended here: the fade is immediate.
		public void CrossFade(string animation)
		{
			Play(animation, PlayMode.StopSameLayer);
		}

		public void CrossFade(string animation, float fadeLength)
		{
			Play(animation, PlayMode.StopSameLayer);
		}

		// Plays the state once everything playing now has stopped (at once when nothing plays).
		public void PlayQueued(string animation)
		{
			Sync();
			if (Find(animation) == null)
			{
				Debug.LogWarning("Animation: there is no state named " + animation + " to play.");
				return;
			}
			if (AnyPlaying())
			{
				queued.Add(animation);
			}
			else
			{
				Play(animation, PlayMode.StopSameLayer);
			}
		}

		public void CrossFadeQueued(string animation)
		{
			PlayQueued(animation);
		}

		public void CrossFadeQueued(string animation, float fadeLength)
		{
			PlayQueued(animation);
		}

		public void Stop()
		{
			Sync();
			foreach (AnimationState s in States)
			{
				s.RawEnabled = false;
				s.RawTime = 0f;
			}
			queued.Clear();
		}

		public void Stop(string name)
		{
			Sync();
			AnimationState s = Find(name);
			if (s != null)
			{
				s.RawEnabled = false;
				s.RawTime = 0f;
			}
			queued.Remove(name);
		}

		public bool isPlaying
		{
			get
			{
				Sync();
				return AnyPlaying();
			}
		}

		public bool IsPlaying(string name)
		{
			Sync();
			AnimationState s = Find(name);
			return s != null && s.RawEnabled;
		}

		bool AnyPlaying()
		{
			foreach (AnimationState s in States)
			{
				if (s.RawEnabled)
				{
					return true;
				}
			}
			return false;
		}

		// Seconds of game time until the state stops by itself (infinite when it does not).
		static float Remaining(AnimationState s)
		{
			return s.StopsAtEnd ? Mathf.Max(0f, s.length - s.RawTime) / s.speed : float.PositiveInfinity;
		}

		// Runs the playing states on to the current game time: a Once clip stops (and rewinds) at its end, a queued
		// clip starts when everything else has stopped, ClampForever holds at the end, the others run on. Only on an
		// enabled component of an active object.
		internal void Sync()
		{
			float now = Time.time;
			if (!enabled || gameObject == null || !gameObject.activeInHierarchy)
			{
				syncedAt = now;
				return;
			}
			float left = now - syncedAt;
			while (left > 0f)
			{
				// Run on to the next moment a clip ends by itself, or to now.
				float step = left;
				foreach (AnimationState s in States)
				{
					if (s.RawEnabled)
					{
						step = Mathf.Min(step, Remaining(s));
					}
				}
				foreach (AnimationState s in States)
				{
					if (!s.RawEnabled)
					{
						continue;
					}
					if (Remaining(s) <= step)
					{
						s.RawEnabled = false;
						s.RawTime = 0f;
						continue;
					}
					s.RawTime += step * s.speed;
					if (s.EffectiveWrapMode == WrapMode.ClampForever && s.RawTime > s.length)
					{
						s.RawTime = s.length;
					}
				}
				left -= step;
				if (AnyPlaying())
				{
					continue;
				}
				if (queued.Count == 0)
				{
					break;
				}
				AnimationState q = Find(queued[0]);
				queued.RemoveAt(0);
				if (q != null)
				{
					q.RawEnabled = true;
					q.RawTime = 0f;
					q.weight = 1f;
				}
			}
			syncedAt = now;
		}
	}
}
