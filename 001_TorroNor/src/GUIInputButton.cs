/*
 * Turns mouse input over a GUI object into button interactions (Over, Press, Held, Release, Leave)
 * and forwards each one to optional synapse children and, when one is set, to an editor object. On
 * each "tick" message, Update calls ProcessInput, which asks ProcessMouse for the interaction.
 * ProcessMouse is a per-frame state machine keyed on the previous interaction, the last button and
 * whether the cursor is inside the object's screen bounds. The nested Events class maps each
 * interaction to its synapse and editor callbacks. Press records where a drag starts, and Held on
 * an object whose "dragOnHeld" is true moves it within its parent. The activate, deactivate,
 * interactive and noninteractive messages set the "enabled" property, which gates all of this.
 */
using UnityEngine;
using System;
using TorroNor;
//------------------------------------------------------------------------------

public class GUIInputButton : NeuronEx
{
    private const int MOUSE_NONE = -1;
    private const int MOUSE_LEFT = 0;
    private const int MOUSE_MIDDLE = 2;
    private const int MOUSE_RIGHT = 1;

    private GUIObject               _guiObject;
    public GUIEd_Object             _editorObject;
    private Events                  _internalEvents;

    /// <summary>
    /// Button behind the last interaction. ProcessMouse clears it to -1 on each call and sets it
    /// only on Press, Held and Release, so the next call knows which button to follow.
    /// </summary>
    private int                     _mouseButton = MOUSE_NONE;
    private int                     _fingerId = MOUSE_NONE;

    /// <summary>
    /// Last interaction returned by ProcessMouse, read back as the previous state on the next call.
    /// </summary>
    private InteractionType         _interaction;

    /// <summary>
    /// The button is enabled only when both _interactive and _active are true. Because _active
    /// starts false, any of the four state messages leaves it disabled until "activate" arrives.
    /// </summary>
    private bool                    _interactive = true;
    private bool                    _touchInsideBounds;
    private bool                    _active;
    /// <summary>
    /// Whether the cursor is counted as over the bounds. Over is reported only when this turns from
    /// false to true, and an outside Leave or Release only when it turns from true to false.
    /// </summary>
    private bool                    _over;

    /// <summary>
    /// Cursor position in GUI coordinates from the latest ProcessMouse; on Press it is copied, with
    /// the object's offsets, into the three fields below for ProcessDrag.
    /// </summary>
    private Vector2                 _currentPosition;
    private Vector2                 _pressPosition;
    private float                   _pressXOffset;
    private float                   _pressYOffset;

    /// <summary>
    /// Button still held when the cursor left during Held; coming back inside while it is set
    /// yields a fresh Press.
    /// </summary>
    private int                     _heldOutside = MOUSE_NONE;

    /// <summary>
    /// When true, leaving the bounds while over reports Release instead of Leave.
    /// </summary>
    public bool                     _releaseOutside;
    private IGUIClippingArea        _clippingArea;
    //------------------------------------------------------------------------------

    public GUIInputButton( Neuron parent, CreationParameters parameters ) : base( parent, parameters )
    {
        Neuron container = tryGetChild( "container" );
        if( container == null )
        {
            _guiObject = getParent() as GUIObject;
        }
        else
        {
            _guiObject = container.NeuronRef as GUIObject;
        }

        if( _guiObject == null )
        {
            Debug.LogError( "A GUIInputButton must be a child of a GUIObject" );
        }

        this.VerifyProperty( "enabled", true );

        // Events looks up its synapse children once, here, so children added later are not seen.
        _internalEvents = new Events( this );
    }
    //------------------------------------------------------------------------------

    public bool Enabled
    {
        get
        {
            return getBoolean( "enabled" );
        }
        set
        {
            setValue( "enabled", value );
        }
    }
    //------------------------------------------------------------------------------

    public override void onMessage( Neuron messageItem, Neuron resultItem )
    {
        base.onMessage( messageItem, resultItem );

        string messageName = messageItem.getName();
        switch( messageName )
        {
            case "tick":
            {
                Update();
                break;
            }
            case "insideClippingArea":
            {
                _clippingArea = (IGUIClippingArea)(object)getNeuron( messageItem.Text );
                break;
            }
            case "interactive":
            {
                _interactive = true;
                Enabled = ( _active && _interactive );
                break;
            }
            case "noninteractive":
            {
                _interactive = false;
                Enabled = ( _active && _interactive );
                break;
            }
            case "activate":
            {
                _active = true;
                Enabled = ( _active && _interactive );
                break;
            }
            case "deactivate":
            {
                // Null bounds count as outside, so a button still marked over emits Leave (or
                // Release) before it is disabled.
                ProcessInput( null );
                _active = false;
                Enabled = ( _active && _interactive );
                if( _editorObject != null )
                {
                    _editorObject.ObjectStateChanged( messageName );
                }
                break;
            }
        }
    }
    //------------------------------------------------------------------------------

