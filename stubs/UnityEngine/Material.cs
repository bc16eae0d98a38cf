// Stand-in for UnityEngine.Material: a shader reference and a bag of named properties.
using System.Collections.Generic;

namespace UnityEngine {
	public class Material : Object {
		Dictionary<string, object> props = new Dictionary<string, object>();
		internal Renderer owner; // the renderer that made this copy through Renderer.material

		public Material(Shader shader) { this.shader = shader; }

		Material() {} // a blank asset that Resources loads

		internal Material(Material source) {
			name = source.name;
			shader = source.shader;
			props = new Dictionary<string, object>(source.props);
		}

		public Shader shader { get; set; }

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

		// _Color and _MainTex (what color and mainTexture stand for) always exist; others once set
		public bool HasProperty(string propertyName) {
			return propertyName == "_Color" || propertyName == "_MainTex" || props.ContainsKey(propertyName);
		}

		public void SetColor(string propertyName, Color color) { props[propertyName] = color; }
		public void SetFloat(string propertyName, float value) { props[propertyName] = value; }
		public void SetTexture(string propertyName, Texture texture) { props[propertyName] = texture; }
		public void SetVector(string propertyName, Vector4 vector) { props[propertyName] = vector; }

		// unset colours read white, as most shaders declare them
		public Color GetColor(string propertyName) {
			object v;
			return props.TryGetValue(propertyName, out v) && v is Color ? (Color)v : Color.white;
		}
		public float GetFloat(string propertyName) {
			object v;
			return props.TryGetValue(propertyName, out v) && v is float ? (float)v : 0f;
		}
		public Texture GetTexture(string propertyName) {
			object v;
			return props.TryGetValue(propertyName, out v) ? v as Texture : null;
		}
		public Vector4 GetVector(string propertyName) {
			object v;
			return props.TryGetValue(propertyName, out v) && v is Vector4 ? (Vector4)v : new Vector4(0, 0, 0, 0);
		}

		public void CopyPropertiesFromMaterial(Material mat) { props = new Dictionary<string, object>(mat.props); }

		// nothing is drawn
		public bool SetPass(int pass) { return true; }

		protected internal override void OnInstantiated(Object original) {
			props = new Dictionary<string, object>(props);
			owner = null;
		}
	}
}
