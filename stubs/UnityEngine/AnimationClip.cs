// Stand-in for UnityEngine.AnimationClip: a named length of animation (the host sets length and wrapMode); no curves.
namespace UnityEngine {
	public enum WrapMode { Default = 0, Once = 1, Loop = 2, ClampForever = 8 }

	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

	public enum QueueMode { CompleteOthers = 0 }

	public enum AnimationPlayMode { Stop = 0 }

	public sealed class AnimationClip : Object {
		public float length { get; set; }
		public WrapMode wrapMode { get; set; }
	}
}
