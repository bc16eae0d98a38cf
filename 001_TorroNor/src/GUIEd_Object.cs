/*
 * Mirrors a GUI object's inspector settings into a node of a separate GUI tree and keeps the two
 * in step. Refresh finds the parent node through the parent screen or parent object component,
 * refreshing a layout ancestor if that node is not built yet. CreateObject then serialises the
 * settings to an XML string, adds it under the parent node and attaches assets, button and text
 * style. The underscore twins of the inspector fields are set at creation, and UpdateNodeValues
 * compares each pair on Update, writing only changed values to the node. ObjectStateChanged maps
 * interaction names to cross-fades of the clips that ConfigureAnimation registers.
 */
using UnityEngine;
using System.IO;
using System.Xml.Linq;
using TorroNor;

/// <summary>
/// Lets Start and Update run in the editor, so edits to inspector fields reach the node without
/// entering play mode.
/// </summary>
[ExecuteInEditMode]
public class GUIEd_Object : MonoBehaviour
{
	#region members
	// options
	public bool forceButton = false;

	public delegate void ButtonEvent();

	// catched by executing node
	public ButtonEvent OnMouseOver = delegate() { };
	public ButtonEvent OnMouseOut = delegate() { };
	public ButtonEvent OnMouseHeld = delegate() { };
	public ButtonEvent OnPress = delegate() { };
	public ButtonEvent OnRelease = delegate() { };

	// zdepth
	public float zdepth = 0;
	/// <summary>
	/// Underscore fields like this one hold the value last written to the node. UpdateNodeValues
	/// pushes a field only when it differs from its twin, and enum settings are kept as the
	/// lowercase strings used in the XML.
	/// </summary>
	private float _zdepth = 0;
	public bool showBounds = false;

	// offset
	public float xoffset = 0.0f;
	private float _xoffset = 0; 
	public float yoffset = 0.0f;
	private float _yoffset = 0;
	public MeasurementUnit xoffsetunit = MeasurementUnit.Pixels;
	public string _xoffsetunit = default(string);
	public MeasurementUnit yoffsetunit = MeasurementUnit.Pixels;
	private string _yoffsetunit = default(string);

	// width/height
	public float width = 100.0f;
	private float _width = 100;
	public float height = 100.0f;
	private float _height = 100;
	public MeasurementUnit widthunit = MeasurementUnit.Pixels;
	public string _widthunit = default(string);
	public MeasurementUnit heightunit = MeasurementUnit.Pixels;
	private string _heightunit = default(string);
    public bool isActive = true;
    private bool _isActive = true;
    public bool isVisible = true;
    private bool _isVisible = true;

	// Anchor
	public bool showAnchor = false;
	public bool showVerticalAnchor = false;
	public bool showHorizontalAnchor = false;
	public bool top = true;
	private bool _top = true;
	public bool bottom = false;
	private bool _bottom = false;
	public bool left = true;
	private bool _left = true;
	public bool right = false;
	private bool _right = false;
	public AnchorMode anchorModeV = AnchorMode.offsetBegin;
	private string _anchorModeV = string.Empty;
	public AnchorMode anchorModeH = AnchorMode.offsetBegin;
	private string _anchorModeH = string.Empty;
	public GUIAnchor.LockAspect lockaspect = GUIAnchor.LockAspect.None;
	private string _lockaspect = string.Empty;
	public float lockratio = 1.0f;
	private float _lockratio = 1.0f;

	// textdata
	public bool showText = false;
    public GUIEd_TextStyle textstyle = null;
	public TextAsset textfont = null;
	private string _textfont = default(string);
	public FontPack fontPack = null;
	private FontPack _fontPack = default(FontPack);
	public string textid = string.Empty;
	private string _textid = string.Empty;	
	public float textscale = 1f;
	private float _textscale = 1f;
	public GUIObjectTextData.Alignment textalign = GUIObjectTextData.Alignment.CENTRE;
	private string _textalign = string.Empty;	
	public GUIObjectTextData.Anchor textanchor = GUIObjectTextData.Anchor.CENTRE;
	private string _textanchor = string.Empty;	
	public GUIObjectTextData.Fitting textfitting = GUIObjectTextData.Fitting.FIT_SMALLER;
	private string _textfitting = string.Empty;	
	public float lineheight = 1.0f;
	private float _lineheight = 1.0f;
    public float textrotation = 0.0f;
    private float _textrotation = 0.0f;
	
	// imagedata
	public string shader = null;
	private string _shader = null;	
	public bool wordwrap = true;
	private bool _wordwrap = true;
	public Texture2D gradient = null;
	public float gradientY = 0.0f;
	public bool showImage = false;
	public Texture image = null;
	private Texture _image = null;
	public TexturePack texturePack = null;
	private TexturePack _texturePack = null;
	/// <summary>
	/// Only its integer part matters: UpdateTexturePackIndexNeuron ignores changes that stay within
	/// the same whole number.
	/// </summary>
	public float texturePackIndex = 0;
	private float _texturePackIndex = 0;
	public GUIObjectImageData.Fitting imagefitting = GUIObjectImageData.Fitting.FIT;
	private string _imagefitting = string.Empty;
	public GUIObjectImageData.Anchor imageanchor = GUIObjectImageData.Anchor.MIDDLE;
	private string _imageanchor = string.Empty;
	public float imageoffsetx = 0;
	private float _imageoffsetx = 0;
	public float imageoffsety = 0;
	private float _imageoffsety = 0;
	public float imagescalex = 1;
	private float _imagescalex = 1f;
	public float imagescaley = 1;
	private float _imagescaley = 1f;
	public float imagerot = 0;
	private float _imagerot = 0;
	public float horizontalskew = 0;	
	private float _horizontalskew = 0;

