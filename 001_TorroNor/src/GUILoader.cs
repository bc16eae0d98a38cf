/*
 * Loads a GUI subtree through XMLLoader and checks the loaded root once loading completes. A root
 * that passes is kept and is deactivated when isActive is false.
 */
using UnityEngine;
using TorroNor;

public class GUILoader : XMLLoader
{
	#region Privates
	private IGUIObject _root;
	#endregion
	
	#region Public Constructors
	public GUILoader(Neuron parent, CreationParameters parameters)
		: base(parent, parameters)
	{
		
	}
	#endregion
	
	#region Properties
	public bool Active
	{
		get
		{
            return getBoolean("isActive");
		}
	}

	public string Name
	{
		get
		{
			return getName();
		}
	}
	
	public IGUIObject Root
	{
		get
		{
			return _root;
		}
	}
	#endregion
	
	#region Overrides
	/// <summary>
	/// The root must be a ui object, and it must be a screen dock exactly when the parent is not a
	/// ui object.
	/// </summary>
	protected override void HandleLoadComplete (Neuron parent, Neuron child)
	{			
		_root = child as IGUIObject;
		
		if (_root == null)
		{
			Debug.LogWarning("Could not add loaded GUI. Root node must be a ui object");
			
			// _root is null here, so Clear would do nothing and the child is killed directly.
			child.kill();
			
			return;
		}
		
		if (parent is IGUIObject)
        {
			if (_root is GUIScreenDock)
			{
				Debug.LogWarning("Could not add loaded GUI. Root node must NOT be a screen dock if parent IS a ui object");
				
				// _root is already assigned, so Clear kills the rejected root.
				Clear();
				
				return;
			}
		}
		else if (!(_root is GUIScreenDock))
		{
			Debug.LogWarning("Could not add loaded GUI. Root node must be a screen dock if parent is NOT a ui object.");
			
			Clear();
			
			return;
		}

		if (!Active)
		{
			_root.active = false;
		}
	}
	#endregion
	
	#region Public Functions
	public void Clear()
	{
		if (_root != null)
		{
			(_root as Neuron).kill();
		}
	}
	#endregion
}
