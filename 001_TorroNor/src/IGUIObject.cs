// A node that GUI objects can be laid out in: a GUIObject or a GUIScreenDock.
using UnityEngine;

public interface IGUIObject
{
	GameObject gameObject { get; }
	Rect screenBounds { get; }
	float depth { get; }
	bool active { get; set; }
}
