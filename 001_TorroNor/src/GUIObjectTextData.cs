/*
 * Builds and keeps up to date the rendered text of one GUI object. It reads text settings from the
 * parent's Neuron children, lays out glyph sprites through GUIFont, and turns them into one mesh
 * on a child game object, which can also be baked into a single texture. Initialise loads the
 * settings and builds the block once. After that, OnChange records the kind of setting that
 * changed as flags, and Refresh reloads the settings and then refits, rebuilds or rotates the
 * block. Materials come from the render facade by name and are registered with the parent's text
 * style; that registration is removed before a block is replaced or destroyed.
 */
using System;
using System.Collections.Generic;
using System.Xml.XPath;
using UnityEngine;

using TorroNor;

public class GUIObjectTextData
{
    /// <summary>
    /// Bit flags that OnChange sets to record what kind of setting changed; Refresh reads them
    /// through RefreshImpl and then clears them. IsRefreshing is different: it marks a rebuild that
    /// runs inside a refresh, which lets CreateInGameTextBlock keep the existing sprites.
    /// ShouldRefresh uses the same bit as RefreshRequested.
    /// </summary>
    [Flags]
    private enum GUITextFlags
    {
        RefreshRequested    = 1 << 0,
        IsRefreshing        = 1 << 1,
        ForceFullRefresh    = 1 << 2,
        RefreshSprites      = 1 << 3,
        RefreshFormat       = 1 << 4,
        RefreshSize         = 1 << 5,
        RefreshFitting      = 1 << 6,
        RefreshRotation     = 1 << 7,

        ShouldRefresh = RefreshRequested
    }
    /// <summary>
    /// Starts with no bits set and is changed only through SetFlag.
    /// </summary>
    private GUITextFlags _guiTextFlags = new GUITextFlags();


    public enum Alignment
    {
        LEFT,
        CENTRE,
        RIGHT
    }
    public enum Anchor
    {
        TOP,
        CENTRE,
        BOTTOM
    }
    public enum Fitting
    {
        KEEP,
        FIT_SMALLER,
        FIT_LARGER,
        FIT_ALWAYS
    }

    /// <summary>
    /// A font scale, or, when _scaleAsPerc is true, a fraction of the parent's screen height;
    /// CreateInGameTextBlock turns it into the scale passed to the font.
    /// </summary>
    internal float _scale = 1.0f;
    internal bool _scaleAsPerc = false;
    /// <summary>
    /// Loaded from the textsize child; a change to it counts toward the refresh decision in
    /// RefreshImpl.
    /// </summary>
    internal float _size;
    internal float _lineHeightScale = 1.0f;
    /// <summary>
    /// Cached by GetLocalisedText the first time a node is found, so the facade is asked only until
    /// it supplies one.
    /// </summary>
    internal LocalisationNode _locNode;
    internal string _text = string.Empty;
    internal Anchor _anchor = Anchor.TOP;
    internal GUIFont _font = null;
    internal Alignment _alignment = Alignment.LEFT;
    internal Fitting _fitting = Fitting.FIT_SMALLER;
    internal bool _wordwrap = true;
    /// <summary>
    /// Child of the parent's game object that holds the text mesh; each rebuild replaces it with a
    /// new one.
    /// </summary>
    internal GameObject _textGameObject;
    /// <summary>
    /// When null, CreateInGameTextBlock picks a default shader name and stores it here, so later
    /// loads compare the shader child against that chosen name.
    /// </summary>
    internal string _shaderName = null;
    internal string _gradientTextureName = null;
    internal float _gradientYPosition = 1;
    /// <summary>
    /// After a build, the box around all glyph hit rects in world space, with y moved to the top
    /// edge; RefreshFitting copies it into _textBounds in top-left screen coordinates.
    /// </summary>
    internal Rect _worldTextBounds;
    internal Rect _textBounds;
    internal float _rotation;
    private GUIObject _parentGuiObject = null;
    /// <summary>
    /// The font's laid-out glyphs, one entry per quad in the mesh; null until the first build.
    /// </summary>
    private List<GUIFontSpriteData> _spriteData = null;
    /// <summary>
    /// Readable copy of the last baked render; the previous texture is destroyed before each new
    /// bake.
    /// </summary>
    private Texture2D _bakedText = null;

    private bool _active = true;
    /// <summary>
    /// True once MakeMaterialUnique has given this block its own material copy. Each rebuild clears
    /// it together with _textMaterial, so the copy is destroyed only while this object owns it.
    /// </summary>
    private bool _materialIsUnique = false;
    private Material _textMaterial = null;

    /// <summary>
    /// parentObj may be null, but then Initialise returns false and settings never load.
    /// </summary>
    internal GUIObjectTextData( GUIObject parentObj = null )
    {
        _text = string.Empty;
        _font = null;
        _alignment = Alignment.LEFT;
        _fitting = Fitting.FIT_SMALLER;
        _wordwrap = true;
        _anchor = Anchor.TOP;
        _scale = 1.0f;
        _scaleAsPerc = false;
        _parentGuiObject = parentObj;
        _active = true;
        _shaderName = null;
        _gradientYPosition = 1.0f;
        _gradientTextureName = null;
        _spriteData = null;
        _lineHeightScale = 1.0f;
        _textBounds = Rect.MinMaxRect( 0, 0, 0, 0 );
        _size = 1.0f;
        _materialIsUnique = false;
    }

    public bool         active
    {
        get { return _active; }
        set
        {
            // The value is stored even when no block exists yet, because CreateInGameTextBlock
            // applies _active to every new game object it creates.
            if(_textGameObject != null)
            {
                _textGameObject.SetActiveRecursively( value );
            }          
            _active = value;            
        }
    }

    /// <summary>
    /// _textMaterial is assigned only by MakeMaterialUnique and is cleared on each rebuild. A read
    /// before any alpha write since the last build therefore logs an error and returns 0.
    /// </summary>
    public float alphaInShader
    {
        get
        {
            if(_textMaterial == null)
            {
                Debug.LogError(_text + ": has no material");
                return 0.0f;
            }
            if( _textMaterial.HasProperty( "_Color" ) )
            {
                return _textMaterial.color.a;
            }

            Debug.LogError(_text + ": material has no color");

            return 0.0f;
        }
        set
        {
            // if text colour is changing - we need our own uniqie materials
            MakeMaterialUnique();

            // If there is no game object or renderer, MakeMaterialUnique leaves _textMaterial
            // null, and the alpha write is dropped.
            if( _textMaterial != null && _textMaterial.HasProperty( "_Color" ) )
            {
                Color col = _textMaterial.color;
                col.a = value;
                _textMaterial.color = col;
            }
        }
    }

