// Stand-in for UnityEngine.Event: the current GUI event, set by the frame step (Repaint) or by the host.
namespace UnityEngine {
	public enum EventType { KeyDown = 4, Repaint = 7 }

	public sealed class Event {
		public static Event current { get; set; }

		public EventType type { get; set; }
		public KeyCode keyCode { get; set; }
	}
}
