using TorroNor;
using UnityEngine;

/// <summary>
/// A scroll region that shows ScrollContents through its own camera; it must sit under a GUIObject
/// container whose parent is the box, and ScrollContents must be a neighbour of that box.
/// </summary>
public class GUIScrollArea : Neuron, IGUIClippingArea
{
    public enum SetPercentageOptions
    {
        None,
        UpdateScrollbarX,
        UpdateScrollbarY,
        UpdateScrollbarXY
    }

    // private members
    private Vector3 _scrollOffset = Vector3.zero;
    private Vector3 _rootPosition = Vector3.zero;
    private GUIObject _contents;
    private GUIObject _container;
    private GUIObject _box;
    private Camera _camera;
    private float _globalXOffset;
    private Rect _scrollCameraRect;
    private Vector2 _scrollableArea;
    private Neuron _positionNeuron;
    private bool _refreshPosition = true;
    private Neuron _inputAreas;
    private GUIObject _vScroll;
    private GUIDragger _vScrollDragger;
    private GUIObject _hScroll;
    private GUIDragger _hScrollDragger;
	
		
	/// <summary>
	/// The constructor returns early without a container or contents, so the camera and position
	/// node are then never created and later calls will hit null fields.
	/// </summary>
	public GUIScrollArea( Neuron parent, CreationParameters parameters ) : base( parent, parameters )
	{
      	_container = getParent() as GUIObject;
		
		if ( _container == null )
		{		            
			Debug.LogError( "A GUIScrollArea must have a GUIObject container defined as a parent. )" );
			return;
		}

		// on change to the container's bounds
		_container.AddChangeRef( "bounds", this );

		_box = _container.getParent() as GUIObject;
		
		// Find the scrollContents as a neighbour
		_contents = _container.getNeuron( "../../ScrollContents" ) as GUIObject;

		if ( _contents == null )
		{		            
			Debug.LogError( "A GUIScrollArea must have scroll contents ( named 'ScrollContents' ) defined on the same level as the Scroll Box" );
			return;
		}

		// on change to the contents bounds (pixel width height)
		_contents.AddChangeRef( "bounds", this );
		
        _scrollableArea = new Vector2(0, 0);
		
		// Position defaults are verified with refresh off so onChange does not read a half-built
		// position node and move the camera.
		_refreshPosition = false;
		_positionNeuron = getChild( "position", true );
        _positionNeuron.VerifyProperty("x", 0d);
        _positionNeuron.VerifyProperty("y", 0d);		
		_refreshPosition = true;
			
        this.VerifyProperty("enabled", true);
		
        // note: has to be cleared in the root to avoid the GUILayout::LateUpdate clear		
		Neuron cameraParams = Facades<GUIRenderFacade>.Instance.AddCamera(getName() + "scrollCamera");
		_camera = Facades<GUIRenderFacade>.Instance.GetCamera(cameraParams.getName());
		_camera.clearFlags = CameraClearFlags.Nothing;
		
		// The contents are shifted along X by this offset so each scroll area renders in its own
		// off-screen band, seen only through its camera.
		_globalXOffset = GetGlobalXOffset();
		_camera.transform.position = new Vector3(_globalXOffset, 0, -1);
		
		// do not trigger until Initialise
		float xoffset = (float)_contents.getChild("bounds").getNumber("xoffset") + _globalXOffset;		
		// The offset is written straight into the bounds here; Initialise later reads the shifted
		// screenBounds, so the order matters.
		_contents.getChild("bounds").setValue("xoffset", (double)xoffset);
	}
	
	// Properties
    /// <summary>
    /// Gets the input position offset that needs to be applied to the cursor (global position of the mouse)
    /// to work correctly with the global position of the GUIScrollContents
    /// </summary>
    public Vector2 inputPositionOffset
    {
        get
        {
            // Example: with a global offset of 19200 and a scroll of (40, -100), the cursor is
            // moved by (19240, 100) to land in the contents' space.
            return new Vector2(_globalXOffset + _scrollOffset.x, -_scrollOffset.y);
        }
    }
	
	/// <summary>
	/// Determines whether the global mouse position is inside the scroll camera displaying
	/// the scroll contents
	/// </summary>
	/// <value>
	/// <c>true</c> if [cursor is inside area]; otherwise, <c>false</c>.
	/// </value>
    public bool cursorIsInsideArea
    {
        get { return _scrollCameraRect.Contains(new Vector2(Input.mousePosition.x, Input.mousePosition.y)); }
    }   

    public float HorizontalSize
    {
        // Negative when the contents are narrower than the camera; Initialise clamps the area to
        // the box size so this is at least zero after it runs.
        get { return (_scrollableArea.x - _scrollCameraRect.width); }
    }

    public float VerticalSize
    {
        get { return (_scrollableArea.y - _scrollCameraRect.height); }
    }

