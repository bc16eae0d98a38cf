using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// Needed so XMLLoader can use this component outside play mode.
/// </summary>
[ExecuteInEditMode]
public class XMLLoaderBehaviour : MonoBehaviour
{
    public void LoadXML(string location, TorroNor.Neuron parameter, OnXMLLoadComplete callback)
    {
        // A null or empty location, or a null callback, does nothing and the callback never runs.
        if(location != null && location != string.Empty && callback != null)
        {
            if(UnityEngine.Application.isPlaying)
            {
                // set the loading process going (returns the XML as a string)
                StartCoroutine(LoadXMLCoroutine(location, parameter, callback));
            }
            else
            {
                // load everything up synchrnously because we're in editor
                WWW newXMLrequest = new WWW(location);
                
                // loop until complete (bad)
                float timeout = 45;
                
                DateTime loadStart = DateTime.Now;
                
                // Blocks the editor for up to 45 seconds; on timeout the callback is not called.
                while(!newXMLrequest.isDone)
                {
                    TimeSpan loadTime = (DateTime.Now - loadStart);
                    
                    if(loadTime.TotalSeconds > timeout)
                    {
                        Debug.LogError("Editor: XML Load Timeout!");
                        return;
                    }              
                }
                
                if(newXMLrequest.error != null)
                {
                    Debug.LogError("Editor: could not load XML " + location + ": " + newXMLrequest.error);
                    return;
                }
                
                callback(parameter, newXMLrequest.text);
            }
        }
    }

    private IEnumerator LoadXMLCoroutine(string location, TorroNor.Neuron parameter, OnXMLLoadComplete callback)
    {        
        WWW newXMLrequest = new WWW(location);

        // then add it... yielding until loaded. A failed load is logged and the callback is not called.
        yield return newXMLrequest;

        if(newXMLrequest.error != null)
        {
            Debug.LogError("Could not load XML " + location + ": " + newXMLrequest.error);
            yield break;
        }

        callback(parameter, newXMLrequest.text);
    }
}
