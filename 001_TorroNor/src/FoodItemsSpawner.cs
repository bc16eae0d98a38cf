/*
 * Forwards Show and Hide to an assigned FoodItems list, and skips both while none is set.
 */
using UnityEngine;

public class FoodItemsSpawner : MonoBehaviour 
{
	public FoodItems food;
		
	public void Awake () 
	{
		
	}
	
	public void Start ()
	{			
		
	}
	
	public void Show()
	{
		if(food != null)
				food.Show();
	}
	
	public void Hide()
	{
		if(food != null)
				food.Hide();
	}
}
