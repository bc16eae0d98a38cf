/*
 * Creates and tracks orthographic GUI cameras described by camera child nodes. The constructor
 * collects those nodes under guiCameras, plus an optional start depth, and only the "initialise"
 * message turns them into GameObjects through CreateCamera, which stores each one by node name for
 * GetCamera and HasCamera. AddCamera builds a new node and its camera at once. The facade also
 * caches GUI materials by name so callers share one Material per name.
 */
using System.Collections.Generic;
using UnityEngine;
using TorroNor;

public class GUIRenderFacade : Neuron {
    private byte _guiCamStartDepth = 0;
    private List<Neuron> _cameraNodes = new List<Neuron>();
    private Dictionary<string, GameObject> _cameras = new Dictionary<string, GameObject>();
    private Dictionary<string, Material> _materialDictionary;

    public GUIRenderFacade(Neuron parent, CreationParameters parameters) : base(parent, parameters)
    {
        Neuron guiCameras = this.tryGetChild("guiCameras");
        if (guiCameras != null)
        {
            Neuron guiCamStartDepth = guiCameras.tryGetChild("guiCamStartDepth");
            if (guiCamStartDepth != null)
            {
                // The start depth is the base depth every created camera gets; a camera node's own
                // depth child is added on top.
                _guiCamStartDepth = (byte)guiCamStartDepth.getValue().getNumber();
            }
            guiCameras.getChildren("camera", this._cameraNodes);
        }
        _materialDictionary = new Dictionary<string, Material>();

        Facades<GUIRenderFacade>.Register(this);
    }

    public static new void StaticInitialise()
    {
        NeuronFactoryStore.add <Neuron>("camera");
    }

    public override void onMessage(Neuron messageItem, Neuron resultItem)
    {
        base.onMessage(messageItem, resultItem);
        string fnType = messageItem.getName();
        switch (fnType)
        {
            case ("initialise"):
            {
                Initialise();
			    break;
            }
            default:
                break;
        }
    }

    private void Initialise()
    {
        Debug.Log("Initialising GUI Rendering");
        byte totalCamsCreated = 0;
        foreach (Neuron camRootNode in this._cameraNodes)
        {
            totalCamsCreated += (byte)(this.CreateCamera(camRootNode) ? 1 : 0);
        }

        Facades<GUIRenderFacade>.Register(this);
    }

    /// <summary>
    /// The cache key is materialName alone: once a name is cached, later calls return that material
    /// and ignore the texture, shader and gradient arguments.
    /// </summary>
    public Material GetSharedGuiMaterial(string materialName, Texture texture = null, string shaderName = "Custom/VertexColorUnlit", string gradientTexture = null, bool distanceFont = false)
    {
        if (_materialDictionary == null)
            _materialDictionary = new Dictionary<string, Material>();
        
        // we already have the shared font material
        if (_materialDictionary.ContainsKey(materialName))
            return _materialDictionary[materialName];
        
        // else create the shared material:
        Shader shader = Shader.Find (shaderName);

        // A missing shader returns null and caches nothing, so a later call with the same name
        // tries again.
        if (shader == null)
        {
            Debug.LogError("Could not find shader " + shaderName);
            return null;
        }
        _materialDictionary[materialName] = new Material(shader);
        _materialDictionary[materialName].name = materialName;

        if (texture != null)
        {
            _materialDictionary[materialName].mainTexture = texture;
        }

        // The gradient is applied only when the shader declares _GradientMap; a load failure is
        // logged and the material is still returned without it.
        if (gradientTexture != null && _materialDictionary[materialName].HasProperty("_GradientMap"))
        {
            Texture gradientMap = null;
            gradientMap = Resources.Load(gradientTexture) as Texture;
            
            if (gradientMap == null)
            {
                Debug.LogError("JRT - GUIObject::GetSharedGuiMaterial Could not Load Gradient: " + gradientTexture);
            }
            else
            {
                _materialDictionary[materialName].SetTexture("_GradientMap", gradientMap);
            }
        }
        return _materialDictionary[materialName];
    }

