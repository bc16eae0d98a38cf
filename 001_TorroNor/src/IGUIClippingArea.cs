// An area that shows its contents through its own camera (GUIScrollArea); buttons and draggers inside it map the cursor through it.
using UnityEngine;

public interface IGUIClippingArea
{
	bool cursorIsInsideArea { get; }
	Vector2 inputPositionOffset { get; }
}
