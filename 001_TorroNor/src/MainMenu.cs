/*
 * Drives the title screen. OnLocationChange resets the camera and girls, shows or hides the
 * freestyle button, refreshes cash and pet icons, and chooses an entry path based on the previous
 * location. Update runs only while the flow is at "MainMenu". While there, it applies queued cash
 * refreshes, pulses the newest completed pet icon and fades out the white overlay. PlayClicked
 * slides the menu away, fades the menu music and signals the parlour four seconds later.
 */
using UnityEngine;

public class MainMenu : MonoBehaviour
{
	public static bool ALWAYS_SHOW_FREESTYLE_BUTTON = true;
	
	private const int NUM_FLASHES = 10;
	/// <summary>
	/// Length of one pulse of the icon flash in seconds.
	/// </summary>
	private const float TIME_PER_FLASH = 0.5f;
	/// <summary>
	/// Seconds for the white overlay to fade from alpha 1 to 0.
	/// </summary>
	private static float WHITE_FADE_TIME = 1.5f;
	
	public static MainMenu Instance;
	
	public GUIEd_Object freestyleButton;
	public GUIEd_Object playButton;
	public GUIEd_Object footer;
	public GUIEd_Object header;
	public GUIEd_Object cashTotal;
	public GUIEd_Object white;
	
	public GUIEd_Object heartlake;
	public GUIEd_Object petCollection;
	
	public PetIcon[] petIcons;
	
	public SendEventsOnSignal insideParlour;
	public SendEventsOnSignal ZoomAnim;
	
	[HideInInspector]
	public bool doShowFreestyleIndicator;
	
	[HideInInspector]
	public bool doUpdateBallance;
	
	PetIcon flashingIcon;
	float iconFlashTime;
	
	/// <summary>
	/// Set when returning from "ExitParlour" so Update fades the overlay out.
	/// </summary>
	bool doWhiteOut;
	/// <summary>
	/// Blocks repeat play clicks until the next location change resets it.
	/// </summary>
	bool playClicked;
	
	void Start() 
	{
		Instance = this;
		// The overlay starts transparent but visible, so only its alpha needs to change later.
		white._object.alpha = 0;
		white._object.visible = true;
		
		SetPetIcons();
	}
	
	void OnLocationChange(string[] args) 
	{
		// args[0] holds the previous location and decides the entry path below.
		string prevLocation = args[0];
		string checkpointName = args[1];
		
		Facades<GameDataFacade>.Instance.isFreestyle = false;
		ExitParlour.Instance.justCompleted = false;
		
		playClicked = false;
		
		// Reset the title screen
		{
			Camera.main.GetComponent<TiltShift>().enabled = false;
			Facades<GameItemFacade>.Instance.PlayAnimation("Main Camera", "FocusedIntroWave");
			
			GamesMaker.Instance.PositionGirls("Start");
			GamesMaker.Instance.SetGirlAnimation(GamesMaker.Instance.girl_worker, "start");
			GamesMaker.Instance.SetGirlAnimation(GamesMaker.Instance.girl_customer, "start");
			GamesMaker.Instance.SetGirlAnimation(GamesMaker.Instance.girl_assistant, "start");
		}
		
		
		// && binds tighter than ||, so this reads (flag && editor) || hasCompleted. Outside the
		// editor, the button shows only once the account has completed.
		if(ALWAYS_SHOW_FREESTYLE_BUTTON && Application.isEditor || Facades<UserAccountFacade>.Instance.hasCompleted)
		{
			Button.showIndicators = false;
			freestyleButton._object.active = true;
			freestyleButton.GetComponent<Button>().showIndicatorOverride = doShowFreestyleIndicator;
			doShowFreestyleIndicator = false;
		}
		else
		{
			freestyleButton._object.active = false;
		}
		
		
		UpdateCashTotal();
		
		
		// Coming back from the parlour: the pet sequence advances, the screen starts fully white
		// so it can fade, and the new current pet is selected.
		if (prevLocation == "ExitParlour")
		{
			Facades<GameDataFacade>.Instance.UpdatePetSequence();
			
			white._object.alpha = 1.0f;
			doWhiteOut = true;
			
			Facades<GameItemFacade>.Instance.SendMessage("Games Maker", "SelectPet", new string[] { Facades<GameDataFacade>.Instance.CurrentPet.getName(), string.Empty });
		}
		
		// The latest completed pet, if any, is marked for flashing, and SetPetIcons then resets it
		// to None so the flash happens only once.
		SetPetIcons(Facades<GameDataFacade>.Instance.latestCompletedPet);
		
		// Arriving from the intro slides the header and footer in and may queue the sign-in popup.
		// Any other arrival puts back the four elements that PlayClicked slides away.
		if (prevLocation == "Intro")
		{
			footer.Slide(Slider.SlideMode.From, -1, -150, 0.2f);
			header.Slide(Slider.SlideMode.From, -1, 150, 0.2f);
			
			if (!LegoAPI.Instance.IsSignedIn)
			{
				LaunchLogInPopUp();
			}
		}
		else
		{
			heartlake.ResetPos();
			petCollection.ResetPos();
			freestyleButton.ResetPos();
			playButton.ResetPos();
		}
	}
	
