/*
 * Keeps a registry of RegisterGameItem objects keyed by name and routes Neuron messages to them.
 * onMessage switches on the message name. PlayAnimation and SetAnimTime drive an item's animation,
 * while SendMessage and SendMessage_1StringArg call Unity's SendMessage on the item's GameObject.
 * Each handler reads the children it needs, and if one is missing it logs a warning and stops. The
 * public PlayAnimation and SendMessage also warn and stop for unregistered names.
 */
using TorroNor;
using System.Collections.Generic;
using UnityEngine;

public class GameItemFacade : Neuron
{
	/// <summary>
	/// Set in the constructor, so the most recently constructed instance is the one stored.
	/// </summary>
	public static GameItemFacade Instance;
	
	private Dictionary<string, RegisterGameItem> _gameObjectDictionary = new Dictionary<string, RegisterGameItem>();
	
	public GameItemFacade(Neuron parent,CreationParameters parameters) : base (parent,parameters)
	{
		Instance = this;
		Facades<GameItemFacade>.Register(this);
	}
	
	public RegisterGameItem this[string name]
	{
		get
		{
			// An unknown name gives null instead of throwing. Setting a name again replaces the
			// earlier item.
			return _gameObjectDictionary.ContainsKey(name) ? _gameObjectDictionary[name] : null;
		}
		set
		{
			_gameObjectDictionary[name] = value;
			Debug.Log(">> Registered game item: " + name);
		}
	}
	
	// move through Neurons looking for anims / messages to send to specified gameObjects
	public override void onMessage (Neuron messageItem, Neuron resultItem)
	{
		// The base handler runs first; message names not in the switch are left to it alone.
		base.onMessage (messageItem, resultItem);
		
		switch(messageItem.getName())
		{
			case "PlayAnimation":
				Debug.Log(messageItem.serialize());
				OnPlayAnimation(messageItem.tryGetChild("animation"), messageItem.tryGetChild("gameObject"), messageItem.tryGetChild("crossfadeTime"), messageItem.tryGetChild("speed"));
				break;
				
			case "SetAnimTime":
				OnSetAnimTime(messageItem.tryGetChild("time"), messageItem.tryGetChild("gameObject"));
				break;
				
			case "SendMessage":
				Debug.Log(messageItem.serialize());
				OnSendMessage(messageItem.tryGetChild("message"), messageItem.tryGetChild("gameObject"));
				break;
				
			case "SendMessage_1StringArg":
				Debug.Log(messageItem.serialize());
				OnSendMessage(messageItem.tryGetChild("message"), messageItem.tryGetChild("gameObject"), messageItem.tryGetChild("arg0"));
				break;
		}		
	}
	
	private void OnPlayAnimation(Neuron animation, Neuron gameObject, Neuron crossfadeTime = null, Neuron speed = null)
	{
		if(animation == null || gameObject == null)
		{
			Debug.LogWarning("GameItemFacade: something is missing-> gameObject Neuron = " + gameObject + " animation Neuron = " + animation);
			return;
		}

        // Missing optional children default to a crossfade of 0 and a speed of 1, and the numbers
        // are narrowed to float. No completion callback is passed.
        PlayAnimation(gameObject.Text, animation.Text, null, crossfadeTime != null ? (float)crossfadeTime.Number : 0.0f, speed != null ? (float)speed.Number : 1.0f);
	}
	
	private void OnSetAnimTime(Neuron time, Neuron gameObject)
	{
		// The registry check happens here, so an unregistered name gets the same missing-part
		// warning.
		if(time == null || gameObject == null || !_gameObjectDictionary.ContainsKey(gameObject.Text))
		{
			Debug.LogWarning("GameItemFacade: something is missing-> gameObject Neuron = " + gameObject + " time Neuron = " + time);
			return;
		}
		
		_gameObjectDictionary[gameObject.Text].SetAnimTime((float)time.Number);
	}
	
	public void PlayAnimation(string gameObject, string animation, OnAnimationComplete onComplete = null, float crossfadeTime = 0, float speed = 1)
	{
		if(!_gameObjectDictionary.ContainsKey(gameObject))
		{
			Debug.LogWarning("GameItemFacade: no such game object '" + gameObject + "'");
			return;
		}
		
		Debug.Log("Playing animation " + animation + " on gameObject " + gameObject);
		_gameObjectDictionary[gameObject].PlayAnimation(animation, onComplete, crossfadeTime, speed);
	}

	private void OnSendMessage(Neuron message, Neuron gameObject)
	{
		if(message == null || gameObject == null)
		{
			Debug.LogWarning("GameItemFacade: something is missing-> gameObject Neuron = " + gameObject + " message Neuron = " + message);
			return;
		}
		
		// With no extra arguments, args arrives as an empty array.
		SendMessage(gameObject.Text, message.Text);
	}
	
	private void OnSendMessage(Neuron message, Neuron gameObject, Neuron arg0)
	{
		if(message == null || gameObject == null || arg0 == null)
		{
			Debug.LogWarning("GameItemFacade: something is missing-> gameObject Neuron = " + gameObject + " message Neuron = " + message + ", arg0 = " + arg0);
			return;
		}
		
		SendMessage(gameObject.Text, message.Text, arg0.Text);
	}

	public void SendMessage(string gameObject, string message, params string[] args)
	{
		if(!_gameObjectDictionary.ContainsKey(gameObject))
		{
			Debug.LogWarning("GameItemFacade: no such game object '" + gameObject + "'");
			return;
		}
		
		Debug.Log("Sending message " + message + " on gameObject " + gameObject);

		// args is passed as a single string[] object, so the receiving method gets the whole array
		// as its one parameter; SendMessage_1StringArg, for example, sends a one-element array.
		_gameObjectDictionary[gameObject].gameObject.SendMessage(message, args);
	}
	
	public bool DoesContainItem(string gameObject)
	{
		return _gameObjectDictionary.ContainsKey(gameObject);
	}
}
