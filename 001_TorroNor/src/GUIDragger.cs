/*
 * Lets the user drag a GUI element with the left mouse button inside its container and mirrors the
 * element's position as 0-to-1 xPercentage and yPercentage properties. The constructor resolves
 * the dragee, the container and the dragee's "bounds" rect, and messages then drive it.
 * "initialise" arms onChange, "tick" polls the mouse, and "insideClippingArea" supplies a cursor
 * position offset. While dragging, ProcessMouse writes the bounds offsets and the percentages from
 * the cursor. While idle, writes to the percentages move the bounds offsets through onChange. Both
 * directions scale by the drag area returned from GetDragBounds.
 */
using UnityEngine;
using System;
using TorroNor;
//------------------------------------------------------------------------------

public partial class GUIDragger : Neuron
{
    private const int MOUSE_NONE = -1;
    private const int MOUSE_LEFT = 0;
    private const int MOUSE_MIDDLE = 1;
    private const int MOUSE_RIGHT = 2;

    private GUIObject               _dragee;
    private GUIObject               _container;
    private GUIRect                 _drageeBounds;
    private IGUIClippingArea        _clippingArea;

    private TimelineNeuron          _onDrag;
    /// <summary>
    /// Cursor position minus the bounds offsets at the moment of the press, so the grabbed point
    /// stays under the cursor instead of the rect's corner jumping to it.
    /// </summary>
    private Vector2                 _clickOffset = Vector2.zero;

    private Neuron                  _xPercentage;
    private Neuron                  _yPercentage;

    /// <summary>
    /// True from a left press inside the dragee until the left button is no longer held; while
    /// true, onChange does not reposition the rect.
    /// </summary>
    private bool                    _dragging;
    private bool                    _initialised;
    //------------------------------------------------------------------------------

    public GUIDragger( Neuron parent, CreationParameters parameters ) : base( parent, parameters )
    {
        // Both children are optional: without "dragee" the parent is dragged, and without
        // "container" the dragee's own parent is used.
        Neuron draggeeNeuron = tryGetChild( "dragee" );
        Neuron contanerNeuron = tryGetChild( "container" );
        if( draggeeNeuron == null )
        {
            _dragee = getParent() as GUIObject;
        }
        else
        {
            _dragee = draggeeNeuron.NeuronRef as GUIObject;
        }
        if( _dragee == null )
        {
            Debug.LogError( "The dragee must be a GUIObject" );
            // Returning here leaves _container and _drageeBounds null.
            return;
        }

        if( contanerNeuron == null )
        {
            _container = _dragee.getParent() as GUIObject;
        }
        else
        {
            _container = contanerNeuron.NeuronRef as GUIObject;
        }
        if( _container == null )
        {
            Debug.LogError( "The container must be a GUIObject" );
            return;
        }

        // The offsets and size of the dragee's "bounds" child are what the drag and the ratio
        // setters change.
        _drageeBounds = _dragee.getChild( "bounds" ) as GUIRect;

        this.VerifyProperty( "enabled", true );
        // VerifyProperty returns the property neuron, which is kept so its Number can be read and
        // written directly.
        _xPercentage = this.VerifyProperty( "xPercentage", 0.0 );
        _yPercentage = this.VerifyProperty( "yPercentage", 0.0 );
        _onDrag = tryGetChild( "Drag" ) as TimelineNeuron;
    }
    //------------------------------------------------------------------------------

    private void Initialise()
    {
        _initialised = true;
    }
    //------------------------------------------------------------------------------

    private void Update()
    {
        ProcessInput( (Rect)_dragee.screenBounds );
    }
    //------------------------------------------------------------------------------

    public override bool onChange( string changePath )
    {
        // Changes arriving before the "initialise" message are accepted but ignored.
        if( !_initialised )
        {
            return true;
        }

        // Only outside a drag do percentage writes move the rect; during a drag ProcessMouse
        // writes both offsets and percentages itself. Example: dragArea.x 200 and xPercentage set
        // to 0.25 gives xoffset 50.
        if( !_dragging )
        {
            // One change moves one axis, chosen by the first of the two names the path contains.
            if( changePath.Contains( "xPercentage" ) )
            {
                Vector2 dragArea;
                GetDragBounds( out dragArea );

                _drageeBounds.xoffset = (float)_xPercentage.Number * dragArea.x;
            }
            else if( changePath.Contains( "yPercentage" ) )
            {
                Vector2 dragArea;
                GetDragBounds( out dragArea );

                _drageeBounds.yoffset = (float)_yPercentage.Number * dragArea.y;
            }
        }

        return true;
    }
    //------------------------------------------------------------------------------

