using UnityEngine;
using TorroNor;

/// <summary>
/// Cached font metrics for one font; the metric fields are boxed objects so that null can mean "not
/// yet read".
/// </summary>
internal class GUIFontCashedData
{	
	#region Privates
	internal string _fontName;					// -- Font Name			:	Retrieved from BMFont data
	internal string _fontCharset;       		// -- Character Set		:	Retrieved from BMFont data
	internal object _fontSize;					// -- Font Size			:	Retrieved from BMFont data
	internal object _fontBold;					// -- Bold Flag			:	Retrieved from BMFont data
	internal object _fontItalic;				// -- Italic Flag			:	Retrieved from BMFont data
	internal object _fontUnicode;				// -- Unicode Flag		:	Retrieved from BMFont data
	internal object _fontStretchH;				// -- Horiz. Stretch		:	Retrieved from BMFont data
	internal object _fontSmooth;				// -- Smooth				:	Retrieved from BMFont data
	internal object _fontOutline;				// -- Outline				:	Retrieved from BMFont data
	internal object _fontLineHeight;			// -- Line Height,		:	Retrieved from BMFont data
	internal object _fontBase;				    // -- Font Baseline		:	Retrieved from BMFont data
	internal object _fontScaleW;				// -- Font Texture Width	:	Retrieved from BMFont data
	internal object _fontScaleH;				// -- Font Texture Height	:	Retrieved from BMFont data
	internal object _fontPacked;				// -- Font Packed			:	Retrieved from BMFont data
	internal object _fontPages;				    // -- Font Pages = 1,		:	Retrieved from BMFont data
	internal object _fontAlphaChnl;			    // -- Font Alpha Chnl     :	Retrieved from BMFont data
	internal object _fontRedChnl;				// -- Font Red Chnl       :	Retrieved from BMFont data
	internal object _fontGreenChnl;			    // -- Font Green Chnl	    :	Retrieved from BMFont data
	internal object _fontBlueChnl;				// -- Font Blue Chnl	    :	Retrieved from BMFont data
	internal object _fontCharCount;			    // -- Font Char Count	    :	Retrieved from BMFont data
    internal object _fontDistance;
    internal System.Collections.Generic.Dictionary<short, GUIFontChar> _charDictionary;	// -- Character Dictionary :	Retrieved from BMFont data
    internal System.Collections.Generic.Dictionary<byte, Texture> _pageDictionary;        // -- Page Dictionary :	Retrieved from BMFont data
    #endregion
	
	#region Internal Constructors
	/// <summary>
	/// The dictionaries must exist before ClearCashedData runs, because it calls Clear on both.
	/// </summary>
	internal GUIFontCashedData()
	{
        _charDictionary = new System.Collections.Generic.Dictionary<short, GUIFontChar>();
        _pageDictionary = new System.Collections.Generic.Dictionary<byte, Texture>();

        ClearCashedData();
	}

