using System.Collections.Generic;
using UnityEngine;

public class FoodItems : CarouselItems
{
	/// <summary>
	/// Looks up by the integer value of GameDataFacade.Food. It returns null when nothing matches;
	/// if several items match, the last one enumerated wins.
	/// </summary>
	public FoodItem this[int type]
	{
		get
		{			
			if(count == 0)
            	return null;
			
			bool bComplete = false;
			
			FoodItem found = null;
			
			// The loop runs through the whole dictionary without stopping at the first match.
			Dictionary<string, CarouselItem>.Enumerator enumerator = itemDictionary.GetEnumerator();
			enumerator.MoveNext();
			
			while (bComplete != true)
			{
				KeyValuePair<string, CarouselItem> pair = enumerator.Current; 
				CarouselItem item = pair.Value;
				
				// this crazy if statement simply checks if item is a non null FoodItem that has matching type
				if(item != null)
				{
					FoodItem fItem = item as FoodItem;
					
					if(fItem != null && (int)fItem.foodtype == type)
						found = fItem;
				}
					
				bComplete = !enumerator.MoveNext();
			}
			
			return found;
		}
	}
}
