// Stand-in for UnityEngine.Physics, RaycastHit and Rigidbody: ray casts against collider boxes; nothing moves.
namespace UnityEngine {
	public sealed class Rigidbody : Component {}

	public struct RaycastHit {
		public Vector3 point { get; internal set; }
		public Vector3 normal { get; internal set; }
		public float distance { get; internal set; }
		public Vector2 textureCoord { get; internal set; }
		public Collider collider { get; internal set; }
		public Transform transform { get { return collider != null ? collider.transform : null; } }
	}

	public static class Physics {
		// the nearest enabled collider whose world bounds the ray crosses within distance
		// (layer 2, "Ignore Raycast", is skipped as by Unity's default mask)
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance) {
			hitInfo = new RaycastHit();
			bool found = false;
			foreach (Collider c in Object.FindObjectsOfType(typeof(Collider))) {
				RaycastHit h;
				if (c.gameObject.layer != 2 && c.Raycast(ray, out h, distance) && (!found || h.distance < hitInfo.distance)) {
					hitInfo = h;
					found = true;
				}
			}
			return found;
		}
	}
}