    /// <summary>
    /// Resets every metric to null and empties both dictionaries while keeping the same dictionary
    /// instances, so the cache can be refilled in place.
    /// </summary>
    internal void ClearCashedData()
    {
        _fontName = null;					// -- Font Name			:	Retrieved from BMFont data
        _fontCharset = null;				// -- Character Set		:	Retrieved from BMFont data
        _fontSize = null;					// -- Font Size			:	Retrieved from BMFont data
        _fontBold = null;					// -- Bold Flag			:	Retrieved from BMFont data
        _fontItalic = null;					// -- Italic Flag			:	Retrieved from BMFont data
        _fontUnicode = null;				// -- Unicode Flag		:	Retrieved from BMFont data
        _fontStretchH = null;				// -- Horiz. Stretch		:	Retrieved from BMFont data
        _fontSmooth = null;					// -- Smooth				:	Retrieved from BMFont data
        _fontOutline = null;				// -- Outline				:	Retrieved from BMFont data
        _fontLineHeight = null;				// -- Line Height,		:	Retrieved from BMFont data
        _fontBase = null;				    // -- Font Baseline		:	Retrieved from BMFont data
        _fontScaleW = null;					// -- Font Texture Width	:	Retrieved from BMFont data
        _fontScaleH = null;					// -- Font Texture Height	:	Retrieved from BMFont data
        _fontPacked = null;					// -- Font Packed			:	Retrieved from BMFont data
        _fontPages = null;				    // -- Font Pages = 1,		:	Retrieved from BMFont data
        _fontAlphaChnl = null;			    // -- Font Alpha Chnl     :	Retrieved from BMFont data
        _fontRedChnl = null;				// -- Font Red Chnl       :	Retrieved from BMFont data
        _fontGreenChnl = null;			    // -- Font Green Chnl	    :	Retrieved from BMFont data
        _fontBlueChnl = null;				// -- Font Blue Chnl	    :	Retrieved from BMFont data
        _fontCharCount = null;			    // -- Font Char Count	    :	Retrieved from BMFont data
        _fontDistance = null;

        _charDictionary.Clear();
        _pageDictionary.Clear();
    }
	#endregion
}

/// <summary>
/// Facade that owns the interface root object, the font list and the screen docks under the "root"
/// child, and switches docks when the flow location changes.
/// </summary>
public class GUILayoutFacade : Neuron
{
	#region Publics
	public enum Message
	{
		Activate,
		Deactivate,
        Interactive,
        NonInteractive
	}
	#endregion
	
	#region Privates	
	private const string						 _guiRootGameObjectName	    = "__guiroot";

	private System.Collections.Generic.List<Neuron> _fonts                      = new System.Collections.Generic.List<Neuron>();

	/// <summary>
	/// Prebuilt messages are reused for every SendMessage call rather than being built each time.
	/// </summary>
	private Neuron 			                     _activateMessage		    = Extensions.CreateMessage("activate", "down");
	private Neuron 			                     _deactivateMessage 	    = Extensions.CreateMessage("deactivate", "down");
    private Neuron                               _interactiveMessage        = Extensions.CreateMessage("interactive", "down");
    private Neuron                               _noninteractiveMessage     = Extensions.CreateMessage("noninteractive", "down");

	private float								 _screenWidth			    = 0;
	private float								 _screenHeight 			    = 0;
	private GameObject							 _guiRootGameObject		    = null;
    private Material                             _debugMaterial;
	#endregion

	#region Public Constructors
	public GUILayoutFacade(Neuron parent, CreationParameters parameters)
		: base(parent, parameters)
	{	
        // Only children of "fonts" created under the "GUIFont" key are collected; with no "fonts"
        // child the list stays empty and GetFont always returns null.
        Neuron fonts = getChild("fonts");
        if ( fonts != null )
        {
            fonts.getChildren("GUIFont", _fonts);
        }

        Neuron debugMaterial = getChild("debugMaterial");
        if ( debugMaterial != null )
        {
            _debugMaterial = Resources.Load(debugMaterial.Text, typeof(Material)) as Material;
        }

		// An existing root left behind, for example by an earlier facade, is destroyed first so
		// only one "__guiroot" exists.
		_guiRootGameObject = GameObject.Find(_guiRootGameObjectName);
		
		if ( _guiRootGameObject != null )
		{
			Object.DestroyImmediate(_guiRootGameObject);
		}
		
		_guiRootGameObject = new GameObject(_guiRootGameObjectName);
		// The root carries a component named DontDestroyOnLoad so it can outlive scene loads.
		_guiRootGameObject.AddComponent<DontDestroyOnLoad>();

		Facades<GUILayoutFacade>.Register(this);
	}
	#endregion

	#region Internal Properties
	public float ScreenWidth
	{
		get 
		{
			return _screenWidth;
		}
	}
	
	public float ScreenHeight
	{
		get 
		{
			return _screenHeight;
		}
	}
	