    public float cameraHeight
    {
        get
        {
			// With no horizontal scrollbar showing, the camera takes the full box height instead
			// of the container, which leaves room for the bar.
			if ( _hScroll == null || ( _hScroll.active == false ) )
			{
				if ( _box != null )
				{
		
				Debug.LogWarning( "HEIGHT" );
				
                    return _box.screenBounds.height;
				}
			}
			
			return _container.screenBounds.height;
        }
    }

    public float cameraWidth
    {
        get
        {
			if ( _vScroll == null || ( _vScroll.active == false ) )
			{
				if ( _box != null )
				{
				Debug.LogWarning( "WIDTH" );
                    return _box.screenBounds.width;
				}
			}
			
			return _container.screenBounds.width;
        }
    }	
    

    // Private methods
    private float GetGlobalXOffset()
    {
		// Each scroll area takes a slot; slot N gives an X offset of (N + 1) * ScreenWidth * 10,
		// so the bands never overlap on screen.
		if ( _inputAreas == null )
		{
        	_inputAreas = Facades<GUILayoutFacade>.Instance.getNeuron("clippingAreas", true);
		}
		
        int counter = 0;
		
		bool first = true;
				
        while (_inputAreas.tryGetChild("clippingArea_" + counter) != null)
        {
			first = false;
			
			Neuron clippingAreaNeuron = _inputAreas.tryGetChild("clippingArea_" + counter);
			
			// A slot set to false is free (a claimed one holds its area's path) and is reused.
			if ( clippingAreaNeuron.Text == "false" )			
			{
				// disabled area - register as present		
				clippingAreaNeuron.Text = getPath();				
				return (counter + 1) * (Facades<GUILayoutFacade>.Instance.ScreenWidth * 10);
			}
			
			if ( clippingAreaNeuron.Text == getPath() )			
			{				
				return (counter + 1) * (Facades<GUILayoutFacade>.Instance.ScreenWidth * 10);
			}
			
			++counter;
        }

		// The counter is already 0 when no slot was found, so this reset changes nothing.
		if ( first )
		{
			counter = 0;		
		}

        // A new slot is added at the first unused index and claimed by path.
        Neuron inputAreaNeuron = _inputAreas.getChild( "clippingArea_" + counter, true );
		inputAreaNeuron.Text = getPath();

        return (counter + 1) * (Facades<GUILayoutFacade>.Instance.ScreenWidth * 10);
    }

    /// <summary>
    /// Calculates the position of the camera showing the scroll area
    /// </summary>
    private void CalculateRootPosition(float xError, float yError)
    {			
		// The error values shrink the box when the camera pixel rect came back smaller than asked,
		// so the camera stays centred on what is shown.
		float left = _contents.screenBounds.x - _globalXOffset;
		float boxHeight = cameraHeight - yError;
		float boxWidth = cameraWidth - xError;
		float boxTop = Facades<GUILayoutFacade>.Instance.ScreenHeight - boxHeight;
		float contentsTop = boxTop - _contents.screenBounds.y;
        // full screen -> ( (screen width / 2) - (box width / 2) + (left coordinate of box) )        
        _rootPosition = new Vector3(
                          _globalXOffset - ( Facades<GUILayoutFacade>.Instance.ScreenWidth * 0.5f ) 
					    + boxWidth * 0.5f
					    + left			                               
                       ,  ( Facades<GUILayoutFacade>.Instance.ScreenHeight * 0.5f)
					    - ( boxHeight * 0.5f )
					    - boxTop
					    + contentsTop			                     
                       ,0);
    }

    /// <summary>
    /// Call after width/height has been set via GUI editor XML to update the propagated properties
    /// </summary>
    private void Initialise()
    {
        // The scrollable area is taken from the contents' size in pixels and never made smaller
        // than the box, so HorizontalSize and VerticalSize stay at zero or above.
        _scrollableArea.x = _contents.screenBounds.width;
        _scrollableArea.y = _contents.screenBounds.height;

        GUIObject scrollBox = _container.getParent() as GUIObject;
        
        if (_scrollableArea.x < scrollBox.screenBounds.width)
        {
            Debug.LogWarning("JQD - GUIScrollArea::Initialise - the scrollable width is smaller then the scroll box, clamping to box size.");
            _scrollableArea.x = scrollBox.screenBounds.width;
        }

        if (_scrollableArea.y < scrollBox.screenBounds.height)
        {
            Debug.LogWarning("JQD - GUIScrollArea::Initialise - the scrollable width is smaller then the scroll box, clamping to box size.");
            _scrollableArea.y = scrollBox.screenBounds.height;
        }

        // Order matters: the root position needs the clamped area, scrollbar sizing needs the
        // dragger references, and the camera update needs both.
        CalculateRootPosition(0, 0);
		
		// scrollbar setup needs to occur after Widget creation
		InitialiseScrollbars();
		
		ResizeScrollbars();
		
        UpdateScrollCamera();
    }

