using System;
using System.Collections.Generic;
using TorroNor;
using DtUplink;
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(XMLLoaderBehaviour))]
public sealed class TorroNorBehaviour : MonoBehaviour
{
    public TextAsset rootXml;
    public bool createUplink = false;
    public int uplinkPort = 2012;
    public GameObject[] launchPrefabs;
    
    public GameObject[] launchPrefabs_Web;
    public GameObject[] launchPrefabs_Mobile;
    
    private TorroNorRoot _rootNode;
    private XMLLoaderBehaviour _xmlLoader;
    
    public TorroNorRoot RootNeuron { get { return _rootNode;} }
    public XMLLoaderBehaviour XMLLoader
    {
        get
        {
            if (_xmlLoader == null) {_xmlLoader = gameObject.GetComponent<XMLLoaderBehaviour>();}
            return _xmlLoader;
        }
    }
    
    void Awake()
    {        
        #if UNITY_IPHONE
            Application.runInBackground = true;
        #endif
        
        if(FindSceneObjectsOfType(typeof(TorroNorBehaviour)).Length > 1)
        {
            Debug.Log("TorroNor already initialised: skipping " + gameObject.name);
            Destroy(gameObject);
            return;
        }
        
        gameObject.SendMessage("BindApplicationNeurons");
        
        try
        {
            _rootNode = Neuron.generate(rootXml.text) as TorroNorRoot;
        }
        catch(Exception e)
        {
            Debug.LogError("Problem initialising TorroNor hierarchy: " + e.ToString());
            _rootNode = null;
            return;
        }
                    
        if (createUplink)
        {
            // Create the uplink
            try
            {
                Debug.Log("Attempting TorroNor Inspector Uplink on port " + uplinkPort);
                _rootNode.add(string.Format("<UplinkFacade name=\"uplinkFacade\" host=\"localhost\" port=\"{0}\"/>", uplinkPort));
                Debug.Log("TorroNor Inspector initialised on uplink port " + uplinkPort);
            }
            catch (Exception e)
            {
                Debug.LogWarning("Problem Initialising Uplink, is the inspector listening? : \n" + e); 
            }
        }

        _rootNode.Initialise(this);
        
        StartCoroutine(Load());	
        DontDestroyOnLoad(gameObject);
    }
    
    IEnumerator Load()
    {
        yield return new WaitForEndOfFrame();
        
        while(!Facades<TorroNorRoot>.Instance.LocalisationLoaded)
            yield return new WaitForEndOfFrame();
        
        Debug.Log("Loading Screens");
        foreach(GameObject prefab in launchPrefabs)
        {
            if (prefab)
            {
                GameObject go = Instantiate(prefab) as GameObject;
            }
        }
        
        foreach(GameObject prefab in launchPrefabs_Web)
        {
            if (prefab)
            {
                Instantiate(prefab);
            }
            yield return new WaitForEndOfFrame();
        }
        
        yield return new WaitForSeconds(0.25f);
        
        Debug.Log("Initialising Game");
        FriendsSceneInitialise initialise = FindObjectOfType(typeof(FriendsSceneInitialise)) as FriendsSceneInitialise;
        initialise.Initialise();
    }

    private void Update()
    {
        if (_rootNode == null) 
            return;

        _rootNode.Update();
    }

    private void LateUpdate()
    {
        if (_rootNode == null) 
            return;

        _rootNode.LateUpdate();
    }

    private void OnDrawGizmos()
    {
        if (_rootNode == null) 
            return;

        _rootNode.DrawGizmos();
    }
    
    void OnGUI()
    {
        if (_rootNode == null) 
            return;
        
        // Need to take EventType copy if we want to use in both old and new GUI systems
        EventType evtType = Event.current.type;

		if (evtType == EventType.Repaint)
        {
            _rootNode.GUIRepaint();
        }
        else
        {
             _rootNode.GUIEvent();
        }
    }
}
