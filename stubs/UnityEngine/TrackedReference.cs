// Stand-in for UnityEngine.TrackedReference: the base of AnimationState, with Unity's null-compare and bool.
namespace UnityEngine {
	public class TrackedReference {
		public static bool operator ==(TrackedReference x, TrackedReference y) { return ReferenceEquals(x, y); }
		public static bool operator !=(TrackedReference x, TrackedReference y) { return !ReferenceEquals(x, y); }
		public static implicit operator bool(TrackedReference exists) { return !ReferenceEquals(exists, null); }

		public override bool Equals(object o) { return ReferenceEquals(this, o); }
		public override int GetHashCode() { return base.GetHashCode(); }
	}
}