    /// <summary>
    /// Updates the bounds and position of the scroll camera
    /// </summary>
    private void UpdateScrollCamera()
    {
		// Every child of the contents is told which clipping area holds it before the early
		// return, so it happens even when the bounds are not ready yet.
		_contents.message( "<Neuron name=\"insideClippingArea\" propagate=\"down\" value=\"" + getPath() + "\"/>" );
		
		if ( _container.bounds == null || _contents.bounds == null || _box == null )
		{
			return;
		}
	
		Debug.LogWarning( "HEREEEEEEO" );
		
        float height = cameraHeight;
        float width = cameraWidth;
        float topAdjust = Facades<GUILayoutFacade>.Instance.ScreenHeight - cameraHeight;
		float x = _contents.screenBounds.x - _globalXOffset;
		float ytop = topAdjust - _contents.screenBounds.y;
		
		_camera.pixelRect = new Rect( x, ytop, width, height );
	

Debug.LogWarning( "ONE: x - " + x + ", y - " + ytop + ", width - " + width + ", height - " + height );
Debug.LogWarning( "TWO: screenheight - " + Facades<GUILayoutFacade>.Instance.ScreenHeight + ", screen width - " + Facades<GUILayoutFacade>.Instance.ScreenWidth );
Debug.LogWarning( "THREE: _globaloffset - " + _globalXOffset + ", TOP ADVUST - " + topAdjust);	
Debug.LogWarning( "THREE: _scrollOffsetX - " + _scrollOffset.x + ", _scrollOffsetY - " + _scrollOffset.y);	




        // This is required to resize the viewport field

        _camera.orthographicSize = (Facades<GUILayoutFacade>.Instance.ScreenHeight * 0.5f)
                                    * (_camera.pixelRect.height / Facades<GUILayoutFacade>.Instance.ScreenHeight);
		
		// Unity can clamp pixelRect to the screen; the root position is worked out again each time,
		// for the bounds as they are now and any difference from the size asked for.
		float yError = height - _camera.pixelRect.height;
		float width_adjust = width - _camera.pixelRect.width;
		
		// If the camera size has been reduced, and does not totally fill the original calculated screen area,
		// this repositions the camera to fill
		CalculateRootPosition(width_adjust, yError);

        _camera.transform.position = _rootPosition + _scrollOffset;
        _scrollCameraRect = new Rect(x, ytop, width, height);
    }
	
	private void InitialiseScrollbars()
	{
		_vScroll = getNeuronRef("vScrollBar") as GUIObject;
		_vScrollDragger = getNeuronRef("vScrollBarDragger") as GUIDragger;
		
		_hScroll = getNeuronRef("hScrollBar") as GUIObject;
		_hScrollDragger = getNeuronRef("hScrollBarDragger") as GUIDragger;		
	}
	
	private void ResizeScrollbars()
	{
		if ( _vScrollDragger != null && _box != null )
		{
			// Get how much of the scroll content can be displayed
			float displayRatio = _box.screenBounds.height / _scrollableArea.y;
			
			if ( displayRatio >= 1.0f )
			{
				// less content than we can diaplay
				_vScroll.active = false;
			}
			else
			{
				_vScroll.active = true;		
				_vScrollDragger.SetYRatio( displayRatio );
			}
		}
		
		if ( _hScrollDragger != null && _box != null )
		{
			// Get how much of the scroll content can be displayed
			float displayRatio = _box.screenBounds.width / _scrollableArea.x;
			
			if ( displayRatio >= 1.0f )
			{
				// less content than we can diaplay
				_hScroll.active = false;
			}
			else
			{
				_hScroll.active = true;		
				_hScrollDragger.SetXRatio( displayRatio );
			}
		}		
	}

    /// <summary>
    /// Moves the camera by the current set scroll offset.
    /// </summary>
    private void ApplyScrollOffset()
    {
       _camera.transform.position = _rootPosition + _scrollOffset;
    }

    /// <summary>
    /// Clamps the position to the width and height of the scrollable area
    /// </summary>
    /// <returns>true if the position was clamped</returns>
    private bool ClampPosition()
    {
        Vector3 oldScrollOffset = _scrollOffset;

        // Y offsets run from -VerticalSize to 0, because scrolling down moves the camera towards
        // negative Y.
        _scrollOffset.x = Mathf.Clamp(_scrollOffset.x, 0, HorizontalSize);
        _scrollOffset.y = Mathf.Clamp(_scrollOffset.y, -VerticalSize, 0);

        return (_scrollOffset != oldScrollOffset);
    }

    // -----------------------  Scrollbar routines ---------------------------

