// Stand-in for UnityEngine.Input: mouse, keys, axes and touches as the host sets them; button edges per frame.
using System.Collections.Generic;

namespace UnityEngine {
	public static class Input {
		static bool[] held = new bool[3], now = new bool[3], before = new bool[3];
		static HashSet<KeyCode> keys = new HashSet<KeyCode>();
		static Dictionary<string, float> axes = new Dictionary<string, float>();

		public static Vector3 mousePosition { get; set; }

		// the text typed in one frame: the host sets it before a Step, and the Step clears it
		public static string inputString { get; set; } = "";

		public static Touch[] touches { get; set; } = new Touch[0];

		// typed text means a key is down in that frame
		public static bool anyKey { get { return keys.Count > 0 || inputString.Length > 0 || now[0] || now[1] || now[2]; } }

		// host side: takes effect at the next Step
		public static void SetMouseButton(int button, bool down) { held[button] = down; }

		public static void SetKey(KeyCode key, bool down) {
			if (down) keys.Add(key);
			else keys.Remove(key);
		}

		public static void SetAxis(string axisName, float value) { axes[axisName] = value; }

		public static float GetAxisRaw(string axisName) {
			float v;
			return axes.TryGetValue(axisName, out v) ? v : 0f;
		}

		public static bool GetMouseButton(int button) { return button >= 0 && button < 3 && now[button]; }

		public static bool GetMouseButtonDown(int button) { return GetMouseButton(button) && !before[button]; }

		public static bool GetMouseButtonUp(int button) { return button >= 0 && button < 3 && !now[button] && before[button]; }

		internal static void NextFrame() {
			now.CopyTo(before, 0);
			held.CopyTo(now, 0);
		}

		internal static void Reset() {
			held = new bool[3];
			now = new bool[3];
			before = new bool[3];
			keys.Clear();
			axes.Clear();
			mousePosition = Vector3.zero;
			inputString = "";
			touches = new Touch[0];
		}
	}

	// the host makes touches with the setters
	public struct Touch {
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	public enum TouchPhase {
		Began = 0,
		Moved = 1,
		Stationary = 2,
		Ended = 3,
		Canceled = 4
	}

	public enum KeyCode {
		Delete = 127,
		RightArrow = 275,
		LeftArrow = 276
	}
}