    public Camera GetCamera(string name)
    {
        // The dictionary indexer throws KeyNotFoundException for an unknown name, so check
        // HasCamera first.
        return this._cameras[name].camera;
    }

    public bool HasCamera(string name)
    {
        return this._cameras.ContainsKey(name);
    }

    public Neuron AddCamera(string name)
    {
        Neuron camerasNode = this.getChild("guiCameras");
        // The new node goes straight to CreateCamera and is not added to _cameraNodes, so a later
        // "initialise" message does not create it again.
        Neuron camRoot = camerasNode.addChild("camera", name, "0");
        camRoot.setValue("depth", 0.0);
        camRoot.setValue("farClipPlane", 102.0); //-1 to 101
        this.CreateCamera(camRoot);
        return camRoot;
    }

    protected bool CreateCamera(Neuron camRootNode)
    {
        if (camRootNode == null)
        {
            Debug.LogWarning("JRT - GUIRenderFacade::CreateCamera - the cam root node passed in is not valid, no camera will be created.");
            return false;
        }
        GameObject newObj = new GameObject(camRootNode.getName());
        if (newObj == null)
        {
            Debug.LogWarning("JRT - GUIRenderFacade::CreateCamera - a new Game object for camera was not created investigate in code. Camera:" + camRootNode.getName());
            return false;
        }
        //attach to the root game object, so use same memory leak save and system resume functionality
        newObj.transform.parent = Facades<GUILayoutFacade>.Instance.rootGameObject.transform;
        
        Camera newCam = newObj.AddComponent<Camera>();
        if (newCam == null)
        {
            Debug.LogWarning("JRT - GUIRenderFacade::CreateCamera - a new camera was not created investigate in code. Camera:" + camRootNode.getName());
            GameObject.Destroy(newObj);
            return false;
        }
        
        //default properties of GUI camera:
        newCam.orthographic = true;
        // Orthographic size is half the visible height in world units, so half the screen height
        // gives one unit per pixel vertically.
        newCam.orthographicSize = Facades<GUILayoutFacade>.Instance.ScreenHeight * 0.5f;
        newCam.depth = (float)this._guiCamStartDepth; //drawn last just before we render to screen and after the game cameras render
        // Clearing only depth keeps whatever lower-depth cameras already drew, so the GUI renders
        // over the game view.
        newCam.clearFlags = CameraClearFlags.Depth;
        newCam.nearClipPlane = 0;
        newCam.farClipPlane = 1;
        // only see stuff we render through this GUI camera.
        newCam.cullingMask = 1 << LayerMask.NameToLayer("GUI");
        newCam.rect = new Rect(0f, 0f, 1f, 1f);
        newCam.backgroundColor = Color.clear;
        newCam.transform.position = new Vector3(0f, 0f, 0f);
        // newCam.transform is this same transform, so this line overrides the one above and leaves
        // the camera at z = -1.
        newObj.transform.position = new Vector3(0f, 0f, -1f);

        newObj.layer = LayerMask.NameToLayer("GUI");
        newObj.AddComponent("DontDestroyOnLoad");
        Neuron depthNeuron = camRootNode.tryGetChild("depth");
        if (depthNeuron != null)
        {
            // The node's depth is cast to byte and added to the start depth; for example, start
            // depth 10 and depth 2 give 12.
            newCam.depth += (byte)depthNeuron.getValue().getNumber();
        }
        depthNeuron = camRootNode.tryGetChild("farClipPlane");
        if (depthNeuron != null)
        {
            // A farClipPlane child replaces the default of 1; AddCamera sets it to 102.
            newCam.farClipPlane = (float)depthNeuron.getValue().getNumber();
        }

        // Keyed by node name; Add throws on a duplicate name, after the GameObject above has
        // already been created.
        this._cameras.Add(camRootNode.getName(), newObj);
        return true;
    }
}
