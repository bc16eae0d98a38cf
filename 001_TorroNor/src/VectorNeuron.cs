/*
 * Caches the numeric x, y, z and w children as one Vector4. The cache is read at construction and
 * re-read on each change, unless a whole-vector write is under way.
 */
using TorroNor;

using UnityEngine;

public class VectorNeuron : NeuronEx
{
	Vector4 _vector;
	bool _refreshEnabled = true;
	
	public VectorNeuron(Neuron parent, CreationParameters parameters) : base(parent, parameters)
	{
		RefreshVectorValue();
	}
	
	public Vector4 vector
	{
		get
		{
			return _vector;
		}
		set
		{
			SetVectorValue(value);
		}
	}

	public float x
	{
		get
		{
			return _vector.x;
		}
		set
		{
			// Writes only the child value; the cached vector changes only through a later refresh.
			setValue("x", value);
		}
	}
	
	public float y
	{
		get
		{
			return _vector.y;
		}
		set
		{
			setValue("y", value);
		}
	}
	
	public float z
	{
		get
		{
			return _vector.z;
		}
		set
		{
			setValue("z", value);
		}
	}
	
	public float w
	{
		get
		{
			return _vector.w;
		}
		set
		{
			setValue("w", value);
		}
	}
	
	private void SetVectorValue(Vector4 value)
	{
		// Refreshing is paused while the four children are written one at a time, and the cache is
		// set once at the end.
		_refreshEnabled = false;
		x = value.x;
		y = value.y;
		z = value.z;
		w = value.w;
		_refreshEnabled = true;
		_vector = value;
	}
	
	private void RefreshVectorValue()
	{
		Debug.Log("Refresh Vector!");
		_vector = new Vector4((float)getNumber("x"), (float)getNumber("y"), (float)getNumber("z"), (float)getNumber("w"));
	}
	
	public override bool onChange(string changePath)
	{
		if(_refreshEnabled)
		{
			RefreshVectorValue();
		}
		return false;
	}
}
