// Stand-in for UnityEngine.AudioSource, AudioClip and AudioListener: keep settings and record what was played; no sound.
using System.Collections.Generic;

namespace UnityEngine {
	public sealed class AudioClip : Object {}

	public sealed class AudioListener : Behaviour {}

	public sealed class AudioSource : Behaviour {
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool bypassEffects { get; set; }

		// from Play() (with a clip) until Stop(); nothing plays, so nothing ends by itself
		public bool isPlaying { get; private set; }

		// what PlayOneShot was given, oldest first
		public List<KeyValuePair<AudioClip, float>> oneShots = new List<KeyValuePair<AudioClip, float>>();

		public void Play() { isPlaying = clip != null; }

		public void Stop() { isPlaying = false; }

		public void PlayOneShot(AudioClip clip, float volumeScale) {
			oneShots.Add(new KeyValuePair<AudioClip, float>(clip, volumeScale));
		}

		protected internal override void OnInstantiated(Object original) {
			oneShots = new List<KeyValuePair<AudioClip, float>>(oneShots);
		}
	}
}