	/// <summary>
	/// Unknown message types are ignored; root must not be null.
	/// </summary>
	public void SendMessage(Neuron root, Message messageType, string param = null)
	{
		switch (messageType)
		{
            case Message.Activate:         root.message(_activateMessage);        break;
            case Message.Deactivate:       root.message(_deactivateMessage);      break;
            case Message.Interactive:      root.message(_interactiveMessage);     break;
            case Message.NonInteractive:   root.message(_noninteractiveMessage);  break;
            default:                                                        break;
		}
	}

    public Material debugMaterial
    {
        get { return _debugMaterial; }
    }
	#endregion


	#region Static Public Functions
	/// <summary>
	/// Must run before any layout is loaded, since the factory keys registered here are the element
	/// names layouts use. "vcolours"/"vcolors" and "color"/"colour" are both spellings of one type.
	/// </summary>
	public static void StaticInitialise(int fontUplinkStartPort, FontPack[] fontAssetList)
	{
        NeuronFactoryStore.add<GUIVector2>("vec2");
        NeuronFactoryStore.add<GUIRect>("rect");
        NeuronFactoryStore.add<GUIObject>("uiobj");
		NeuronFactoryStore.add<GUIAnchor>("anchor");
        NeuronFactoryStore.add<GUIScreenDock>("dock");
		NeuronFactoryStore.add<GUILoader>("GUILoader");
        NeuronFactoryStore.add<GUIFont>("GUIFont");
        NeuronFactoryStore.add<GUIVertexColours>("vcolours");
        NeuronFactoryStore.add<GUIVertexColours>("vcolors");
        NeuronFactoryStore.add<Neuron>("default");
        NeuronFactoryStore.add<GUIInputButton>("button");
        NeuronFactoryStore.add<GUIScrollArea>("scrollarea");
        NeuronFactoryStore.add<GUIDragger>("dragger");
        NeuronFactoryStore.add<GUIColor>("color");
        NeuronFactoryStore.add<GUIColor>("colour");
        NeuronFactoryStore.add<GUITextStyle>("textstyle");
        NeuronFactoryStore.add<GUIAnimation>("animation");


        // GUIObject is initialised before GUIFont, and this order is kept.
        GUIObject.StaticInitialise();

        GUIFont.StaticInitialise(fontUplinkStartPort, fontAssetList);
	}
	#endregion

	#region Internal Public Functions
	public GameObject rootGameObject
	{
		get
		{
			return _guiRootGameObject;
		}
	}
	
	public void AddScreenDock(GUIScreenDock dock)
	{
		Debug.Log("GUILayoutFacade: Adding screen doock to root [" +  dock.getName() + "]");
				
		// Throws if this facade has no "root" child.
		getChild("root").add(dock);
	}
	#endregion

	#region Public Override Functions
	public override void onMessage(Neuron messageItem, Neuron resultItem)
	{
		base.onMessage(messageItem, resultItem);
		
		string id = messageItem.getName();
		
		switch (id)
		{
            case "initialise":          Initialise();                   break;
            case "guiRepaint":          Repaint();                      break;
            case "postRender":          PostRender();                   break;
            case "onLocationChange":    OnLocationChange(messageItem);  break;
            case "sendMessageToScreen": SendMessageToScreen(messageItem); break;

			default:
				break;
		}	
	}
	#endregion

	#region Private Functions
	/// <summary>
	/// Screen size is only read while the application is playing; otherwise ScreenWidth and
	/// ScreenHeight stay 0 until SetScreenDimensions is called.
	/// </summary>
	private void Initialise()
	{
		Debug.Log("Initialising GUI Layout");

        if (Application.isPlaying)
        {
            SetScreenDimensions(Screen.width, Screen.height);
        }
	}

	/// <summary>
	/// Fonts are loaded only after localisation, so their loading may depend on localised data.
	/// </summary>
	public void OnLocalisationLoaded()
	{				
		foreach (GUIFont font in this._fonts)
        {
			font.LoadAndInitialise();
        }
	}