    private void Update()
    {
        // While disabled, only the button is cleared; _interaction and _over keep their values.
        if( !Enabled )
        {
            // Reset Mouse state...
            _mouseButton = MOUSE_NONE;
            return;
        }

        // Input is skipped until the GUI object reports it is initialised.
        if( _guiObject.initialised )
        {
            ProcessInput( _guiObject.screenBounds );
        }
    }
    //------------------------------------------------------------------------------

    private void ProcessInput( Rect? bounds )
    {
        _interaction = ProcessMouse( bounds );
        if( _interaction != InteractionType.None )
        {
            _internalEvents.Trigger( _interaction );
            if( _editorObject != null )
            {
                _editorObject.ObjectStateChanged( _interaction.ToString() );
            }

            // Press captures the cursor position and the object's offsets; ProcessDrag measures
            // every later Held frame against them.
            if( _interaction == InteractionType.Press )
            {
                _pressPosition  = _currentPosition;
                _pressXOffset   = _guiObject.bounds.xoffset;
                _pressYOffset   = _guiObject.bounds.yoffset;
            }

            if( _interaction == InteractionType.Held )
            {
                // dragOnHeld is read from the GUI object, not from this button.
                if( _guiObject.getBoolean( "dragOnHeld" ) )
                {
                    ProcessDrag();
                }
            }
        }
    }
    //------------------------------------------------------------------------------

    private void ProcessDrag()
    {
        // On an axis anchored right or bottom, the cursor movement is negated before it is added,
        // so moving 30 to the right lowers xoffset by 30.
        Vector2 offset = _currentPosition - _pressPosition;
        if( _guiObject.anchor.right )
        {
            offset.x = -offset.x;
        }
        if( _guiObject.anchor.bottom )
        {
            offset.y = -offset.y;
        }

        IGUIObject parent = _guiObject.getParent() as IGUIObject;

        Rect bounds = _guiObject.screenBounds;
        Rect parentBounds = parent.screenBounds;
        // The object may move from 0 up to the parent's size minus its own on each axis.
        float xRange = parentBounds.width - bounds.width;
        float yRange = parentBounds.height - bounds.height;

        float unclampedX = _pressXOffset + offset.x;
        float unclampedY = _pressYOffset + offset.y;
        float newX = Mathf.Clamp( unclampedX, 0, xRange );
        float newY = Mathf.Clamp( unclampedY, 0, yRange );

        _guiObject.bounds.xoffset = newX;
        _guiObject.bounds.yoffset = newY;
        // The part clamped away is published as overflow. With a press xoffset of 40, a cursor 100
        // further right and an xRange of 120, the unclamped value is 140, xoffset becomes 120 and
        // dragOverflowX is 20.
        _guiObject.setValue( "dragOverflowX", (double)Mathf.Abs( unclampedX - newX ) );
        _guiObject.setValue( "dragOverflowY", (double)Mathf.Abs( unclampedY - newY ) );
    }
    //------------------------------------------------------------------------------

