/*
 * A neuron that loads an XML document and adds it under a target neuron. The location comes from a
 * "weboverride" reference, then a web-player boot parameter, then the loader's own reference
 * value. URL-style locations are fetched through a loader behaviour and finish in OnLoadComplete;
 * other locations are read at once as a Resources TextAsset. Only a top-level loader starts
 * itself, on creation for Create "self" or on an "initialise" message for "init". After each load,
 * its nested XMLLoader children are initialised. With NodesAsNames set, tags are rewritten first.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security;
using Mono.Xml;

public class XMLLoader : TorroNor.Neuron
{
	// Use this for initialization
	public XMLLoader(TorroNor.Neuron parent, TorroNor.CreationParameters parameters) : base(parent, parameters)
	{
        // Nested loaders do nothing here. The top-level loader's LoadChildren calls their
        // Initialise after its own load, whatever their Create value.
        if(getParent() is XMLLoader) return; // run on creation of top level XML loader only, thanks! - it will take care of everything
        
        if(this.Create == "self") Initialise();
	}
    
    private static string PREPEND_FILE_PATH = Application.isWebPlayer ? string.Empty : "file:///";
    private static string FULL_DATA_PATH = PREPEND_FILE_PATH + Application.dataPath;


    public string Create            { get { TorroNor.Neuron ret = tryGetChild("create");          if(ret == null) return string.Empty;                return ret.Text; }}
    public bool NodesAsNames        { get { TorroNor.Neuron ret = tryGetChild("nodesAsNames");    if(ret == null) return false;                       return ret.Boolean; }}
    /// <summary>
    /// A "parent" child gives an explicit target through its reference; without it, the loader's
    /// tree parent is used.
    /// </summary>
    public TorroNor.Neuron Parent{ get { TorroNor.Neuron ret = tryGetChild("parent");          if(ret == null) return this.getParent();            return ret.NeuronRef; }}

    private string Location
    {
        get
        {
            string loc = string.Empty;
            TorroNor.Neuron refValue = tryGetChild("weboverride");
            if(refValue != null)
            {
                refValue.GetRefValue(out loc);
                Debug.Log("XML overridden for web version: " + loc);
                return loc;
            }
            
            // GetBootParam returns null outside the web player, so this branch then falls through
            // to the default.
            TorroNor.Neuron bootParam = tryGetChild("bootParamOverride");
            if(bootParam != null)
            {
                Debug.Log("Looking for boot param " + bootParam.Text);
                
                loc = this.GetBootParam(bootParam.Text);
                if(loc == null)
                {
                    Debug.LogWarning("Boot param not found, using default");
                }
                else return loc;
            }
            
            
            // Default: the loader's own reference value.
            this.GetRefValue(out loc);
    
	        return loc;
        }
    }
    
    /// <summary>
    /// Reads one query parameter from the page URL; the match is exact and the first match with a value wins.
    /// Example: src "x.unity3d?xml=a.xml&amp;y=1" with value "xml" gives ValidateURL("a.xml").
    /// </summary>
    public string GetBootParam(string value)
    {
        if (!Application.isWebPlayer) return null;
                
        // Without a '?' there is no query string, and null is returned.
        string[] srcSplit = Application.srcValue.Split(new char[]{'?'});

    	if(srcSplit.Length > 1)
    	{
    		string[] options = srcSplit[1].Split(new char[]{'&'});
    	
    		foreach(string option in options)
    		{
    			string[] nameValue = option.Split(new char[]{'='});
    			// The name must match exactly, case included. An option with no '=' has length 1
    			// and is skipped.
    			if(nameValue[0] == value && nameValue.Length > 1)
    			{
    				return ValidateURL(nameValue[1]);
    			}
    		}
        }
        
        return null;
    }
    
    public static string ValidateURL(string url)
    {
        // Values not starting with "http" are taken as relative to the data folder: "a.xml"
        // becomes FULL_DATA_PATH + "/a.xml", with %20 turned back into spaces.
        url = WWW.UnEscapeURL(url);
        if(!url.StartsWith("http"))
        {
            Debug.Log("Boot Param Validation Returning: " + String.Format("{0}/{1}", FULL_DATA_PATH.Replace("%20", " "), url));
            return String.Format("{0}/{1}", FULL_DATA_PATH.Replace("%20", " "), url);
        }
        return url;
    }
    
    public override void onMessage(TorroNor.Neuron messageItem, TorroNor.Neuron resultItem)
    {
        // Base handling runs first. Only "initialise" is handled here, and it loads only when
        // Create is "init".
        base.onMessage(messageItem, resultItem);

        string name = messageItem.getName();

        switch(name)
        {
            case "initialise" : 
                if(this.Create == "init") Initialise();
            break;
        }
    }
	    
	public void Initialise()
	{
	    // Parent is re-read on every call, so the target follows the current "parent" child.
	    LoadUnder(this.Parent);
	}
	
	public void LoadUnder(TorroNor.Neuron neuron)
	{
	    // Location is evaluated here, so overrides and boot parameters are read at load time, not
	    // at creation.
	    string xmlLocation = Location;
	    
	    Debug.Log(">>>>>>>>>>> LOADING XML: " + xmlLocation);
	    
	    // set off asynchronously
        if(xmlLocation.StartsWith("http://") || xmlLocation.StartsWith("https://") || xmlLocation.StartsWith("file:///"))
        {
            LoadXMLURLUnder(xmlLocation, neuron);
        }
        else
        {
            LoadXMLResourceUnder(xmlLocation, neuron);
        }
	}
	
	private void LoadXMLURLUnder(string xmlLocation, TorroNor.Neuron neuron)
	{
	    if(UnityEngine.Application.isPlaying)
	    {
            // In play mode the shared loader on TorroNorRoot runs the request as a coroutine.
            Facades<TorroNorRoot>.Instance.TorroNor.XMLLoader.LoadXML(xmlLocation, neuron, this.OnLoadComplete);
        }
        else
        {
            // in editor so we can still use this from within the editor - we have to use a monobehaviour to do this so create a temporary object in the scene to do the job and destroy it afterwards - yep!
            _tempEditorLoaderObject = new GameObject("_tempEditorLoaderObject");
            // The object is hidden from the hierarchy, and OnLoadComplete destroys it once the
            // callback fires.
            _tempEditorLoaderObject.hideFlags = HideFlags.HideInHierarchy;
            
            XMLLoaderBehaviour loader = _tempEditorLoaderObject.AddComponent<XMLLoaderBehaviour>();
            
            loader.LoadXML(xmlLocation, neuron, this.OnLoadComplete);
        }
	}
	
	private GameObject _tempEditorLoaderObject;
	
	private void OnLoadComplete(TorroNor.Neuron parameter, string xml)
	{
        // Only the editor path creates the temporary object, so play-mode loads skip this step.
        if(!UnityEngine.Application.isPlaying && _tempEditorLoaderObject != null)
        {
            MonoBehaviour.DestroyImmediate(_tempEditorLoaderObject);
        }
        
        // The parsed document goes under the neuron passed through the loader, which is the target
        // chosen in LoadUnder.
        TorroNor.Neuron createdNeuron = parameter.add(Preprocess(xml));
        
        // The xmlLoadComplete message is sent before LoadChildren starts any nested loader.
        HandleLoadComplete(parameter, createdNeuron);
        
        LoadChildren();
	}
	
	private void LoadXMLResourceUnder(string xmlLocation, TorroNor.Neuron neuron)
	{
        // load sychrnously - sketchy as hell
	    TextAsset XMLResource = Resources.Load(xmlLocation, typeof(TextAsset)) as TextAsset;
        
        // A missing asset is logged and the load stops: no message is sent and no children are
        // initialised.
        if(XMLResource == null)
        {
            Debug.LogError("Could not find XML asset " + xmlLocation);
            return;
        }
        
        TorroNor.Neuron createdNeuron = neuron.add(Preprocess(XMLResource.text));
        
        HandleLoadComplete(neuron, createdNeuron);
        
        LoadChildren();
	}
	
	protected virtual void HandleLoadComplete(TorroNor.Neuron parent, TorroNor.Neuron child)
	{
        // The message carries the new neuron as its "xml" value and goes to the target neuron, not
        // to the loader.
        TorroNor.Neuron xmlLoadComplete = Extensions.CreateMessage("xmlLoadComplete");
        
        xmlLoadComplete.setValue("xml", child);
        
        parent.message(xmlLoadComplete);
	}
	
	// preprocess the XML string so that elements are node name not node type - very nifty
	public static string PreprocessXML(string xml)
	{
        // Parses with Mono's SecurityParser, rewrites the tree recursively, and serialises it back
        // to a string for add.
        SecurityParser parser = new SecurityParser();
        
        parser.LoadXml(xml);
        
        SecurityElement newRoot = PreprocessElement(parser.ToXml());
        
        return newRoot.ToString();
	}
	
	private string Preprocess(string xml)
	{
        if(this.NodesAsNames)
        {
            return PreprocessXML(xml);
        }
        else return xml;
	}

    /// <summary>
    /// Example: &lt;speed type="float"&gt;3&lt;/speed&gt; becomes &lt;float name="speed"
    /// value="3"/&gt;. Without a type attribute, the new tag is "node".
    /// </summary>
    private static SecurityElement PreprocessElement(SecurityElement parent)
    {
        string nodeType = "node";

        if(parent.Attributes != null)
        {
            if(parent.Attributes.Count > 0)
            {
                foreach(DictionaryEntry de in parent.Attributes)
                {
                    if((de.Key  as string) == "type")
                    {
                        nodeType = (de.Value as string);
                        break;
                    }
                }
            }
        }
        
        SecurityElement element = new SecurityElement(nodeType);
        element.AddAttribute("name", parent.Tag);
        
        bool valueInAttributes = false;
                    
        if(parent.Attributes != null)
        {
            if(parent.Attributes.Count > 0)
            {
                foreach(DictionaryEntry de in parent.Attributes)
                {
                    switch((de.Key as string))
                    {
                        // The type attribute is used as the new tag, so it is not copied.
                        case "type" : continue;
                        case "value" : 
                            element.AddAttribute((de.Key as string), (de.Value as string));
                            valueInAttributes = true; 
                        continue;
                        default : element.AddAttribute((de.Key as string), (de.Value as string)); break;
                    }
                }
            }
        }
        
        // Element text becomes the value attribute only if no explicit value attribute was copied;
        // an explicit value wins.
        if(parent.Text != string.Empty && parent.Text != null && !valueInAttributes)
        {
            element.AddAttribute("value", parent.Text);
        }
        
        if(parent.Children != null)
        {
            if(parent.Children.Count > 0)
            {
                foreach(SecurityElement child in parent.Children)
                {
                    element.AddChild(PreprocessElement(child));
                }
            }
        }
        
        return element;
    }
	
	/// <summary>
	/// Children are collected from this loader, not the target, and each nested XMLLoader then
	/// loads from its own location into its own target.
	/// </summary>
	private void LoadChildren()
	{
	    List<TorroNor.Neuron> childrenList = new List<TorroNor.Neuron>();
   
	    getChildren(childrenList);

        foreach(TorroNor.Neuron neuron in childrenList)
        {
            if(neuron is XMLLoader)
            {
                (neuron as XMLLoader).Initialise();
            }
        }
	}
}