	// vertex colours
	public bool showVertexColors = false;
	public Color topLeft = Color.white;
	private Color _topLeft = Color.white;
	public Color topRight = Color.white;
	private Color _topRight = Color.white;
	public Color bottomLeft = Color.white;
	private Color _bottomLeft = Color.white;
	public Color bottomRight = Color.white;
	private Color _bottomRight = Color.white;

	// animation
	public AnimationClip guiAnimation = null;
	private AnimationClip _guiAnimation = null;

	// interactive behaviour
	public bool showInteractiveOptions = false;

	public bool showInteractiveOptions_Over = false;
	public AnimationClip onOverAnimation = null;
	private AnimationClip _onOverAnimation = null;
    /// <summary>
    /// A non-empty array here, as in the other four interaction groups, makes the object
    /// interactive and is serialised into the button element.
    /// </summary>
    public GUIEd_Event[] onOverEvents = null;
    public SignalSender onOverSignals = null;

	public bool showInteractiveOptions_Leave = false;
	public AnimationClip onLeaveAnimation = null;
	private AnimationClip _onLeaveAnimation = null;
    public GUIEd_Event[] onLeaveEvents = null;
    public SignalSender onLeaveSignals = null;

	public bool showInteractiveOptions_Press = false;
	public AnimationClip onPressAnimation = null;
	private AnimationClip _onPressAnimation = null;
    public GUIEd_Event[] onPressEvents = null;
    public SignalSender onPressSignals = null;

	public bool showInteractiveOptions_Release = false;
	public AnimationClip onReleaseAnimation = null;
	private AnimationClip _onReleaseAnimation = null;
    public GUIEd_Event[] onReleaseEvents = null;
    public SignalSender onReleaseSignals = null;

	private bool _leaveOnDrag = true;
	public bool leaveOnDrag = true;
	public bool showInteractiveOptions_Held = false;
	private bool _dragOnHeld = true;
	public bool dragOnHeld = true;
	public AnimationClip onHeldAnimation = null;
	private AnimationClip _onHeldAnimation = null;
    public GUIEd_Event[] onHeldEvents = null;
	public SignalSender onHeldSignals = null;

	/// <summary>
	/// Local position of the node's game object, captured on the first call to ResetPos or Slide
	/// and restored by ResetPos.
	/// </summary>
	private Vector3 initPos;
	private bool hasInitedPos = false;

	// xmldata
	public GUIObject _object = null;
	/// <summary>
	/// Set only when CreateObject finds the object interactive; otherwise it keeps whatever value
	/// it had before.
	/// </summary>
	private GUIInputButton _buttonNeuron = null;

	// utility
	public Color gizmoColor = Color.yellow;
	private Camera _guiCamera = null;

	/// <summary>
	/// Key under which the playing clip was added to the Animation component, built by
	/// AnimationName and cleared by OnStopAnimation.
	/// </summary>
	private string _currentAnimation = null;

	/// <summary>
	/// Set once Refresh completes, so Start in the editor does not rebuild an object that has
	/// already been built.
	/// </summary>
	private bool _refreshed = false;

	/// <summary>
	/// While true, UpdateNodeValues keeps syncing in play mode; StartAnimation sets it on this
	/// object and its child objects.
	/// </summary>
	private bool _animating;

	enum StartAnimationType { CrossFade, Play };
	#endregion

	#region accessors

	public Vector2 offsetAsPixels
	{
		get
		{
			// Percent offsets are fractions of the parent object's screen bounds, or of the screen
			// when there is no parent object: 0.25 with a parent 800 wide gives 200 pixels.
			return new Vector2(
				xoffset * (xoffsetunit == MeasurementUnit.Percent ? (parent ? parent._object.screenBounds.width : Screen.width) : 1f),
				yoffset * (yoffsetunit == MeasurementUnit.Percent ? (parent ? parent._object.screenBounds.height : Screen.height) : 1f));
		}
		set
		{
			// An axis anchored on both sides keeps its offset; otherwise pixels are converted
			// back, so 200 pixels in a Percent unit with a parent 800 wide stores 0.25.
			if (!left || !right)
			{
				xoffset = xoffsetunit == MeasurementUnit.Percent ? value.x / (parent ? parent._object.screenBounds.width : Screen.width) : value.x;
			}
			if (!top || !bottom)
			{
				yoffset = yoffsetunit == MeasurementUnit.Percent ? value.y / (parent ? parent._object.screenBounds.height : Screen.height) : value.y;
			}
		}
	}

	/// <summary>
	/// Null unless the object was built as interactive.
	/// </summary>
	public GUIInputButton button
	{
		get { return _buttonNeuron; }
	}

	public bool animating
	{
		get { return _animating; }
		set { _animating = value; }
	}
	#endregion

	#region functions

	// initialisation
	public void Start()
	{
		// In play mode, and after a successful Refresh, Start does nothing; the camera is found by
		// the game object name GUICamera, and without it no node is built.
		if (Application.isPlaying || _refreshed) return;

		GameObject guiCameraObject = GameObject.Find("GUICamera");

		if (guiCameraObject == null)
			return;

		Refresh(guiCameraObject.camera);
	}

