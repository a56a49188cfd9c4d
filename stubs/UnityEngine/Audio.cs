// Stand-in for the Unity engine: AudioSource and AudioClip. No sound is made; a played clip runs on game Time.
namespace UnityEngine
{
	public class AudioClip : Object
	{
		// Seconds the clip lasts (set by whatever loads the clip).
		public float length { get; internal set; }
	}

	public class AudioSource : Behaviour
	{
		AudioClip playingClip;
		float playedAt;
		bool playing;
		float sourceVolume = 1f;

		public AudioClip clip { get; set; }

		public bool loop { get; set; }

		// 0 to 1.
		public float volume
		{
			get { return sourceVolume; }
			set { sourceVolume = Mathf.Clamp01(value); }
		}

		// Plays clip from its start.
		public void Play()
		{
			playingClip = clip;
			playing = clip != null;
			playedAt = Time.time;
		}

		public void Stop()
		{
			playing = false;
		}

		// Plays the clip once over whatever plays already; no sound is made.
		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
		}

		// From Play until Stop, or until the clip's length has passed when it does not loop.
		public bool isPlaying
		{
			get
			{
				if (playing && !loop && Time.time - playedAt >= playingClip.length)
				{
					playing = false;
				}
				return playing;
			}
		}
	}
}
