// Stand-in for UnityEngine.GUI, GUILayout and GUILayoutOption: immediate-mode calls are recorded for the host, and a
// button reports a click the host queued for its text.
using System.Collections.Generic;

namespace UnityEngine {
	public static class GUI {
		public static bool enabled { get; set; } = true;
	}

	public sealed class GUILayoutOption {}

	public static class GUILayout {
		// what the last frame that drew anything drew, as "Label:text" / "Button:text", in call order
		public static readonly List<string> drawn = new List<string>();
		static int drawnFrame = -1;

		// host: texts of buttons to be clicked; each click is used by the next enabled Button with that text
		public static readonly List<string> clicks = new List<string>();

		public static void BeginVertical(params GUILayoutOption[] options) {}
		public static void EndVertical() {}

		static void Record(string item) {
			if (drawnFrame != Time.frameCount) { drawn.Clear(); drawnFrame = Time.frameCount; }
			drawn.Add(item);
		}

		public static void Label(string text, params GUILayoutOption[] options) { Record("Label:" + text); }

		public static bool Button(string text, params GUILayoutOption[] options) {
			Record("Button:" + text);
			return GUI.enabled && clicks.Remove(text);
		}
	}
}