	public void Refresh(Camera camera_)
	{
		_guiCamera = camera_;

		Neuron rootNeuron = null;
		// The parent must carry either a screen or another GUI object component, whose node
		// becomes the parent of this one.
		GameObject parentGameObject = transform.parent.gameObject;

		GUIEd_Screen screen = parentGameObject.GetComponent<GUIEd_Screen>();
		if (screen == null)
		{
			GUIEd_Object go = parentGameObject.GetComponent<GUIEd_Object>();

			if (go == null)
			{
				Debug.LogError(name + ": this ui object does not have a valid parent");
				return;
			}

			rootNeuron = go._object;

			// When the parent object has not built its node yet, the nearest layout ancestor is
			// refreshed and the parent's node is read again afterwards.
			if (rootNeuron == null)
			{
				GUIEd_Layout layout = null;
				// Walks up from the parent one level at a time until a layout is found or the root
				// is reached.
				while (layout == null && parentGameObject.transform.parent != null)
				{
					parentGameObject = parentGameObject.transform.parent.gameObject;
					layout = parentGameObject.GetComponent<GUIEd_Layout>();
				}

				if (layout == null)
				{
					Debug.LogError("Something wrong with ui hierarchy, cannot create ui object because cannot find layout");
					return;
				}

				layout.Refresh();
			}

			rootNeuron = go._object;
		}
		else
		{
			rootNeuron = screen._object;

			if (rootNeuron == null)
			{
				// A screen's layout is looked for only on the screen's direct parent, not further
				// up the hierarchy.
				GUIEd_Layout layout = screen.transform.parent.GetComponent<GUIEd_Layout>();
				if (layout == null)
				{
					Debug.LogError("Something wrong with ui hierarchy, cannot create ui object because cannot find layout");
					return;
				}

				layout.Refresh();
			}

			rootNeuron = screen._object;
		}

		// Reached when the layout refresh still left the parent's node unbuilt.
		if (rootNeuron == null)
		{
			Debug.LogError("Could not refresh layout, so cannot create ui object");
			return;
		}

		CreateObject(rootNeuron);

		// Clears the animating flag, so in play mode UpdateNodeValues stays idle until an
		// animation starts.
		_animating = false;
		_refreshed = true;
	}

	/// <summary>
	/// Unity calls this when the component is destroyed; CreateObject also calls it to deinitialise
	/// the node of an earlier build before creating a new one.
	/// </summary>
	private void OnDestroy()
	{
		if (_object != null)
			_object.Deinitialise();
	}

