/*
 * Forwards Show and Hide to an assigned Accessories object, and does nothing while none is
 * assigned.
 */
using UnityEngine;

public class AccessoryItemsSpawner : MonoBehaviour 
{
	public Accessories accessories;
		
	public void Awake () 
	{
		
	}
	
	public void Start ()
	{
				
	}
	
	public void Show()
	{
		if(accessories != null)
				accessories.Show();
	}
	
	public void Hide()
	{
		if(accessories != null)
				accessories.Hide();
	}
	
}