    public void SetYRatio( float ratio )
    {
        // The ratio is clamped to 0..1 of the container's on-screen height, so 0.3 of a 400-pixel
        // container gives a 120-pixel-high rect and 1.5 gives the full 400.
        _drageeBounds.height = _container.screenBounds.height * Mathf.Clamp01( ratio );
    }
    //------------------------------------------------------------------------------

    public void SetXRatio( float ratio )
    {
        _drageeBounds.width = _container.screenBounds.width * Mathf.Clamp01( ratio );
    }
    //------------------------------------------------------------------------------

    private void ProcessInput( Rect? bounds )
    {
        ProcessMouse( _dragee.screenBounds );
    }
    //------------------------------------------------------------------------------

    private void ProcessMouse( Rect? bounds )
    {
        Vector2 offset = Vector2.zero;
        if( _clippingArea != null && _clippingArea.cursorIsInsideArea )
        {
            offset = _clippingArea.inputPositionOffset;
        }

        // Input.mousePosition counts y up from the screen bottom; subtracting it from ScreenHeight
        // flips it to the GUI's top-down y, and the clipping offset is added only while the cursor
        // is inside that area.
        Vector2 mousePosition = new Vector2( Input.mousePosition.x, Facades<GUILayoutFacade>.Instance.ScreenHeight - Input.mousePosition.y ) + offset;
        Rect rect = Rect.MinMaxRect( 0, 0, 0, 0 );
        if( bounds.HasValue )
        {
            rect = bounds.Value;
        }

        // See if we need to start drag
        if( bounds.HasValue && rect.Contains( mousePosition ) && Input.GetMouseButtonDown( MOUSE_LEFT ) )
        {
            // Keeps where in the rect the press landed: a press at x 130 with xoffset 100 stores
            // 30, so later frames set xoffset to the cursor x minus 30.
            _clickOffset.x = mousePosition.x - _drageeBounds.xoffset;
            _clickOffset.y = mousePosition.y - _drageeBounds.yoffset;

            _dragging = true;
        }
        else if( !Input.GetMouseButton( MOUSE_LEFT ) )
        {
            // No button pressed so reset
            _dragging = false;
        }

        // If we are dragging, calculate the percentage bar width to provide the new value
        if( _dragging )
        {
            Vector2 newOffset = mousePosition - _clickOffset;
            Vector2 dragArea;
            GetDragBounds( out dragArea );

            // Offsets are clamped to 0..dragArea, so the rect stays in the drag area: dragArea.x
            // 200 and newOffset.x 250 gives xoffset 200 and xPercentage 1.
            _drageeBounds.xoffset = Mathf.Clamp( newOffset.x, 0, dragArea.x );
            _drageeBounds.yoffset = Mathf.Clamp( newOffset.y, 0, dragArea.y );

			// A zero or negative drag area reports 0 rather than dividing by it.
			if( dragArea.x <= 0 )
			{
            	_xPercentage.Number = 0;
			}
			else
			{
				_xPercentage.Number = _drageeBounds.xoffset / dragArea.x;
			}

			if( dragArea.y <= 0 )
			{
            	_yPercentage.Number = 0;
			}
			else
			{
            	_yPercentage.Number = _drageeBounds.yoffset / dragArea.y;
			}

            if( _onDrag != null )
            {
                // The Drag timeline is reset and started again on every frame the drag continues.
                _onDrag.reset();
                _onDrag.start();
            }
        }
    }
    //------------------------------------------------------------------------------

    public override void onMessage( Neuron messageItem, Neuron resultItem )
    {
        base.onMessage( messageItem, resultItem );

        string messageName = messageItem.getName();
        switch( messageName )
        {
            case "initialise":
            {
                Initialise();
                break;
            }
            case "tick":
            {
                Update();
                break;
            }
            case "insideClippingArea":
            {
                // The message text names the neuron used as the clipping area; it stays in use
                // until another such message arrives.
                _clippingArea = (IGUIClippingArea)(object)getNeuron( messageItem.Text );
                break;
            }
        }
    }
}