	private void CreateObject(Neuron parent)
	{
		OnDestroy();

		// Copy data
		{
            // Copying the settings into their twins first means UpdateNodeValues finds no
            // difference right after the build and does not rewrite values the XML already
            // carries.
            _isActive = isActive;
            _isVisible = isVisible;
			_zdepth = zdepth;

			// anchor data
			_bottom = bottom;
			_right = right;
			_left = left;
			_top = top;
			_anchorModeV = anchorModeV.ToString().ToLower();
			_anchorModeH = anchorModeH.ToString().ToLower();
			_lockratio = lockratio;
			_lockaspect = lockaspect.ToString().ToLower();

			// bounds data
			_xoffset = xoffset;
			_yoffset = yoffset;
			_width = width;
			_height = height;
			_xoffsetunit = xoffsetunit.ToString().ToLower();
			_yoffsetunit = yoffsetunit.ToString().ToLower();
			_widthunit = widthunit.ToString().ToLower();
			_heightunit = heightunit.ToString().ToLower();

			_textid = textid;
			_textscale = textscale;
			_textfont = textfont == null ? string.Empty : textfont.name;
			_fontPack = fontPack;
			_textalign = textalign.ToString().ToLower();
			_textanchor = textanchor.ToString().ToLower();
			_textfitting = textfitting.ToString().ToLower();
			_lineheight = lineheight;
			_shader = shader;
			_wordwrap = wordwrap;
			_textrotation = textrotation;

			_image = image;
			_texturePack = texturePack;
			_texturePackIndex = texturePackIndex;
			_imagefitting = imagefitting.ToString().ToLower();
			_imageanchor = imageanchor.ToString().ToLower();
			_imageoffsetx = imageoffsetx;
			_imageoffsety = imageoffsety;
			_imagescalex = imagescalex;
			_imagescaley = imagescaley;
			_imagerot = imagerot;
			_horizontalskew = horizontalskew;
			_topLeft = topLeft;
			_topRight = topRight;
			_bottomLeft = bottomLeft;
			_bottomRight = bottomRight;
		}

		// Determine button requirement
		bool interactive =
			(onOverAnimation != null || (onOverEvents != null && onOverEvents.Length > 0) || (onOverSignals != null && onOverSignals.receivers != null && onOverSignals.receivers.Length > 0)) ||
			(onLeaveAnimation != null || (onLeaveEvents != null && onLeaveEvents.Length > 0) || (onLeaveSignals != null && onLeaveSignals.receivers != null && onLeaveSignals.receivers.Length > 0)) ||
			(onPressAnimation != null || (onPressEvents != null && onPressEvents.Length > 0) || (onPressSignals != null && onPressSignals.receivers != null && onPressSignals.receivers.Length > 0)) ||
			(onReleaseAnimation != null || (onReleaseEvents != null && onReleaseEvents.Length > 0) || (onReleaseSignals != null && onReleaseSignals.receivers != null && onReleaseSignals.receivers.Length > 0)) ||
			(onHeldAnimation != null || (onHeldEvents != null && onHeldEvents.Length > 0) || (onHeldSignals != null && onHeldSignals.receivers != null && onHeldSignals.receivers.Length > 0)) ||
		(forceButton || gameObject.GetComponent<Button>() || gameObject.GetComponent<SoundButton>());

		// The drag twins are set here because the XML below writes the twins, not the inspector
		// fields.
		_dragOnHeld = dragOnHeld;
		_leaveOnDrag = leaveOnDrag;

		// Update animation links
		UpdateAnimation("onOverAnimation", ref _onOverAnimation, ref onOverAnimation);
		UpdateAnimation("onLeaveAnimation", ref _onLeaveAnimation, ref onLeaveAnimation);
		UpdateAnimation("onPressAnimation", ref _onPressAnimation, ref onPressAnimation);
		UpdateAnimation("onHeldAnimation", ref _onHeldAnimation, ref onHeldAnimation);
		UpdateAnimation("onReleaseAnimation", ref _onReleaseAnimation, ref onReleaseAnimation);
		UpdateAnimation("guiAnimation", ref _guiAnimation, ref guiAnimation);

		// Construct xml
		string xml = string.Format("<uiobj name=\"{0}\" zdepth=\"{1}\"",
			name,
			Mathf.FloorToInt(zdepth));

		// Check if text or image is used
		bool useText = false;
		// A non-empty textid or a font pack makes this a text object and adds the text attributes
		// below; a text style alone adds only its reference.
		if (textid != string.Empty)
		{
			useText = true;
			xml += string.Format(" textid=\"{0}\"", textid);
		}
		if (fontPack != null)
		{
			useText = true;
			xml += string.Format(" textfont=\"{0}\"", fontPack.name);
		}
		if (textstyle != null)
		{
			xml += string.Format(" textstyleref=\"{0}\"", textstyle.name);
		}

		bool useImage = false;
		if (texturePack != null)
		{
            // Init is called before GetNames, and the index is truncated, so a texturePackIndex of
            // 3.8 names entry 3 of the pack.
            texturePack.Init();
            string[] names = (string [])texturePack.GetNames();
            string currName = names[(int)texturePackIndex];

            xml += string.Format(" pack=\"{0}\" packimage=\"{1}\"", texturePack.name, currName);
			useImage = true;
		}
        // An image and a pack can both be set; each adds its own attributes, and either one turns
        // on the image attributes.
        if (image != null)
        {
            xml += string.Format(" image=\"{0}\"",image.name);
            useImage = true;
        }
		if (useImage)
		{
			xml += string.Format(" imagefitting=\"{0}\" imageanchor=\"{1}\" imageoffsetx=\"{2}\" imageoffsety=\"{3}\" imagescalex=\"{4}\" imagescaley=\"{5}\" horizontalskew=\"{6}\" imagerot=\"{7}\"",
								 imagefitting.ToString().ToLower(),
								 imageanchor.ToString().ToLower(),
								 imageoffsetx,
								 imageoffsety,
								 imagescalex,
								 imagescaley,
								 horizontalskew,
								 imagerot);
		}
		// Text attributes share one format string; wordwrap is written in lowercase as true or
		// false.
		if (useText)
		{
			xml += string.Format(" textscale=\"{0}\" lineheight=\"{1}\" textalign=\"{2}\" textanchor=\"{3}\" textfitting=\"{4}\" wordwrap=\"{5}\" textrotation=\"{6}\"",
								 textscale,
								 lineheight,
								 textalign.ToString().ToLower(),
								 textanchor.ToString().ToLower(),
								 textfitting.ToString().ToLower(),
								 wordwrap.ToString().ToLower(),textrotation);
		}

		// A null or empty shader adds no attribute.
		if (_shader != null && _shader != string.Empty)
		{
			xml += string.Format(" shader=\"{0}\"", _shader);
		}

		xml += string.Format(" dragOnHeld=\"{0}\"", _dragOnHeld.ToString().ToLower());
		xml += string.Format(" leaveOnDrag=\"{0}\"", _leaveOnDrag.ToString().ToLower());

		xml += ">";

		// Add bounds
		xml += string.Format("<rect name=\"bounds\" xoffset=\"{0}\" yoffset=\"{1}\" width=\"{2}\" height=\"{3}\" xoffsetunit=\"{4}\" yoffsetunit=\"{5}\" widthunit=\"{6}\" heightunit=\"{7}\"/>",
			xoffset, yoffset,
			width, height,
			_xoffsetunit, _yoffsetunit,
			_widthunit, _heightunit);

		// Add anchor
		xml += string.Format("<anchor name=\"anchor\" left=\"{0}\" top=\"{1}\" right=\"{2}\" bottom=\"{3}\" anchorModeH=\"{4}\" anchorModeV=\"{5}\" lockratio=\"{6}\" lockaspect=\"{7}\"/>",
			left.ToString().ToLower(), top.ToString().ToLower(),
			right.ToString().ToLower(), bottom.ToString().ToLower(),
			anchorModeH.ToString().ToLower(), anchorModeV.ToString().ToLower(),
			lockratio, lockaspect.ToString().ToLower());

		// Add vertex colours, hack by adding 4(max) to the class id (to identify each vertex colour
		xml += "<vcolours name=\"colour\" value=\"4\">";
		{
			string hash;

			// The four colours carry class values 0 to 3 under a vcolours element valued 4, and
			// are reached again later by the paths colour/topLeft and so on.
			hash = GUIColor.ColorToHash(topLeft);
			xml += string.Format("<color name=\"topLeft\" value=\"0\" hash=\"{0}\"/>", hash);

			hash = GUIColor.ColorToHash(topRight);
			xml += string.Format("<color name=\"topRight\" value=\"1\" hash=\"{0}\"/>", hash);

			hash = GUIColor.ColorToHash(bottomLeft);
			xml += string.Format("<color name=\"bottomLeft\" value=\"2\" hash=\"{0}\"/>", hash);

			hash = GUIColor.ColorToHash(bottomRight);
			xml += string.Format("<color name=\"bottomRight\" value=\"3\" hash=\"{0}\"/>", hash);
		}
		xml += "</vcolours>";



		// Add interactive button
		if (interactive)
		{
			// A button element is emitted when any of the five interactions has a clip, a
			// non-empty event array or a signal sender with receivers, or when forceButton is set
			// or the game object has a Button or SoundButton component.
			xml += "<button name=\"button\" relay=\"tick\">";
			{
				// Add interactive functions on button
				xml += GUIEd_Event.GetEventXml("onOver", onOverEvents);
				xml += GUIEd_Event.GetEventXml("onLeave", onLeaveEvents);
				xml += GUIEd_Event.GetEventXml("onPress", onPressEvents);
				xml += GUIEd_Event.GetEventXml("onHeld", onHeldEvents);
				xml += GUIEd_Event.GetEventXml("onRelease", onReleaseEvents);
			}
			xml += "</button>";
		}
		xml += "</uiobj>";

		// The result is cast with as, so a node of any other type leaves _object null.
		_object = parent.add(xml) as GUIObject;


		// set decoders ref to image used
		if (image != null)
			_object.SetImageAsset(image);

		// set decoders ref to texturepack used
		if (texturePack != null)
			_object.SetTexturePackAsset(texturePack);

		// set decoders ref to font pack used
		if (fontPack != null)
			 _object.SetFontPackAsset(fontPack);

		// set text style ref
		if (textstyle != null)
		{
			textstyle.Refresh();
			_object.SetTextStyleRef(textstyle._style);
		}

		// Setup button
		if (interactive)
		{
			// The button node is looked up by the name written into the XML above, so the two
			// names must match.
			_buttonNeuron = _object.getNeuron("button") as GUIInputButton;
			_buttonNeuron.SetEditorObject(this);
		}

		//just to clear up the check for double declared uv; getBounds function for ButtonEvents();
		_object.message(Extensions.CreateMessage("initialise", "down"));

		// Active state is applied first, then visibility, then a node refresh, and monoObject is
		// linked back to this component last.
		RefreshActive();
		_object.visible = isVisible;
		_object.Refresh();
		_object.monoObject = this;
	}

