// Stand-in for UnityEngine.Shader: a named shader; Find knows every name.
using System.Collections.Generic;

namespace UnityEngine {
	public sealed class Shader : Object {
		static Dictionary<string, Shader> found = new Dictionary<string, Shader>();

		// every name is found; the same name gives the same shader
		public static Shader Find(string name) {
			Shader s;
			if (!found.TryGetValue(name, out s) || s.destroyed) found[name] = s = new Shader { name = name };
			return s;
		}
	}
}
