/*
 * Attaches a parlour item to an assigned locator transform and can later return it to its recorded
 * parent and local pose. It also sets the render layer of the item and of each of its models.
 * Location must be assigned first: while it is null, setting attached does nothing and reading it
 * returns false.
 */
using UnityEngine;

public class AccessoryItem : ParlourItem
{
	Transform _location;
	Transform _parent;
	Vector3 _localPosition;
	Quaternion _localOrientation;
	Vector3 _localScale;
	
	//type of accessory
	public GameDataFacade.Accessory _type = GameDataFacade.Accessory.None;
	public GameDataFacade.Accessory type { get { return _type; } set { _type = value; } }
	
	//Get the location for the accessory
	public Transform Location
	{
		get { return _location; }
		set { _location = value; }
	}
	
	public enum EAccessory
	{
		A_Bow,
		A_Butterflypin,
		A_Heartpin,
		A_Musicnote,
		A_Pin,
		A_Rosette,
		A_Crownpin,
		A_Flowerpin2,
		A_Pawprintpin,
		A_Starpin,
	}
	
	//Attach the position of accessory to parent
	public bool attached
	{
		// Setting true records the current parent and local pose, reparents the item to the
		// location and moves it onto the location's world position. The world rotation is left as
		// it was. Setting false restores the recorded parent and local pose.
		set
		{
			if(_location == null)
				return;
			
			if(value == true)
			{
				_parent = transform.parent;
				_localPosition = transform.localPosition;
				_localOrientation = transform.localRotation;
				transform.parent = _location;
				transform.position = _location.transform.position;
			}
			else
			{
				transform.parent = _parent;
				transform.localPosition = _localPosition;
				transform.localRotation = _localOrientation;	
			}
		}
		
		// Reports only whether a location is assigned, not whether the item is currently parented
		// to it.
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
				// Each model renderer's GameObject gets the same layer as the root, so the child
				// meshes match it.
				foreach(MeshRenderer mesh in models)
				{
					mesh.gameObject.layer = value;
				}
		}
	}
}
