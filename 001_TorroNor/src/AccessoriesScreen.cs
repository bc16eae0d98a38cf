/*
 * Drives the accessory shop screen. The arrow buttons move a carousel owned by Book, and after
 * each move the screen reads the selected carousel item's name as an accessory and refreshes the
 * padlock, price label, cash icons and tick. Pressing buy does one of three things: it chooses an
 * owned item, spends cash to unlock an affordable one, or plays a failure sound. Both a purchase
 * and a failure start a paw flash, which Update animates unless the flow reports a location other
 * than "Accessories". Init shows the controls and slides them in, and OnLocationChange hides them
 * again and clears the one-choice lock.
 */
using UnityEngine;

public class AccessoriesScreen : MonoBehaviour
{		
	// visual object references
	public GUIEd_Object leftButton;
	public GUIEd_Object rightButton;
	public GUIEd_Object selectButton;
	public GUIEd_Object cashTotal;
	public GUIEd_Object buyButtonLabel;
	public GUIEd_Object cashIcon;
	public GUIEd_Object cashIconGray;
	public GUIEd_Object tickIcon;
	public GUIEd_Object padlock;
	public Button buyButton;
	public GUIEd_Object paw;
	public GUIEd_Object pawFlash;
	
	/// <summary>
	/// Set once an item is bought or chosen, so that later buy presses do nothing; only
	/// OnLocationChange clears it.
	/// </summary>
	private bool hasSelectedItem = false;
	
	/// <summary>
	/// Seconds left in the current paw flash; zero means no flash is running.
	/// </summary>
	private float flashTimer = 0;
	private float numFlashes = 3;
	private float timePerFlash = 0.7f;
	
	public static AccessoriesScreen Instance;
	
	// ----------------------------------------------------------------------------------------------------
	void Start()
	{
		Instance = this;
	}
	
	// ----------------------------------------------------------------------------------------------------
	void OnLocationChange()
	{
		hasSelectedItem = false;
		// Update stops touching the overlay once the location changes, so it is hidden here in
		// case the screen is left mid-flash.
		pawFlash._object.alpha = 0.0f;
		buttonsVisible = false;
	}
	
	// ----------------------------------------------------------------------------------------------------
	public void Init()
	{
		buttonsVisible = true;
		// The price, icons and cash total are refreshed only in freestyle mode, which is also the
		// only mode where the buy button, padlock and paw are switched on.
		if (Facades<GameDataFacade>.Instance.isFreestyle == true)
		{
			UpdateSelection();
			UpdateHud();
		}
		
		leftButton.ResetPos();
		leftButton.Slide(Slider.SlideMode.From, -800f, -1, 0.2f);
		
		rightButton.ResetPos();
		rightButton.Slide(Slider.SlideMode.From, 800f, -1, 0.2f);
		
		buyButton.GetComponent<GUIEd_Object>().ResetPos();
		buyButton.GetComponent<GUIEd_Object>().Slide(Slider.SlideMode.From, 500f, 0, 0.1f);
		
		paw.GetComponent<GUIEd_Object>().ResetPos();
		paw.GetComponent<GUIEd_Object>().Slide(Slider.SlideMode.From, -1f, 150f, 0.2f);
	}
	
	/// <summary>
	/// Write-only. The arrows and select button follow the value directly, but the buy button,
	/// padlock and paw turn on only when freestyle mode is also on.
	/// </summary>
	public bool buttonsVisible
	{
		set
		{
			selectButton._object.active = value;
			leftButton._object.active = value;
			rightButton._object.active = value;
			
			// Why are we supplying a gameObject and not a guiObject like all the other controls are?
			// The reason is that there is a special component attached to this gameObject which is necessary for sliding in and out.
			buyButton.gameObject.GetComponent<GUIEd_Object>()._object.active = value && Facades<GameDataFacade>.Instance.isFreestyle;
			padlock._object.visible = value && Facades<GameDataFacade>.Instance.isFreestyle;
			paw._object.visible = value && Facades<GameDataFacade>.Instance.isFreestyle;
		}
	}
	
	// ----------------------------------------------------------------------------------------------------
	// Press handlers for arrow buttons from the menu
	public void LeftPressed()
	{
		Book.Instance.LeftCarouselButtonPressed();
		
		UpdateSelection();
	}
	
	// ----------------------------------------------------------------------------------------------------
	public void RightPressed()
	{
		Book.Instance.RightCarouselButtonPressed();
		
		UpdateSelection();
	}
	
	public void ItemRollOver()
	{
		// When an item is rolled over in the carousel, call the its rolled over code which highlights it
		Book.Instance.CarouselItemRollOver();
	}
	
	public void ItemRollOut()
	{
		// When the mouse is rolled away from an item call its rolled off code which unhighlights it
		Book.Instance.CarouselItemRollOut();
	}

