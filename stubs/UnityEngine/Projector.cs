// Stand-in for UnityEngine.Projector: a component with no settings the code uses.
namespace UnityEngine {
	public sealed class Projector : Behaviour {}
}