	/// <summary>
	/// Maps an interaction name to a cross-fade of the matching clip twin; Enable, Disable and any
	/// unknown name do nothing, and StartAnimation ignores a null clip.
	/// </summary>
	public void ObjectStateChanged(string interactionType)
	{
		switch (interactionType)
		{
		case "Press":
			StartAnimation(_onPressAnimation, StartAnimationType.CrossFade);
			break;
		case "Over":
			StartAnimation(_onOverAnimation, StartAnimationType.CrossFade);
			break;
		case "Release":
			StartAnimation(_onReleaseAnimation, StartAnimationType.CrossFade);
			break;
		case "Held":
			StartAnimation(_onHeldAnimation, StartAnimationType.CrossFade);
			break;
		case "Leave":
			StartAnimation(_onLeaveAnimation, StartAnimationType.CrossFade);
			break;
		case "Enable":
			break;
		case "Disable":
			break;
		}
	}

	public void OnPlayAnimation(float speed = 1.0f)
	{
        // Plays the inspector clip from its start at the given speed, so a speed of 2 plays it
        // twice as fast.
        StartAnimation(guiAnimation, StartAnimationType.Play, speed);
	}

	public void OnStopAnimation()
	{
		// Stopping clears the animating flag on this object and all child objects, so in play mode
		// their UpdateNodeValues return early again.
		animation.Stop();
		_currentAnimation = null;

		GUIEd_Object[] children = GetComponentsInChildren<GUIEd_Object>();

		foreach (GUIEd_Object go in children)
			go.animating = false;

		_animating = false;
	}

	// animation
	private void StartAnimation(AnimationClip clip, StartAnimationType startType, float speed = 1.0f)
	{
		if (clip != null)
		{
			// The Animation component is created on demand; ConfigureAnimation registers each
			// non-null clip twin under its AnimationName and adds nothing outside play mode.
			if (animation == null)
				ConfigureAnimation();

			string animName = AnimationName(clip);
			_currentAnimation = animName;

			// Speed and a zero start time are set on the state before playing, so each start
			// replays the clip from its beginning.
			animation[_currentAnimation].speed = speed;
			animation[_currentAnimation].time = 0;

			switch (startType)
			{
				default:
				case StartAnimationType.CrossFade:
					// A cross-fade takes the clip's full length and stops the other clips.
					animation.CrossFade(_currentAnimation, clip.length, PlayMode.StopAll);
					break;
				case StartAnimationType.Play:
					animation.Play(_currentAnimation, AnimationPlayMode.Stop);
					break;
			}

			// GetComponentsInChildren also returns this object's own component; flagging the
			// children lets their UpdateNodeValues run in play mode while the clip plays.
			GUIEd_Object[] children = GetComponentsInChildren<GUIEd_Object>();

			foreach (GUIEd_Object go in children)
				go.animating = true;

			_animating = true;

			// Pushes values right away rather than waiting for the next Update.
			UpdateNodeValues();
		}
	}

