/*
 * Attaches a parlour item to a location transform and later puts it back under its recorded parent
 * and local pose. It also has a layer setter that spreads to its models. Unlike the accessory
 * version, attaching zeroes the local position and rotation, so the item sits exactly on the
 * locator.
 */
using UnityEngine;

public class CarouselItem : ParlourItem 
{
	Transform _location;
	Transform _parent;
	Vector3 _localPosition;
	Quaternion _localOrientation;
	Vector3 _localScale;
	
	//Get the location for the food
	public Transform Location
	{
		get { return _location; }
		set { _location = value; }
	}
	
	//Attach the position of food to parent
	public bool attached
	{
		set
		{
			if(_location == null)
				return;
			
			// Calls should alternate. A second true records the location itself as the parent to
			// return to.
			if(value == true)
			{
				_parent = transform.parent;
				_localPosition = transform.localPosition;
				_localOrientation = transform.localRotation;
				transform.parent = _location;
				transform.localPosition = Vector3.zero;
				transform.localRotation = Quaternion.identity;
			}
			else
			{
				transform.parent = _parent;
				transform.localPosition = _localPosition;
				transform.localRotation = _localOrientation;	
			}
		}
		
		// True whenever a location is assigned, whether or not it has been attached.
		get
		{
			if(_location == null)
				return false;
			
			return true;
		}
	}

	// set and return the layer of the item
	public int layer
	{
		get
		{
			return gameObject.layer;
		}
		set
		{
			gameObject.layer = value;
				foreach(MeshRenderer mesh in models)
				{
					mesh.gameObject.layer = value;
				}
		}
	}
}
