/*
 * A persistent facade holding the player's music and sound-effect switches as child nodes. The
 * "initialise" message caches those children and registers the facade. "toggleMusic" and
 * "toggleSfx" flip a switch and fire its optional change synapse. Initialise must run before the
 * toggles or the properties are used, since the child fields are only set there.
 */
using TorroNor;
using UnityEngine;

public class PlayerDataFacade : PersistentFacade
{
	private Synapse _onMusicChanged;
	private Synapse _onSfxChanged;
	
	private Neuron _music;	
	private Neuron _sfx;
	
	public PlayerDataFacade(Neuron parent, CreationParameters parameters) : base(parent, parameters){}
	
	void Initialise()
	{
		Debug.Log("PlayerDataFacade: initialise. " + serialize());
		
		// The change synapses are optional: a missing child leaves the field null, and the toggles
		// then skip notifying.
		_onMusicChanged = tryGetChild("onMusicChanged") as Synapse;
		_onSfxChanged = tryGetChild("onSfxChanged") as Synapse;
		
		// Music and sfx are fetched with getChild, unlike the optional synapses, so they are
		// treated as required.
		_music = getChild("music");
		_sfx = getChild("sfx");
		
		// Registration with Facades happens only here, after the children are cached.
		Facades<PlayerDataFacade>.Register(this);
	}
	
	public override void onMessage(Neuron messageItem, Neuron resultItem)
	{
		// The base handler runs first, then the message name picks one of three actions; other
		// names do nothing here.
		base.onMessage(messageItem, resultItem);
		
		switch (messageItem.getName())
		{
			case "initialise":
				Initialise();
			break;
			
			case "toggleMusic":
				ToggleMusic();
			break;
			
			case "toggleSfx":
				ToggleSfx();
			break;
		}
	}
	
	
	
	public void ToggleMusic()
	{
		// The stored value flips before listeners are told, so they read the new state.
		_music.Value.Bool = !_music.Value.Bool;
		
		if (_onMusicChanged != null)
		{
			_onMusicChanged.Send();
		}
	}
	
	public void ToggleSfx()
	{
		_sfx.Value.Bool = !_sfx.Value.Bool;
		
		if (_onSfxChanged != null)
		{
			_onSfxChanged.Send();
		}
	}
	
	public bool MusicOn
	{
		get
		{
			return _music.Value.Bool;
		}
	}
	
	public bool SfxOn
	{
		get
		{
			return _sfx.Value.Bool;
		}
	}
}