	private string AnimationName(AnimationClip clip)
	{
		// Combines clip and object names, so the same clip on two objects gets distinct keys: a
		// clip Pulse on an object Play becomes Pulse_Play.
		return clip.name + "_" + name;
	}

	private void RefreshActive()
	{
		// Any exception thrown by change is swallowed, so it does not interrupt CreateObject or
		// UpdateNodeValues.
		_object.setValue("isActive", isActive);
        try
        {
            _object.change("isActive.Boolean");
        }
        catch (System.Exception)
        {

        }
        
	}

	private void OnDrawGizmosSelected()
	{
		// Draws nothing until a node has been built.
		if (_object != null)
		{
			_object.OnDrawGizmos(_guiCamera, gizmoColor);
		}
	}

	private void Update()
	{
		// In the editor this syncs on every Update; in play mode it only has effect while an
		// animation is running.
		UpdateNodeValues();
	}

	/// <summary>
	/// Syncs changed inspector values into the node, in the order active, visible, animation
	/// bookkeeping, then the rest. It returns while the node is inactive or invisible without
	/// touching the remaining twins, so changes made meanwhile stay pending and are written once
	/// the node is active and visible again.
	/// </summary>
	private void UpdateNodeValues()
	{
		// animate editor values
		if (Application.isPlaying && !_animating)
			return;

		if (_object == null)
			return;

		// update active state
		if(_isActive != isActive)
		{
			_isActive = isActive;
			RefreshActive();
		}

		// only update values if active
        if (!_object.active)
            return;

        // update visible state
        if (_isVisible != isVisible)
        {
            _object.visible = isVisible;
            _isVisible = isVisible;
        }

        // stop updating nodes here if it is invisible
        if (!_object.visible)
            return;


		// process animation here, and return at the end
		if (Application.isPlaying && animation != null && _currentAnimation != null)
		{
			// Only in play mode is the running state checked for completion.
			AnimationState state = animation[_currentAnimation];

			if (state != null)
			{

				// to ensure that animations tick in editor, hack of the day
				if (Time.deltaTime == 0)
				{
					// When time is not advancing, the state is enabled and stepped by a fixed
					// amount per call so the clip still moves.
					state.weight = 1.0f;
					state.enabled = true;
					state.time += 0.0167f;
				}

				// if not loop, continue manually until finished and reset values		
				switch (state.wrapMode)
				{
					// Clips that do not loop are stopped once past their end, for example at
					// normalizedTime 1.01; looping and ping-pong clips run until OnStopAnimation
					// is called.
					case WrapMode.Default:
					case WrapMode.Once:
					case WrapMode.ClampForever:
						if (state.normalizedTime > 1.0f)
							OnStopAnimation();
						break;
				}
			}
		}

		// z-depth
		if (_zdepth != zdepth)
		{
			// The node's z-depth is the floor of the inspector value, as in the XML: 2.7 gives 2
			// and -0.5 gives -1.
			_object.setValue("zdepth", (double)(Mathf.FloorToInt(zdepth)));
			_zdepth = zdepth;
		}

		// anchor
		UpdateBoolNeuron("anchor/bottom", ref _bottom, ref bottom);
		UpdateBoolNeuron("anchor/right", ref _right, ref right);
		UpdateBoolNeuron("anchor/left", ref _left, ref left);
		UpdateBoolNeuron("anchor/top", ref _top, ref top);
		UpdateStringNeuron("anchor/anchorModeH", ref _anchorModeH, anchorModeH.ToString().ToLower());
		UpdateStringNeuron("anchor/anchorModeV", ref _anchorModeV, anchorModeV.ToString().ToLower());
		UpdateFloatNeuron("anchor/lockratio", ref _lockratio, ref lockratio);
		UpdateStringNeuron("anchor/lockaspect", ref _lockaspect, lockaspect.ToString().ToLower());

		// bounds
		UpdateFloatNeuron("bounds/xoffset", ref _xoffset, ref xoffset);
		UpdateFloatNeuron("bounds/yoffset", ref _yoffset, ref yoffset);
		UpdateFloatNeuron("bounds/height", ref _height, ref height);
		UpdateFloatNeuron("bounds/width", ref _width, ref width);
		UpdateStringNeuron("bounds/xoffsetunit", ref _xoffsetunit, xoffsetunit.ToString().ToLower());
		UpdateStringNeuron("bounds/yoffsetunit", ref _yoffsetunit, yoffsetunit.ToString().ToLower());
		UpdateStringNeuron("bounds/widthunit", ref _widthunit, widthunit.ToString().ToLower());
		UpdateStringNeuron("bounds/heightunit", ref _heightunit, heightunit.ToString().ToLower());

		// textdata
		UpdateStringNeuron("textid", ref _textid, textid);
		UpdateFloatNeuron("textscale", ref _textscale, ref textscale);
		UpdateFloatNeuron("textrotation", ref _textrotation, ref textrotation);
		// The text font and the font pack write the same node path; the pack update runs second,
		// so if both changed in one call the pack's name is what remains.
		UpdateStringNeuron("textfont", ref _textfont, textfont == null ? string.Empty : textfont.name);
		UpdateFontPackNeuron("textfont",ref _fontPack,ref fontPack);
		UpdateStringNeuron("textalign", ref _textalign, textalign.ToString().ToLower());
		UpdateStringNeuron("textanchor", ref _textanchor, textanchor.ToString().ToLower());
		UpdateStringNeuron("textfitting", ref _textfitting, textfitting.ToString().ToLower());
		UpdateFloatNeuron("lineheight", ref _lineheight, ref lineheight);
		UpdateStringNeuron("shader", ref _shader, shader);
		UpdateBoolNeuron("wordwrap", ref _wordwrap, ref wordwrap);
		
		// imagedata
		{
			// A pack change remaps texturePackIndex and writes it itself, so the index step after
			// it only has work when the index changed on its own.
			UpdateImageNeuron("image", ref _image, ref image);
            UpdateTexturePackNeuron("pack", ref _texturePack, ref texturePack);
            UpdateTexturePackIndexNeuron("texturePackIndex", ref _texturePackIndex, ref texturePackIndex);
            UpdateStringNeuron("imagefitting", ref _imagefitting, imagefitting.ToString().ToLower());
			UpdateStringNeuron("imageanchor", ref _imageanchor, imageanchor.ToString().ToLower());
			UpdateFloatNeuron("imageoffsetx", ref _imageoffsetx, ref imageoffsetx);
			UpdateFloatNeuron("imageoffsety", ref _imageoffsety, ref imageoffsety);
			UpdateFloatNeuron("imagescalex", ref _imagescalex, ref imagescalex);
			UpdateFloatNeuron("imagescaley", ref _imagescaley, ref imagescaley);
			UpdateFloatNeuron("imagerot", ref _imagerot, ref imagerot);
			UpdateFloatNeuron("horizontalskew", ref _horizontalskew, ref horizontalskew);
		}

		// vertex colours
		UpdateColourNeuron("colour/topLeft", ref _topLeft, ref topLeft);
		UpdateColourNeuron("colour/topRight", ref _topRight, ref topRight);
		UpdateColourNeuron("colour/bottomLeft", ref _bottomLeft, ref bottomLeft);
		UpdateColourNeuron("colour/bottomRight", ref _bottomRight, ref bottomRight);

		// animation
		if (!Application.isPlaying)
		{
			// Outside play mode only the clip twins are refreshed; nothing is added to the
			// Animation component here.
			UpdateAnimation("onOverAnimation", ref _onOverAnimation, ref onOverAnimation);
			UpdateAnimation("onLeaveAnimation", ref _onLeaveAnimation, ref onLeaveAnimation);
			UpdateAnimation("onPressAnimation", ref _onPressAnimation, ref onPressAnimation);
			UpdateAnimation("onHeldAnimation", ref _onHeldAnimation, ref onHeldAnimation);
			UpdateAnimation("onReleaseAnimation", ref _onReleaseAnimation, ref onReleaseAnimation);
			UpdateAnimation("guiAnimation", ref _guiAnimation, ref guiAnimation);
		}

		UpdateBoolNeuron("dragOnHeld", ref _dragOnHeld, ref dragOnHeld);
		UpdateBoolNeuron("leaveOnDrag", ref _leaveOnDrag, ref leaveOnDrag);
	}

