/*
 * At Awake, collects the CarouselItem components of a set of GameObjects into a dictionary keyed
 * by name. It then shows, hides or re-layers all of them, or one of them by name. An item comes
 * from the GameObject itself or, failing that, from an ItemSpawner's parlourItem. Showing moves
 * the item to this object's position and rotation. ShowItem and HideItem are virtual, so derived
 * lists can change them.
 */
using System.Collections.Generic;
using UnityEngine;

public class CarouselItems : MonoBehaviour 
{
	
	public GameObject[] items;
	
	public Dictionary<string, CarouselItem> itemDictionary = new Dictionary<string, CarouselItem>();
	
	private Carousel _carousel;
	
	public int count
	{
		// Counts the items array, not the dictionary, so GameObjects that yielded no CarouselItem
		// are still counted.
		get { return items.Length; }
	}

	public void Awake()
	{
		for (int i = 0; i < items.Length; i++)
		{
			CarouselItem carouselItem = items[i].gameObject.GetComponent<CarouselItem>();
			ItemSpawner spawner = items[i].gameObject.GetComponent<ItemSpawner>();
			
			if (carouselItem == null && spawner != null)
				carouselItem = spawner.parlourItem as CarouselItem;
			
			// Add throws on a duplicate key, so every collected item must have a distinct name.
			if (carouselItem != null)
				itemDictionary.Add(carouselItem.name, carouselItem);
		}
	}

	public void Start()
	{
		
	}
	
	public virtual void ShowItem(CarouselItem item)
	{
		item.transform.position = transform.position;
		item.transform.rotation = transform.rotation;
		item.visible = true;
	}

	public virtual void HideItem(CarouselItem item)
	{
		item.visible = false;
		
		if (item.particles != null)
			item.particles = null;
	}
	
	public void Show()
	{
		bool bComplete = false;
		
		if(count == 0)
			return;
		
		// The first MoveNext positions the enumerator; the loop ends when the next MoveNext
		// reports no further entry.
		Dictionary<string, CarouselItem>.Enumerator enumerator = itemDictionary.GetEnumerator();
		enumerator.MoveNext();
		
		while (bComplete != true)
		{
			KeyValuePair<string, CarouselItem> pair = enumerator.Current; 
			CarouselItem item = pair.Value;
			
			if(item != null)
				ShowItem(item);
				
			bComplete = !enumerator.MoveNext();
		}	
	}
	
	//Show a specific item with a specific name
	public void Show(string name)
	{
		// The indexer throws KeyNotFoundException for an unknown name before the null check is
		// reached. The same applies to Hide, Layer and this[] by name.
		CarouselItem item = itemDictionary[name];
		
		if (item != null)
			ShowItem(item);
	}
	
	public void Hide()
	{
		bool bComplete = false;
		
		if(count == 0)
			return;
		
		Dictionary<string, CarouselItem>.Enumerator enumerator = itemDictionary.GetEnumerator();
		enumerator.MoveNext();
		
		while (bComplete != true)
		{
			KeyValuePair<string, CarouselItem> pair = enumerator.Current; 
			CarouselItem item = pair.Value;
			
			if(item != null)
				HideItem(item);
				
			bComplete = !enumerator.MoveNext();
		}		
	}
	
	public void Hide(string name)
	{
		CarouselItem item = itemDictionary[name];
		
		if (item != null)
			HideItem(item);
	}
	
	public CarouselItem this[string name]
	{
		get
		{			
			return itemDictionary[name];
		}
	}
	
	private void LayerItem(CarouselItem item, int layer)
	{
		item.layer = layer;
	}
	
	public void Layer(int layer)
	{
		bool bComplete = false;
		
		if(count == 0)
			return;
		
		Dictionary<string, CarouselItem>.Enumerator enumerator = itemDictionary.GetEnumerator();
		enumerator.MoveNext();
		
		while (bComplete != true)
		{
			KeyValuePair<string, CarouselItem> pair = enumerator.Current; 
			CarouselItem item = pair.Value;
			
			if(item != null)
				LayerItem(item, layer);
				
			bComplete = !enumerator.MoveNext();
		}
	}
	
	public void Layer(string name, int layer)
	{
		CarouselItem item = itemDictionary[name];
		
		if (item != null)
			LayerItem(item, layer);
	}
	
}
