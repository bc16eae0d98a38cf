// Stand-in for UnityEngine.Renderer (and MeshRenderer, SkinnedMeshRenderer): holds materials; reading material(s) gives per-renderer copies.
namespace UnityEngine {
	public class Renderer : Component {
		Material[] shared = new Material[0];

		public bool enabled { get; set; } = true;
		public bool castShadows { get; set; } = true;
		public bool receiveShadows { get; set; } = true;

		public Material sharedMaterial {
			get { return shared.Length > 0 ? shared[0] : null; }
			set {
				if (shared.Length == 0) shared = new Material[1];
				shared[0] = value;
			}
		}

		// a copy made for this renderer on first read; later reads give the same copy
		public Material material {
			get { return shared.Length > 0 ? Instance(0) : null; }
			set { sharedMaterial = value; }
		}

		public Material[] materials {
			get {
				Material[] r = new Material[shared.Length];
				for (int i = 0; i < r.Length; i++) r[i] = Instance(i);
				return r;
			}
			set { shared = value == null ? new Material[0] : (Material[])value.Clone(); }
		}

		Material Instance(int i) {
			Material m = shared[i];
			if (m != null && m.owner == this) return m;
			// an empty slot gets a fresh default material, as the engine would show one
			Material copy = m != null ? new Material(m) : new Material((Shader)null) { name = "Default-Material" };
			copy.name += " (Instance)";
			copy.owner = this;
			return shared[i] = copy;
		}

		protected internal override void OnInstantiated(Object original) {
			shared = (Material[])shared.Clone();
		}
	}

	public class MeshRenderer : Renderer {}

	public class SkinnedMeshRenderer : Renderer {}
}