	/// <summary>
	/// Checks sign-in again and shows the popup after two seconds, unless PlayClicked cancels it
	/// first.
	/// </summary>
	void LaunchLogInPopUp()
	{
		if (!LegoAPI.Instance.IsSignedIn)
		{
			Debug.LogWarning("Not signed in...");
			Invoke("ShowSignInPopup", 2.0f);
		}
	}
	
	void ShowSignInPopup()
	{
		Facades<FlowFacade>.Instance.FollowLink("Sign In");
	}
	
	public void UpdateCashTotal()
	{
		cashTotal._object.guiText = Facades<GameDataFacade>.Instance.cash.ToString();
		Debug.Log("-------------MainMenu: set cash total to " + cashTotal._object.guiText);
	}
	
	void Update() 
	{
		// early out if we're not in the MainMenu
		if (Facades<FlowFacade>.Instance == null || Facades<FlowFacade>.Instance.CurrentLocation != "MainMenu") return;
		
		if (doUpdateBallance)
		{
			doUpdateBallance = false;
			UpdateCashTotal();
		}
		
		if (flashingIcon != null && iconFlashTime > 0)
		{
			iconFlashTime -= Time.deltaTime;
			// A cosine pulse from 0 up to 1 and back every 0.5 s. With 5.0 s left, cos(20π) = 1
			// gives t = 0. With 4.75 s left, cos(19π) = -1 gives t = 1. That makes 10 pulses over
			// 5 seconds.
			float t = 0.5f - 0.5f * Mathf.Cos(iconFlashTime * Mathf.PI * 2.0f / TIME_PER_FLASH);
			flashingIcon.white = t;
		}
		
		if (doWhiteOut)
		{
			if (white._object.alpha > 0)
			{
				// Each frame removes deltaTime / 1.5; at 60 fps that is about 0.011 alpha per
				// frame.
				white._object.alpha -= Time.deltaTime / WHITE_FADE_TIME;
			}
			else
			{
				doWhiteOut = false;
				// The last step can go below zero, so alpha is clamped to exactly 0 when the fade
				// ends.
				white._object.alpha = 0;
			}
		}
	}
	
	/// <summary>
	/// Shows only icons for completed pets and resets every icon's white. The icon whose pet equals
	/// completedPet is chosen to flash for 5 seconds.
	/// </summary>
	void SetPetIcons(Pet.EPet completedPet = Pet.EPet.None)
	{
		flashingIcon = null;
		foreach(PetIcon icon in petIcons)
		{
			icon.white = 0;
			icon.iconVisible = Facades<GameDataFacade>.Instance.HasCompletedPet(icon.pet);
			if (icon.pet == completedPet)
			{
				flashingIcon = icon;
				iconFlashTime = 5.0f;
			}
		}
		
		Facades<GameDataFacade>.Instance.latestCompletedPet = Pet.EPet.None;
	}
	
	void PlayClicked()
	{
		// Guards against a second click starting the exit sequence again.
		if (playClicked)
			return;
		
		playClicked = true;
		
		// Cancels any sign-in popup still queued so it can't open during the transition.
		CancelInvoke("ShowSignInPopup");
		heartlake.ResetPos();
		heartlake.Slide(Slider.SlideMode.To, -1, 150, 0.5f);
		petCollection.ResetPos();
		petCollection.Slide(Slider.SlideMode.To, -1, 150, 0.7f);
		freestyleButton.ResetPos();
		freestyleButton.Slide(Slider.SlideMode.To, -1, -180, 0.3f);
		playButton.ResetPos();
		playButton.Slide(Slider.SlideMode.To, -1, -180, 0.3f);
		
		StopMusic();
		ZoomAnim.SendMessage("OnSignal");
		Invoke("InsideParlour", 4.0f);
	}
	
	void InsideParlour()
	{
		insideParlour.SendMessage("OnSignal");
	}
	
	void StopMusic()
	{
		// Fades only when the menu track is playing, so other music is left alone.
		if (Facades<AudioFacade>.Instance.currentMusic == "music_menu")
		{
			Facades<AudioFacade>.Instance.FadeMusic(0.6f, 2.0f);
		}
	}
	
}
