using UnityEngine;
using System.Collections.Generic;

public class Accessories : MonoBehaviour
{
	// Has
	public GameObject[] accessories;
	
	// Has dynamically
	public Dictionary<string, AccessoryItem> accessoryItems = new Dictionary<string, AccessoryItem>();
	
	// -- Local Privates --
	Carousel _carousel;
	
	public int count { get { return accessoryItems.Count; } }
	
	public void Awake()
	{
		for (int i = 0; i < accessories.Length; ++i)
		{
			AccessoryItem accessoryItem = accessories[i].gameObject.GetComponent<AccessoryItem>();
			
			// Might be an ItemSpawner that's holding an Accessory Item
			
			ItemSpawner itemSpawner = accessories[i].gameObject.GetComponent<ItemSpawner>();
			
			// A spawner's item is used only when the object has no AccessoryItem of its own.
			if( accessoryItem == null && itemSpawner != null )
			{
				accessoryItem = itemSpawner.parlourItem as AccessoryItem;
			}
				
			if (accessoryItem != null)
			{
				// Keyed by name; two accessories with the same name throw here.
				accessoryItems.Add(accessoryItem.name, accessoryItem);
			}
		}
	}
	
	public void Start()
	{
	}
	
	private void ShowAccessory( AccessoryItem item )
	{
		item.transform.position = this.transform.position;
		item.transform.rotation = this.transform.rotation;
		
		item.visible = true;
	}
	
	private void HideAccessory( AccessoryItem item )
	{
		item.visible = false;
		// Only drops the reference held here; the particles are not destroyed.
		if( item.particles != null )
		{
			item.particles = null;
		}
	}
	
	private void LayerAccessory( AccessoryItem item, int layer )
	{
		item.layer = layer;
	}
	
	/// <summary>
	/// Shows all the Accessories.
	/// </summary>
	public void Show()
	{
		bool running = false;
		
		if( count == 0 ) return;
		
		Dictionary<string, AccessoryItem>.Enumerator enumerator = accessoryItems.GetEnumerator();
		
		// The empty case returns earlier, so the first MoveNext always lands on an item.
		enumerator.MoveNext();
		
		while( ! running ) {
			AccessoryItem go = enumerator.Current.Value;
			
			if (go != null)
			{
				ShowAccessory( go );
			}

			running = ! enumerator.MoveNext();
		}
	}
	
	/// <summary>
	/// Shows the Accessory with name.
	/// </summary>
	/// <param name="name">Name. (e.g: A_01)</param>
	public void Show( string name )
	{
		// An unknown name throws KeyNotFoundException instead of reaching the null check.
		AccessoryItem item = accessoryItems[name];
		
		if (item != null)
		{
			ShowAccessory( item );
		}
	}

	/// <summary>
	/// Hides all the Accessories.
	/// </summary>
	public void Hide()
	{
		bool running = false;

		if( count == 0 ) return;
		
		Dictionary<string, AccessoryItem>.Enumerator enumerator = accessoryItems.GetEnumerator();
		
		enumerator.MoveNext();
		
		while( ! running ) {
			AccessoryItem go = enumerator.Current.Value;
			 
			if (go != null)
			{
				HideAccessory( go );
			}
			
			running = ! enumerator.MoveNext();
		}
	}
	
	/// <summary>
	/// Hides the Accessory with name
	/// </summary>
	/// <param name="name">Name. (e.g: A_01)</param>
	public void Hide( string name )
	{
		AccessoryItem item = accessoryItems[name];
		
		if (item != null)
		{
			HideAccessory( item );
		}
	}
	
	public AccessoryItem this[string name]
	{
		get { return accessoryItems[name]; }
	}
	
	/// <summary>
	/// Layer all the Accessories at a layer.
	/// </summary>
	/// <param name="layer">Layer. (e.g: 18)</param>
	public void Layer( int layer )
	{
		bool running = false;
		
		if( count == 0 ) return;
		
		Dictionary<string, AccessoryItem>.Enumerator enumerator = accessoryItems.GetEnumerator();
		
		enumerator.MoveNext();
		
		while( ! running ) {
			AccessoryItem go = enumerator.Current.Value;
			
			if (go != null)
			{
				LayerAccessory( go, layer );
			}
			
			running = ! enumerator.MoveNext();
		}
	}
	
	/// <summary>
	/// Layer the Accessory with name at layer.
	/// </summary>
	/// <param name="name">Name. (e.g. A_01)</param>
	/// <param name="layer">Parameter. (e.g: 18)</param>
	public void Layer( string name, int layer )
	{
		AccessoryItem item = accessoryItems[name];
		
		if (item != null)
		{
			LayerAccessory( item, layer );
		}
	}
}