    private InteractionType ProcessMouse( Rect? bounds )
    {
        // Update
        InteractionType oldState = _interaction;
        // oldMouseButton and oldState let this frame continue a press begun on an earlier frame.
        int oldMouseButton = _mouseButton;

        _mouseButton = -1;

        Vector2 offset = Vector2.zero;
        if( _clippingArea != null && _clippingArea.cursorIsInsideArea )
        {
            offset = _clippingArea.inputPositionOffset;
        }

        _currentPosition = new Vector2( Input.mousePosition.x, Facades<GUILayoutFacade>.Instance.ScreenHeight - Input.mousePosition.y ) + offset;
        // No bounds counts as outside, which is how the "deactivate" message forces a Leave.
        if( bounds.HasValue == false || bounds.Value.Contains( _currentPosition ) == false )
        {
            // Going outside from Held, with the button not released this frame, remembers that
            // button; while it is remembered, it is forgotten once that button is released
            // outside.
            if( _heldOutside == -1 )
            {
                if( oldState == InteractionType.Held )
                {
                    if( Input.GetMouseButtonUp( oldMouseButton ) == false )
                    {
                        _heldOutside = oldMouseButton;
                    }
                }
            }
            else if( _heldOutside == MOUSE_RIGHT )
            {
				if( Input.GetMouseButtonUp( MOUSE_RIGHT ) )
				{
                	_heldOutside = MOUSE_NONE;
					// fall through
				}
			}
            else if( _heldOutside == MOUSE_LEFT )
            {
				if( Input.GetMouseButtonUp( MOUSE_LEFT ) )
				{
                	_heldOutside = MOUSE_NONE;
					// fall through
				}
			}

            // Only the first outside frame after being over reports anything; later outside frames
            // return None.
            if( _over )
            {
                _over = false;
                if( _releaseOutside )
				{
                	return InteractionType.Release;
				}
				else
				{
                	return InteractionType.Leave;
				}
            }
            else
            {
                _over = false;
                return InteractionType.None;
            }
        }

        // Being inside uses up the remembered button: if it is left or right it becomes a Press
        // below, and it is cleared either way.
        int oldHeldOutside = _heldOutside;
        _heldOutside = MOUSE_NONE;

        // Left is checked before right, so a left press wins when both buttons act in the same
        // frame.
        if( Input.GetMouseButtonDown( MOUSE_LEFT ) || oldHeldOutside == MOUSE_LEFT )
        {
            _over = true;
            _mouseButton = MOUSE_LEFT;
            return InteractionType.Press;
        }
        // Release is reported only when the previous interaction was Held and that button went up
        // this frame; clearing _over makes the next frame inside report Over again.
        if( oldState == InteractionType.Held && oldMouseButton == MOUSE_LEFT && Input.GetMouseButtonUp( MOUSE_LEFT ) )
        {
            _over = false;
            _mouseButton = MOUSE_LEFT;
            return InteractionType.Release;
        }
        else if( oldState == InteractionType.Press || oldState == InteractionType.Held )
        {
            // A Press or Held continues as Held while the same button stays down.
            if( oldMouseButton == MOUSE_LEFT && Input.GetMouseButton( MOUSE_LEFT ) )
            {
                _mouseButton = MOUSE_LEFT;
                return InteractionType.Held;
            }
        }
        
        if( Input.GetMouseButtonDown( MOUSE_RIGHT ) || oldHeldOutside == MOUSE_RIGHT )
        {
            _over = true;
            _mouseButton = MOUSE_RIGHT;
            return InteractionType.Press;
        }
        if( oldState == InteractionType.Held && oldMouseButton == MOUSE_RIGHT && Input.GetMouseButtonUp( MOUSE_RIGHT ) )
        {
            _over = false;
            _mouseButton = MOUSE_RIGHT;
            return InteractionType.Release;
        }
        else if( oldState == InteractionType.Press || oldState == InteractionType.Held )
        {
            if( oldMouseButton == MOUSE_RIGHT && Input.GetMouseButton( MOUSE_RIGHT ) )
            {
                _mouseButton = MOUSE_RIGHT;
                return InteractionType.Held;
            }
        }

        // With no button activity, the first frame inside reports Over and later frames report
        // None, so a click reads Over, Press, Held..., Release, then Over.
        if( _over == false )
        {
            _over = true;
            return InteractionType.Over;
        }

        return InteractionType.None;
    }
    //------------------------------------------------------------------------------

    private InteractionType ProcessTouches( Rect? bounds )
    {
        // Update
        InteractionType oldState = _interaction;
        // Finger followed from the previous call, or -1 for none; _fingerId is cleared and set
        // again only if that finger, or a new one, is found.
        int oldFingerTouch = _fingerId;

        _fingerId = -1;

        bool oldTouchInside = _touchInsideBounds;

        Vector2 offset = Vector2.zero;
        if( _clippingArea != null && _clippingArea.cursorIsInsideArea )
        {
            offset = _clippingArea.inputPositionOffset;
        }

        _currentPosition = Vector2.zero;
        Touch? touch = null;

        bool ended = false;
        bool inside = false;
        bool moved = false;
        // With no finger followed, the first touch that is not ended or cancelled and lies in the
        // bounds is taken up. With one followed, only that finger is tracked: ended or cancelled
        // sets ended, and any other phase sets moved.
        foreach( Touch t in Input.touches )
        {
            if( oldFingerTouch == -1 )
            {
                if( t.phase == TouchPhase.Canceled || t.phase == TouchPhase.Ended )
                {
                    continue;
                }

                Vector3 pos = new Vector2( t.position.x, Facades<GUILayoutFacade>.Instance.ScreenHeight - t.position.y ) + offset;
                if( bounds.Value.Contains( pos ) )
                {
                    touch = t;
                    inside = true;
                    _fingerId = t.fingerId;
                    break;
                }
            }
            else if( t.fingerId == oldFingerTouch )
            {
                touch = t;
                _fingerId = t.fingerId;
                if( t.phase == TouchPhase.Canceled || t.phase == TouchPhase.Ended )
                {
                    ended = true;
                }
                else
                {
                    moved = true;
                }
                break;
            }
        }

        if( touch.HasValue )
        {
            _currentPosition = new Vector2( touch.Value.position.x, Facades<GUILayoutFacade>.Instance.ScreenHeight - touch.Value.position.y ) + offset;
        }

        _touchInsideBounds = false;
        if( bounds.HasValue && touch.HasValue )
        {
            if( bounds.Value.Contains( _currentPosition ) )
            {
                _touchInsideBounds = true;
            }
        }

        // Inside the bounds, a newly taken touch or a followed one moving back in reports Press, a
        // followed one still inside reports Held, and one ending inside reports Release.
        if( _touchInsideBounds )
        {
            if( inside || ( moved && oldTouchInside == false ) )
            {
                return InteractionType.Press;
            }
            else if( moved )
            {
                return InteractionType.Held;
            }
            else if( ended )
            {
                return InteractionType.Release;
            }
        }
        else
        {
            // Outside, an ending touch reports Release or Leave depending on _releaseOutside;
            // otherwise Leave is reported unless the previous interaction was already Leave.
            if( ended )
            {
                if( _releaseOutside )
				{
					return InteractionType.Release;
				}
				else
				{
					return InteractionType.Leave;
				}
            }
            else if( oldState != InteractionType.Leave )
            {
                return InteractionType.Leave;
            }
        }

        return InteractionType.None;
    }
    //------------------------------------------------------------------------------