    private void SendMessageToScreen(Neuron messageItem)
    {
        string screenName = messageItem.getText("screen");        
        GUIScreenDock destinationGUIScreen = GetDock(screenName);

        // A missing dock and a dock with no MonoScreen both only log a warning.
        if (destinationGUIScreen != null && destinationGUIScreen.MonoScreen != null)
        {
            destinationGUIScreen.MonoScreen.SendMessage(messageItem.getText("unityMessage"), SendMessageOptions.DontRequireReceiver);
        }
        else
        {
            Debug.LogWarning(screenName + " not found, or has no mono screen");
        }
    }

	public void SetScreenDimensions(float width, float height)
	{
		_screenWidth  = width;
		_screenHeight = height;
	}
	
	private void Repaint()
	{
		
	}
	
	private void PostRender()
	{
	}

	/// <summary>
	/// Overlay and modal rules: a non-overlay screen hides the previous one; a modal replacing a
	/// modal also hides it. A modal over a still-visible screen leaves it shown but not
	/// interactive.
	/// </summary>
	private void OnLocationChange(Neuron messageItem)
	{
		string previousLocation 	= messageItem.getText("previousLocation");
		string currentLocation 		= messageItem.getText("currentLocation");
        string navLink              = messageItem.getText("link");

        Debug.Log(string.Format("GUI Layout Facade: Flow Location Has Changed From {0} to {1} via link {2}", previousLocation, currentLocation, navLink));

		GUIScreenDock previousScreenDock = GetDock(previousLocation);
		GUIScreenDock currentScreenDock	 = GetDock(currentLocation);
	
		// -- Disable Previous Screen
		if (currentScreenDock != null)
		{
            if (previousScreenDock != null)
            {
                // Example: an overlay that is not modal over screen A leaves A active and
                // interactive; a modal overlay over A keeps A visible but turns off its input.
                if (!currentScreenDock.overlay || (previousScreenDock.modal && currentScreenDock.modal))
                {
                    previousScreenDock.active = false;
                }

                // This runs after the check above, so a previous screen that was just deactivated
                // is not also made non-interactive.
                if (currentScreenDock.modal && previousScreenDock.active)
                {
                    previousScreenDock.interactive = false;
                }
            }

            // The flags are checked before being set so that setters with side effects only run on
            // a real change.
            if (!currentScreenDock.active)
            {
                currentScreenDock.active = true;
            }
            
            if (!currentScreenDock.interactive)
            {
                currentScreenDock.interactive = true;
            }
			
			// -- Inform Mono Classes
			if (currentScreenDock.MonoScreen != null)
            {
                // Receivers get { previousLocation, link }; screens without an OnLocationChange
                // handler are skipped silently.
                currentScreenDock.MonoScreen.gameObject.SendMessage("OnLocationChange", new string[] { previousLocation, navLink }, SendMessageOptions.DontRequireReceiver);
			}
		}
		else
        {
			Debug.LogError(currentLocation + " not found");  
		}
	}
	#endregion

	#region Public Methods
	public GUIScreenDock GetDock(string name)
	{
        // A null or empty name returns null without a lookup; this covers the first location
        // change, which has no previous location.
        if (name == null || name == string.Empty)
        {
            return null;
        }

        string path = string.Format("root/{0}", name);

        Neuron n = tryGetNeuron(path);

        // A neuron at the path that is not a screen dock also gives null.
        return n as GUIScreenDock;
	}

    /// <summary>
    /// Linear search by exact, case-sensitive name; the first match wins if names repeat.
    /// </summary>
    public GUIFont GetFont(string fontName)
    {
        if (_fonts.Count > 0)
        {
            foreach (GUIFont font in _fonts)
            {
                if (font._pFontName == fontName)
                {
                    return font;
                }
            }
        }

        Debug.LogWarning("XYZ - GUILayoutFacade::GetFont - the font requested can not be found. Font Name: " + fontName);
        return null;
    }

    public GUIFont GetFont(FontPack fontPack)
    {
        return GetFont(fontPack.name);
    }

	#endregion
}
