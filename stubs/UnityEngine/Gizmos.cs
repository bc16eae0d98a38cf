// Stand-in for UnityEngine.Gizmos: draw calls are recorded in a list the host can read (and clear).
using System.Collections.Generic;

namespace UnityEngine {
	public static class Gizmos {
		public struct DrawCall {
			public string kind; // "Line" or "Sphere"
			public Vector3 from, to; // a sphere has its centre in from
			public float radius;
			public Color color;
		}

		public static readonly List<DrawCall> drawn = new List<DrawCall>();

		public static Color color { get; set; } = Color.white;

		public static void DrawLine(Vector3 from, Vector3 to) {
			drawn.Add(new DrawCall { kind = "Line", from = from, to = to, color = color });
		}

		public static void DrawSphere(Vector3 center, float radius) {
			drawn.Add(new DrawCall { kind = "Sphere", from = center, radius = radius, color = color });
		}
	}
}