    public void SetYPercentage(float percentage, SetPercentageOptions options)
    {    
        // Percentage 1 is the top, offset 0; percentage 0 is the bottom, -VerticalSize. The
        // dragger stores the inverse, 1 - percentage.
        _scrollOffset.y = Mathf.Lerp(-VerticalSize, 0, Mathf.Clamp01(percentage));
        ApplyScrollOffset();

        if (options == SetPercentageOptions.UpdateScrollbarY || options == SetPercentageOptions.UpdateScrollbarXY)
        {
            if(_vScrollDragger != null)
			    _vScrollDragger.setValue("yPercentage", (double)(1 - percentage));
        }
    }

    private void SetYPercentageFromDragger(GUIDragger dragger)
    {
        if (dragger == null)
        {
            Debug.LogWarning(getName() + " cannot set percentange from a null dragger");
            return;
        }

        double newPercentage;
        dragger.getChild("yPercentage").GetRefValue(out newPercentage);

        SetYPercentage(1 - (float)newPercentage, SetPercentageOptions.None);
    }

    // --------------------- Horizontal Scroll

    public void SetXPercentage(float percentage, SetPercentageOptions options)
    {
        // The Lerp runs from HorizontalSize to 0, so percentage 1 means offset 0, the left edge.
        _scrollOffset.x = Mathf.Lerp(HorizontalSize, 0, Mathf.Clamp01(percentage));
        ApplyScrollOffset();

        if (options == SetPercentageOptions.UpdateScrollbarX || options == SetPercentageOptions.UpdateScrollbarXY)
        {
			if( _hScrollDragger != null )
            	_hScrollDragger.setValue("xPercentage", (double)(1 - percentage));
        }        
    }

    private void SetXPercentageFromDragger(GUIDragger dragger)
    {
        if (dragger == null)
        {
            Debug.LogWarning( "GUIScrollArea::SetXPercentageFromDragger - " + getName() + " cannot set percentage from a null dragger");
            return;
        }

        double newPercentage;
        dragger.getChild("xPercentage").GetRefValue(out newPercentage);

        SetXPercentage(1 - (float)newPercentage, SetPercentageOptions.None);
    }

    // -------------------------------------------------------------------   

    public void ShiftPosition(Vector3 direction)
    {
        if (direction.y != 0)
        {
            // With nothing to scroll (VerticalSize 0) the percentage is 1, the top.
            float percentage = VerticalSize == 0 ? 1 : 1 - Mathf.Abs(Mathf.Clamp(_scrollOffset.y + direction.y, -VerticalSize, 0) / VerticalSize);
            SetYPercentage(percentage, SetPercentageOptions.UpdateScrollbarY);
        }

        if (direction.x != 0)
        {
            float percentage = HorizontalSize == 0 ? 1 : 1 - Mathf.Abs(Mathf.Clamp(_scrollOffset.x + direction.x, 0, HorizontalSize) / HorizontalSize);
            SetXPercentage(percentage, SetPercentageOptions.UpdateScrollbarX);
            Debug.Log("Horiz: " + HorizontalSize + ", Offset: " + _scrollOffset.x + ", Percent: " + percentage);
        }
    }

    // Update is called once per frame
    void Update()
    {

    }
	
	public override bool onChange( string changePath )
	{
		// While _refreshPosition is false, the clamped values written back below do not come back
		// in as a new change.
		if ( _refreshPosition && changePath.Contains("position") )
		{
			_scrollOffset.x = (float)_positionNeuron.getNumber("x");
			_scrollOffset.y = (float)_positionNeuron.getNumber("y");
			bool clamped = ClampPosition();
			ApplyScrollOffset();
			if ( clamped )
			{
				_refreshPosition = false;

				_positionNeuron.setValue("x", (double)_scrollOffset.x);
				_positionNeuron.setValue("y", (double)_scrollOffset.y);

				_refreshPosition = true;
			}
		}

        if (changePath.Contains("bounds"))
        {
            // container or contents resized
            
            Debug.LogWarning( getName() + " got notification of a bounds change");

            ResizeScrollbars();
            UpdateScrollCamera();
        }
		
		return true;
	}	
	
	public override void onMessage( Neuron messageItem, Neuron resultItem )
	{
        base.onMessage( messageItem, resultItem );

        // this is in he message format
        switch( messageItem.getName() )
        {            
        case "shiftY":
            ShiftPosition(new Vector3(0, (float)messageItem.Number, 0));
            break;
        case "shiftX":
            ShiftPosition(new Vector3((float)messageItem.Number, 0, 0));
            break;
        case "setYPercentageFromDragger":
            SetYPercentageFromDragger(messageItem.NeuronRef as GUIDragger);
            break;
        case "setXPercentageFromDragger":
            SetXPercentageFromDragger(messageItem.NeuronRef as GUIDragger);
            break;
        case "initialise":
            Initialise();
            break;
        default:           
            break;
        }		
	}
}