	/// <summary>
	/// Each Update…Neuron helper compares a twin with its inspector field, writes the node only on
	/// a difference, updates the twin and reports whether it wrote. Float, bool and string
	/// comparisons are exact, so a change of any size is pushed.
	/// </summary>
	private bool UpdateFloatNeuron(string neuronPath, ref float old, ref float curr)
	{
		if (old == curr)
			return false;

		_object.getNeuron(neuronPath).Number = curr;
		old = curr;

		return true;
	}

	private bool UpdateBoolNeuron(string neuronPath, ref bool old, ref bool curr)
	{
		if (old == curr)
			return false;

		_object.getNeuron(neuronPath).Boolean = curr;
		old = curr;

		return true;
	}

	/// <summary>
	/// curr is not a ref parameter, so callers can pass computed strings such as lowercased enum
	/// names.
	/// </summary>
	private bool UpdateStringNeuron(string neuronPath, ref string old, string curr)
	{
		if (old == curr)
			return false;

		_object.getNeuron(neuronPath).Text = curr;
		old = curr;

		return true;
	}

	/// <summary>
	/// Hands the texture itself to the node before writing its name; a null texture writes an empty
	/// name.
	/// </summary>
	private bool UpdateImageNeuron(string neuronPath, ref Texture old, ref Texture curr)
	{
		if (old == curr)
			return false;

		_object.SetImageAsset(curr);
		_object.getNeuron(neuronPath).Text = curr == null ? string.Empty : curr.name;
		old = curr;

		return true;
	}

    /// <summary>
    /// old is updated only after RemapTextureIndex, which reads the previous pack from _texturePack
    /// before replacing it with the new one.
    /// </summary>
    private bool UpdateTexturePackNeuron(string neuronPath, ref TexturePack old, ref TexturePack curr)
	{
		if (old == curr)
			return false;

        _object.SetTexturePackAsset(curr);
		_object.getNeuron(neuronPath).Text = curr == null ? string.Empty : curr.name;

        if (curr != null)
            RemapTextureIndex( curr);

		old = curr;

		return true;
	}

    private bool UpdateFontPackNeuron(string neuronPath, ref FontPack old, ref FontPack curr)
    {
		if (old == curr)
			return false;

        _object.SetFontPackAsset(curr);
        _object.getNeuron(neuronPath).Text = curr == null ? string.Empty : curr.name;


		old = curr;

		return true;
	}

