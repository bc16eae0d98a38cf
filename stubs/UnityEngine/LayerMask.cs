// Stand-in for UnityEngine.LayerMask: layer names to numbers.
using System.Collections.Generic;

namespace UnityEngine {
	public struct LayerMask {
		// host: layer names by number (the project's layer table); Unity's built-in ones are first, user layers
		// start at 8. An unknown name gives -1, as in Unity.
		public static readonly List<string> layerNames = new List<string> {
			"Default", "TransparentFX", "Ignore Raycast", "", "Water", "", "", "", "GUI", "GUIBake"
		};

		public static int NameToLayer(string layerName) { return string.IsNullOrEmpty(layerName) ? -1 : layerNames.IndexOf(layerName); }
	}
}
