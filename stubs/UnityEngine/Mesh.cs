// Stand-in for UnityEngine.Mesh and MeshFilter: keep the geometry arrays they are given.
namespace UnityEngine {
	public sealed class Mesh : Object {
		public Vector3[] vertices { get; set; }
		public int[] triangles { get; set; }
		public Vector2[] uv { get; set; }
		public Vector2[] uv2 { get; set; }
		public Color[] colors { get; set; }
	}

	public sealed class MeshFilter : Component {
		public Mesh mesh { get; set; }
	}
}