	/// <summary>
	/// Keeps the same image selected across a pack change by finding its name in the new pack. With
	/// old names a, b, c and index 1, b is selected; in a new pack b, c the index becomes 0. A
	/// missing name leaves the index as it was, and with no previous pack it returns 0 without
	/// changing anything.
	/// </summary>
	public int RemapTextureIndex(TexturePack dst)
	{
		if (_texturePack == null)
			return 0 ;
				
        // get old names
        _texturePack.Init();
        string [] oldnames = (string [])_texturePack.GetNames();
        string currimage = oldnames[(int)texturePackIndex];
    
		dst.Init();

        // The new pack becomes both the inspector field and its twin here.
        texturePack = _texturePack = dst;
        string [] newnames = (string [])dst.GetNames();

        int index = 0;
        foreach(string name in newnames)
        {
            if(name == currimage)
            {
                texturePackIndex = index;

				UpdateTexturePackIndexNeuron("texturePackIndex", ref _texturePackIndex, ref texturePackIndex);

				return (int)texturePackIndex;
            }

            index++;
        }

		return (int)texturePackIndex;
	}

	/// <summary>
	/// Compares whole-number parts only: going from 2.3 to 2.9 counts as no change and the twin
	/// keeps 2.3. On a change it writes the index and sets packimage to the matching name when that
	/// differs; with no pack it logs a warning but still stores the index.
	/// </summary>
	private bool UpdateTexturePackIndexNeuron(string neuronPath, ref float old, ref float curr)
	{
		if ((int)old == (int)curr)
			return false;

		_object.setValue(neuronPath, (double)(curr));

		if (texturePack != null)
		{
			string [] names = (string [])texturePack.GetNames();
			if (_object.getText("packimage") != names[(int)curr])
			{
				_object.setValue("packimage", names[(int)curr]);
			}
		}
		else
		{
			Debug.LogWarning("Texture Pack Is NULL!");
		}

		old = curr;

		return true;
	}

	private bool UpdateColourNeuron(string neuronPath, ref Color old, ref Color curr)
	{
		if (old == curr)
			return false;

		(_object.getNeuron(neuronPath) as GUIColor).color = curr;
		old = curr;

		return true;
	}

	/// <summary>
	/// Only syncs the twin and reports whether the clip changed; no node is written.
	/// </summary>
	private bool UpdateAnimation(string animRefName, ref AnimationClip old, ref AnimationClip curr)
	{
		bool ret = (old != curr);
		old = curr;
		return ret;
	}

	/// <summary>
	/// Builds a new Animation component holding each non-null clip twin under its AnimationName
	/// key; does nothing outside play mode or when all six twins are null.
	/// </summary>
	private void ConfigureAnimation()
	{
		if (!Application.isPlaying)
			return;

		if (_guiAnimation == null && _onOverAnimation == null &&
			_onLeaveAnimation == null && _onPressAnimation == null &&
			_onReleaseAnimation == null && _onHeldAnimation == null)
			return;

		if (animation != null)
			Destroy(animation);

		gameObject.AddComponent<Animation>();

		if (_onOverAnimation != null)
			animation.AddClip(_onOverAnimation, AnimationName(_onOverAnimation));

		if (_onLeaveAnimation != null)
			animation.AddClip(_onLeaveAnimation, AnimationName(_onLeaveAnimation));

		if (_onPressAnimation != null)
			animation.AddClip(_onPressAnimation, AnimationName(_onPressAnimation));

		if (_onReleaseAnimation != null)
			animation.AddClip(_onReleaseAnimation, AnimationName(_onReleaseAnimation));

		if (_onHeldAnimation != null)
			animation.AddClip(_onHeldAnimation, AnimationName(_onHeldAnimation));

		if (_guiAnimation != null)
			animation.AddClip(_guiAnimation, AnimationName(_guiAnimation));
	}

#region Parent / Path

	/// <summary>
	/// The GUI object on the transform's parent, or null when the parent is a screen or anything
	/// else.
	/// </summary>
	public GUIEd_Object parent { get { return transform.parent.GetComponent<GUIEd_Object>(); } }

	/// <summary>
	/// Names joined with slashes from the outermost GUI object ancestor down, such as
	/// Menu/Play/Label; it stops at the first ancestor without this component.
	/// </summary>
	public string path { get { return (parent == null ? string.Empty : parent.path + "/") + name; } }

	/// <summary>
	/// The first call to ResetPos or Slide records the local position of the node's game object;
	/// later calls restore that recorded position rather than the current one.
	/// </summary>
	public void ResetPos()
	{
		if(hasInitedPos == false)
		{
			hasInitedPos = true;
			initPos = this._object.gameObject.transform.localPosition;
		}

        this._object.gameObject.transform.localPosition = initPos;
	}

	/// <summary>
	/// Records the start position first so ResetPos can undo the slide, then reuses a Slider on the
	/// node's game object or adds one and starts it with the given mode, x, y and time.
	/// </summary>
	public void Slide(Slider.SlideMode slideMode, float x, float y, float time)
	{
		if(hasInitedPos == false)
		{
			hasInitedPos = true;
			initPos = this._object.gameObject.transform.localPosition;
		}

		Slider slider = this._object.gameObject.GetComponent<Slider>();

		if(!slider)
		{
			slider = this._object.gameObject.AddComponent<Slider>();
		}

		slider.Init(slideMode, x, y, time);
	}

#endregion

    #endregion
}
