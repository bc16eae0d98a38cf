// The other part of GUIDragger: the dragee's free travel space inside its container.
using UnityEngine;

public partial class GUIDragger
{
    // For example a 50 wide dragee in a 250 wide container has 200 to travel; a dragee as large
    // as or larger than its container gets 0 or less.
    private void GetDragBounds( out Vector2 dragArea )
    {
        Rect container = _container.screenBounds;
        Rect dragee = _dragee.screenBounds;
        dragArea = new Vector2( container.width - dragee.width, container.height - dragee.height );
    }
}
