/*
 * Binds to the scene object whose name is this neuron's text and drives its local position from a
 * "position" or "offset" vector child. Position sets the local position outright and takes
 * priority. Offset is added to the local position captured when the object was first found.
 */
using System;
using TorroNor;

using UnityEngine;

public class TransformNeuron : NeuronEx
{
	Transform _transform;
	VectorNeuron _position;
	VectorNeuron _offset;
	Vector4 _initialPosition;
	
	public TransformNeuron(Neuron parent, CreationParameters parameters) : base(parent, parameters)
	{
		_position = tryGetChild("position") as VectorNeuron;
		_offset = tryGetChild("offset") as VectorNeuron;
	}
	
	private bool FindTransform()
	{
		if(_transform == null)
		{
			string name = Text;
			GameObject go = GameObject.Find(name);
			if(go != null)
			{
				_transform = go.transform;
				_initialPosition = _transform.localPosition;
				Debug.Log("Found transform! " + name);
				return true;
			}
			else
			{
				Debug.LogWarning("Could not find transform " + name);
			}
		}
		return false;
	}
	
	public override void onMessage (Neuron messageItem, Neuron resultItem)
	{
		base.onMessage (messageItem, resultItem);
		
		switch(messageItem.getName())
		{
		case "initialise":
			Refresh(null);
			break;
		}
	}
	
	private void Refresh(string changePath)
	{
		Debug.Log("Transform change!");
		
		// The object is searched for on each refresh until it is found; while it is missing,
		// refreshes do nothing.
		if(_transform == null && FindTransform() == false) { return; }
		
		if(_position != null)
		{
			// A null path, as sent on "initialise", always applies the value. Otherwise the change
			// path only has to contain the child's name.
			if(changePath == null || changePath.Contains("position"))
			{
				_transform.localPosition = _position.vector;
			}
		}
		else if(_offset != null)
		{
			if(changePath == null || changePath.Contains("offset"))
			{
				_transform.localPosition = _initialPosition + _offset.vector;
			}
		}
	}
	
	public override bool onChange(string changePath)
	{
		Refresh(changePath);
		return true;
	}
}