	// ----------------------------------------------------------------------------------------------------
	private void BuyPressed()
	{
		if (hasSelectedItem == true) // can't buy or select the same item twice
			return;
		
		// An owned item costs nothing to choose, so the carousel is simply told it is chosen and
		// the buy button slides away.
		if (ownsSelectedAccessory == true)
		{
			hasSelectedItem = true;
			
			Book.Instance.CarouselItemSelected();
			
			buyButton.GetComponent<GUIEd_Object>().Slide(Slider.SlideMode.To, 500f, 0, 0.1f);
			padlock._object.visible = false;
		}
		else if (canAffordSelectedAccessory == true)
		{
			hasSelectedItem = true;

			Debug.Log("LOG: Purchase" + selectedAccessory.ToString());

			// Accounting for the new traceability requirements
			Facades<TrackingFacade>.Instance.setMetricData("accessory", selectedAccessory.ToString());
			Facades<TrackingFacade>.Instance.LogCustomMetric("PurchaseAccessory");

			// Play the purchase sound
			Facades<AudioFacade>.Instance.PlaySound("cash", 1);

			// UpdateHud runs after the unlock, so the cash total it re-reads reflects whatever the
			// unlock changed.
			Facades<GameDataFacade>.Instance.UnlockAccessory(selectedAccessory);
			
			Book.Instance.CarouselItemSelected();
			
			buyButton.GetComponent<GUIEd_Object>().Slide(Slider.SlideMode.To, 500f, 0, 0.1f);
			padlock._object.visible = false;
			
			UpdateHud();
			FlashPaw();
		}
		else
		{
			// Here hasSelectedItem stays false, so the player can still move to another item and
			// buy it.
			Facades<AudioFacade>.Instance.PlaySound("failure", 1);
			FlashPaw();
		}
	}
	
	// ----------------------------------------------------------------------------------------------------
	public void UpdateSelection()
	{
		// The icons come from two states. An owned item shows only the tick. An unowned,
		// affordable item shows the padlock, the price and the cash icon. An unowned item that
		// cannot be afforded also shows the padlock and price, with the gray icon, and its buy
		// button is locked.
		padlock._object.visible = (ownsSelectedAccessory == false);
		
		buyButton.isLocked = (canAffordSelectedAccessory == false && ownsSelectedAccessory == false);
		
		buyButtonLabel._object.guiText = selectedAccessoryCost.ToString();
		buyButtonLabel._object.visible = (ownsSelectedAccessory == false);
		
		cashIcon._object.visible = (ownsSelectedAccessory == false && canAffordSelectedAccessory == true);
		cashIconGray._object.visible = (ownsSelectedAccessory == false && canAffordSelectedAccessory == false);
		tickIcon._object.visible = ownsSelectedAccessory;
	}
	
	// ----------------------------------------------------------------------------------------------------
	void Update()
	{
		// When no flow facade exists the check passes, so the flash still animates.
		if (Facades<FlowFacade>.Instance != null && Facades<FlowFacade>.Instance.CurrentLocation != "Accessories")
			return;
		
		if (flashTimer > 0)
		{
			flashTimer -= Time.deltaTime;
			flashTimer = Mathf.Max(flashTimer, 0);
			
			// The countdown starts at 3 × 0.7 = 2.1 seconds. Each 0.7 s slice runs t from about 0
			// to 1. For example, at 1.75 the remainder is 0.35, so t = 0.5, giving scale 1.25 and
			// alpha 0.5. The clamp above makes the last frame land on 0, where t = 1, so the
			// overlay ends fully transparent.
			float t = 1 - (flashTimer % timePerFlash) / timePerFlash;
			
			pawFlash._object.imageScale = Mathf.Lerp(1, 1.5f, t);
			pawFlash._object.alpha = Mathf.Lerp(1, 0, t);
		}
	}
	
	// ----------------------------------------------------------------------------------------------------
	private void UpdateHud()
	{
		cashTotal._object.guiText = Facades<GameDataFacade>.Instance.cash.ToString();
	}
	
	
	//------------------------------------------------------------------------------
	private AccessoryItem.EAccessory selectedAccessory 
	{ 
		get 
		{
			// Enum.Parse throws unless the carousel item's name exactly matches an EAccessory
			// member name. Every getter below re-parses the name on each call.
			return (AccessoryItem.EAccessory)System.Enum.Parse(typeof(AccessoryItem.EAccessory), Book.Instance.carousel.selectedItem.name);
		}
	}
	
	//------------------------------------------------------------------------------
	private int selectedAccessoryCost 
	{ 
		get 
		{
			return Facades<GameDataFacade>.Instance.GetAccessoryPrice(selectedAccessory);
		} 
	}
	
	//------------------------------------------------------------------------------
	private bool ownsSelectedAccessory
	{
		get
		{
			return Facades<GameDataFacade>.Instance.OwnsAccessory(selectedAccessory);
		}
	}
	
	//------------------------------------------------------------------------------
	private bool canAffordSelectedAccessory
	{
		get
		{
			// Cash equal to the price counts as affordable; for example, cash 100 and price 100
			// gives true.
			return Facades<GameDataFacade>.Instance.cash >= selectedAccessoryCost;
		}
	}
	
	//------------------------------------------------------------------------------
	private void FlashPaw()
	{
		// Calling this during a flash restarts the full 2.1-second countdown.
		flashTimer = numFlashes * timePerFlash;
	}
}