    /// <summary>
    /// Reading MeshRenderer.material makes a per-renderer copy; storing it back as sharedMaterial
    /// lets alpha changes affect only this text, and the text style holds the copy in place of the
    /// shared material. This runs once per build until the next rebuild resets the flag.
    /// </summary>
    private void MakeMaterialUnique()
    {
        // One copy per build is enough; without a text object there is no renderer to copy from.
        if(_materialIsUnique || _textGameObject == null)
        {
            return;
        }

        MeshRenderer mr = _textGameObject.GetComponent<MeshRenderer>();
        
        if(mr == null)
        {
            return;
        }

        GUITextStyle textStyle = _parentGuiObject.GetTextStyleRef();
        if(textStyle != null)
        {
            textStyle.RemoveMaterial(mr.sharedMaterial);
        }

        _textMaterial = mr.material;
        mr.sharedMaterial = _textMaterial;

        if(textStyle != null)
        {
            textStyle.AddMaterial(_textMaterial);
        }

        _materialIsUnique = true;
    }
    
    public Alignment    alignment { get { return _alignment; } }
    public Anchor       anchor    { get { return _anchor; } }
    public Fitting      fitting   { get { return _fitting; } }

    ~GUIObjectTextData()
    {
    }

    /// <summary>
    /// Returns false without a parent. Because IsRefreshing is clear here, the build makes the
    /// sprite list from scratch. The result is true only when CreateInGameTextBlock finishes and
    /// leaves a text game object.
    /// </summary>
    internal bool Initialise()
    {
        if(_parentGuiObject == null)
        {
            return false;
        }

        LoadDataFromNeuronTree();

        if(CreateInGameTextBlock() == true)
        {
            return true;
        }

        Debug.LogWarning("CreateInGameTextBlock failed");

        return false;
    }

    /// <summary>
    /// Removes the material from the text style before destroying the block so the style's count
    /// stays in step with AddMaterial; the block's mesh and any unique material go with it. A block
    /// built from an empty string has no renderer.
    /// </summary>
    public void Deinitialise()
    {
        if(_textGameObject)
        {
            GUITextStyle textStyle = _parentGuiObject.GetTextStyleRef();
            if(_textGameObject.renderer != null)
            {
                if(textStyle != null)
                {
                    textStyle.RemoveMaterial(_textGameObject.renderer.sharedMaterial);
                }
                UnityEngine.Object.DestroyImmediate(_textGameObject.GetComponent<MeshFilter>().mesh);
                if(_materialIsUnique)
                {
                    UnityEngine.Object.DestroyImmediate(_textMaterial);
                }
            }

            UnityEngine.Object.DestroyImmediate(_textGameObject);
        }
    }

    public Rect TextBounds
    {
        get { return _textBounds; }
    }

    /// <summary>
    /// changePath must not be null. The tests are substring matches checked in order, so only the
    /// first branch that matches runs. For example, "textanchor" also contains "anchor" and takes
    /// the full-refresh branch, and "textscaleAsPercentage" is caught by the "textscale" test.
    /// </summary>
    internal void OnChange(string changePath)
    {
        SetFlag(GUITextFlags.RefreshRequested, true);

        if(changePath.Contains("bounds") || changePath.Contains("anchor") || changePath.Contains("colour"))
        {
            SetFlag(GUITextFlags.ForceFullRefresh, true);
        }
        else if(changePath.Contains("textsize"))
        {
            SetFlag(GUITextFlags.RefreshFitting, true);
        }
        else if(changePath.Contains("textid")  ||
                changePath.Contains("wordwrap")         ||
                changePath.Contains("textanchor")       ||
                changePath.Contains("textalign")        ||
                changePath.Contains("lineheight")       ||
                changePath.Contains("textscale")        ||
                changePath.Contains("textfitting")      ||
                changePath.Contains("textscaleAsPercentage")    )
        {
            SetFlag(GUITextFlags.RefreshFormat, true);
            SetFlag(GUITextFlags.RefreshSprites, true);
            SetFlag(GUITextFlags.RefreshSize, true);
        }
        else if(changePath.Contains("textrotation"))
        {
            SetFlag(GUITextFlags.RefreshRotation, true);
        }
        else if(changePath.Contains("zdepth"))
        {
            // A depth change moves the existing block to the parent's inverseDepth right away,
            // without a rebuild; RefreshRequested is still set, so the next Refresh reloads the
            // settings.
            if((_parentGuiObject != null) && _textGameObject != null)
            {
                Vector3 pos = _textGameObject.transform.position;

                pos.Set(_textGameObject.transform.position.x,
                        _textGameObject.transform.position.y,
                        _parentGuiObject.inverseDepth);

                _textGameObject.transform.position = pos;
            }
        }
        else
        {
            // Any other path asks for the sprites to be recreated, which leads to a rebuild if the
            // reloaded settings differ.
            SetFlag(GUITextFlags.RefreshSprites, true);
        }
    }

    /// <summary>
    /// Counts laid-out sprites, not the characters of _text; 0 before the first build.
    /// </summary>
    public int textLength
    {
        get { return (_spriteData == null) ? 0 : _spriteData.Count; }
    }
    /// <summary>
    /// Out-of-range indices are clamped rather than rejected. With 5 sprites, index 9 reads sprite
    /// 4 and index -1 reads sprite 0. The position is the glyph rect's corner relative to the
    /// parent's screen bounds, as set in CreateInGameTextBlock.
    /// </summary>
    public Vector2 GetCharacterPosition(int index)
    {
        if(_spriteData == null || _spriteData.Count == 0)
        {
            return Vector2.zero;
        }

        index = Mathf.Clamp(index, 0, _spriteData.Count - 1);

        return new Vector2(_spriteData[index]._glyphRectWorld.x, _spriteData[index]._glyphRectWorld.y);
    }

    /// <summary>
    /// Same clamping as GetCharacterPosition; the float width is truncated toward zero by the int
    /// cast, so 12.8 becomes 12.
    /// </summary>
    public int GetCharacterWidth(int index)
    {
        if(_spriteData == null || _spriteData.Count == 0)
        {
            return 0;
        }

        index = Mathf.Clamp(index, 0, _spriteData.Count - 1);
       
        return (int)_spriteData[index]._glyphRectWorld.width;        
    }

    /// <summary>
    /// Does nothing unless OnChange has requested a refresh. Every request flag is cleared
    /// afterwards, even when RefreshImpl exits early, so a change that left the loaded settings
    /// equal is simply dropped.
    /// </summary>
    public void Refresh()
    {
        if(CheckFlag(GUITextFlags.RefreshRequested))
        {
            RefreshImpl();
            SetFlag(GUITextFlags.RefreshRequested, false);
            SetFlag(GUITextFlags.ForceFullRefresh, false);
            SetFlag(GUITextFlags.RefreshFormat, false);
            SetFlag(GUITextFlags.RefreshSprites, false);
            SetFlag(GUITextFlags.RefreshSize, false);
            SetFlag(GUITextFlags.RefreshFitting, false);
            SetFlag(GUITextFlags.RefreshRotation, false);
        }
    }