    public void SetEditorObject( GUIEd_Object editorObject )
    {
        // Once set, each interaction is also passed to the editor object's ObjectStateChanged and
        // its callbacks.
        _editorObject = editorObject;
    }
    //------------------------------------------------------------------------------

    internal class Events
    {
        private GUIInputButton      _button;

        private Synapse             _onOver;
        private Synapse             _onLeave;
        private Synapse             _onPress;
        private Synapse             _onRelease;
        private Synapse             _onHeld;

        //------------------------------------------------------------------------------

        internal Events( GUIInputButton button )
        {
            _button = button;

            // Each synapse child is optional; a missing one stays null and Send skips it.
            _onOver     = _button.tryGetChild( "onOver" ) as Synapse;
            _onLeave    = _button.tryGetChild( "onLeave" ) as Synapse;
            _onPress    = _button.tryGetChild( "onPress" ) as Synapse;
            _onRelease  = _button.tryGetChild( "onRelease" ) as Synapse;
            _onHeld     = _button.tryGetChild( "onHeld" ) as Synapse;
        }
        //------------------------------------------------------------------------------

        internal void Trigger( InteractionType interactionType )
        {
            // A case sends its synapse first and then any editor object callbacks; None sends
            // nothing.
            switch( interactionType )
            {
                case InteractionType.None:
                {
                    break;
                }
                case InteractionType.Press:
                {
                    Send( _onPress );
                    // A button built from layout XML has no editor object, and sends only its synapses.
                    if( _button._editorObject == null ) break;
                    if( _button._editorObject.onPressSignals != null )
                    {
                        _button._editorObject.onPressSignals.SendSignals( _button._editorObject );
                    }
                    _button._editorObject.OnPress.Invoke();
                    break;
                }
                case InteractionType.Release:
                {
                    Send( _onRelease );
                    if( _button._editorObject == null ) break;
                    if( _button._editorObject.onReleaseSignals != null )
                    {
                        _button._editorObject.onReleaseSignals.SendSignals( _button._editorObject );
                    }
                    _button._editorObject.OnRelease.Invoke();
                    break;
                }
                case InteractionType.Held:
                {
                    Send( _onHeld );
                    if( _button._editorObject == null ) break;
                    if( _button._editorObject.onHeldSignals != null )
                    {
                        _button._editorObject.onHeldSignals.SendSignals( _button._editorObject );
                    }
                    _button._editorObject.OnMouseHeld.Invoke();
                    break;
                }
                case InteractionType.Over:
                {
                    Send( _onOver );
                    if( _button._editorObject == null ) break;
                    if( _button._editorObject.onOverSignals != null )
                    {
                        _button._editorObject.onOverSignals.SendSignals( _button._editorObject );
                        _button._editorObject.OnMouseOver.Invoke();
                    }
                    break;
                }
                case InteractionType.Leave:
                {                   
                    Send( _onLeave );
                    if( _button._editorObject == null ) break;
                    if( _button._editorObject.onLeaveSignals != null )
                    {
                        _button._editorObject.onLeaveSignals.SendSignals( _button._editorObject );
                    }
                    _button._editorObject.OnMouseOut.Invoke();
                    break;
                }
            }
        }
        //------------------------------------------------------------------------------

        private void Send( Synapse synapse )
        {
            if( synapse != null )
            {
                synapse.Send();
            }
        }
    }
    //------------------------------------------------------------------------------

    internal enum InteractionType
    {
        None,
        Press,
        Release,
        Held,
        Over,
        Leave,
        Enable,
        Disable,
    }
}
