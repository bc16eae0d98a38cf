// Stand-in for UnityEngine.HideFlags: editor visibility flags, recorded only.
namespace UnityEngine {
	public enum HideFlags {
		HideInHierarchy = 1
	}
}