    /// <summary>
    /// Exits early when reloaded data is unchanged and no bounds, anchor or colour change forced a
    /// full refresh; a fitting request takes priority over a rebuild, and rotation only runs when
    /// nothing else was asked for.
    /// </summary>
    private void RefreshImpl()
    {
        // Marks the rebuild as part of a refresh, so CreateInGameTextBlock can reformat the
        // existing sprites instead of always recreating them.
        SetFlag(GUITextFlags.IsRefreshing, true);

        bool dataChanged = LoadDataFromNeuronTree();

        if(!dataChanged && !CheckFlag(GUITextFlags.ForceFullRefresh))
        {
            SetFlag(GUITextFlags.IsRefreshing, false);
            return;
        }

        // A textsize change only rescales the block. Since the branches are exclusive, a rotation
        // request waits for the next refresh if sprites or format were also flagged, though a
        // rebuild applies rotation anyway.
        if(CheckFlag(GUITextFlags.RefreshFitting) == true)
        {
            RefreshFitting();
        }
        else if(CheckFlag(GUITextFlags.RefreshSprites)  ||
                CheckFlag(GUITextFlags.RefreshFormat) ||
                CheckFlag(GUITextFlags.RefreshSize)   ||
                CheckFlag(GUITextFlags.ForceFullRefresh))
        {
            CreateInGameTextBlock();
        }
        else if(CheckFlag(GUITextFlags.RefreshRotation))
        {
            RefreshRotation();
        }

        SetFlag(GUITextFlags.IsRefreshing, false);
    }

    /// <summary>
    /// Each child is optional: a missing child keeps the previous value. The return value is true
    /// when any loaded value differs from what was held before, with floats compared exactly. For
    /// example, a textscale that goes from 1 to 1.5 returns true, and reloading the same 1.5
    /// returns false.
    /// </summary>
    private bool LoadDataFromNeuronTree()
    {
        if (_parentGuiObject == null)
        {
            return false;
        }

        bool dataChanged = false;

        TorroNor.Neuron textscale = _parentGuiObject.tryGetChild("textscale");
        if(textscale != null)
        {
            float textScale_old = _scale;
            _scale = (float)textscale.getValue().getNumber();
            dataChanged |= !(textScale_old == _scale);
        }

        TorroNor.Neuron textscaleasperc = _parentGuiObject.tryGetChild("textscaleAsPercentage");
        if(textscaleasperc != null)
        {
            bool textScaleAsPerc_old = _scaleAsPerc;
            _scaleAsPerc = textscaleasperc.getValue().getBoolean();
            dataChanged |= !(textScaleAsPerc_old == _scaleAsPerc);
        }

        TorroNor.Neuron textrotation = _parentGuiObject.tryGetChild("textrotation");
        if(textrotation != null)
        {
            float _rotation_old = _rotation;
            _rotation = (float)textrotation.getValue().getNumber();
            dataChanged |= !(_rotation_old == _rotation);
        }

        TorroNor.Neuron textsize    = _parentGuiObject.tryGetChild("textsize");
        if(textsize != null)
        {
            float _size_old = _size;
            _size = (float)textsize.getValue().getNumber();
            dataChanged |= !(_size_old == _size);
        }

        // The font comes from the parent's font pack asset; the textfont child only has to exist.
        // Fonts are compared by name, with "NONE" standing for no font, so a change from no font
        // to one marks the data as changed.
        TorroNor.Neuron font = _parentGuiObject.tryGetChild("textfont");
        if (font != null)
        {
            string fontName_old = (_font != null) ? _font._pFontName : "NONE";
            _font = Facades<GUILayoutFacade>.Instance.GetFont(_parentGuiObject.GetFontPackAsset());
            string fontName_new = (_font != null) ? _font._pFontName : "NONE";

            dataChanged |= fontName_old != fontName_new;
        }
        else
        {
            Debug.LogWarning("No font found!");
        }

        // Unrecognised text falls back to LEFT and logs a warning. The anchor and fitting switches
        // below follow the same pattern, with TOP and FIT_SMALLER as their fallbacks.
        TorroNor.Neuron align = _parentGuiObject.tryGetChild("textalign");
        if (align != null)
        {
            Alignment align_old = _alignment;
            string s = align.getValue().getText();
            switch (s)
            {
                case "left": _alignment = Alignment.LEFT; break;
                case "centre": _alignment = Alignment.CENTRE; break;
                case "right": _alignment = Alignment.RIGHT; break;
                default:
                    _alignment = Alignment.LEFT;
                    if (s != "left")
                    {
                        Debug.LogWarning("XQZ - GUIOBjectText::LoadDataFromNeuronTree - the alignment type passed in is not recognisedd" +
                            "defaulting to Left. Type Passed: " + s);
                    }
                    break;
            }
            dataChanged |= !(align_old == _alignment);
        }

        TorroNor.Neuron alignmentanchor = _parentGuiObject.tryGetChild("textanchor"); 
        if (alignmentanchor != null)
        {
            Anchor oldAlignAchor = _anchor;
            string s = alignmentanchor.getValue().getText();
            switch (s)
            {
                case "top": _anchor = Anchor.TOP; break;
                case "centre": _anchor = Anchor.CENTRE; break;
                case "bottom": _anchor = Anchor.BOTTOM; break;
                default:
                    _anchor = Anchor.TOP;
                    if (s != "top")
                    {
                        Debug.LogWarning("XQZ - GUIOBjectText::LoadDataFromNeuronTree - the anchor type passed in is not recognisedd" +
                            "defaulting to Top. Type Passed: " + s);
                    }
                    break;
            }
            dataChanged |= !(oldAlignAchor == _anchor);
        }

        TorroNor.Neuron fitting = _parentGuiObject.tryGetChild("textfitting"); 
        if (fitting != null)
        {
            Fitting old_fitting = _fitting;
            string s = fitting.getValue().getText();
            switch (s)
            {
                case "keep": _fitting = Fitting.KEEP; break;
                case "fit_smaller": _fitting = Fitting.FIT_SMALLER; break;
                case "fit_larger": _fitting = Fitting.FIT_LARGER; break;
                case "fit_always": _fitting = Fitting.FIT_ALWAYS; break;
                default:
                    _fitting = Fitting.FIT_SMALLER;
                    if (s != "fit_smaller")
                    {
                        Debug.LogWarning("XQZ - GUIOBjectText::LoadDataFromNeuronTree - the fitting type passed in is not recognisedd" +
                            "defaulting to 'fit smaller'. Type Passed: " + s);
                    }
                    break;
            }

            dataChanged |= !(old_fitting == _fitting);
        }

        TorroNor.Neuron wordwrap = _parentGuiObject.tryGetChild("wordwrap");
        if (wordwrap != null)
        {
            bool _wordwrap_old = _wordwrap;
            _wordwrap = wordwrap.getValue().getBoolean();
            dataChanged |= !(_wordwrap_old == _wordwrap);
            
        }
        // The textid value is a localisation key; GetLocalisedText turns it into the displayed
        // string.
        TorroNor.Neuron text = _parentGuiObject.tryGetChild("textid");
        if (text != null)
        {
            string _text_old = _text;
            _text = text.getValue().getText();
            dataChanged |= _text_old != _text;
        }

        TorroNor.Neuron shader = _parentGuiObject.tryGetChild("shader");
        if(shader != null)
        {
            string _shaderName_old = _shaderName;
            _shaderName = shader.getValue().getText();
            dataChanged |= _shaderName_old != _shaderName;
        }

        TorroNor.Neuron gradient = _parentGuiObject.tryGetChild("gradient");
        if(gradient != null)
        {
            string _gradientTextureName_old = _gradientTextureName;
            _gradientTextureName = gradient.getValue().getText();
            dataChanged |= _gradientTextureName_old != _gradientTextureName;
        }

        TorroNor.Neuron gradienty = _parentGuiObject.tryGetChild("gradienty");
        if(gradienty != null)
        {
            float _gradientYPosition_old = _gradientYPosition;
            _gradientYPosition = (float)gradienty.getValue().getNumber();
            dataChanged |= _gradientYPosition_old != _gradientYPosition;
        }

        TorroNor.Neuron lineheight = _parentGuiObject.tryGetChild("lineheight");
        if(lineheight != null)
        {
            float _lineHeightScale_old = _lineHeightScale;
            // Read through the Number property, where the other numeric children use
            // getValue().getNumber().
            _lineHeightScale = (float)lineheight.Number;
            dataChanged |= _lineHeightScale_old != _lineHeightScale;
        }

        return dataChanged;
    }

