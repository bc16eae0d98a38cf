/*
 * Screen behaviour that forwards carousel button presses and roll events to Book.Instance and
 * shows or hides its three carousel buttons together. A static Instance points at the most
 * recently started copy.
 */
using UnityEngine;

public class FoodScreen : MonoBehaviour 
{
	public static FoodScreen Instance;
	public GUIEd_Object leftButton;
	public GUIEd_Object rightButton;
	public GUIEd_Object selectButton;
	
	private void Start()
	{
		// Instance is only set in Start, so it stays null until this component's first frame.
		Instance = this;
	}
	
	/// <summary>
	/// Write-only; there is no getter to read the current visibility back.
	/// </summary>
	public bool buttonsVisible
	{
		set
		{
			bool visible = value;
			selectButton._object.active = visible;
			rightButton._object.active = visible;
			leftButton._object.active = visible;
		}
	}
	
	public void LeftPressed()
	{
		Book.Instance.LeftCarouselButtonPressed();
	}
	
	public void RightPressed()
	{
		Book.Instance.RightCarouselButtonPressed();
	}
	
	public void ItemSelected()
	{
		Book.Instance.CarouselItemSelected();
	}
	
	public void ItemRollOver()
	{
		Book.Instance.CarouselItemRollOver();
	}
	
	public void ItemRollOut()
	{
		Book.Instance.CarouselItemRollOut();
	}
}
