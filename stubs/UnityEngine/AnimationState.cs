// Stand-in for UnityEngine.AnimationState: the play state of one clip on an Animation (time, speed, weight, ...).
namespace UnityEngine {
	public sealed class AnimationState : TrackedReference {
		internal float fadeTarget, fadeRate; // weight moves towards fadeTarget by fadeRate per second
		internal bool fading, stopAfterFade;

		internal AnimationState(string name, AnimationClip clip) {
			this.name = name;
			this.clip = clip;
			wrapMode = clip != null ? clip.wrapMode : WrapMode.Default;
		}

		public string name { get; private set; }
		public AnimationClip clip { get; internal set; }
		public float length { get { return clip != null ? clip.length : 0f; } }

		// playing: the Animation advances an enabled state each frame
		public bool enabled { get; set; }
		public float time { get; set; }
		public float normalizedTime {
			get { return length > 0 ? time / length : 0f; }
			set { time = value * length; }
		}
		public float speed { get; set; } = 1f;
		public float weight { get; set; }
		public int layer { get; set; }
		public WrapMode wrapMode { get; set; }

		internal AnimationState Copy() { return (AnimationState)MemberwiseClone(); }
	}
}
