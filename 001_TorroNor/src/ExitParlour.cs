/*
 * Runs the exit scene. On each location change it either positions the current pet at "Start", or,
 * when every pet is complete, records completion, resets the completed-pet data, starts confetti
 * and celebration animations and sets up a pet-icon flash. ZoomComplete starts the white fade,
 * either at once or after PAUSE_TIME when complete. Update raises the overlay alpha to 1, stops
 * the confetti and follows the "Main Menu" link after PAUSE_ON_WHITE_TIME. Update does nothing
 * while the flow facade reports another location.
 */
using UnityEngine;

public class ExitParlour : MonoBehaviour {
	public static ExitParlour Instance;
	public GUIEd_Object white;
    private bool doWhiteFade = false;
	private static float PAUSE_TIME = 4f;	
	private static float WHITE_FADE_TIME = 1f;
	private static float PAUSE_ON_WHITE_TIME = 1f;
	
	private bool isComplete;
	
	public GUIEd_Object petCollection;
	public PetIcon[] petIcons;
	
	private float petFlashTime = 0;
	private const float timePerFlash = 0.5f;
	private const int numFlashes = 8;
	
	public bool justCompleted = false;
	
	// Use this for initialization
	void Start () {
	    Instance = this;
		white._object.visible = true;
		foreach(PetIcon icon in petIcons) icon.white = 0;
	}
	
	private void OnLocationChange()
	{
		white._object.alpha = 0;
		doWhiteFade = false;
		isComplete = Facades<GameDataFacade>.Instance.hasCompletedAllPets;
        // The pet collection is moved 1000 units up unless every pet is complete.
        petCollection._object.gameObject.transform.position = isComplete ? Vector3.zero : Vector3.up * 1000f;
	
		if(!isComplete) {
            GamesMaker.Instance.PositionPet(GamesMaker.currentPet, "Start");
		}
		else
		{
		    Debug.Log("============================ExitParlour Complete");
		    
            // Completion is logged to the account only the first time, and only then is the main
            // menu told to show its freestyle indicator.
            if(!Facades<UserAccountFacade>.Instance.hasCompleted)
            {
                MainMenu.Instance.doShowFreestyleIndicator = true;
                
                Facades<UserAccountFacade>.Instance.LogCompleted();  
            }              
		    
		    
		    this.justCompleted = true;
		   
		    Facades<GameDataFacade>.Instance.latestCompletedPet = Pet.EPet.None;
		    // isComplete was already captured above, so clearing the pet data does not change the
		    // rest of this visit.
		    Facades<GameDataFacade>.Instance.ClearCompletePets();
		    
		    (GameObject.Find("Confetti")).GetComponent<ParticleSystem>().Play();
		    (GameObject.Find("Confetti")).GetComponent<ParticleSystem>().enableEmission = true;
			// 8 flashes of 0.5 s each give 4 s of flashing.
			petFlashTime = numFlashes * timePerFlash;
			GamesMaker.Instance.PositionGirls("Complete");
			GamesMaker.Instance.PositionPets("Complete");
			
			GamesMaker.Instance.SetGirlAnimation(GamesMaker.Instance.girl_worker, "nina@dance");
			GamesMaker.Instance.SetGirlAnimation(GamesMaker.Instance.girl_customer, "nina@joyful_jump");
			GamesMaker.Instance.SetGirlAnimation(GamesMaker.Instance.girl_assistant, "nina@happy_idle");
	    }
	}
	
	void ZoomComplete(){
		if(!isComplete){
			StartFadeOut();
		}
		else Invoke("StartFadeOut", PAUSE_TIME);
	}
	
	void StartFadeOut(){
		doWhiteFade = true;
	}
	
	// Update is called once per frame
	void Update () {
		if(Facades<FlowFacade>.Instance != null &&
			Facades<FlowFacade>.Instance.CurrentLocation != "ExitParlour") return;
        
        if(doWhiteFade)
        {
            if (white._object.alpha < 1)
            {
                // Alpha grows by deltaTime / WHITE_FADE_TIME each frame, so the fade lasts about
                // one second.
                white._object.alpha += Time.deltaTime / WHITE_FADE_TIME;
            }
            else
            {
                doWhiteFade = false;
                white._object.alpha = 1;
                
                (GameObject.Find("Confetti")).GetComponent<ParticleSystem>().Clear();
                (GameObject.Find("Confetti")).GetComponent<ParticleSystem>().enableEmission = false;
                Invoke ("GoToMainMenu", PAUSE_ON_WHITE_TIME);
            }
        }
        if (isComplete && petFlashTime > 0)
        {
			petFlashTime -= Time.deltaTime;
			foreach(PetIcon icon in petIcons){
            	// 0.5*(1-cos) goes 0→1→0 once per timePerFlash as the timer counts down. At 4 s
            	// remaining, cos(16π) is 1, so the icons start at white 0.
            	icon.white = 0.5f * (1-Mathf.Cos(petFlashTime*Mathf.PI*2/timePerFlash));
			}
        }
	}
	
	private void GoToMainMenu()
	{
		Facades<FlowFacade>.Instance.FollowLink("Main Menu");        
	}
}
