/*
 * Central holder of the loaded apparel and avatar data. It registers itself with Facades on
 * construction, then waits for an "xmlLoadComplete" message to pick up its "apparel" and "avatars"
 * children. A LoadAvatar request that arrives before the avatars exist is held and replayed once
 * they do.
 */
using TorroNor;
using UnityEngine;

public class AvatarFacade : Neuron
{
	private Neuron _apparel;
	private Neuron _avatars;
	private string _pendingLoad;
	private SetAvatarOnGirl _postLoad;
	
	public AvatarFacade(Neuron parent, CreationParameters parameters) : base(parent, parameters)
	{
		Facades<AvatarFacade>.Register(this);
	}
	
	public AvatarItem this[string avatarName]
	{
		get
		{
			// Returns null when no child has that name or when the child is not an AvatarItem.
			return _avatars.tryGetChild(avatarName) as AvatarItem;
		}
	}
	
	public bool LoadAvatar(string loadXML, SetAvatarOnGirl postLoad)
	{
		// Only the latest early request is kept; a second call before the data arrives replaces
		// the first.
		if(_avatars == null)
		{
			Debug.Log("LoadAvatar: pending load");
			_pendingLoad = loadXML;
			_postLoad = postLoad;
			return false;
		}
		
		Debug.Log("LoadAvatar: loading now");
		_pendingLoad = null;
		_postLoad = null;
		
		// The new item is named after the callback's avatar, and postLoad.Do runs only after the
		// item is added.
		AvatarItem a = Neuron.generate("<AvatarItem name=\"" + postLoad.avatar + "\"/>") as AvatarItem; // name should be unique
		if(a.load(loadXML) == false)
		{
			Debug.LogWarning("LoadAvatar: Load Failed");
			return false;
		}
		
		Debug.Log("LoadAvatar: adding " + a.getName());
		_avatars.add(a);
		postLoad.Do();
		return true;
	}
	
	public Neuron avatars
	{
		get
		{
			return _avatars;
		}
	}
	
	public Neuron apparel
	{
		get
		{
			return _apparel;
		}
	}
	
	public override void onMessage(Neuron messageItem, Neuron resultItem)
	{
		switch(messageItem.getName())
		{
		// if we have had the required data for this facade loaded
		case "xmlLoadComplete":
			// apparel
			if(_apparel == null)
			{
				_apparel = tryGetChild("apparel");
				if(_apparel != null)
				{
					Debug.Log("Apparel Data Loaded");
				}
			}
			
			// avatars
			if(_avatars == null)
			{
				// Each lookup repeats on every message until it succeeds, so a later message can
				// still fill in data missing from an earlier one.
				_avatars = tryGetChild("avatars");
				if(_avatars != null)
				{
					Debug.Log("Avatar Data Loaded");
					
					// if we have a pending load
					if(_pendingLoad != null)
					{
						LoadAvatar(_pendingLoad, _postLoad);
					}
				}
			}
			break;
		}
	}
}
