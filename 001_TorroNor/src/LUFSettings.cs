/*
 * Copies optional overrides from a configuration node into the shared LUFAPI ApplicationSettings.
 * For each setting, a child node with the matching name replaces the current value; without such a
 * child the existing value stays. The constructor only stores the node and key, and apply does all
 * the writing, including the state-service XOR key.
 */
using UnityEngine;
using System;

public class LUFSettings
{
	private TorroNor.Neuron configParams;
	public string key = string.Empty;

	public LUFSettings(TorroNor.Neuron _configParams, string _key)
	{
		configParams = _configParams;
		key = _key;
	}
	
	// applies settings from the given xml to LUF
	public void apply()
	{
		// With no node, nothing is changed, not even the key.
		if(configParams == null)
		{
			Debug.Log(" LUF SETTINGS - configParams == null");
			return;	
		}

		// font and language defaults will still apply
		
		Debug.Log("LUF APPLY");
		// Setting names and child names differ in places. For example, ssURL is read from
		// "stateServicesURL" and soapMethodXMLns from "soapMethodXMLNS".
		LUFAPI.application.ApplicationSettings.Instance.gameId 				= setValueIfAttributeExists(configParams, LUFAPI.application.ApplicationSettings.Instance.gameId,"gameId");
		LUFAPI.application.ApplicationSettings.Instance.ssURL 				= setValueIfAttributeExists(configParams, LUFAPI.application.ApplicationSettings.Instance.ssURL, "stateServicesURL");
		LUFAPI.application.ApplicationSettings.Instance.codeValidationURL   = setValueIfAttributeExists(configParams, LUFAPI.application.ApplicationSettings.Instance.codeValidationURL,"codeValidationURL");
		
		// these probabably won't change
		LUFAPI.application.ApplicationSettings.Instance.soapHost 			= setValueIfAttributeExists(configParams,LUFAPI.application.ApplicationSettings.Instance.soapHost,"soapHost");
		LUFAPI.application.ApplicationSettings.Instance.soapMethod 			= setValueIfAttributeExists(configParams, LUFAPI.application.ApplicationSettings.Instance.soapMethod,"soapMethod");
		LUFAPI.application.ApplicationSettings.Instance.soapMethodXMLns 	= setValueIfAttributeExists(configParams, LUFAPI.application.ApplicationSettings.Instance.soapMethodXMLns,"soapMethodXMLNS");
		LUFAPI.application.ApplicationSettings.Instance.soapAction 	 		= setValueIfAttributeExists(configParams, LUFAPI.application.ApplicationSettings.Instance.soapAction,"soapAction");		
		// The key is written whenever apply gets this far, even when it is empty.
		LUFAPI.application.ApplicationSettings.STATESERVICE_XOR_KEY 		= key;
		
		Debug.Log("LUF gameId [" + LUFAPI.application.ApplicationSettings.STATESERVICE_GAME_ID + "]");
		Debug.Log("LUF ssURL [" + LUFAPI.application.ApplicationSettings.STATESERVICE_URL + "]");
		
	}
	

	
	/// <summary>
	/// Returns the String value of the child named attributeName if it exists, otherwise
	/// returnString unchanged. It reads child nodes, not XML attributes.
	/// </summary>
	private string setValueIfAttributeExists(TorroNor.Neuron parent, string returnString, string attributeName)
	{
		TorroNor.Neuron node = parent.tryGetChild(attributeName);
		if( node != null )
		{
			returnString = node.Value.String;
		}
		return returnString;
		
	}
	
	

	
	
}