    /// <summary>
    /// Falls back to the raw _text in three cases: when there is no localisation facade, when no
    /// node exists for the screen's localisation root, or when the lookup returns null. Once found,
    /// the node is cached and the facade is not asked again.
    /// </summary>
    public string GetLocalisedText()
    {
        if (_locNode == null)
        {
            if (Facades<LocalisationFacade>.Instance == null)
            {
                // Facade doesn't exist
                return _text;
            }

            string rootNode = _parentGuiObject.Screen.localisationRoot;

            _locNode = Facades<LocalisationFacade>.Instance.GetNode(rootNode);
            if (_locNode == null)
            {
                // Locnode not created
                return _text;
            }
        }

        string str = _locNode.GetStringOrEmpty(_text);
        if (str == null)
        {
            // Key not in dictionary (no translation available)
            return _text;
        }

        return str;
    }

    /// <summary>
    /// Builds a new text block. It removes the old one, lays out sprites, builds a mesh of one quad
    /// per glyph, optionally bakes it to a texture, and picks a named shared material. It returns
    /// false without a font or parent, when the text yields no sprites, when sprites span more than
    /// one glyph page, or when no page texture is found. Every path after the new game object is
    /// created leaves that object in place.
    /// </summary>
    private bool CreateInGameTextBlock()
    {
        if(_font == null)
        {
            return false;
        }

        if(_parentGuiObject == null)
        {
            return false;
        }
       
        // The old block's material leaves the text style, and its mesh and any unique material are
        // destroyed, before the block itself goes.
        GUITextStyle textStyle = _parentGuiObject.GetTextStyleRef();
        if(_textGameObject != null && _textGameObject.renderer != null)
        {
            if(textStyle != null)
            {
                textStyle.RemoveMaterial(_textGameObject.renderer.sharedMaterial);
            }
            GameObject.DestroyImmediate(_textGameObject.GetComponent<MeshFilter>().mesh);
            if(_materialIsUnique)
            {
                GameObject.DestroyImmediate(_textMaterial);
            }
        }

        // In play mode Destroy takes effect later in the frame, so the old object can still exist
        // while the new one is built; outside play mode it is removed at once.
        if(Application.isPlaying == true)
        {
            GameObject.Destroy(_textGameObject);
        }
        else
        {
            GameObject.DestroyImmediate(_textGameObject);
        }

        // The parent's world rect drives line wrapping, alignment and anchoring, as well as the
        // block's position below.
        Rect bounds = _parentGuiObject.GetWorldSpaceRect();

        if (_spriteData == null)
        {
            _spriteData = new List<GUIFontSpriteData>();
        }

        string txt = GetLocalisedText();

        // With _scaleAsPerc, _scale is a fraction of the parent's screen height. For example, a
        // height of 200 and a _scale of 0.1 give a fontScale of 20.
        float fontScale = _scale;
        if (_scaleAsPerc)
        {
            Rect parentRect = _parentGuiObject.screenBounds;

            fontScale = parentRect.height * _scale;
        }

        // A build outside a refresh, such as from Initialise, or a forced refresh always
        // recreates, wraps and formats the sprites. A partial refresh recreates them only when
        // RefreshSprites is set; otherwise it reformats the existing list, which covers format and
        // size changes.
        if((CheckFlag(GUITextFlags.IsRefreshing) == false)        ||
            CheckFlag(GUITextFlags.ForceFullRefresh) == true )
        {
            _spriteData.Clear();
            _spriteData = _font.CreateSpriteList(txt, fontScale);
            _font.SeparateSpriteListIntoLines(ref _spriteData, bounds.width, fontScale, _lineHeightScale, _wordwrap);
            _font.FormatSpriteBlock(_spriteData, bounds, _alignment, _anchor, fontScale, _lineHeightScale);
            
        }
        else
        {
            if(CheckFlag(GUITextFlags.RefreshSprites))
            {
                _spriteData.Clear();
                _spriteData = _font.CreateSpriteList(txt, fontScale);
                _font.SeparateSpriteListIntoLines(ref _spriteData, bounds.width, fontScale, _lineHeightScale, _wordwrap);
            }

            _font.FormatSpriteBlock(_spriteData, bounds, _alignment, _anchor, fontScale, _lineHeightScale);
        }
        
        // Counts the glyphs turned into quads in the loop below.
        int spriteCount = 0;

        // create GameObject block for sprites for this block of text...   
        _textGameObject = CreateGUIGameObject("text - " + _text, _parentGuiObject.gameObject);

        // The block's origin sits at the alignment and anchor point inside the bounds, with y
        // running downward as negative. For example, in a 300 by 100 rect, CENTRE and BOTTOM give
        // an offset of (150, -100).
        Vector3 v3_offset = Vector3.zero;
        switch(_alignment)
        {
            case Alignment.CENTRE: v3_offset.x = bounds.width / 2.0f; break;
            case Alignment.LEFT: v3_offset.x = 0.0f; break;
            case Alignment.RIGHT: v3_offset.x = bounds.width; break;
        }
        switch(_anchor)
        {
            case Anchor.BOTTOM: v3_offset.y = -bounds.height; break;
            case Anchor.TOP: v3_offset.y = 0.0f; break;
            case Anchor.CENTRE: v3_offset.y = -bounds.height / 2.0f; break;
        }

        // Set before the vertices are built, because every vertex below is stored relative to this
        // position.
        _textGameObject.transform.position = new Vector3(bounds.x, bounds.y, _parentGuiObject.inverseDepth) + v3_offset;

        // A missing gradient resource only logs an error; the build continues with no gradient
        // texture.
        Texture gradientTexture = null;
        if (_gradientTextureName != null)
        {
            gradientTexture = Resources.Load(_gradientTextureName) as Texture;
            if (gradientTexture == null)
            {
                Debug.LogError("GUIObjectTextData::CreateInGameTextBlock Could not Load Gradient: " + _gradientTextureName);
            }
        }

        // local search extents to be used in spriteposition hit testing...
        float minx = float.MaxValue;
        // These start at the opposite extremes so that the first glyph sets all four values.
        float maxx = float.MinValue;
        float miny = float.MaxValue;
        float maxy = float.MinValue;
        // Half the screen size converts world coordinates centred on the origin into top-left
        // screen coordinates.
        float screenWidth = Facades<GUILayoutFacade>.Instance.ScreenWidth * 0.5f;
        float screenHeight = Facades<GUILayoutFacade>.Instance.ScreenHeight * 0.5f;

        // The GUIObject._ppos nudge applies only when the text scale is exactly 1 or -1; any other
        // scale uses 0.
        float ppos = (Mathf.Abs(_scale) == 1.0f) ? GUIObject._ppos : 0.0f;

        Rect parentrect = _parentGuiObject.screenBounds;

        // reset 
        _textMaterial = null;
        // A new block starts on the shared material; MakeMaterialUnique has to run again before
        // alpha can change.
        _materialIsUnique = false;

        // check if this gui object is to be baked into a single texture at runtime - all objects with gui object 'name' starting with "[BAKED]" are baked...
        bool shouldBake = _parentGuiObject.getName().StartsWith("[BAKED]");        

        // create mesh data
        int verticeCount = _spriteData.Count * 4;
        // Four vertices per glyph. For example, 3 sprites give 12 vertices, and 18 indices below.
        Vector3[] verts  = new Vector3[verticeCount];
        Vector2[] uvs    = new Vector2[verticeCount];
        Vector2[] uv2s   = new Vector2[verticeCount];
        int vertIndex  = 0;
        
        int indicesCount = _spriteData.Count * 6;
        int[] indices    = new int[indicesCount];
        int indIndex     = 0;
        int indiceIndex  = 0;

        // Allocated only when the parent has vertex colours; otherwise null is assigned to the
        // mesh colours.
        Color[] vertColours = null;
        if(_parentGuiObject.HasVertexColours())
        {
            vertColours = new Color[verticeCount];
        }

        // With no sprites, for example from an empty string, the new game object keeps no
        // MeshFilter or MeshRenderer.
        if(_spriteData.Count == 0)
        {
            return false;
        }

        // Every glyph must come from the same page as the first one, because the mesh uses a
        // single page texture.
        byte pageNumber = _spriteData[0]._pageNumber;

        // create basic mesh for a single page of text...            
        foreach(GUIFontSpriteData spriteDat in _spriteData)
        {
            if(pageNumber != spriteDat._pageNumber)
            {
                Debug.LogError("Font system no longer supports multi-texture fonts (>1 page of glyphs)");
                return false;
            }
            
            // Each quad is written as top-left, top-right, bottom-left, bottom-right, with y going
            // down by the quad height. The index triples (0,1,2) and (1,3,2) form two triangles
            // from them.
            Vector3 worldPos = new Vector3(spriteDat._worldCoOrds.x, spriteDat._worldCoOrds.y, _parentGuiObject.inverseDepth);
            Vector3 roughPosInVBO = worldPos - _textGameObject.transform.position;

            // glyph screen quad
            verts[vertIndex++] = roughPosInVBO + new Vector3(spriteDat._quadCoOrds.x - ppos,
                                              spriteDat._quadCoOrds.y + ppos, ppos);
            verts[vertIndex++] = roughPosInVBO + new Vector3(spriteDat._quadCoOrds.x + spriteDat._quadCoOrds.width - ppos,
                                              spriteDat._quadCoOrds.y + ppos, ppos);
            verts[vertIndex++] = roughPosInVBO + new Vector3(spriteDat._quadCoOrds.x - ppos,
                                              spriteDat._quadCoOrds.y - spriteDat._quadCoOrds.height + ppos, ppos);
            verts[vertIndex++] = roughPosInVBO + new Vector3(spriteDat._quadCoOrds.x + spriteDat._quadCoOrds.width - ppos,
                                              spriteDat._quadCoOrds.y - spriteDat._quadCoOrds.height + ppos, ppos);
            indices[indIndex++] = indiceIndex + 0;
            indices[indIndex++] = indiceIndex + 1;
            indices[indIndex++] = indiceIndex + 2;

            indices[indIndex++] = indiceIndex + 1;
            indices[indIndex++] = indiceIndex + 3;
            indices[indIndex++] = indiceIndex + 2;
            indiceIndex += 4;
            
            // glyph uv coordinates
            vertIndex -= 4; // rewind!
            // The UVs follow the same corner order as the vertices, with v going down by the
            // glyph's UV height.
            uvs[vertIndex++] = new Vector2(spriteDat._uvCoOrds.x, spriteDat._uvCoOrds.y );
            uvs[vertIndex++] = new Vector2(spriteDat._uvCoOrds.x + spriteDat._uvCoOrds.width, spriteDat._uvCoOrds.y ); 
            uvs[vertIndex++] = new Vector2(spriteDat._uvCoOrds.x, spriteDat._uvCoOrds.y - spriteDat._uvCoOrds.height ); 
            uvs[vertIndex++] = new Vector2(spriteDat._uvCoOrds.x + spriteDat._uvCoOrds.width, spriteDat._uvCoOrds.y - spriteDat._uvCoOrds.height );

            // The channel mask becomes one number, and later tests win: red gives 3, then blue
            // gives 2, then green gives 1. For example, a mask of 6 (green and blue) gives 2, and
            // 15 gives 3.
            bool red = (spriteDat._channelNumber & 1) == 1;
            bool green = (spriteDat._channelNumber & 2) == 2;
            bool blue = (spriteDat._channelNumber & 4) == 4;
            float channel = 0.0f;
            if(green) channel = 1;
            if(blue) channel = 2;
            if(red) channel = 3;
            // The channel and gradient position are packed into one value. For example, channel 2
            // with _gradientYPosition 1 gives 513.
            float GradientY = channel * 256 + _gradientYPosition;        // pass the texture channel in with y position for gradients...

            // Uses _scale rather than fontScale, so this line height ignores the percentage
            // scaling.
            float h = _font._pFontLineHeight * _scale * _lineHeightScale;
            vertIndex -= 4; // rewind!
            // The uv2 y value is the vertex depth in line heights. For example, with a line height
            // of 32, scale 1 and lineheight 1, a vertex at y -64 gets 2.
            uv2s[vertIndex] = new Vector2(GradientY, -verts[vertIndex].y / h);
            vertIndex++;
            uv2s[vertIndex] = new Vector2(GradientY, -verts[vertIndex].y / h);
            vertIndex++;
            uv2s[vertIndex] = new Vector2(GradientY, -verts[vertIndex].y / h);
            vertIndex++;
            uv2s[vertIndex] = new Vector2(GradientY, -verts[vertIndex].y / h);
            vertIndex++;
            
            if(vertColours != null)
            {
                vertIndex -= 4;

                // The x is moved into world space by adding the block's x. The y stays local and
                // is shifted up by one line height before the parent looks up its colour.
                vertColours[vertIndex] = _parentGuiObject.FindVertexColourForPosition(new Vector2(verts[vertIndex].x + _textGameObject.transform.position.x,
                                                                                                 verts[vertIndex].y + h), h);
                vertIndex++;
                vertColours[vertIndex] = _parentGuiObject.FindVertexColourForPosition(new Vector2(verts[vertIndex].x + _textGameObject.transform.position.x,
                                                                                                 verts[vertIndex].y + h), h);
                vertIndex++;
                vertColours[vertIndex] = _parentGuiObject.FindVertexColourForPosition(new Vector2(verts[vertIndex].x + _textGameObject.transform.position.x,
                                                                                                 verts[vertIndex].y + h), h);
                vertIndex++;
                vertColours[vertIndex] = _parentGuiObject.FindVertexColourForPosition(new Vector2(verts[vertIndex].x + _textGameObject.transform.position.x,
                                                                                                 verts[vertIndex].y + h), h);
                vertIndex++;
            }
            

            // for character position lookup later...

            Vector2 colTestL = new Vector2(verts[vertIndex - 4].x + _font.padding.x + _textGameObject.transform.position.x, 
                                           verts[vertIndex - 4].y - _font.padding.y + _textGameObject.transform.position.y);

            // colTestL is the top-left vertex moved inward by the font padding (right by x, down
            // by y) in world space. It widens the running extents.
            minx = Mathf.Min(colTestL.x, minx);
            miny = Mathf.Min(colTestL.y, miny);
            maxx = Mathf.Max(colTestL.x, maxx);
            maxy = Mathf.Max(colTestL.y, maxy);

            // Takes the bottom-right vertex, index 3 of the quad, moved inward by the padding
            // width and height; together with colTestL it bounds the glyph's hit area.
            Vector2 colTestR = new Vector2(verts[(vertIndex - 4) + 3].x - _font.padding.width + _textGameObject.transform.position.x, 
                                           verts[(vertIndex - 4) + 3].y + _font.padding.height + _textGameObject.transform.position.y);

            minx = Mathf.Min(colTestR.x, minx);
            miny = Mathf.Min(colTestR.y, miny);
            maxx = Mathf.Max(colTestR.x, maxx);
            maxy = Mathf.Max(colTestR.y, maxy);

            
            // The rect runs from top to bottom in world y, so its height is negative. For example,
            // with a screen height of 600, a top of 100 and a bottom of 80 give a rect y of 100
            // and a height of -20, so screen y becomes 300 - 80 = 220 and the rect keeps a height
            // of -20.
            spriteDat._glyphRectScreen = Rect.MinMaxRect(colTestL.x, colTestL.y, colTestR.x, colTestR.y);
            spriteDat._glyphRectScreen.x = screenWidth + spriteDat._glyphRectScreen.x;
            spriteDat._glyphRectScreen.y = screenHeight - (spriteDat._glyphRectScreen.y + spriteDat._glyphRectScreen.height);
            // The world rect is the screen rect moved relative to the parent's screen bounds;
            // GetCharacterPosition and GetCharacterWidth read it.
            spriteDat._glyphRectWorld = spriteDat._glyphRectScreen;
            spriteDat._glyphRectWorld.x -= parentrect.x;
            spriteDat._glyphRectWorld.y -= parentrect.y;

            spriteCount++;
        }

        // Shadows are switched off on the renderer.
        MeshFilter mf = _textGameObject.AddComponent<MeshFilter>() as MeshFilter; 
        MeshRenderer mr = _textGameObject.AddComponent<MeshRenderer>() as MeshRenderer;
        mr.castShadows = false;
        mr.receiveShadows = false;

        // The mesh carries the game object's name.
        Mesh msh = new Mesh();
        msh.name = _textGameObject.name;
        msh.vertices = verts;
        msh.triangles = indices;
        msh.uv = uvs;
        msh.uv2 = uv2s;
        msh.colors = vertColours;
        mf.mesh = msh;


        // Returning here leaves the mesh without a material from this build.
        Texture pageTexture = _font.GetPageFromId(pageNumber);
        if( pageTexture == null )
        {
            Debug.LogError( "no font page texture found: " + _font.getName() + ", page " + pageNumber );
            return false;
        }

        // Only the first sprite is checked. A mask of 15, with all four channel bits set, uses the
        // single-channel shaders; any other mask uses the multi-channel ones.
        bool shouldMultichannel = _spriteData[0]._channelNumber != 15;

        // The default depends on whether the font is a distance-field font and on the channel use;
        // an explicit shader child skips this choice.
        if(_shaderName == null)
        {
            if(_font._pFontDistance == true)
            {
                if(shouldMultichannel)
                {
                    _shaderName = "Custom/DistanceFieldMultiChannel";
                }
                else
                {
                    _shaderName = "Custom/DistanceField";
                }
            }
            else
            {
                if(shouldMultichannel)
                {
                    _shaderName = "Custom/TextMultiChannel";
                }
                else
                {
                    _shaderName = "Custom/VertexColorUnlit";
                }
            }
        }

        // if we are baking then we want to create a temporary material for rendering the text into a single texture
        _worldTextBounds = Rect.MinMaxRect(minx, miny, maxx, maxy);
        
        // shader reports coordinates at top left of glyph - need to take that into account...
        _worldTextBounds.y += _worldTextBounds.height;

        // Baking renders the glyph mesh once with an additive shader into a render texture. The
        // mesh is then replaced by one quad showing that texture, and temp_shaderName is the
        // shader used to display it.
        if(shouldBake == true)
        {
            string temp_shaderName;

            if(_font._pFontDistance == true)
            {
                temp_shaderName = "Custom/DistanceField";
            }
            else
            {
                // we need a multi-channel shader that uses additive blending to combine cheaply into baked texture
                temp_shaderName = "Custom/VertexColorUnlit";
            }

            // create a temporary material for blending quickly in additive blend RT
            if(shouldMultichannel)
            {
                // These bake shaders apply only during the render pass; _shaderName is set back to
                // temp_shaderName after the bake.
                _shaderName = "Custom/BakeTextMultiChannel";
            }
            else
            {
                _shaderName = "Custom/VertexColorUnlitAdd";
            }

            // build material name
            string sharedMatName = _font._pFontName + "-" + pageNumber + "-" + _shaderName + "-" + pageTexture.name;

            // The bake material name includes the style name but not the parent's id, so blocks
            // with the same font, page, shader, texture and style share one bake material.
            if(textStyle != null)
            {
                sharedMatName += "-" + textStyle.getName();
            }

            // set material from render facade based on material name...            
            mr.sharedMaterial = Facades<GUIRenderFacade>.Instance.GetSharedGuiMaterial(sharedMatName, pageTexture, _shaderName, _gradientTextureName, _font._pFontDistance );

            // now lets grab a render-texture and a camera to bake the text into a single quad...
            if(Facades<GUIRenderFacade>.Instance.HasCamera("textBakeCamera") == false)
            {
                // The bake camera is created on first use and reused by later bakes.
                Facades<GUIRenderFacade>.Instance.AddCamera("textBakeCamera");
            }

            // The text goes to the GUIBake layer and the culling mask below matches only that
            // layer, so the bake camera renders this block alone.
            _textGameObject.layer = LayerMask.NameToLayer("GUIBake");
            
            // render the text to a texture...            
            Camera textBakeCamera = Facades<GUIRenderFacade>.Instance.GetCamera("textBakeCamera");

            textBakeCamera.gameObject.SetActiveRecursively(true);

            textBakeCamera.clearFlags = CameraClearFlags.SolidColor;
            textBakeCamera.backgroundColor = new Color(0, 0, 0, 0);

            // The viewport width is set to the text's aspect ratio; for example, bounds of 200 by
            // 40 give 5.
            textBakeCamera.rect = new Rect(0.0f, 0.0f, _worldTextBounds.width / _worldTextBounds.height, 1.0f);

            // Since y was moved to the top edge, center.y is half a height above it; subtracting
            // the height centres the camera on the glyphs. For example, extents from 80 to 100
            // give y 100 and centre 110, so p.y is 90.
            Vector3 p = _worldTextBounds.center;
            p.y -= _worldTextBounds.height;
            p.z = textBakeCamera.transform.position.z;
            textBakeCamera.transform.position  = p;
            // The extra 20 units leave a 10-unit margin above and below. For example, a height of
            // 40 gives an orthographic size of 30.
            textBakeCamera.orthographicSize = (_worldTextBounds.height + 20) / 2.0f;

           
            textBakeCamera.cullingMask = (1 << _textGameObject.layer);
            textBakeCamera.renderingPath = RenderingPath.VertexLit;
            // The same 20-unit margin is added to each dimension, so bounds of 200 by 40 need a
            // 220 by 60 texture.
            RenderTexture targetTexture = new RenderTexture((int)(_worldTextBounds.width + 20.0f), (int)(_worldTextBounds.height + 20.0f), 32);
            textBakeCamera.targetTexture = targetTexture;

            // The previous bake's texture is destroyed before a new one is allocated at the render
            // texture's size.
            if(_bakedText != null)
            {
                GameObject.DestroyImmediate(_bakedText);
            }
            _bakedText = new Texture2D(targetTexture.width, targetTexture.height, TextureFormat.ARGB32, false);
            _bakedText.wrapMode = TextureWrapMode.Clamp;

            textBakeCamera.Render();

            // ReadPixels reads from the active render texture, so this must be set between Render
            // and ReadPixels.
            RenderTexture.active = targetTexture;

            _bakedText.ReadPixels(new Rect(0, 0, (float)targetTexture.width, (float)targetTexture.height), 0, 0);
            _bakedText.Apply(false);

            // Detaches the target and hides the camera again before the render texture is
            // destroyed.
            textBakeCamera.targetTexture = null;
            textBakeCamera.gameObject.SetActiveRecursively(false);

            RenderTexture.active = null;
            GameObject.DestroyImmediate(targetTexture);

            // Back on the GUI layer, the block is drawn by the normal GUI rendering again.
            _textGameObject.layer = LayerMask.NameToLayer("GUI");

            // now change over the assets...
            pageTexture = _bakedText;

            // The glyph mesh is replaced by a single quad that shows the baked texture.
            verts = new Vector3[4];
            uvs = new Vector2[4];
            
            indices = new int []{ 0, 1, 2, 1, 3, 2 };

            // new quad for single texture...
            vertIndex = 0;
            // The quad covers the text bounds plus 10 units on each side, matching the margin of
            // the render texture, so the UVs from 0 to 1 map the whole bake.
            float blX = (_worldTextBounds.x - _textGameObject.transform.position.x);
            float blY = (_worldTextBounds.y - _textGameObject.transform.position.y);
            verts[vertIndex++] = new Vector3(blX - 10.0f, blY + 10.0f, 0.0f);
            verts[vertIndex++] = new Vector3(blX + 10.0f + _worldTextBounds.width, blY + 10.0f, 0.0f);
            verts[vertIndex++] = new Vector3(blX - 10.0f, blY - _worldTextBounds.height - 10.0f, 0.0f);
            verts[vertIndex++] = new Vector3(blX + 10.0f + _worldTextBounds.width, blY - _worldTextBounds.height - 10.0f, 0.0f);

            vertIndex -= 4; // rewind!
            uvs[vertIndex++] = new Vector2(0.0f, 1.0f);
            uvs[vertIndex++] = new Vector2(1.0f, 1.0f); 
            uvs[vertIndex++] = new Vector2(0.0f, 0.0f); 
            uvs[vertIndex++] = new Vector2(1.0f, 0.0f); 

            string bakedName = msh.name;

            // The glyph mesh is destroyed here, and its name moves to the replacement mesh.
            GameObject.DestroyImmediate(msh);
            msh = new Mesh();
            msh.name = bakedName;
            msh.vertices = verts;
            msh.uv = uvs;
            msh.triangles = indices;
            msh.colors = new Color[] { Color.white, Color.white, Color.white, Color.white };
            msh.uv2 = null;

            mf.mesh = msh;
            // The display material below is then chosen with this shader and the baked texture.
            _shaderName = temp_shaderName;
        }

        // build material name
        string matName = _font._pFontName + "-" + pageNumber + "-" + _shaderName + "-" + _parentGuiObject.gameObject.GetInstanceID();

        // The name includes the parent's instance id, so each GUI object gets its own cached
        // material per font, page and shader; gradient and style names are appended when present.
        if(_gradientTextureName != null)
        {
            matName += "-" + _gradientTextureName;
        }
        if(textStyle != null)
        {
            matName += "-" + textStyle.getName();
        }

        // set material from render facade based on material name...            
        mr.sharedMaterial = Facades<GUIRenderFacade>.Instance.GetSharedGuiMaterial(matName, pageTexture, _shaderName, _gradientTextureName, _font._pFontDistance);
        // the cached material of a baked block keeps the texture of its first bake
        if(shouldBake == true)
        {
            mr.sharedMaterial.mainTexture = pageTexture;
        }

        // keep track of number of sprite instances per material for multi-channel text
        if(textStyle != null)
        {
            // This registration is what RemoveMaterial undoes at the next rebuild or in
            // Deinitialise.
            textStyle.AddMaterial(mr.sharedMaterial);
            textStyle.ConfigureShaders();
        }

        // Fitting, rotation and visibility are reapplied after every rebuild because the new game
        // object starts at unit scale, with no rotation, and active.
        RefreshFitting();
        RefreshRotation();
        _textGameObject.SetActiveRecursively(_active);

        // At this point the new game object exists, so reaching this line returns true.
        return HasCharacterGameObjects();
    }

