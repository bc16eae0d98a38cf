// The image part of a GUIObject: one textured quad from its image or texture-pack rect, the counterpart of GUIObjectTextData.
using UnityEngine;

using TorroNor;

public class GUIObjectImageData
{
    public enum Fitting
    {
        FIT         // uniform scale to fit inside the object's rect
    }
    public enum Anchor
    {
        MIDDLE      // centred in the object's rect
    }

    private GUIObject _parentGuiObject;
    private GameObject _imageGameObject;
    private MeshRenderer _renderer;
    private Mesh _mesh;
    private Material _material;
    private bool _materialIsUnique = false;
    private bool _active = true;
    private float _alpha = 1.0f;

    private string _materialName = null;
    private bool _refreshRequested = false;

    // source
    private Texture _texture;
    private Rect _sourceUV;
    private Vector2 _sourceSize;

    // settings read from the node tree
    private Vector2 _offset = Vector2.zero;
    private Vector2 _scale = Vector2.one;
    private float _rotation = 0.0f;
    private float _skew = 0.0f;
    private string _shaderName = "Custom/VertexColorUnlit";
    private string _gradientTextureName = null;

    internal GUIObjectImageData(GUIObject parentObj)
    {
        _parentGuiObject = parentObj;
    }

    public bool active
    {
        get { return _active; }
        set
        {
            if(_imageGameObject != null)
            {
                _imageGameObject.SetActiveRecursively(value);
            }
            _active = value;
        }
    }

    /// <summary>
    /// The getter returns the last value set. Setting it gives this image its own copy of the
    /// material, so a fade touches only this image.
    /// </summary>
    public float alphaInShader
    {
        get { return _alpha; }
        set
        {
            _alpha = value;
            MakeMaterialUnique();
            if(_material != null && _material.HasProperty("_Color"))
            {
                Color col = _material.color;
                col.a = value;
                _material.color = col;
            }
        }
    }

    /// <summary>
    /// The image's own material instance, e.g. for custom shader parameters.
    /// </summary>
    public Material material
    {
        get
        {
            MakeMaterialUnique();
            return _material;
        }
    }

    private void MakeMaterialUnique()
    {
        if(_materialIsUnique || _renderer == null || _renderer.sharedMaterial == null)
        {
            return;
        }

        _material = _renderer.material;
        _renderer.sharedMaterial = _material;
        _materialIsUnique = true;
    }

    /// <summary>
    /// False when the parent has no usable image or texture-pack rect.
    /// </summary>
    internal bool Initialise()
    {
        if(_parentGuiObject == null)
        {
            return false;
        }

        LoadDataFromNeuronTree();
        if(LoadSource() == false)
        {
            Debug.LogWarning("GUIObjectImageData: no image or pack image for " + _parentGuiObject.getName());
            return false;
        }

        _imageGameObject = new GameObject("image - " + _parentGuiObject.getName());
        _imageGameObject.active = true;
        _imageGameObject.layer = LayerMask.NameToLayer("GUI");
        _imageGameObject.AddComponent("DontDestroyOnLoad");
        _imageGameObject.transform.parent = _parentGuiObject.gameObject.transform;

        MeshFilter mf = _imageGameObject.AddComponent<MeshFilter>() as MeshFilter;
        _renderer = _imageGameObject.AddComponent<MeshRenderer>() as MeshRenderer;
        _renderer.castShadows = false;
        _renderer.receiveShadows = false;

        _mesh = new Mesh();
        _mesh.name = _imageGameObject.name;
        mf.mesh = _mesh;

        RefreshMaterial();
        RefreshGeometry();
        return true;
    }

    public void Deinitialise()
    {
        if(_imageGameObject)
        {
            UnityEngine.Object.DestroyImmediate(_imageGameObject);
        }
    }

    /// <summary>
    /// A depth change moves the quad at once; anything else (colour, bounds, anchor, image
    /// settings, pack image) rebuilds it on the next Refresh.
    /// </summary>
    internal void OnChange(string changePath)
    {
        if(changePath.Contains("zdepth"))
        {
            if(_imageGameObject != null)
            {
                Vector3 pos = _imageGameObject.transform.localPosition;
                pos.z = _parentGuiObject.inverseDepth;
                _imageGameObject.transform.localPosition = pos;
            }
        }
        else
        {
            _refreshRequested = true;
        }
    }

    /// <summary>
    /// Does nothing unless a change was flagged.
    /// </summary>
    public void Refresh()
    {
        if(!_refreshRequested || _imageGameObject == null)
        {
            return;
        }

        LoadDataFromNeuronTree();
        if(LoadSource() == false)
        {
            Debug.LogWarning("GUIObjectImageData: image source lost for " + _parentGuiObject.getName());
        }
        RefreshMaterial();
        RefreshGeometry();

        _refreshRequested = false;
    }

    /// <summary>
    /// Reads each image setting present in the data tree; missing entries keep their values and
    /// unknown fitting or anchor strings fall back to FIT and MIDDLE.
    /// </summary>
    private void LoadDataFromNeuronTree()
    {
        GUIObject p = _parentGuiObject;

        Neuron fitting = p.tryGetChild("imagefitting");
        if(fitting != null)
        {
            string s = fitting.getValue().getText();
            if(s != "fit")
            {
                Debug.LogWarning("GUIObjectImageData: unknown imagefitting '" + s + "', using 'fit'");
            }
        }

        Neuron anchor = p.tryGetChild("imageanchor");
        if(anchor != null)
        {
            string s = anchor.getValue().getText();
            if(s != "middle")
            {
                Debug.LogWarning("GUIObjectImageData: unknown imageanchor '" + s + "', using 'middle'");
            }
        }

        if(p.tryGetChild("imageoffsetx") != null) _offset.x = p.imageOffsetX;
        if(p.tryGetChild("imageoffsety") != null) _offset.y = p.imageOffsetY;
        if(p.tryGetChild("imagescalex") != null) _scale.x = p.imageScaleX;
        if(p.tryGetChild("imagescaley") != null) _scale.y = p.imageScaleY;

        Neuron rotation = p.tryGetChild("imagerot");
        if(rotation != null) _rotation = (float)rotation.getValue().getNumber();
        Neuron skew = p.tryGetChild("horizontalskew");
        if(skew != null) _skew = (float)skew.getValue().getNumber();
        Neuron shader = p.tryGetChild("shader");
        if(shader != null && shader.getValue().getText() != string.Empty) _shaderName = shader.getValue().getText();
        Neuron gradient = p.tryGetChild("gradient");
        if(gradient != null) _gradientTextureName = gradient.getValue().getText();
    }

