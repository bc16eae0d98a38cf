/*
 * Acts as the top-level screen node: its bounds are the whole screen, its depth is 0, and it has
 * no local GUIRect. Its flags (overlay, modal, isActive, interactive and localisationRoot) live as
 * child values, created with defaults in the constructor. Setting active or interactive stores the
 * flag and, only in play mode, sends the matching message to the layout facade. Activation changes
 * also notify the attached MonoScreen, if there is one.
 */
using UnityEngine;
using TorroNor;

public class GUIScreenDock : Neuron, IGUIObject {
    private GUIAnchor _anchor;
    private Rect _rect;
    private Rect _screenBoundsNormalised;
    private GUIEd_Screen _monoScreen = null;
    private GameObject _gameObject = null;

    public GUIScreenDock (Neuron parent, CreationParameters parameters)
    	: base (parent, parameters)
    {
        _anchor = Extensions.CreateNode ("anchor", "anchor", this, string.Empty) as GUIAnchor;
        this.VerifyProperty ("overlay", false);
        this.VerifyProperty ("modal", false);
        this.VerifyProperty ("isActive", true);
        this.VerifyProperty ("interactive", true);
        this.VerifyProperty ("localisationRoot", string.Empty);
    }

    public GUIEd_Screen MonoScreen {
        get { return _monoScreen; }
        set { _monoScreen = value; }
    }

    public IGUIObject uiGroup {
        get { return (this as IGUIObject); }
    }

    public GameObject gameObject {
        get
        {
            // Created lazily under the layout root; any existing child of the root with this name
            // is destroyed first, so only the new object carries the name.
            if (_gameObject == null)
            {
                Transform t = Facades<GUILayoutFacade>.Instance.rootGameObject.transform.FindChild(getName());
                if (t != null)
                {
                    GameObject.DestroyImmediate(t.gameObject);
                }
                _gameObject = new GameObject(getName());
                _gameObject.transform.parent = Facades<GUILayoutFacade>.Instance.rootGameObject.transform;
            }
            return _gameObject;
        }
    }
    
    public GUIAnchor anchor
    {
        get { return _anchor; }
    }

    public GUIRect bounds
    {
        get { Debug.LogWarning("Screen Dock has no local bounds, use screenBounds instead."); return null; }
    }

    public Rect screenBounds
    {
        get { return GetScreenRect(); }
    }

    public float depth
    {
        get { return 0; }
    }

    public string localisationRoot
    {
        get { return getText("localisationRoot"); }
    }

    public bool overlay
    {
        get { return getBoolean("overlay"); }
    }

    public bool modal
    {
        get { return getBoolean("modal"); }
    }

    public bool active
    {
        get { return getBoolean("isActive"); }
        set
        {
            setValue("isActive", value);
            if (Application.isPlaying)
            {
                if (value)
                {
                    Facades<GUILayoutFacade>.Instance.SendMessage(this, GUILayoutFacade.Message.Activate);
                    // DontRequireReceiver lets the screen component lack an OnScreenActivated
                    // handler without raising an error.
                    if(_monoScreen != null) _monoScreen.SendMessage("OnScreenActivated", SendMessageOptions.DontRequireReceiver);
                }
                else
                {
                    Facades<GUILayoutFacade>.Instance.SendMessage(this, GUILayoutFacade.Message.Deactivate);
                    if(_monoScreen != null) _monoScreen.SendMessage("OnScreenDeactivated", SendMessageOptions.DontRequireReceiver);
                }
            }
        }
    }

    public bool interactive
    {
        get { return getBoolean("interactive"); }
        set
        {
            setValue("interactive", value);
            if (Application.isPlaying)
            {
                if (value)
                {
                    Facades<GUILayoutFacade>.Instance.SendMessage(this, GUILayoutFacade.Message.Interactive);
                }
                else
                {
                    Facades<GUILayoutFacade>.Instance.SendMessage(this, GUILayoutFacade.Message.NonInteractive);
                }
            }
        }
    }

    private Rect GetScreenRect()
    {
        // Rewrites the shared _rect from the current screen size on every call; for example, a
        // 1024x768 screen gives (0, 0, 1024, 768).
        _rect.xMin = 0;
        _rect.yMin = 0;
        _rect.xMax = Facades<GUILayoutFacade>.Instance.ScreenWidth;
        _rect.yMax = Facades<GUILayoutFacade>.Instance.ScreenHeight;
        return _rect;
    }

    public Rect GetNormalizedScreenRect(ScreenSpace screenSpace)
    {
        _screenBoundsNormalised.xMin = 0f;
        _screenBoundsNormalised.yMin = 0f;
        _screenBoundsNormalised.xMax = 1f;
        _screenBoundsNormalised.yMax = 1f;
        // For a bottom-left origin the y range flips: setting yMin to 1 and then yMax to 0 leaves
        // y = 1 and height = -1.
        if (screenSpace == ScreenSpace.BLOrigin)
        {
            _screenBoundsNormalised.yMin = 1f;
            _screenBoundsNormalised.yMax = 0f;
        }
        return _screenBoundsNormalised;
    }
}
