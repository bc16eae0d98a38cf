/*
 * Runs the pet shop. On arrival it turns on freestyle mode, fills the pet carousel with the
 * available pets and moves the main camera to the carousel camera. Left and right presses move the
 * carousel selection, and UpdateSelection redraws the buy button, icons and pet animations.
 * BuyPressed plays an owned pet, buys an affordable one or rejects the press, and flashes the paw
 * after a purchase or a failure. Update animates that paw flash while the flow is at "Shop".
 */
using UnityEngine;

public class Shop : MonoBehaviour 
{
	public GUIEd_Object totalPets;
	public GUIEd_Object cashTotal;
	public GUIEd_Object buyButtonLabel;
	public GUIEd_Object cashIcon;
	public GUIEd_Object cashIconGray;
	public GUIEd_Object tickIcon;
	public GUIEd_Object padlock;
	public Button buyButton;
	public GUIEd_Object backButton;
	public GUIEd_Object pawFlash;
	
	/// <summary>
	/// A full paw flash lasts numFlashes × timePerFlash = 3 × 0.7 = 2.1 seconds.
	/// </summary>
	private float numFlashes = 3;
	private float timePerFlash = 0.7f;
	private float flashTimer;
	
	private Carousel carousel;
	private Camera carouselCam;
	private GameObject prevPet;
	
	private void OnLocationChange() 
	{
		Facades<GameDataFacade>.Instance.isFreestyle = true;
		
		// The carousel and its camera are found by GameObject name on each arrival.
		carousel = GameObject.Find("PetCarousel").GetComponent<Carousel>();
		carouselCam = GameObject.Find("PetCarouselCamera").camera;
		
		carousel.InitItemsList(Facades<GameDataFacade>.Instance.petsAvailable);
		// The camera's animation is stopped so it doesn't override the snap to the carousel
		// camera's pose.
		Camera.main.GetComponent<Animation>().Stop();
		
		Camera.main.transform.position = carouselCam.transform.position;
		Camera.main.transform.rotation = carouselCam.transform.rotation;
		
		UpdateSelection();
		UpdateHud();
		
		pawFlash._object.alpha = 0;
	}
	
	private void Update()
	{
		// early out if we're not in the Shop
		if (Facades<FlowFacade>.Instance != null && Facades<FlowFacade>.Instance.CurrentLocation != "Shop") 
			return;
		
		if (flashTimer > 0)
		{
			flashTimer -= Time.deltaTime;
			// Clamped so the final frame computes t = 1, ending the paw at scale 1.5 and alpha 0.
			flashTimer = Mathf.Max(flashTimer, 0);
			
			// Phase within the current 0.7 s flash. With 1.75 s left, the remainder is 0.35, t =
			// 0.5, scale 1.25 and alpha 0.5. Each flash grows the paw from 1 to 1.5 while fading
			// it from 1 to 0.
			float t = 1 - (flashTimer % timePerFlash) / timePerFlash;
			pawFlash._object.imageScale = Mathf.Lerp(1, 1.5f, t);
			pawFlash._object.alpha = Mathf.Lerp(1, 0, t);
		}
		
	}
	
	void OnBack() 
	{
		// prevPet is the last pet shown by UpdateSelection; it goes back to idle when leaving.
		prevPet.animation.Play("Idle");
	}
	
	void LeftPressed()
	{
		carousel.selectedIndex--;
		UpdateSelection();
	}
	
	void RightPressed()
	{
		carousel.selectedIndex++;
		UpdateSelection();
	}
	
	/// <summary>
	/// Three outcomes: an owned pet becomes the freestyle pet and play starts; an affordable pet is
	/// logged and unlocked; otherwise a failure sound plays. The last two both flash the paw.
	/// </summary>
	void BuyPressed()
	{
		if (ownsSelectedPet)
		{
			Facades<AudioFacade>.Instance.PlaySound("rollover_bedroom", 1.0f);
			Facades<GameDataFacade>.Instance.freestylePet = selectedPet;
			// Selects the pet named by CurrentPet on the Games Maker before following the "Play"
			// link.
			Facades<GameItemFacade>.Instance.SendMessage("Games Maker", "SelectPet", new string[] { Facades<GameDataFacade>.Instance.CurrentPet.getName(), string.Empty });
			Facades<FlowFacade>.Instance.FollowLink("Play");
		}
		else if (canAffordSelectedPet)
		{
			Debug.Log("LOG: Purchase" + selectedPet);
			Facades<TrackingFacade>.Instance.LogCustomMetric("Purchase" + selectedPet);
			Facades<AudioFacade>.Instance.PlaySound("cash", 1.0f);
			Facades<GameDataFacade>.Instance.UnlockPet(selectedPet);
			// The HUD and selection are rebuilt after UnlockPet so the labels read cash and
			// ownership again.
			UpdateHud();
			UpdateSelection();
			FlashPaw();
		}
		else
		{
			Facades<AudioFacade>.Instance.PlaySound("failure", 1.0f);
			FlashPaw();
		}
	}
	
	void UpdateSelection()
	{
		if (prevPet)
		{
			// Only the previous pet goes back to idle; the new one plays "Active" only when owned.
			prevPet.animation.CrossFade("Idle", 0.2f);
		}
		
		prevPet = carousel.selectedItem;
		
		if (ownsSelectedPet)
		{
			carousel.selectedItem.animation.CrossFade("Active", 0.2f);
		}
		
		padlock._object.visible = !ownsSelectedPet;
		// Locked only when the pet is neither owned nor affordable. For cash 5 and price 10 on an
		// unowned pet, the button locks.
		buyButton.isLocked = !canAffordSelectedPet && !ownsSelectedPet;
		buyButtonLabel._object.guiText = selectedPetCost.ToString();
		buyButtonLabel._object.visible = !ownsSelectedPet;
		// Exactly one of the cash icon, grey cash icon and tick shows. An owned pet shows the
		// tick, an affordable one the cash icon, and any other the grey icon.
		cashIcon._object.visible = !ownsSelectedPet && canAffordSelectedPet;
		cashIconGray._object.visible = !ownsSelectedPet && !canAffordSelectedPet;
		tickIcon._object.visible = ownsSelectedPet;
		backButton._object.active = true;
	}
	
	void UpdateHud()
	{
		// Shown as "owned/available", for example "3/8".
		totalPets._object.guiText = Facades<GameDataFacade>.Instance.numOwnedPets.ToString() + "/" + Facades<GameDataFacade>.Instance.petsAvailable.Count;
		cashTotal._object.guiText = Facades<GameDataFacade>.Instance.cash.ToString();
	}
	
	Pet.EPet selectedPet {
		// The pet comes from the selected carousel object's name, so item names must parse through
		// Pet.StringToEPet.
		get { return Pet.StringToEPet(carousel.selectedItem.name); }
	}
	
	int selectedPetCost {
		get { return Facades<GameDataFacade>.Instance.GetPetPrice(selectedPet); }
	}
	
	bool ownsSelectedPet {
		get { return Facades<GameDataFacade>.Instance.OwnsPet(selectedPet); }
	}
	
	bool canAffordSelectedPet {
		// Equal cash is enough: with cash 10 and price 10 the pet is affordable.
		get { return Facades<GameDataFacade>.Instance.cash >= selectedPetCost; }
	}
	
	void FlashPaw()
	{
		flashTimer = numFlashes * timePerFlash;
	}
}