    /// <summary>
    /// Expects a built block, because _spriteData stays null until CreateInGameTextBlock runs. The
    /// text bounds are drawn in green and each glyph's screen rect in magenta.
    /// </summary>
    public void OnDrawGizmos(Camera guiCamera)
    {
        Rect normalizedRect = _textBounds;
        GUIObject.NormalizeRect(_textBounds, ref normalizedRect, ScreenSpace.TLOrigin);
        GUIEd_Screen.DrawGizmos(guiCamera, normalizedRect, Color.green, GUIEd_Screen.EditorDrawStyle.Text);

        foreach(GUIFontSpriteData dat in _spriteData)
        {            
            normalizedRect = dat._glyphRectScreen;
            GUIObject.NormalizeRect(dat._glyphRectScreen, ref normalizedRect, ScreenSpace.TLOrigin);
            
            GUIEd_Screen.DrawGizmos(guiCamera, normalizedRect, Color.magenta, GUIEd_Screen.EditorDrawStyle.Text);
        }
    }

    /// <summary>
    /// Scales the block by the smaller of the width and height ratios between the parent rect and
    /// the text bounds. For example, a 200 by 50 parent and 400 by 40 text give min(0.5, 1.25) =
    /// 0.5. FIT_SMALLER then shrinks to 0.5, while FIT_LARGER keeps 1 because 0.5 is not above 1.
    /// </summary>
    private void RefreshFitting()
    {
        if(_textGameObject == null || (_spriteData.Count == 0))
        {
            return;
        }

        float screenWidth = Facades<GUILayoutFacade>.Instance.ScreenWidth * 0.5f;
        float screenHeight = Facades<GUILayoutFacade>.Instance.ScreenHeight * 0.5f;

        // Converts the world bounds to top-left screen coordinates, which TextBounds and the
        // gizmos read. This runs even for KEEP.
        _textBounds = new Rect(_worldTextBounds.x + screenWidth, screenHeight - _worldTextBounds.y, _worldTextBounds.width, _worldTextBounds.height);

        Rect guiObjectRect = _parentGuiObject.GetWorldSpaceRect();

        float newScl = 1.0f;

        // KEEP and any unlisted value return before scaling, leaving the current scale; a new
        // block stays at unit scale.
        switch(_fitting)
        {
            case Fitting.KEEP: 
            default:
                return;
            case Fitting.FIT_ALWAYS:
                float w = guiObjectRect.width / _textBounds.width;
                float h = guiObjectRect.height / _textBounds.height;
                newScl = Mathf.Min(w, h);
                break;
            case Fitting.FIT_LARGER:
                float w2 = guiObjectRect.width / _textBounds.width;
                float h2 = guiObjectRect.height / _textBounds.height;

                float size2 = Mathf.Min(w2, h2);

                if(size2 > 1.0f)
                {
                    newScl = size2;
                }
                
                break;

            case Fitting.FIT_SMALLER:
                float w3 = guiObjectRect.width / _textBounds.width;
                float h3 = guiObjectRect.height / _textBounds.height;
                float size3 = Mathf.Min(w3, h3);
                if(size3 < 1.0f)
                {
                    newScl = size3;
                }

                break;
        }

        // Only x and y are scaled, so depth is unchanged.
        _textGameObject.transform.localScale = new Vector3(newScl, newScl, 1.0f);
    }

