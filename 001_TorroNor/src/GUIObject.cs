/*
 * Turns a layout-tree node into a screen-space GUI element. It reads bounds, anchor and colour
 * children from the node, and builds text and image data objects once an "initialise" message
 * arrives. Screen bounds are worked out from the parent group's screen rect: units are converted,
 * anchoring is applied, and the result is shifted by the group's origin, then cached until
 * onChange or Refresh marks it dirty. Property edits arrive through onChange, which waits for
 * initialisation, filters by an ignore list, forwards to the text and image data, and passes
 * bounds, anchor and depth changes on to "uiobj" children. One bit-flag field records
 * initialisation and whether text, image and vertex colours exist. Static helpers look objects up
 * by name on a screen dock.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using TorroNor;

public sealed class GUIObject : NeuronEx, IGUIObject
{
	const int MAX_ZDEPTH = 100;
	
	internal static readonly float _ppos = 0.5f;

	/// <summary>
	/// Caches the parent as the owning group and picks up optional bounds, anchor and colour
	/// children. An anchor child is created when absent, so ApplyAnchor can use _anchor without
	/// null checks. The three flag properties are verified before SetActive reads active, and
	/// SetActive is forced so it runs even when the value already matches. Text and image data do
	/// not exist yet, so RefreshVertexColors here only records the HasVertexColours flag.
	/// </summary>
	public GUIObject(Neuron parent, CreationParameters parameters) : base(parent, parameters)
	{
		_uiGroup = getParent() as IGUIObject;
		_bounds = tryGetChild("bounds") as GUIRect;
		_anchor = tryGetChild("anchor") as GUIAnchor;
		if (_anchor == null)
		{
			_anchor = Extensions.CreateNode("anchor", "anchor", this, string.Empty) as GUIAnchor;
		}
		this.VerifyProperty("isActive", true);
		this.VerifyProperty("interactive", true);
		this.VerifyProperty("isVisible", true);
		SetActive(active, true);
		// Assigning interactive to itself re-runs its setter, so the layout facade receives
		// Interactive or NonInteractive while playing.
		interactive = interactive;
		_vertexColours = tryGetChild("colour") as GUIVertexColours;
		RefreshVertexColors();
	}
	
	//	The GUIObject itself can't really do anything without having a GUIEd_Object.
	//	Assigned by the mono adapter.
	GUIEd_Object _monoObject;
	public GUIEd_Object monoObject
	{
		get { return _monoObject; }
		set
		{
			_monoObject = value;
		}
	}
	
	public GUIObjectTextData textData
	{
		get { return _textData; }
	}
	
	public GUIObjectImageData imageData
	{
		get { return _imageData; }
	}
	
	public IGUIObject uiGroup
	{
		get { return _uiGroup; }
	}
	
	IGUIObject _uiGroup;
	GUIRect _bounds;
	GUIAnchor _anchor;
	GUIObjectTextData _textData;
	GUIObjectImageData _imageData;
	RectMeasurementSettings _rectUnits;
	
	public GUIRect bounds
	{
		get { return _bounds; }
	}

	/// <summary>
	/// Cached result of GetScreenBounds. The dirty flag starts true so the first read computes it,
	/// and onChange and Refresh set it again.
	/// </summary>
	Rect _screenBounds = new Rect();
	bool _screenBoundsDirty = true;
	public Rect screenBounds
	{
		get { return GetScreenBounds(); }
	}

    GUIVertexColours _vertexColours;
	
	public GUIAnchor anchor
	{
		get { return _anchor; }
	}
	
	public GUIVertexColours vertexColours
	{
		get { return _vertexColours; }
	}

	// Used by MeshBatch to set alpha fade
	public float alpha 
	{	
		// Requires image data to exist; imageData stays null until CheckForTextAndImage creates
		// it.
		get { return imageData.alphaInShader; }
		set { imageData.alphaInShader = value; }
	}
	
	public Color uniformColor
	{
		// Reads only the top-left corner as the uniform colour. The setter writes the value's four
		// channels into every corner.
		get
		{
			return new Color(vertexColours.topLeft.r, vertexColours.topLeft.g, 
			                 vertexColours.topLeft.b, vertexColours.topLeft.a);
		}
		set
		{
				vertexColours.topLeft.r = value.r;
				vertexColours.topLeft.g = value.g;
				vertexColours.topLeft.b = value.b;
				vertexColours.topLeft.a = value.a;
				vertexColours.topRight.r = value.r;
				vertexColours.topRight.g = value.g;
				vertexColours.topRight.b = value.b;
				vertexColours.topRight.a = value.a;
				vertexColours.bottomLeft.r = value.r;
				vertexColours.bottomLeft.g = value.g;
				vertexColours.bottomLeft.b = value.b;
				vertexColours.bottomLeft.a = value.a;
				vertexColours.bottomRight.r = value.r;
				vertexColours.bottomRight.g = value.g;
				vertexColours.bottomRight.b = value.b;
				vertexColours.bottomRight.a = value.a;
		}
	}
	
	GameObject _gameObject;
	public GameObject gameObject
	{
		// Created on first read under the group's game object, so uiGroup must be non-null.
		// Reading the group's gameObject can create that one first in turn.
		get
		{
			if (_gameObject == null)
			{
				return CreateGUIGameObject();
			}
			return _gameObject;
		}
	}
	
	private GameObject CreateGUIGameObject()
	{
        string objName = getName();
		_gameObject = new GameObject(objName);
			_gameObject.transform.parent = uiGroup.gameObject.transform;

		return _gameObject;
	}

    public float imageOffsetX
    {
        // These getters read a child node's number and need that child to exist; the setters go
        // through setValue on this node.
        get { return (float)getChild("imageoffsetx").getValue().getNumber(); }
        set { setValue("imageoffsetx", value); }
    }

    public float imageOffsetY
    {
        get { return (float)getChild("imageoffsety").getValue().getNumber(); }
        set { setValue("imageoffsety", value); }
    }

    public float imageScale
    {
        // Write-only shortcut that sets both axes to the same scale.
        set { imageScaleX = imageScaleY = value; }
    }

    public float imageScaleX
    {
        get { return (float)getChild("imagescalex").getValue().getNumber(); }
        set { setValue("imagescalex", value); }
    }

    public float imageScaleY
    {
        get { return (float)getChild("imagescaley").getValue().getNumber(); }
        set { setValue("imagescaley", value); }
    }

	public string guiText
	{
		get { return getChild("textid").getValue().getText(); }
        set { setValue("textid", value); }
	}
	
	public string texturePackImage
	{
		get { return getChild("packimage").getValue().getText(); }
		set { setValue("packimage", value); }
	}
	
	GUIScreenDock _screen;
	public GUIScreenDock Screen
	{
		// Walks up the parents to the nearest GUIScreenDock and caches it. When none is found, an
		// error is logged and null is returned; the cache stays null, so the walk and the log
		// repeat on every later read.
		get
		{
			if (_screen == null)
			{
				TorroNor.Neuron currParent = getParent();
				while (currParent != null && !(currParent is GUIScreenDock))
				{
					currParent = currParent.getParent();
				}
				if (currParent == null)
				{
					Debug.LogError("GUIObject " + getName() + " is not ultimately parented to a screen");
				}
				_screen = currParent as GUIScreenDock;
			}
			
			return _screen;
		}
	}
	
	public float textScale
	{
		get { return (float)getChild("textscale").getValue().getNumber(); }
        set { setValue("textscale", value); }
	}

	public bool active
	{
		get { return getBoolean("isActive"); }
		// Stores the flag, then, only while the application is playing, sends Activate or
		// Deactivate to the layout facade. It sends even when the value is unchanged, which is why
		// SetActive makes its own equality check.
		set 
        { 
            setValue("isActive", value);
            if (Application.isPlaying == true)
            {
                if (value == true)
                    Facades<GUILayoutFacade>.Instance.SendMessage(this, GUILayoutFacade.Message.Activate, null);
                else
                    Facades<GUILayoutFacade>.Instance.SendMessage(this, GUILayoutFacade.Message.Deactivate, null);
            }
        }
	}
	
	public bool interactive
	{
		get { return getBoolean("interactive"); }
		set
        {
            setValue("interactive", value);
            if (Application.isPlaying == true)
            {
                if (value == true)
                    Facades<GUILayoutFacade>.Instance.SendMessage(this, GUILayoutFacade.Message.Interactive, null);
                else
                    Facades<GUILayoutFacade>.Instance.SendMessage(this, GUILayoutFacade.Message.NonInteractive, null);
            }
        }
	}

	/// <summary>
	/// Each value is a distinct bit, so all four states share _guiObjectFlags and CheckFlag can
	/// test them independently.
	/// </summary>
	[System.Flags]
	enum GuiObjectFlags
	{
		HasInitialised = 0x01,
		HasTextData = 0x02,
		HasImageData = 0x04,
		HasVertexColours = 0x08
	}
	
	GuiObjectFlags _guiObjectFlags;
	public bool initialised 
	{
		get { return CheckFlag(GuiObjectFlags.HasInitialised); }
	}

	public bool visible
	{
		get { return getBoolean("isVisible"); }
		// Refreshes this object's own text and image first, then sets the same value on every
		// direct child that is a GUIObject. That setter recurses in turn, so the whole subtree
		// follows.
		set
		{//	Handle changing visibility
			setValue("isVisible", value);
			RefreshImageAndTextVisibility();
			//	Change visibility for all text and image child nodes
			foreach (Neuron child in children)
			{
				if (child is GUIObject)
				{
					(child as GUIObject).visible = value;
				}
			}
		}
	}
	
	// Depth of 0.0 is closest
	// text zdepth "-10", means front of here, 10 closer than the parent (normal is +value)
	// -ve for front
	// text zdepth "-100" means not to use zdepth as is 100 further front than 0
	// text zdepth "@9" means totally ignore depth (use layering from CreationParam order)
	// but "number" method may not work
	public float depth		
	{
		get
		{
			// A value starting with "@" is absolute and skips the parent: "@9" returns 9, and
			// float.Parse throws if the rest is not a number. Otherwise the number is added to the
			// parent's depth, so zdepth -10 under a parent at depth 40 gives 30.
			this.VerifyProperty("zdepth", 0.0);
			string s = getText("zdepth");
			if (s.StartsWith("@"))
			{
				return float.Parse(s.Substring(1));
			}
			float depthNumber = (float)getNumber("zdepth");
			IGUIObject parent = getParent() as IGUIObject;
			if (parent != null)
				depthNumber += parent.depth;
			return depthNumber;
		}
	}
	
	public float inverseDepth
	{
		// Mirrors depth about 100, so a depth of 30 gives 70.
		get { return 100.0f - depth; }
	}
	
	private void SetVertexColors(GUIVertexColours vcols)
	{
		// Swaps the colour source and reapplies it, but only when a colour child was already held
		// from construction or from an earlier call.
		if (_vertexColours != null)
		{
			_vertexColours = vcols;
			RefreshVertexColors();
		}
	}

    /// <summary>
    /// Called at start up. Initialising the textData if the colour changes, which applies 
    /// TextMesh.color once and the color component is not updated every call in
    /// OnChange("colour")
    /// </summary>
	private void RefreshVertexColors()
	{
		// Keeps the HasVertexColours flag in step with the field. When colours exist, it sends
		// "colour" to the existing text and image data so they pick up the current corner colours.
		if (_vertexColours == null)
		{
			SetFlag(GuiObjectFlags.HasVertexColours, false);
		}
		else
		{
			SetFlag(GuiObjectFlags.HasVertexColours, true);
			// We need to force an update of the TextMesh otherwise it won't initialise with the
			// right colours
			if (HasTextData() == true)
			{
				_textData.OnChange("colour");
			}
			if (HasImageData() == true)
				_imageData.OnChange("colour");
		}
	}
	
	private void OnChangeVisibility(Neuron messageItem)
	{
		// Takes the message node's Boolean value as the new visibility, which then cascades to
		// child GUIObjects.
		visible = messageItem.Boolean;
	}
	
	private void OnChangeColorAll(Neuron messageItem)
	{
		// Expects the new colours as a "colour" child of the message. When it is missing, this
		// only logs, and the current colours stay.
		GUIVertexColours vertCol = messageItem.tryGetChild("colour") as GUIVertexColours;
		
		if (vertCol != null)
		{
			SetVertexColors(vertCol);
		}
		else
		{
			Debug.Log("Could not find vertex colours in " + messageItem.getPath());
		}
	}
	
	public void Deinitialise()
	{
		// Only data whose flag is set is deinitialised; the flags and references themselves are
		// left unchanged.
		if (HasTextData() == true)
			_textData.Deinitialise();
		if (HasImageData() == true)
			_imageData.Deinitialise();
	}
	
	Texture _explicitImageAsset = null;
	public void SetImageAsset(Texture texture)
	{
		_explicitImageAsset = texture;
	}
	
	public Texture GetImageAsset()
	{
		// Returns the assigned texture only when its name equals this node's "image" text. A
		// mismatch, or no assignment at all, logs a warning and returns null.
		if (_explicitImageAsset != null)
		{
			string names = _explicitImageAsset.name;
			string text = getText("image");
			if (names == text)
				return _explicitImageAsset;
			Debug.LogWarning("Explicit image mismatch " + names + "!=" + text);
			return null;
		}
		Debug.LogWarning("explicit image not set");
		return null;
	}
	
	TexturePack _explicitPackAsset = null;
	public void SetTexturePackAsset(TexturePack texturePack)
	{
		_explicitPackAsset = texturePack;
	}
	
	public TexturePack GetTexturePackAsset()
	{
		// Matches the assigned pack's name against the "pack" text and returns null silently when
		// it is unset or does not match.
		if (_explicitPackAsset != null && _explicitPackAsset.name == getText("pack"))
		{
			return _explicitPackAsset;
		}
		return null;
	}
	
	FontPack _explicitFontPackAsset = null;
	public void SetFontPackAsset(FontPack fontPack)
	{
		_explicitFontPackAsset = fontPack;
	}
	
	public FontPack GetFontPackAsset()
	{
		// Same name check as the pack, against the "textfont" text.
		if (_explicitFontPackAsset != null && _explicitFontPackAsset.name == getText("textfont"))
		{
			return _explicitFontPackAsset;
		}
		return null;
	}
	
	GUITextStyle _explicitTextStyleReference = null;
	public void SetTextStyleRef(GUITextStyle textStyle)
	{
		_explicitTextStyleReference = textStyle;
	}
	
	public GUITextStyle GetTextStyleRef()
	{
		// No name check here: any assigned style is returned, and only a missing one logs.
		if (_explicitTextStyleReference != null)
			return _explicitTextStyleReference;
		
		Debug.LogWarning("Text Style Ref not returned");
		return null;
	}
	
	void Initialise()
	{
		// Runs once. The flag is set before any work, so later calls, including the one from
		// Refresh, return at once. ToggleFlag is used to set it because the check has just shown
		// the bit is clear.
		if (CheckFlag(GuiObjectFlags.HasInitialised) == true)
			return;

		ToggleFlag(GuiObjectFlags.HasInitialised);
		if (_bounds == null)
		{
			// Without a bounds child, it searches further with tryFind, and finally falls back to
			// full-screen bounds. Either way, _bounds is non-null after this for GetScreenBounds.
			_bounds = tryFind("bounds") as GUIRect;
			if (_bounds == null)
			{
				_bounds = GUIRect.FullScreenBounds();
			}
		}
		else if (_bounds.width == 0 && _bounds.height == 0)
		{
			// A zero-size bounds takes its width and height from the first "uiobj" child that has
			// a bounds child. Its own x and y are kept; if no child has bounds, it stays 0×0.
			GUIRect boundsFromGroup = null;
			List<Neuron> uiObjsFound = new List<Neuron>();
			
			getChildren("uiobj", uiObjsFound);
			foreach(var child in uiObjsFound)
			{
				boundsFromGroup = child.tryGetChild("bounds") as GUIRect;
				if (boundsFromGroup != null)
					break;
			}
			
			if (boundsFromGroup != null)
			{
				_bounds.width = boundsFromGroup.width;
				_bounds.height = boundsFromGroup.height;
			}
		}

		// A missing unit node stays null, and FromString treats null as pixels.
		_rectUnits = new RectMeasurementSettings(_bounds.tryGetChild("xoffsetunit"),
		                                         _bounds.tryGetChild("yoffsetunit"),
		                                         _bounds.tryGetChild("widthunit"),
		                                         _bounds.tryGetChild("heightunit"));
		
		//	We don't ensure the initialisation order, e.g. does the screen pack get initialised
		//	before the items that use it. We could assume the parent is always initialised
		//	before the child, but not super safe
		CheckForTextAndImage();
	}

	void CheckForTextAndImage()
	{
		// Text data is created when a "textid" child exists, and image data when "image" or "pack"
		// exists, each only while its reference is still null. A failed Initialise logs a warning
		// and drops the object, so a later call can try again.
		if (_textData == null && tryGetChild("textid") != null)
		{
			_textData = new GUIObjectTextData(this);
			if (_textData.Initialise() == true)
			{
				SetFlag(GuiObjectFlags.HasTextData, true);
			}
			else
			{
				Debug.LogWarning("Text did not init properly");
				_textData = null;
			}
		}
		
		if (_imageData == null)
		{
			if (tryGetChild("image") != null || tryGetChild("pack") != null)
			{
				_imageData = new GUIObjectImageData(this);
				if (_imageData.Initialise() == true)
				{
					SetFlag(GuiObjectFlags.HasImageData, true);
				}
				else
				{
					Debug.LogWarning("Image did not init properly");
					_imageData = null;
				}
			}
		}
		
		// Reapplies active and interactive so freshly created data gets the current visibility and
		// the facade hears the state again.
		SetActive(active, true);
		interactive = interactive;
	}
	
	private Rect ApplyAnchor(Rect groupRect, Rect rect)
	{
		// Sizes are set first (dock, stretch, then the aspect lock) and positions after, so
		// centring uses the final size. The handled flags record which axes had an anchor mode and
		// so skip the right and bottom edge rules.
		bool hHandled = false;
		bool vHandled = false;
		
        if (_anchor.horizontal == true)
        {
            switch (_anchor.anchorModeH)
            {
                case AnchorMode.Center:
                    //	Leave as is, because we offset on the centre of this object.
                    break;
                case AnchorMode.Dock:
                    rect.width = groupRect.width;

                    break;
                case AnchorMode.Stretch:
                    // Stretch fills the group minus the rect's own width and x. Example: group
                    // width 800, width 20, x 30 gives width 750; the position pass leaves x at 30.
                    rect.width = groupRect.width - rect.width - rect.xMin;
                    break;
            }
            hHandled = true;
        }

        if (_anchor.vertical == true)
        {
            switch (_anchor.anchorModeV)
            {
                case AnchorMode.Center:
                    //	Leave as is, because we offset on the centre of this object.
                    break;
                case AnchorMode.Dock:
                    rect.height = groupRect.height;

                    break;
                case AnchorMode.Stretch:
                    rect.height = groupRect.height - rect.height - rect.yMin;
                    break;
            }
            vHandled = true;
        }

        //	Handle some window based sizing
        switch (_anchor.lockaspect)
        {
            // Derives one side from the other after docking or stretching. Example: height 100
            // with lockratio 1.5 under Horizontal gives width 150.
            case GUIAnchor.LockAspect.Horizontal:
                rect.width = rect.height * _anchor.lockratio;
                break;
            case GUIAnchor.LockAspect.Vertical:
                rect.height = rect.width * _anchor.lockratio;
                break;
            default:
                break;
        }
		
		if (_anchor.horizontal == true)
		{
			switch (_anchor.anchorModeH)
			{		
				case AnchorMode.Center:
					// Centring uses the group's size only. The group's origin is added later in
					// GetScreenBounds, so x here is relative to the group.
					rect.x = groupRect.width * 0.5f - rect.width * 0.5f;
					break;
				case AnchorMode.Dock:
					rect.x = 0;
					break;
				default:
					break;
			}
		}
		
		if (_anchor.vertical == true)
		{
			switch (_anchor.anchorModeV)
			{		
				case AnchorMode.Center:
					rect.y = groupRect.height * 0.5f - rect.height * 0.5f;
					break;
				case AnchorMode.Dock:
					rect.y = 0;
					break;
				default:
					break;
			}
		}
		
		if (hHandled == false && _anchor.right == true)
		{
			// Treats x as a margin from the right edge. Example: group width 800, width 100, x 30
			// gives x 670. The bottom rule does the same with y and height.
			rect.x = groupRect.width - rect.width - rect.xMin;
		}
		if (vHandled == false && _anchor.bottom == true)
		{
			rect.y = groupRect.height - rect.height - rect.yMin;
		}
		return rect;
	}
	
	private Rect ApplyUnits(Rect groupRect, Rect thisRect)
	{
		// A percent value is a fraction of the group's size: x 0.25 in a group 800 wide becomes
		// 200. A pixel value is floored, so 12.7 becomes 12. x and width scale by the group's
		// width, y and height by its height.
		if (_rectUnits.xoffset == MeasurementUnit.Percent)
		{
			thisRect.x *= groupRect.width;
		}
		else
		{
			thisRect.x = Mathf.Floor(thisRect.x);
		}

		if (_rectUnits.yoffset == MeasurementUnit.Percent)
		{
			thisRect.y *= groupRect.height;
		}
		else
		{
			thisRect.y = Mathf.Floor(thisRect.y);
		}

		if (_rectUnits.width == MeasurementUnit.Percent)
		{
			thisRect.width *= groupRect.width;
		}
		else
		{
			thisRect.width = Mathf.Floor(thisRect.width);
		}

		if (_rectUnits.height == MeasurementUnit.Percent)
		{
			thisRect.height *= groupRect.height;
		}
		else
		{
			thisRect.height = Mathf.Floor(thisRect.height);
		}
		
		return thisRect;
	}
	
	Rect GetScreenBounds()
	{		
		// Relies on Initialise having filled _bounds and _rectUnits. The dirty flag is cleared
		// before computing, so any nested read during the computation returns the old cache.
		if (_screenBoundsDirty == false)
			return _screenBounds;
		
		_screenBoundsDirty = false;
		Rect screenRect = _bounds.rect;
		
		if (_uiGroup != null)
		{
			// The group's rect is resolved first, which recurses up the chain of groups to one
			// without a parent group.
			Rect groupRect = _uiGroup.screenBounds;
			
				// Units must be converted before anchoring, because the anchor rules compare
				// against real sizes. The result is then shifted by the group's origin: a group at
				// (100,50) with local x 20 gives screen x 120.
				screenRect = ApplyAnchor(groupRect, ApplyUnits(groupRect, screenRect));
				 
				_screenBounds = screenRect;
				_screenBounds.x += groupRect.x;
				_screenBounds.y += groupRect.y;
				
				return _screenBounds;
		}
		else
		{
			// Without a group, the raw bounds rect is taken as absolute screen pixels, with no
			// unit conversion or anchoring.
			_screenBounds = screenRect;
			return _screenBounds;
		}
	}

	public static void NormalizeRect(Rect rect, ref Rect normalizedRect, ScreenSpace screenSpace)
	{
        // Divides by the facade's screen size: with a 600-pixel screen, yMin 150 becomes 0.25.
        // BLOrigin then flips y to measure from the bottom, so 0.25 becomes 0.75.
        normalizedRect.xMin = rect.xMin / Facades<GUILayoutFacade>.Instance.ScreenWidth;
        normalizedRect.yMin = rect.yMin / Facades<GUILayoutFacade>.Instance.ScreenHeight;
        normalizedRect.xMax = rect.xMax / Facades<GUILayoutFacade>.Instance.ScreenWidth;
        normalizedRect.yMax = rect.yMax / Facades<GUILayoutFacade>.Instance.ScreenHeight;
		if (screenSpace == ScreenSpace.BLOrigin)
		{
			normalizedRect.yMin = 1.0f - normalizedRect.yMin;
			normalizedRect.yMax = 1.0f - normalizedRect.yMax;
		}
	}

	/// <summary>
	/// One buffer is reused for every call. Rect is a struct, so each caller still gets its own
	/// copy.
	/// </summary>
	Rect _screenBoundsNormalised = new Rect();
	public Rect GetNormalizedScreenRect(ScreenSpace screenSpace)
	{
		NormalizeRect(GetScreenBounds(), ref _screenBoundsNormalised, screenSpace);
		return _screenBoundsNormalised;
	}
	
	//	Get screen rect in pixels with the origin at the centre, the same coordinate scheme as
	//	the image meshes
	public Rect GetWorldSpaceRect()
	{
		float width = Facades<GUILayoutFacade>.Instance.ScreenWidth;
		
		float height = Facades<GUILayoutFacade>.Instance.ScreenHeight;
		
		Rect normalScreenSpace = GetNormalizedScreenRect(ScreenSpace.TLOrigin);
		
		Vector2 centreScreenSpace = new Vector2(-(width * 0.5f), height * 0.5f);
		
		normalScreenSpace.x = centreScreenSpace.x + (normalScreenSpace.x * width);
		
		normalScreenSpace.y = centreScreenSpace.y - (normalScreenSpace.y * height);
		
		normalScreenSpace.Set(normalScreenSpace.x, normalScreenSpace.y, width * normalScreenSpace.width, height * normalScreenSpace.height);
		return normalScreenSpace;
	}

    /// <summary>
    /// Blends the four corner colours bilinearly at a world-space point. xp and yp are the point's
    /// fraction across the rect, with y measured down from the top edge; values outside 0..1 clamp
    /// to the edge colours. Example: rect x -200 and width 400 with the point at x 0 gives xp 0.5,
    /// an even mix of left and right. Passing height sets both the top edge and the span to that
    /// value: height 300 and point y 0 gives yp 0.5.
    /// </summary>
    internal Color FindVertexColourForPosition(Vector2 vertPos, float? height = null)
    {
        Color colour = Color.white;
        
        if (!HasVertexColours())
        {
            return colour;
        }

        // assume top height and right width (these are overridden by the group settings for the screen)
        Color[] colours = new Color[4];
        // original unsorted
        if (vertexColours == null)
        {
            // The flag was known to be set, so toggling clears it, and later calls return white at
            // the first check.
            ToggleFlag(GuiObjectFlags.HasVertexColours);
            return colour;
        }

        if (vertexColours.topLeft == null)
        {
            ToggleFlag(GuiObjectFlags.HasVertexColours);
            return colour;
        }

        colours[0] = vertexColours.topLeft.color;
        colours[1] = vertexColours.topRight.color;
        colours[2] = vertexColours.bottomLeft.color;
        colours[3] = vertexColours.bottomRight.color;

        var colCount = (uint)colours.GetLength(0);

        if (colCount == 0)
        {
            return colour;
        }

        Rect screenRect = GetWorldSpaceRect();
        float screenBoundsTop, screenBoundsHeight;
        if (height.HasValue)
        {
            screenBoundsTop = height.Value;
            screenBoundsHeight = height.Value;
        }
        else
        {
            screenBoundsTop = screenRect.y;
            screenBoundsHeight = screenRect.height;
        }
        
        float xp = (vertPos.x- screenRect.x) / screenRect.width;
        float yp = (screenBoundsTop - vertPos.y) / screenBoundsHeight;

        // topColour is horizontal interpolated colour, based on percentage to the y size (i.e. top and bottom)
        Color topColour = new Color();
        Color bottomColour = new Color();
        if (xp <= 0.0f)
        {
            topColour = colours[0];
            bottomColour = colours[2];
        }
        else if (xp >= 1.0f)
        {
            topColour = colours[1];
            bottomColour = colours[3];
        }
        else
        {
            topColour = Color.Lerp(colours[0], colours[1], xp);
            bottomColour = Color.Lerp(colours[2], colours[3], xp);
        }
        Color lerpScreenColor = new Color();
        if (yp <= 0.0f)
        {
            lerpScreenColor = topColour;
        }
        else if (yp >= 1.0f)
        {
            lerpScreenColor = bottomColour;
        }
        else
        {
            lerpScreenColor = Color.Lerp(topColour, bottomColour, yp);
        }

        return lerpScreenColor;
    }

    
	/// <summary>
	/// The "ignoreList" text is a comma-separated list of substrings. Any change path containing
	/// one of them is ignored, so "colour,zdepth" drops every colour and depth edit. Empty entries
	/// are removed because every string contains the empty string, and they would match every path.
	/// </summary>
	bool IgnoreChange(string changePath)
	{
		Neuron ignoreList = tryGetChild("ignoreList");
		
		if (ignoreList == null)
			return false;
		
		string[] splitString = ignoreList.Text.Split(new char[]{','}, System.StringSplitOptions.RemoveEmptyEntries);
		
		foreach (string str in splitString)
		{
			if (changePath.Contains(str))
			{
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Always returns true. Edits are ignored until Initialise has run.
	/// </summary>
	public override bool onChange(string changePath)
	{
		//	We need to wait for initialise before reacting to changes
		if (!CheckFlag(GuiObjectFlags.HasInitialised))
		{
			return true;
		}
		if (IgnoreChange(changePath) == true)
			return true;
		
		_screenBoundsDirty = true;
		// Registered nodes (a scroll area on its container and contents) are told after that, so
		// they read the new bounds.
		base.onChange(changePath);
		
		//	Handle changing visibility
		
		switch (changePath)
		{
		// A change of text or image source creates any missing data, then falls through to
		// forwarding and Refresh.
		case "textid.Text":
			CheckForTextAndImage();
			break;
		case "image.Text":
			CheckForTextAndImage();
			break;
		case "packimage.Text":
			CheckForTextAndImage();
			break;
		case "pack.Text":
			CheckForTextAndImage();
			break;
		// Flag changes only update text and image visibility and return early, skipping Refresh
		// and the propagation to children.
		case "isActive.Boolean":
			RefreshImageAndTextVisibility();
			return true;
		case "interactive.Boolean":
			RefreshImageAndTextVisibility();
			return true;
		case "isVisible.Boolean":
			RefreshImageAndTextVisibility();
			return true;
		default:
			break;
		}
		
		// Paths mentioning "colour" reapply the vertex colours instead of being forwarded to the
		// text and image data as a raw path.
		if (changePath.Contains("colour"))
		{
			RefreshVertexColors();
		}
		else
		{
			if (HasTextData() == true)
			{
				_textData.OnChange(changePath);
			}
			if (HasImageData() == true)
			{
				_imageData.OnChange(changePath);
			}
		}
		
		Refresh();
		
		// Layout-affecting changes, matched by substring, are re-sent to each "uiobj" child with
		// this object's name prefixed. Each child then runs its own onChange against the new
		// parent rect.
		if (changePath.Contains("bounds") || changePath.Contains("anchor") || changePath.Contains("zdepth"))
		{
			List<Neuron> uiObjsFound = new List<Neuron>();
			getChildren("uiobj", uiObjsFound);
			
			foreach(var child in uiObjsFound)
			{
				child.onChange(getName() + "/" + changePath);
			}
		}

		return true;
	}
	
	public override void onMessage( Neuron messageItem, Neuron resultItem)
	{
		// The base handler runs first. "initialise" is the only message here that triggers
		// Initialise, and until it arrives onChange ignores edits.
		base.onMessage(messageItem, resultItem);
		
		string msgName = messageItem.getName();

		switch (msgName)
		{
		case "initialise":
			
			//	Calc resized objects
			Initialise();

			break;
		case "activate":
			// Not forced, so the facade is messaged only when the state actually changes.
			SetActive(true, false);
			break;
		case "deactivate":
			SetActive(false, false);
			break;
		case "changeVisibility":
			OnChangeVisibility(messageItem);
			break;
		case "changeColorAll":
			OnChangeColorAll(messageItem);
			break;
		case "refreshText":
			if (HasTextData() == true)
			{
				// Marks the text id as changed before refreshing, so the text is rebuilt from the
				// current value.
				_textData.OnChange("textid");
				_textData.Refresh();
			}
			break;
		default:
			break;
		}
	}

	/// <summary>
	/// Initialises if needed and marks the bounds dirty. It then refreshes the text and image data
	/// only while active, so inactive objects keep their last output.
	/// </summary>
	public void Refresh()
	{
		if (!CheckFlag(GuiObjectFlags.HasInitialised))
			Initialise();
		
		_screenBoundsDirty = true;
		
		if (active == false)
			return;
		
		if (HasTextData() == true)
		{
			_textData.Refresh();
		}
		if (HasImageData() == true)
		{
			_imageData.Refresh();
		}
	}
	
	/// <summary>
	/// Unforced calls return when nothing changes. Forced calls always run the active setter, with
	/// its facade message, and the visibility refresh.
	/// </summary>
	void SetActive(bool value, bool force)
	{
		if (force == false && active == value)
			return;
		
		active = value;
		
		RefreshImageAndTextVisibility();
	}
	
	void RefreshImageAndTextVisibility()
	{
		// Text and image are shown only when the object is both active and visible.
		bool enableImages = active && visible;
		
		if (HasTextData() == true)
		{
			_textData.active = enableImages;
		}
		if (HasImageData() == true)
		{
			_imageData.active = enableImages;
		}
	}
	
	public bool HasVertexColours()
	{
		return this.CheckFlag(GuiObjectFlags.HasVertexColours);
	}
	
	public bool HasTextData()
	{
		return this.CheckFlag(GuiObjectFlags.HasTextData);
	}
	
	public bool HasImageData()
	{
		return this.CheckFlag(GuiObjectFlags.HasImageData);
	}
	
	bool CheckFlag(GuiObjectFlags flag)
	{
		return (_guiObjectFlags & flag) != 0;
	}
	
	void ToggleFlag(GuiObjectFlags flag)
	{
		_guiObjectFlags ^= flag;
	}
	
	/// <summary>
	/// Toggles only when the current bit differs from the requested value, so setting it twice has
	/// no further effect.
	/// </summary>
	void SetFlag(GuiObjectFlags flag, bool set)
	{
		if (CheckFlag(flag) != set)
			ToggleFlag(flag);
	}

    /// <summary>
    /// Returns the screen coordinates that cover this gui object
    /// </summary>
    /// <returns></returns>
    public Rect GetGuiObjectBoundsInPixelSpace()
    {
        Rect pixelScreenBounds = GetWorldSpaceRect();

        return pixelScreenBounds;
    }

	/// <summary>
	/// Registers the base Neuron type with NeuronFactoryStore under each of these text and image
	/// property names.
	/// </summary>
	public static void StaticInitialise()
	{
		NeuronFactoryStore.add<Neuron>("zdepth");
		NeuronFactoryStore.add<Neuron>("textid");
		NeuronFactoryStore.add<Neuron>("textfont");
		NeuronFactoryStore.add<Neuron>("textalign");
		NeuronFactoryStore.add<Neuron>("textanchor");
		NeuronFactoryStore.add<Neuron>("textscale");
		
		NeuronFactoryStore.add<Neuron>("imageanchor");
		NeuronFactoryStore.add<Neuron>("imageascale");
		NeuronFactoryStore.add<Neuron>("imageoffsetx");
		NeuronFactoryStore.add<Neuron>("imageoffsety");
		NeuronFactoryStore.add<Neuron>("imagefitting");
	}


	/// <summary>
	/// Returns null when either facade is missing, the screen is not found, or the node is not a
	/// GUIObject. A null screenName means the flow facade's current location.
	/// </summary>
	public static GUIObject Find(string objectName, string screenName = null)
	{
		if (Facades<GUILayoutFacade>.Instance == null)
		{
			return null;
		}
		
		if (screenName == null)
		{
			if (Facades<FlowFacade>.Instance == null)
			{
				return null;
			}
			screenName = Facades<FlowFacade>.Instance.CurrentLocation;
		}
		
		var screen = Facades<GUILayoutFacade>.Instance.GetDock(screenName);

        if (screen == null)
            return null;

        return screen.tryGetNeuron(objectName) as GUIObject;
	}
	
	public static bool SearchAndAssign(string objectName, ref GUIObject objToAssignTo, string screenName = null)
	{
		// A reference that is already set counts as found and is not searched again, so repeated
		// calls only look up those still null.
		if (objToAssignTo != null)
			return true;
		
		objToAssignTo = Find(objectName, screenName);
				
		return (objToAssignTo != null);
	}

	public static bool SearchAndAssign(string objectName, ref GUIObject objToAssignTo, 
	                                   string objectName2, ref GUIObject objToAssignTo2,
	                                   string screenName = null)
	{
		// Because && short-circuits, once one lookup fails the later references are not searched
		// in that call. The larger overloads chain the same way.
		return (SearchAndAssign(objectName, ref objToAssignTo, screenName)
		        && SearchAndAssign(objectName2, ref objToAssignTo2, screenName));
	}
	
	public static bool SearchAndAssign(string objectName, ref GUIObject objToAssignTo,
	                                   string objectName2, ref GUIObject objToAssignTo2,
	                                   string objectName3, ref GUIObject objToAssignTo3,
	                                   string screenName = null)
	{
		return (SearchAndAssign(objectName, ref objToAssignTo, objectName2, ref objToAssignTo2, screenName)
		        && SearchAndAssign(objectName3, ref objToAssignTo3, screenName));
	}
	
	public static bool SearchAndAssign(string objectName, ref GUIObject objToAssignTo,
	                                   string objectName2, ref GUIObject objToAssignTo2,
	                                   string objectName3, ref GUIObject objToAssignTo3,
	                                   string objectName4, ref GUIObject objToAssignTo4,
	                                   string screenName = null)
	{
		return (SearchAndAssign(objectName, ref objToAssignTo, objectName2, ref objToAssignTo2, objectName3, ref objToAssignTo3, screenName)
		        && SearchAndAssign(objectName4, ref objToAssignTo4, screenName));
	}
	
	public void OnDrawGizmos(Camera guiCamera, Color gizmoColor)
	{
		// Draws the normalised top-left-origin rect, plus the text's own gizmos when text data
		// exists.
		GUIEd_Screen.DrawGizmos(guiCamera, GetNormalizedScreenRect(ScreenSpace.TLOrigin), gizmoColor, GUIEd_Screen.EditorDrawStyle.BoxCross);
		
		if (HasTextData())
		{
			textData.OnDrawGizmos(guiCamera);
		}
	}
	
	Vector2 mainGameViewSize
	{
		get
		{
			// Reaches a non-public static editor method through reflection. Type.GetType returns
			// null where the UnityEditor assembly is not loaded.
			System.Type T = System.Type.GetType("UnityEditor.GameView,UnityEditor");
			System.Reflection.MethodInfo MI = T.GetMethod("GetSizeOfMainGameView", 
			                                              System.Reflection.BindingFlags.NonPublic | 
			                                              System.Reflection.BindingFlags.Static);
			System.Object Res = MI.Invoke(null, null);
			return (Vector2)Res;
		}
	}
	
	/// <summary>
	/// Keeps the unit nodes rather than their values and re-reads their text on each access, so
	/// later edits to a unit node take effect without rebuilding this object.
	/// </summary>
	internal class RectMeasurementSettings
	{
		Neuron _xoffset_unit;
		Neuron _yoffset_unit;
		Neuron _width_unit;
		Neuron _height_unit;

		internal RectMeasurementSettings(Neuron x, Neuron y, Neuron w, Neuron h)
		{
			_xoffset_unit = x;
			_yoffset_unit = y;
			_width_unit = w;
			_height_unit = h;
		}
		
		MeasurementUnit FromString(Neuron value)
		{
			// A null node, "pixels" and any unrecognised text all give Pixels; only the exact text
			// "percent" gives Percent.
			string textValue = (value == null) ? string.Empty : value.Text;
			
			switch (textValue)
			{
			case "percent":
				return MeasurementUnit.Percent;
			case "pixels":
				return MeasurementUnit.Pixels;
			default:
				return MeasurementUnit.Pixels;
			}
		}
		
		internal MeasurementUnit xoffset { get { return FromString(_xoffset_unit); } }

		internal MeasurementUnit yoffset { get { return FromString(_yoffset_unit); } }

		internal MeasurementUnit width { get { return FromString(_width_unit); } }

		internal MeasurementUnit height { get { return FromString(_height_unit); } }
	}

    /// <summary>
    /// Without text data, the text queries below return zero values: length 0, an empty rect at the
    /// origin, a zero position and width 0.
    /// </summary>
    public int textLength
    {
        get
        {
            if (HasTextData())
            {
                return _textData.textLength;
            }
            return 0;
        }
    }

    public Rect textBounds
    {
        get 
        { 
            if (HasTextData())
            {
                return _textData.TextBounds;
            }
            return Rect.MinMaxRect(0f, 0f, 0f, 0f);
        }
    }

    public Vector2 GetCharacterPosition(int index)
    {
        if (HasTextData())
        {
            return _textData.GetCharacterPosition(index);
        }
        return Vector2.zero;
    }

    public int GetCharacterWidth(int index)
    {
        if (HasTextData())
        {
            return _textData.GetCharacterWidth(index);
        }
        return 0;
    }
}
