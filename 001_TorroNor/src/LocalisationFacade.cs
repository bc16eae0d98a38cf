/*
 * Installs localisation XML that arrives as an "xmlLoadComplete" message as the data for lookups.
 * The first load also binds the language and flag neurons and picks the language. Every load
 * registers the facade, fires the optional "onLocalisationLoaded" synapse, and tells the GUI
 * layout facade that localisation is ready; in play mode it also tells the root.
 */
using TorroNor;

using UnityEngine;

public sealed class LocalisationFacade : LocalisationNode
{
	static private string _scurrentLanguage = null;

	private Synapse _onLocalisationLoaded;
	
	bool DO_DEBUG = false;
	
	public LocalisationFacade(Neuron parent, CreationParameters parameters) : base(parent, parameters)
	{
	}
	
	private void Initialise()
	{
		_currentLanguage = getChild("currentLanguage");
		// In play mode the language comes from the root config. Outside play mode it comes from
		// the value given to StaticInitialise, if any.
		if( Application.isPlaying ) {
			Language = Facades<TorroNorRoot>.Instance.getText("config/webLanguage");
			Debug.Log("WEBPLAYER: set language to " + Language);
		} else if(_scurrentLanguage != null) {
			Language = _scurrentLanguage;
		}
		_useWarnings = getChild("useWarnings");
		_useDoubleText = getChild("useDoubleText");
		_onLocalisationLoaded = tryGetChild("onLocalisationLoaded") as Synapse;
	}
	
	public override void onMessage(Neuron messageItem, Neuron resultItem)
	{
		base.onMessage(messageItem, resultItem);
		
		string messageName = messageItem.getName();
		switch(messageName)
		{
		case "xmlLoadComplete":
			Neuron loadedXml = messageItem.getNeuronRef("xml");
			if(loadedXml == null)
			{
				Debug.LogWarning("XML loading problem");
				break;
			}
			localisationLoadCompelte(loadedXml);
			break;
		}
	}

	private void localisationLoadCompelte(Neuron localisation)
	{
		_localisation = localisation;
		// _currentLanguage is null only before the first load, so later loads just swap the data.
		if(_currentLanguage == null )
			Initialise();
		
		if( DO_DEBUG )
			Debug.Log("Localisation XML loaded: " + _localisation.serialize(Neuron.SerializationFormatting.Compact));
		
		Facades<LocalisationFacade>.Register(this);
		
		if(_onLocalisationLoaded != null)
		{
			_onLocalisationLoaded.Send();
		}
		
		if(Facades<GUILayoutFacade>.Instance != null)
		{
			Facades<GUILayoutFacade>.Instance.OnLocalisationLoaded();
		}
		
		if( Application.isPlaying ) {
			Facades<TorroNorRoot>.Instance.LocalisationLoaded = true;
		}
		
	}
	
	/// <summary>
	/// Must run before XML naming these node types is parsed, so that the factories build them.
	/// </summary>
	public static void StaticInitialise(string currentLanguage = null)
	{
		NeuronFactoryStore.add<LocalisationFacade>("LocalisationFacade");
		NeuronFactoryStore.add<LocalisationNode>("LocalisationNode");
		
		_scurrentLanguage = currentLanguage;
	}
}