    /// <summary>
    /// The pack rect wins over the plain image. Pack rects are atlas pixels with the origin at the
    /// top left, e.g. "a = 0 0 64 32" in a 128x128 atlas gives u 0..0.5 and v 0.75..1.
    /// </summary>
    private bool LoadSource()
    {
        TexturePack pack = (_parentGuiObject.tryGetChild("pack") != null) ? _parentGuiObject.GetTexturePackAsset() : null;
        if(pack != null && pack.Init())
        {
            string name = _parentGuiObject.texturePackImage;
            if(pack.HasRect(name))
            {
                Rect r = pack.GetRect(name);
                float w = pack.texture.width;
                float h = pack.texture.height;
                _texture = pack.texture;
                _sourceUV = new Rect(r.x / w, 1.0f - (r.y + r.height) / h, r.width / w, r.height / h);
                _sourceSize = new Vector2(r.width, r.height);
                return true;
            }
            Debug.LogWarning("GUIObjectImageData: pack " + pack.name + " has no image " + name);
        }

        Texture image = (_parentGuiObject.tryGetChild("image") != null) ? _parentGuiObject.GetImageAsset() : null;
        if(image != null)
        {
            _texture = image;
            _sourceUV = new Rect(0.0f, 0.0f, 1.0f, 1.0f);
            _sourceSize = new Vector2(image.width, image.height);
            return true;
        }
        return false;
    }

    /// <summary>
    /// The shared material comes from the render facade and is swapped only when the texture,
    /// shader or gradient changed. A fresh one drops this image's own copy, so a faded alpha is
    /// applied again.
    /// </summary>
    private void RefreshMaterial()
    {
        string matName = _texture.name + "-" + _shaderName;
        if(_gradientTextureName != null)
        {
            matName += "-" + _gradientTextureName;
        }
        if(matName == _materialName && _renderer.sharedMaterial != null)
        {
            return;
        }

        _materialName = matName;
        _renderer.sharedMaterial = Facades<GUIRenderFacade>.Instance.GetSharedGuiMaterial(matName, _texture, _shaderName, _gradientTextureName);
        _material = _renderer.sharedMaterial;
        _materialIsUnique = false;
        if(_alpha != 1.0f)
        {
            alphaInShader = _alpha;
        }
    }

    /// <summary>
    /// The quad is built around its anchor point in the object's world-space rect (centre origin,
    /// y up): fitted, then scaled, skewed and rotated about that point. Offsets are pixels with y
    /// down, like the bounds. E.g. a 100x50 image in a 200x200 rect fits as 200x100.
    /// </summary>
    private void RefreshGeometry()
    {
        Rect rect = _parentGuiObject.GetWorldSpaceRect();

        float fit = 0.0f;
        if(_sourceSize.x > 0.0f && _sourceSize.y > 0.0f)
        {
            fit = Mathf.Min(rect.width / _sourceSize.x, rect.height / _sourceSize.y);
        }
        float halfW = _sourceSize.x * fit * _scale.x * 0.5f;
        float halfH = _sourceSize.y * fit * _scale.y * 0.5f;
        float skew = _skew * halfH;

        Vector3 centre = new Vector3(rect.x + rect.width * 0.5f + _offset.x,
                                     rect.y - rect.height * 0.5f - _offset.y,
                                     _parentGuiObject.inverseDepth);

        // corners in the order of the vertex colours: TL, TR, BL, BR
        Vector3[] verts = new Vector3[] {
            new Vector3(-halfW + skew,  halfH, 0.0f),
            new Vector3( halfW + skew,  halfH, 0.0f),
            new Vector3(-halfW - skew, -halfH, 0.0f),
            new Vector3( halfW - skew, -halfH, 0.0f)
        };
        Vector2[] uvs = new Vector2[] {
            new Vector2(_sourceUV.xMin, _sourceUV.yMax),
            new Vector2(_sourceUV.xMax, _sourceUV.yMax),
            new Vector2(_sourceUV.xMin, _sourceUV.yMin),
            new Vector2(_sourceUV.xMax, _sourceUV.yMin)
        };
        Color[] colours = new Color[4];
        for(int i = 0; i < 4; i++)
        {
            colours[i] = _parentGuiObject.FindVertexColourForPosition(new Vector2(centre.x + verts[i].x, centre.y + verts[i].y));
        }

        _mesh.vertices = verts;
        _mesh.uv = uvs;
        _mesh.colors = colours;
        _mesh.triangles = new int[] { 0, 1, 2, 1, 3, 2 };

        // Local, not world, placement: the GUI GameObjects rest at the origin, so this equals the
        // world position at rest and keeps the quad with its object while a Slider moves it.
        _imageGameObject.transform.localPosition = centre;
        _imageGameObject.transform.localRotation = Quaternion.Euler(0.0f, 0.0f, _rotation);
    }
}