    /// <summary>
    /// Rotates about the z axis by _rotation degrees; needs _textGameObject, which exists after a
    /// successful build.
    /// </summary>
    private void RefreshRotation()
    {
        _textGameObject.transform.localRotation = Quaternion.Euler(0.0f, 0.0f, _rotation);
    }

    /// <summary>
    /// Puts the object on the GUI layer, adds a component named "DontDestroyOnLoad" by its string
    /// name, and parents it under the given object when one is given.
    /// </summary>
    private GameObject CreateGUIGameObject( string name, GameObject parent )
    {
        GameObject go = new GameObject(name);
        
        if( go != null )
        {
            go.active = true;
            go.layer = LayerMask.NameToLayer( "GUI" );
            go.AddComponent( "DontDestroyOnLoad" );

            if( parent != null)
            {
                go.transform.parent = parent.transform;
            }
        }
       
        return go;
    }

    public bool HasCharacterGameObjects()
    {
        return (_textGameObject != null);
    }

    /// <summary>
    /// True when any bit of the given flag is set.
    /// </summary>
    private bool CheckFlag(GUITextFlags flag)
    {
        return ((_guiTextFlags & flag) != 0);
    }

    private void ToggleFlag(GUITextFlags flag)
    {
        _guiTextFlags ^= flag;
    }

    /// <summary>
    /// Toggles the bit only when its state differs from the one asked for, so setting a flag that
    /// is already set leaves it set.
    /// </summary>
    private void SetFlag(GUITextFlags flag, bool set)
    {
        if(CheckFlag(flag) != set)
        {
            ToggleFlag(flag);
        }
    }
}
