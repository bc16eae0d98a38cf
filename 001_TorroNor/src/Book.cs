/*
 * Runs a fixed sequence of five pet-care mini-games (wash, cut and groom, teeth clean,
 * accessories, feeding) and the book screen around them: pet record text, task icons, per-task
 * cash amounts and a pulsing paw. Location-change events reach OnLocationChange, which calls
 * InitialiseGame to pick the next game; InitialiseGame stores a link name, a pet state, an intro
 * camera animation, a game screen and up to five delegates (pre-init, init, update, end, cleanup).
 * OnPlay follows the link, places the pet and starts the intro animation. OnWaitForPet runs the
 * pre-init delegate once a pet is found, and the animation's completion callback resets the shared
 * progress fields and runs init. Update then calls the update delegate each frame until it returns
 * 1 or more, when EndGame runs the end delegate; the cleanup delegate waits for the next location
 * change.
 */
using System.Collections;
using System.Collections.Generic;
using TorroNor;
using UnityEngine;

public class Book : MonoBehaviour
{
    /// <summary>
    /// Signature of the pre-init, init, end and cleanup steps that InitialiseGame assigns for each
    /// game.
    /// </summary>
    internal delegate void NoParamsDelegate();
    /// <summary>
    /// Signature of a game's per-frame update; the returned progress ends the game once it reaches
    /// 1.
    /// </summary>
    internal delegate float ReturnsFloatDelegate();
    /// <summary>
    /// Selecting lasts until a carousel item is clicked, Positioning moves a clone of that item
    /// over the pet's accessory locations, and Finished makes UpdateAccessories return 1.
    /// </summary>
    private enum AccessoriesStage
    {
        Selecting,
        Positioning,
        Finished,
    }
    /// <summary>
    /// Selected covers the pet's reaction to the chosen food; Finished is set by EndFeedingTime and
    /// makes UpdateFeedingTime return 1.
    /// </summary>
    private enum FoodStage
    {
        Selecting,
        Selected,
        Finished,
    }

    /// <summary>
    /// Declaration order matters: UpdateIcons uses &gt; to mark earlier tasks as done. With
    /// currGame at Teeth, for example, only the Wash and Cut icons get a tick.
    /// </summary>
    public enum Game
    {
        None,
        Wash,
        Cut,
        Teeth,
        Accessories,
        Food,
        End
    };

    #region constants
    const float CAM_FOLLOW_SPEED = 20f;
    /// <summary>
    /// x is the SmoothDamp time for the pivot's yaw and y for the tilt's pitch, used when
    /// UpdateCamPos eases the camera back to centre instead of following the mouse.
    /// </summary>
    static Vector2 CAM_RESET_EASE_TIME = new Vector2(0.2f,
                                                 0.2f); //The time it takes for ease to happen in seconds
    const float CAM_MOUSE_FOLLOW_EASE_TIME_X = 1f;
    const float CAM_MOUSE_FOLLOW_EASE_TIME_Y = 0.5f;
    const float HELP_FADE_TIME = 0.5f; //The time it takes for help screen to fade in/out
    /// <summary>
    /// Cut and groom progress is elapsed seconds divided by this, so 15 s gives 0.5 and 30 s ends
    /// the game. UpdateAccessories also passes this value to UpdateCamPos as the horizontal dead
    /// area in pixels.
    /// </summary>
    const float CUT_AND_GROOM_TIME = 30f;
    const float MIN_SCISSORS_DIST = 0.2f;
    const float MAX_SCISSORS_DIST = 1f;
    const float MAX_TOOTHBRUSH_DIST = 0.2f;
    #endregion //constants

    // MONOBEHAVIOUR INSTANCE
    public static Book Instance;

    // STICKS
    readonly Game FIRST_GAME_OVERRIDE = Game.None;

    // OBJECTS
    GameObject bowl;

    // TEXT
    public GUIEd_Object nameText, likesText, dislikesText, colorText;

    // ICONS
    public GUIEd_Object teethIcon, washIcon, cutIcon, accessoriesIcon, feedingIcon;

    // OTHER FRONTEND
    public GUIEd_Object petRecord, backButton, congratsText, cashTotal, pawFlash; 

    // CAROUSEL
    public Carousel carousel;

    // PRIVATE FIELDS
    string currentLink = string.Empty;
    /// <summary>
    /// Pet state sent with the "PlacePet" message; EndWash and EndTeethClean change it and place
    /// the pet again.
    /// </summary>
    string currentState = string.Empty;
    /// <summary>
    /// Set only when feeding starts, from the accessory chosen in the previous game, so that
    /// PlacePet puts the pet back with it on.
    /// </summary>
    string currentAccessory = string.Empty;
    /// <summary>
    /// OnPlay skips the camera animation, and therefore the callback that starts the game, when
    /// this is null, as ShowResults sets it in freestyle.
    /// </summary>
    string introCamAnimation = string.Empty;
    /// <summary>
    /// Counts down from numFlashes * timePerFlash (3 * 0.7 = 2.1 s) while Update pulses the paw
    /// once per timePerFlash.
    /// </summary>
    float flashTimer = 0f;
    float numFlashes = 3f;
    float timePerFlash = 0.7f;
    /// <summary>
    /// While false, UpdateHelp lowers the help alpha each frame until it reaches 0.
    /// </summary>
    bool _showHelp = false;
    /// <summary>
    /// Set by CarouselItemSelected and cleared after every UpdateGame call, so a click is seen by a
    /// single update only.
    /// </summary>
    bool wasCarouselItemClicked = false;
    protected GameScreen _gameScreen;
    [HideInInspector]
    public bool _gameRunning = false;
    /// <summary>
    /// Time.time at game start, used by cut and groom to measure elapsed time.
    /// </summary>
    protected float _gameStart;
    /// <summary>
    /// Shared progress total that the wash, teeth and accessories updates build up and
    /// onIntroAnimationComplete resets to 0.
    /// </summary>
    protected float _gameProgress;
    /// <summary>
    /// Progress at the previous UpdateHorizontalInput call, used to turn the change per call into a
    /// speed.
    /// </summary>
    protected float _prevGameProgress;
    /// <summary>
    /// Horizontal input summed over time and held in 0..1 by UpdateHorizontalInput.
    /// </summary>
    protected float _gameInput;
    /// <summary>
    /// Null means UpdateCamPos must first find both transforms on the current pet through
    /// InitDynamicCamera.
    /// </summary>
    Transform _cameraPivot, _cameraTilt;
    /// <summary>
    /// Target angles and SmoothDamp velocities for the camera's yaw (pivot) and pitch (tilt).
    /// </summary>
    protected float _targetCamRot, _targetCamTilt, _camRotVel, _camTiltVel;
    /// <summary>
    /// Found by OnWaitForPet; keeps its old value until a new pet is found.
    /// </summary>
    protected Pet _pet;
    /// <summary>
    /// Set per game by InitialiseGame; pre-init runs in OnWaitForPet, init in
    /// onIntroAnimationComplete.
    /// </summary>
    NoParamsDelegate _currentPreInit, _currentInit;
    /// <summary>
    /// Called by UpdateGame every frame while a game runs, so it must be set whenever _gameRunning
    /// is true.
    /// </summary>
    ReturnsFloatDelegate _currentUpdate;
    /// <summary>
    /// End runs from EndGame; cleanup runs once, on the next location change, and is then cleared.
    /// </summary>
    NoParamsDelegate _currentEnd, _currentCleanup;
    /// <summary>
    /// Cache for the bathtub property.
    /// </summary>
    GameObject _bathtub;

    #region GETTERS/SETTERS
    /// <summary>
    /// Maps the link name back to a game. Every other link, including the empty starting value and
    /// "Main Menu" or "Exit Parlour" set by ShowResults, reads as End.
    /// </summary>
    public Game currGame
    {
        get
        {
            switch (currentLink)
            {
                case "Wash": return Game.Wash;
                case "Cut And Groom": return Game.Cut;
                case "Teeth Clean": return Game.Teeth;
                case "Accessories": return Game.Accessories;
                case "Feeding Time": return Game.Food;
                default: return Game.End;
            }
        }
    }
    #endregion //GETTERS/SETTERS

    /// <summary>
    /// Sends the message at once and then waits s seconds, so the wait only delays a caller that
    /// yields on this coroutine.
    /// </summary>
    public IEnumerator WaitSendMessage(float s, string gameObject, string message)
    {
        Debug.LogWarning("Book: message sent at " + Time.time + " s");
        Facades<GameItemFacade>.Instance.SendMessage(gameObject, message);
        yield return new WaitForSeconds(s);
    }

    /// <summary>
    /// Same as the overload above, with extra string arguments passed on to SendMessage.
    /// </summary>
    public IEnumerator WaitSendMessage(float s, string gameObject, string message, params string[] args)
    {
        Debug.LogWarning("Book: message sent at " + Time.time + " s");
        Facades<GameItemFacade>.Instance.SendMessage(gameObject, message, args);
        yield return new WaitForSeconds(s);
    }

    public IEnumerator OnWaitSendMessage(string gameObject, string message)
    {
        Debug.Log("Book: " + message + " to " + gameObject);
        if (message == null || gameObject == null)
        {
            yield return null;
        }
        // Yielding on the nested coroutine keeps the completion log from running until its
        // one-second wait has passed.
        yield return StartCoroutine(WaitSendMessage(1.0f, gameObject, message));
        Debug.LogWarning("Book: message wait completed at " + Time.time + " s");
    }

    #region INITIALISE

    // GETTERS/SETTERS
    GameObject bathtub
    {
        get
        {
            // Unity's bool test on objects is false for both null and destroyed ones, so Find runs
            // again in those cases. GameObject.Find sees only active objects, so the cached
            // reference is what lets OnPlay turn the bathtub back on after OnLocationChange turns
            // it off.
            if(!_bathtub) _bathtub = GameObject.Find("Bathtub");
            return _bathtub;
        }
    }


    // UnityEngine
    void Start()
    {
        // Published here, so other scripts can reach this component through Book.Instance only
        // after Start has run.
        Instance = this;

		// The paw stays transparent until OnLocationChange resets it or FlashPaw starts a pulse.
		pawFlash._object.alpha = 0;
    }

    // COMMON INITIALISATION

    /// <summary>
    /// Initialize the book for the games.
    /// </summary>
    void InitialiseForGames()
    {
        // Shows the pet record and back button and hides the congratulations text that ShowResults
        // turns on.
        petRecord._object.active = true;
        backButton._object.active = true;
        if (congratsText != null)
            congratsText._object.active = false;
        if (congratsText != null)
            congratsText._object.Refresh();

        // Looked up by name once and then kept, so PreInitFeedingTime can show or hide the bowl.
        if (bowl == null)
            bowl = GameObject.Find("Bowl");
    }

    /// <summary>
    /// Runs after feeding finishes, in place of starting another game.
    /// </summary>
    void ShowResults()
    {
        // Disable unused frontend
        petRecord._object.active = false;
        backButton._object.active = false;
        
        // Enable used frontend
        if (congratsText != null)
            congratsText._object.active = true;
        if (congratsText != null)
            congratsText._object.Refresh();

        // Change links
        currentLink = isFreestyle ? "Main Menu" : "Exit Parlour";
        // Freestyle goes back to the main menu with no zoom-out; otherwise the zoom-out animation
        // depends on whether every pet is completed.
        introCamAnimation = isFreestyle
                          ? null
                          : Facades<GameDataFacade>.Instance.hasCompletedAllPets ? "ZoomoutSalonComplete" : "ZoomoutSalon";
        
        // Null locals
        _gameScreen = null;
        // With _gameScreen null, the next OnPlay skips StartIntro, and if an intro animation runs,
        // its callback takes the OnEndPlay branch, which clears the accessory and food items.
        _currentInit = null;
        _currentUpdate = null;
        _currentEnd = null;

        // Put the girls back to normal, ready for the transition
        GamesMaker.Instance.PositionGirls("Start");
    }

	/// <summary>
	/// Raises the location change event.
	/// </summary>
	/// <param name="args">Arguments.</param>
	void OnLocationChange(string[] args)
	{
        // args[0] is the destination and args[1] the kind of return ("complete", "quit" or
        // anything else), so args needs at least two entries. The hedgehog's bathtub is hidden
        // here and shown again by OnPlay.
        if (Facades<GameDataFacade>.Instance.CurrentPet.getName() == "Hedgehog")
        {
            bathtub.SetActive(false);
        }
		
        // RESET STUFF

        // Set variables
        flashTimer = 0f;
        // With t = 0 the paw is drawn at scale 1 and alpha 1, and flashTimer at 0 keeps Update
        // from animating it.
        UpdatePawFlash(0f);

        // Winnings
        SetCashAmount(washIcon, Facades<GameDataFacade>.Instance.GetWinnings("Wash").ToString());
        // The winnings keys are the link names that InitialiseGame stores in currentLink.
        SetCashAmount(cutIcon, Facades<GameDataFacade>.Instance.GetWinnings("Cut And Groom").ToString());
        SetCashAmount(teethIcon, Facades<GameDataFacade>.Instance.GetWinnings("Teeth Clean").ToString());
        SetCashAmount(accessoriesIcon, Facades<GameDataFacade>.Instance.GetWinnings("Accessories").ToString());
        SetCashAmount(feedingIcon, Facades<GameDataFacade>.Instance.GetWinnings("Feeding Time").ToString());
        cashTotal._object.guiText = Facades<GameDataFacade>.Instance.cash.ToString();

        // LOGIC

        // Get values
        string goingTo = args[0];
        string comingBack = args[1];
        
        // Determine if modified game is exited and call cleanup
        if (_currentCleanup != null)
        {
            _currentCleanup();
            _currentCleanup = null;
        }

        // Reset progress bar
        if(_gameScreen)
            _gameScreen.SetProgress(0f);
        
        // Determine what to do
        switch (comingBack)
        {
                // We always start at Main Menu
            default:
                
                // Refresh game if player has chose a pet
                if (goingTo == "CallToAction" && !isFreestyle)
                    Facades<GameDataFacade>.Instance.CompletedPet(GamesMaker.currentPet.type);

                // Refresh game if player goes to shop
                if (goingTo == "CallToAction" || goingTo == "Shop")
                {
                    UpdatePetRecord();
                    InitialiseTasks();
                    // While the override is Game.None the condition is false, so every new pet
                    // starts at Wash.
                    InitialiseGame(Application.isEditor && FIRST_GAME_OVERRIDE != Game.None
                                 ? FIRST_GAME_OVERRIDE
                                 : Game.Wash); // for easier development iteration
                }

                break;
            
                // We are continuing on to the next game
            case "complete":
                
                // Handle winnings
                Facades<GameDataFacade>.Instance.AddWinnings(currentLink);

                // Perform action based on whence we are coming
                switch (goingTo)
                {
                    case "Wash":
                        InitialiseGame(Game.Cut);
                        break;
                    case "CutAndGroom":
                        InitialiseGame(Game.Teeth);
                        break;
                    case "TeethClean":
                        InitialiseGame(Game.Accessories);
                        break;
                    case "Accessories":
                        InitialiseGame(Game.Food);
                        break;
                    case "FeedingTime":
                        ShowResults();
                        break;
                }
                
                break;
                
                // Player has quit completely
            case "quit":
                // The quit task stops here: its update, and the loop that Wash or Teeth Clean started
                // (else playing it again would start that loop twice).
                if (_gameRunning && (currGame == Game.Wash || currGame == Game.Teeth))
                    Facades<AudioFacade>.Instance.StopLoop(currGame == Game.Wash ? "shower_loop" : "toothbrush");
                // After a normal finish EndWash or EndTeethClean has already stopped the loop and
                // _gameRunning is false, which is why the stop above is limited to a game still
                // running.
                _gameRunning = false;
                // Hides and releases the accessory and food items that the quit game may have
                // created.
                OnEndPlay();
                break;
        }

        // Reset help alpha
        helpAlpha = 0f;

        // Runs after every branch, so ticks, enabled states and cash amounts follow the new
        // currGame.
        UpdateIcons();
	}

    /// <summary>
    /// Last step of the cash chain, 0.5 s after the slide starts: shows the new total, starts three
    /// paw pulses and hides the cash amount that slid over.
    /// </summary>
    void UpdateCashTotalDelayed()
    {
        cashTotal._object.guiText = Facades<GameDataFacade>.Instance.cash.ToString();
        FlashPaw();
        SetCashVisible(prevIcon, false);
    }

    /// <summary>
    /// With currGame at Accessories, for example, Wash, Cut and Teeth get ticks, only Accessories
    /// is enabled, and the Teeth cash shows. At most one SetCashVisible call gets true (none when
    /// currGame is Wash), so at most one slide is scheduled per call.
    /// </summary>
    void UpdateIcons()
    {
        SetCompletedIcon(washIcon,          currGame > Game.Wash);
        SetCompletedIcon(cutIcon,           currGame > Game.Cut);
        SetCompletedIcon(teethIcon,         currGame > Game.Teeth);
        SetCompletedIcon(accessoriesIcon,   currGame > Game.Accessories);
        SetCompletedIcon(feedingIcon,       currGame > Game.Food);

        SetEnableIcon(washIcon,         currGame == Game.Wash);
        SetEnableIcon(cutIcon,          currGame == Game.Cut);
        SetEnableIcon(teethIcon,        currGame == Game.Teeth);
        SetEnableIcon(accessoriesIcon,  currGame == Game.Accessories);
        SetEnableIcon(feedingIcon,      currGame == Game.Food);

        SetCashVisible(washIcon,        currGame == Game.Cut);
        SetCashVisible(cutIcon,         currGame == Game.Teeth);
        SetCashVisible(teethIcon,       currGame == Game.Accessories);
        SetCashVisible(accessoriesIcon, currGame == Game.Food);
        SetCashVisible(feedingIcon,     currGame == Game.End);
    }

    /// <summary>
    /// Sets the current game screen to the one named.
    /// </summary>
    /// <param name="screen">Screen.</param>
    void SetGameScreen(string screen)
    {
        // If the dock is missing, _gameScreen keeps its previous value; if the component is
        // missing, _gameScreen becomes null.
        GUIScreenDock dock = Facades<GUILayoutFacade>.Instance.GetDock(screen);

        if (dock == null)
        {
            Debug.Log("Could not find the game screen " + screen);
            return;
        }
        _gameScreen = dock.MonoScreen.gameObject.GetComponent<GameScreen>();
        if (_gameScreen == null)
        {
            Debug.Log("Game screen " + screen + " found, but has no GameScreen component");
            return;
        }
    }

    #endregion

    #region FLOW

    /// <summary>
    /// Raises the play event.
    /// </summary>
    void OnPlay()
    {
        // Go to the link
        Facades<FlowFacade>.Instance.FollowLink(currentLink);
        
        // Play the zoomin animation
        if (introCamAnimation != null)
        {
            // onIntroAnimationComplete is the callback that actually starts the game by running
            // the init delegate.
            Facades<GameItemFacade>.Instance.PlayAnimation("Main Camera", introCamAnimation, onIntroAnimationComplete);
        }
        
        // Setup pet (now as opposed to later)
        InitialisePet();

        // Undock the camera
        Camera.main.transform.parent = null;

        // Turn on game screen
        if (_gameScreen != null)
            _gameScreen.StartIntro();

        // Hide the 3D items
        if (GamesMaker.currentParlourItem)
        {
            // Hidden during the intro; onIntroAnimationComplete makes it visible again.
            GamesMaker.currentParlourItem.visible = false;
        }
        if(Facades<GameDataFacade>.Instance.CurrentPet.getName() == "Hedgehog")
        {
            bathtub.SetActive(true);
        }
    }

    /// <summary>
    /// Ends the play.
    /// </summary>
    void OnEndPlay()
    {
        // Remove the old accessory
        currentAccessory = string.Empty;
        // Unlike InitialiseTasks, this also clears the GamesMaker references, so the items are not
        // shown again later.
        if (GamesMaker.currentAccessoryItem != null)
        {
            GamesMaker.currentAccessoryItem.attached = false;
            GamesMaker.currentAccessoryItem.visible = false;
            GamesMaker.currentAccessoryItem = null;
        }
        
        // Remove existing food
        if (GamesMaker.currentFoodItem != null)
        {
            GamesMaker.currentFoodItem.attached = false;
            GamesMaker.currentFoodItem.visible = false;
            GamesMaker.currentFoodItem = null;
        }
    }
    #endregion

    #region INTRO
    /// <summary>
    /// Completion callback of the intro camera animation passed in OnPlay.
    /// </summary>
    void onIntroAnimationComplete()
    {
        // Let the player mess with stuff
		if (_gameScreen != null)
		{
			// Resets every shared per-game field before init runs, so no game starts with the
			// previous one's progress or input.
			_gameScreen.StartGame();

			// Initialize game
			_gameRunning = true;
			_gameStart = Time.time;
			_gameProgress = 0f;
			_gameInput = 0f;
			_prevGameProgress = 0f;

			// Cleared so the first UpdateCamPos in this game runs InitDynamicCamera against the
			// pet now placed.
			_cameraPivot = null;
			_cameraTilt = null;
			_targetCamRot = _targetCamTilt = _camRotVel = _camTiltVel = 0f;

			if (_currentInit != null)
			{
                ShowHelp();
				_currentInit();
			}

			// Make the 3D items visible
			if (GamesMaker.currentParlourItem)
			{
				GamesMaker.currentParlourItem.visible = true;
			}
		} else {
			// No game screen, as after ShowResults, so no game starts and the leftover items are
			// cleared instead.
			OnEndPlay();
		}
		
    }
    #endregion

    #region UPDATES
    // UnityEngine
    void Update()
    {
        // When no game runs but the dynamic camera is still attached, UpdateCamPos(false) eases
        // yaw and tilt back to 0 using CAM_RESET_EASE_TIME.
        if (_gameRunning)
        {
            UpdateGame();
        }
		else if (_cameraPivot)
        {
            UpdateCamPos(false);
        }
		
        UpdateHelp();

        // Each timePerFlash period drives t from 0 to 1. With flashTimer at 1.75: 1.75 % 0.7 =
        // 0.35, t = 1 - 0.5 = 0.5, giving scale 1.25 and alpha 0.5. When the timer reaches 0, t is
        // 1, so the paw ends invisible.
        if(Facades<FlowFacade>.Instance != null && Facades<FlowFacade>.Instance.CurrentLocation == "Book" && flashTimer > 0f)
        {
            flashTimer -= Time.deltaTime;
            flashTimer = Mathf.Max(flashTimer, 0f);
            UpdatePawFlash(1f - flashTimer % timePerFlash / timePerFlash);
        }
    }

	/// <summary>
	/// The click flag is cleared right after the update, so a carousel click counts for one frame
	/// only.
	/// </summary>
	protected virtual void UpdateGame()
	{
		float progress = 0f;
        
		// apply game update, get progress
        progress = _currentUpdate();
        wasCarouselItemClicked = false;

		// game end?
		if (progress >= 1f)
		{
			EndGame();
		}
		else // game continues...
		{
			_gameScreen.SetProgress(progress);
		}
	}

	/// <summary>
	/// _gameRunning is cleared first so Update stops calling the update delegate; then the bar is
	/// filled, the end delegate runs, and the success sound plays.
	/// </summary>
	protected virtual void EndGame()
	{
		_gameRunning = false;
		_gameScreen.SetProgress(1f);
		_gameScreen.EndGame();
    
        // Success animations
        if (_currentEnd != null)
            _currentEnd();
    
        // Success sound effect
        Facades<AudioFacade>.Instance.PlaySound("success", 1.0f);
    
		// Hide 3d item as to not throw it off the switch back
		if (GamesMaker.currentParlourItem != null)
			GamesMaker.currentParlourItem.Hide();
	}

    /// <summary>
    /// t runs from 0 to 1: the paw grows from scale 1 to 1.5 and fades from alpha 1 to 0, e.g. t =
    /// 0.5 gives 1.25 and 0.5.
    /// </summary>
    void UpdatePawFlash(float t)
    {
        pawFlash._object.imageScale = Mathf.Lerp(1f, 1.5f, t);
        pawFlash._object.alpha = Mathf.Lerp(1f, 0f, t);
    }

    /// <summary>
    /// Does nothing once the user account has completed, or when the current screen has no help
    /// object; any held mouse button hides the help.
    /// </summary>
    void UpdateHelp()
    {
        if (Facades<UserAccountFacade>.Instance.hasCompleted)
            return;
        
        if (_gameScreen == null || _gameScreen.help == null)
            return;

        if (Input.GetMouseButton(0))
        {
            HideHelp();
        }

        // While the help is visible, the mouse-down icon blinks every half second and the help
        // swings ±5 units on x at 2 Hz. Position is set outright, so y and z become 0.
        if (_gameScreen.help._object.alpha > 0f && _gameScreen.mouseDown != null)
        {
            _gameScreen.mouseDown._object.visible = Time.time % 1f > 0.5f;
            _gameScreen.help._object.gameObject.transform.position = Vector3.right * 5f * Mathf.Sin(Time.time * Mathf.PI * 2 * 2);
        }
        // The fade moves alpha by deltaTime / HELP_FADE_TIME, so a full fade takes 0.5 s; the
        // helpAlpha setter keeps it within 0..1.
        if (_showHelp)
        {
            if (_gameScreen.help._object.alpha < 1f)
                helpAlpha += Time.deltaTime / HELP_FADE_TIME;
        }
        else
        {
            if (_gameScreen.help._object.alpha > 0f)
                helpAlpha -= Time.deltaTime / HELP_FADE_TIME;
        }
    }
    #endregion

    #region SYSTEM

    /// <summary>
    /// Waits for pet.
    /// </summary>
	public IEnumerator OnWaitForPet()
	{
        // Prefers the Pet component on the placed pet transform and falls back to
        // GamesMaker.currentPet. If neither gives a pet, _pet keeps its previous value, and the
        // loop below runs only while _pet is null.
        if (GamesMaker.currentPetTransform != null)
            _pet = GamesMaker.currentPetTransform.gameObject.GetComponent<Pet>();
        if (_pet == null)
            _pet = GamesMaker.currentPet;
		// Until a pet is found, the loop looks again once a frame.
		while (_pet == null)
		{
			yield return null;
            if (GamesMaker.currentPetTransform != null)
                _pet = GamesMaker.currentPetTransform.gameObject.GetComponent<Pet>();
            if (_pet == null)
                _pet = GamesMaker.currentPet;
		}
		if (_pet == null)
		{
			Debug.Log("Book: No pet found.");
		}
		else
		{
			Debug.Log("Book: Pet " + _pet.name + " found.");
		}
        
        // Runs only after a pet is found, so pre-init steps such as PreInitCutAndGroom can set
        // values on _pet.
        if (_currentPreInit != null)
            _currentPreInit();

		// The found pet is the coroutine's last yielded value.
		yield return _pet;
	}

    /// <summary>
    /// Initialises the pet.
    /// </summary>
    void InitialisePet()
    {
		// PlacePet gets the link, state and accessory, so the same call sets the pet up for each
		// game and for post-game states such as CleanFur or CleanTeeth.
		Facades<GameItemFacade>.Instance.SendMessage("Games Maker", "PlacePet", currentLink, currentState, currentAccessory);

		StartCoroutine(OnWaitForPet());

        // Init accessory
		if (GamesMaker.currentAccessoryItem != null)
		{
            // Brings back an accessory chosen earlier, which InitialiseTasks may have hidden.
            GamesMaker.currentAccessoryItem.visible = true;
		}
    }

    #endregion

    #region GAME UTIL
    /// <summary>
    /// Convenience overload that discards the speed.
    /// </summary>
    float UpdateHorizontalInput(float gameInputFactor, float gameProgressFactor, float gameSpeedFactor)
    {
        float speed;
        return UpdateHorizontalInput(gameInputFactor, gameProgressFactor, gameSpeedFactor, out speed);
    }
    
    /// <summary>
    /// The raw horizontal axis gives -1, 0 or 1. Progress grows by |input| * gameProgressFactor per
    /// call, and speed is that growth times gameSpeedFactor, held in 0..1. With the teeth values
    /// (1/5000, 1000), one call with input 1 adds 0.0002 progress and gives speed 0.2, so finishing
    /// takes 5000 calls with the axis held.
    /// </summary>
    float UpdateHorizontalInput(float gameInputFactor, float gameProgressFactor, float gameSpeedFactor, out float speed)
    {
        float input = Input.GetAxisRaw("Horizontal");
        _gameInput += input / gameInputFactor;
        _gameInput = Mathf.Clamp01(_gameInput);
        // The parlour item's time follows the mouse x as a fraction of screen width, separately
        // from the axis input.
        GamesMaker.currentParlourItem.SetTime(screenPos.x / Screen.width);
        _gameProgress += Mathf.Abs(input) * gameProgressFactor;
        speed = Mathf.Clamp01((_gameProgress - _prevGameProgress) * gameSpeedFactor);
        _prevGameProgress = _gameProgress;

        GamesMaker.currentParlourItem.particleEmissionRate = speed;
        return _gameProgress;
    }
    #endregion

    #region INTERACTIONS
    void OverIcon(GUIEd_Object icon)
    {
		if (icon.name != currentLink)
			return;
    }

	void LeaveIcon(GUIEd_Object icon)
    {

    }

    /// <summary>
    /// OnPlay runs only when the clicked icon's object is not visible.
    /// </summary>
    void ClickIcon(GUIEd_Object icon)
    {
		if (!icon._object.visible)
			OnPlay();
    }
    #endregion

    #region HELPERS
    /// <summary>
    /// Initialises the tasks.
    /// </summary>
    void InitialiseTasks()
    {
        // Hides and detaches leftover accessory and food items but keeps the GamesMaker
        // references.
        GameDataFacade df = Facades<GameDataFacade>.Instance;

        // Deattach accessory
        if (GamesMaker.currentAccessoryItem != null)
        {
            GamesMaker.currentAccessoryItem.attached = false;
            GamesMaker.currentAccessoryItem.visible = false;
        }
        
        // Remove existing food
        if (GamesMaker.currentFoodItem != null)
        {
            GamesMaker.currentFoodItem.attached = false;
            GamesMaker.currentFoodItem.visible = false;
        }
    }

    /// <summary>
    /// The "Disable" and "DisableIcon" overlays show when the icon is not the current task.
    /// </summary>
    void SetEnableIcon(GUIEd_Object icon, bool value)
    {
        (icon._object.getChild("Disable") as GUIObject).visible = !value;
        (icon._object.getChild("DisableIcon") as GUIObject).visible = !value;
    }

    void SetCompletedIcon(GUIEd_Object icon, bool value)
    {
        (icon._object.getChild("Tick") as GUIObject).visible = value;
    }

    void SetCashAmount(GUIEd_Object icon, string amount)
    {
        (icon._object.getNeuron("Cash/Amount") as GUIObject).guiText = amount;
    }

    /// <summary>
    /// Showing cash starts the chain: the previous icon's cash is reset, after 1 s
    /// SlideCurrentCashIcon moves it toward the total, and 0.5 s later UpdateCashTotalDelayed
    /// updates the total and hides it.
    /// </summary>
    void SetCashVisible(GUIEd_Object icon, bool value)
    {
        (icon._object.getNeuron("Cash/Amount") as GUIObject).visible = value;
        (icon._object.getChild("Cash") as GUIObject).visible = value;

        if (value)
        {
            prevCashIcon.ResetPos();
            Invoke("SlideCurrentCashIcon", 1f);
        }
    }

    /// <summary>
    /// The target is the cash icon's position shifted by the screen-space gap between its centre
    /// and the total's centre, with fixed offsets of -2 on x and -5 on y.
    /// </summary>
    void SlideCurrentCashIcon()
    {
        Invoke("UpdateCashTotalDelayed", 0.5f);
        Facades<AudioFacade>.Instance.PlaySound("cash", 1.0f);
        prevCashIcon.Slide(Slider.SlideMode.To,
                           prevCashIcon.gameObject.transform.position.x + (cashTotal._object.screenBounds.center.x - prevCashIcon._object.screenBounds.center.x) - 2f,
                           prevCashIcon.gameObject.transform.position.y - (cashTotal._object.screenBounds.center.y - prevCashIcon._object.screenBounds.center.y) - 5f,
                           0.1f);
    }

    /// <summary>
    /// Updates the pet record.
    /// </summary>
    void UpdatePetRecord()
    {
        // Fills the record from the current pet's name and its "likes", "dislikes" and "favcol"
        // text.
        GameDataFacade df = Facades<GameDataFacade>.Instance;
        Neuron pet = df.CurrentPet;

        nameText._object.guiText = pet.getName();
        likesText._object.guiText = pet.getText("likes");
        dislikesText._object.guiText = pet.getText("dislikes");
        colorText._object.guiText = pet.getText("favcol");
    }

    /// <summary>
    /// One case per playable game. None and End match no case and leave every delegate as it was.
    /// </summary>
    void InitialiseGame(Game game)
    {
        switch(game)
        {
            case Game.Wash:
                currentLink = "Wash";
                currentState = "DirtyFur";
                introCamAnimation = "BathCamera";
                SetGameScreen("Wash");
                _currentPreInit = null;
                _currentInit = InitWash;
                _currentUpdate = UpdateWash;
                _currentEnd = EndWash;
                _currentCleanup = null;
                break;

            case Game.Cut:
                currentLink = "Cut And Groom";
                currentState = "CleanFur";
                introCamAnimation = "CutCamera";
                SetGameScreen("CutAndGroom");
                _currentPreInit = PreInitCutAndGroom;
                _currentInit = InitCutAndGroom;
                _currentUpdate = UpdateCutAndGroom;
                _currentEnd = EndCutAndGroom;
                _currentCleanup = null;
                break;

            case Game.Teeth:
                currentLink = "Teeth Clean";
                currentState = "DirtyTeeth";
                introCamAnimation = "TeethBrushCamera";
                SetGameScreen("TeethClean");
                _currentPreInit = null;
                _currentInit = InitTeethClean;
                _currentUpdate = UpdateTeethClean;
                _currentEnd = EndTeethClean;
                _currentCleanup = CleanupTeethClean;
                break;

            case Game.Accessories:
                currentLink = "Accessories";
                currentState = "CleanFur";
                introCamAnimation = "AccessoryCamera";
                SetGameScreen("Accessories");
                _currentPreInit = PreInitAccessories;
                _currentInit = InitAccessories;
                _currentUpdate = UpdateAccessories;
                _currentEnd = EndAccessories;
                _currentCleanup = null;
                break;

            case Game.Food:
                currentLink = "Feeding Time";
                currentState = "CleanFur";
                // Captures the accessory placed in the previous game so the feeding PlacePet keeps
                // it on the pet.
                currentAccessory = GamesMaker.currentAccessoryItem != null ? GamesMaker.currentAccessoryItem.name : string.Empty;
                introCamAnimation = "FoodCamera";
                SetGameScreen("FeedingTime");
                _currentPreInit = PreInitFeedingTime;
                _currentInit = InitFeedingTime;
                _currentUpdate = UpdateFeedingTime;
                _currentEnd = EndFeedingTime;
                _currentCleanup = CleanupFeedingTime;
                break;
        }
        // Requires SetGameScreen to have left a screen in _gameScreen.
        _gameScreen.StartGame();
        InitialiseForGames();
    }

    #endregion

    #region CAMERA UTIL
    /// <summary>
    /// Mouse position in pixels.
    /// </summary>
    Vector2 screenPos
    {
        get { return Input.mousePosition; }
    }

    /// <summary>
    /// Maps the mouse to -1..1 on each axis with 0 at the centre, e.g. x at three quarters of the
    /// width gives 0.5.
    /// </summary>
    Vector2 normalisedMousePosRelativeToScreenCentre
    {
        get { return Vector2.right * (Input.mousePosition.x * 2 / Screen.width - 1) + Vector2.up * (Input.mousePosition.y * 2 / Screen.height - 1); }
    }

    /// <summary>
    /// Finds the pet's CameraPivot and its CameraTilt child. The camera's animation is stopped, and
    /// its position is saved beforehand and restored after, so the camera stays where the animation
    /// left it. Once parented under the tilt, rotating pivot and tilt orbits the camera around the
    /// pet.
    /// </summary>
    void InitDynamicCamera()
    {
        _cameraPivot = GamesMaker.currentPetTransform.FindChild("CameraPivot");
        _cameraTilt = _cameraPivot.FindChild("CameraTilt");

        Vector3 pos = Camera.main.transform.position;

        Camera.main.animation.Stop();
        Camera.main.transform.position = pos;
        Camera.main.transform.parent = _cameraTilt;
    }

	/// <summary>
	/// The update is skipped only when the mouse is within deadAreaX pixels of the centre
	/// horizontally and within deadAreaY pixels vertically. The check also applies when aroundMouse
	/// is false.
	/// </summary>
	void UpdateCamPos(bool aroundMouse, float sensitivityX = 1, float sensitivityY = 1, float yMouseOffset = 0, float easeTimeX = 1f, float easeTimeY = 0.5f, float deadAreaX = 0, float deadAreaY = 0)
    {
        if (!_cameraPivot)
            InitDynamicCamera();

        if (Mathf.Abs(Input.mousePosition.x - Screen.width / 2) < deadAreaX)
        {
            if (Mathf.Abs(Input.mousePosition.y - Screen.height / 2) < deadAreaY)
            {
                return;
            }
        }

        // X-Axis
        _targetCamRot = aroundMouse ? Mathf.Clamp(-normalisedMousePosRelativeToScreenCentre.x * 90f * sensitivityX, -89.9f, 89.9f) : 0f;

        // Euler angles come back in 0..360, so values above 89.9 are shifted down by 360; e.g. 350
        // becomes -10, and SmoothDamp then turns the short way toward the target.
        float angle = _cameraPivot.localEulerAngles.y;
        if (angle < -89.9f)
        {
            angle += 360;
        }
        if (angle > 89.9f)
        {
            angle -= 360;
        }
        angle = Mathf.SmoothDamp(angle, _targetCamRot, ref _camRotVel,
                                            aroundMouse ? easeTimeX : CAM_RESET_EASE_TIME.x);
        _cameraPivot.localRotation = Quaternion.Euler(0, angle, 0);

        // Y-Axis
        _targetCamTilt = aroundMouse ? Mathf.Clamp(-Mathf.Max((normalisedMousePosRelativeToScreenCentre.y + yMouseOffset) * 90f * sensitivityY, 0f), -50f, 0f) : 0f;

        float tilt = _cameraTilt.localEulerAngles.x;
        if (tilt < -89.9f)
        {
            tilt += 360f;
        }
        if (tilt > 89.9f)
        {
            tilt -= 360f;
        }
        tilt = Mathf.SmoothDamp(tilt, _targetCamTilt, ref _camTiltVel,
                                            aroundMouse ? easeTimeY : CAM_RESET_EASE_TIME.y);
        _cameraTilt.localRotation = Quaternion.Euler(tilt, 0, 0);
    }
    #endregion

    #region CAROUSEL UTIL
    public void LeftCarouselButtonPressed()
    {
        if (carousel)
        {
            carousel.selectedIndex--;
        }
    }

    public void RightCarouselButtonPressed()
    {
        if (carousel)
        {
            carousel.selectedIndex++;
        }
    }

    /// <summary>
    /// Only records the click; the current game's update reads it on the next UpdateGame.
    /// </summary>
    public void CarouselItemSelected()
    {
        if (carousel)
        {
            wasCarouselItemClicked = true;
        }
    }

    public void CarouselItemRollOver()
    {
        if (carousel)
        {
            carousel.enlargeItemOnRollover = true;
        }
    }

    public void CarouselItemRollOut()
    {
        if (carousel)
        {
            carousel.enlargeItemOnRollover = false;
        }
    }
    #endregion

    #region UTIL
    /// <summary>
    /// The icon of the task completed just before currGame: null for Wash and the feeding icon for
    /// End.
    /// </summary>
    GUIEd_Object prevIcon
    {
        get
        {
            switch (currGame)
            {
                case Game.Wash: return null;
                case Game.Cut: return washIcon;
                case Game.Teeth: return cutIcon;
                case Game.Accessories: return teethIcon;
                case Game.Food: return accessoriesIcon;
                default: return feedingIcon;
            }
        }
    }

    /// <summary>
    /// The GUIEd_Object on the previous icon's "Cash" child; used by the slide chain started in
    /// SetCashVisible.
    /// </summary>
    GUIEd_Object prevCashIcon
    {
        get
        {
            return prevIcon.gameObject.transform.Find("Cash").GetComponent<GUIEd_Object>();
        }
    }
    
    bool isFreestyle
    {
        get { return Facades<GameDataFacade>.Instance.isFreestyle; }
    }

    /// <summary>
    /// 3 pulses of 0.7 s, a 2.1 s countdown that Update plays back.
    /// </summary>
    void FlashPaw()
    {
        flashTimer = numFlashes * timePerFlash;
    }
    #endregion

    #region HELP MENU
    public void ShowHelp()
    {
    }

    public void HideHelp()
    {
        _showHelp = false;
    }
    #endregion

    #region HELP ALPHA
    /// <summary>
    /// Reads 0 when there is no help object. The setter holds the value to 0..1 and gives the same
    /// alpha to the help, mouse-down and mouse-up images.
    /// </summary>
    float helpAlpha
    {
        get
        {
            if (_gameScreen == null || _gameScreen.help == null)
                return 0f;
            return _gameScreen.help._object.alpha;
        }

        set
        {
            if (_gameScreen == null || _gameScreen.help == null)
                return;
            GUIObject o = _gameScreen.help._object;
            float alpha = Mathf.Clamp01(value);
            _gameScreen.mouseDown._object.alpha = alpha;
            _gameScreen.mouseUp._object.alpha = alpha;
            o.alpha = alpha;
        }
    }
    #endregion

    #region IMPLEMENTATIONS
	AccessoriesStage accessoriesStage;

    Vector3 accessoriesVel;
    Transform accessoryItem;

    /// <summary>
    /// Runs from OnWaitForPet, so the stage and item are reset before init.
    /// </summary>
    void PreInitAccessories()
    {
        accessoryItem = null;
        accessoriesStage = AccessoriesStage.Selecting;
    }

    /// <summary>
    /// The carousel is found under a fixed path in the GamesMaker hierarchy. The first accessory
    /// location is the starting target, so positioning has a place to aim before the mouse is over
    /// the pet.
    /// </summary>
    void InitAccessories()
    {
		_gameProgress = 0f;

        if (_pet == null)
            InitialisePet();

		_pet.animation.CrossFade("Idle", 1);
        carousel = GamesMaker.Instance.transform.Find("Items/Accessories/Carousel").GetComponent<Carousel>();
        if (Facades<GameDataFacade>.Instance.isFreestyle)
            carousel.InitItemsList(null); // opens up ALL categories
        else
            carousel.InitItemsList(Facades<GameDataFacade>.Instance.ownedAccessories);
        carousel.Show();
        lastClosestAccessoryLocationToMouse = GamesMaker.currentPet.accessoryLocations[0];

        AccessoriesScreen.Instance.Init();
    }

    Transform lastClosestAccessoryLocationToMouse;
    /// <summary>
    /// Returns 0 while selecting or positioning and 1 once finished, which makes UpdateGame end the
    /// game.
    /// </summary>
    float UpdateAccessories()
    {
        switch (accessoriesStage)
        {
            case AccessoriesStage.Selecting:
                if (wasCarouselItemClicked)
                {
                    // A clone of the selected item is what gets positioned; the carousel and its
                    // select button are hidden and the arrows slide off to ±150.
                    accessoryItem = carousel.GetCloneOfSelectedItem();
                    carousel.Hide();
					AccessoriesScreen.Instance.selectButton._object.active = false;

                    AccessoriesScreen.Instance.leftButton.Slide(Slider.SlideMode.To,
                                                                -150f,
                                                                -1f,
                                                                0.05f);
                    AccessoriesScreen.Instance.rightButton.Slide(Slider.SlideMode.To,
                                                                 150f,
                                                                 -1f,
                                                                 0.05f);
                    accessoriesStage = AccessoriesStage.Positioning;
                }
                break;

            case AccessoriesStage.Positioning:
                // Orbit with sensitivity 8 by 2 and ease times 3 s, and no update while the mouse
                // is within 30 px horizontally and 50 px vertically of the centre.
                UpdateCamPos(true, 8f, 2f, 0f, 3f, 3f, CUT_AND_GROOM_TIME, 50f);
                UpdatePositionAccessory();

                break;

            case AccessoriesStage.Finished:
                return 1f;
		}
		return 0f;
	}

    /// <summary>
    /// The nearest location under the mouse is kept between frames, so the item stays on its last
    /// target when the mouse leaves the pet.
    /// </summary>
    void UpdatePositionAccessory()
    {
        Transform t = GetClosestAccessoryLocationToPosition(GetMousePointOnPet());
        if (t)
            lastClosestAccessoryLocationToMouse = t;

        if (!lastClosestAccessoryLocationToMouse)
            return;

        // A click parents the item to the location with zero offset and rotation, hands it to the
        // pet and finishes the stage.
        if (Input.GetMouseButtonDown(0))
        {
            accessoryItem.parent = lastClosestAccessoryLocationToMouse;
			accessoryItem.localPosition = Vector3.zero;
            accessoryItem.localRotation = Quaternion.identity;
			_pet.accessory = accessoryItem;
            accessoriesStage = AccessoriesStage.Finished;
        }
        else
        {
            // Otherwise the item eases to the target in about 0.1 s and closes half of its
            // rotation gap each frame.
            accessoryItem.position = Vector3.SmoothDamp(accessoryItem.position, lastClosestAccessoryLocationToMouse.position, ref accessoriesVel, 0.1f);
			accessoryItem.localRotation = Quaternion.Lerp(accessoryItem.localRotation, lastClosestAccessoryLocationToMouse.rotation, 0.5f);
        }
    }

    /// <summary>
    /// Uses the pet's collider, or its mesh collider when there is none, and returns Vector3.zero
    /// for "no hit" on a Pet-tagged collider.
    /// </summary>
    Vector3 GetMousePointOnPet()
    {
		Collider c = _pet.collider ? _pet.collider : _pet.meshCollider;
		Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;
        if (c.Raycast(ray, out hit, 1000f) && hit.collider.gameObject.tag == "Pet")
        {
            return hit.point;
        }
        return Vector3.zero;
    }

    /// <summary>
    /// Vector3.zero counts as "no point", so a real hit at the world origin is treated as a miss;
    /// otherwise all locations are scanned for the nearest.
    /// </summary>
    Transform GetClosestAccessoryLocationToPosition(Vector3 pos)
    {
        if (pos == Vector3.zero)
            return null;

        Transform closest = null;
        foreach (Transform t in GamesMaker.currentPet.accessoryLocations)
        {
            if (!closest || Vector3.Distance(pos, t.position) < Vector3.Distance(pos, closest.position))
            {
                closest = t;
            }
        }
        return closest;
    }

	void EndAccessories()
	{
		_pet.animation.CrossFade("Active", 1);
	}

    // Cut And Groom
    Transform scissors, scissorsLookAt;
	Vector3 scissorsVel = Vector3.zero;
    /// <summary>
    /// Distance of the scissors off the surface along its normal: 0.2 while cutting and 1
    /// otherwise, set by areScissorsCutting.
    /// </summary>
    float scissorsDist = 1f;
    float scissorsDistVel;
    /// <summary>
    /// Zero until the first ray hit on the pet; UpdateCutAndGroom moves the scissors only after
    /// that.
    /// </summary>
    Vector3 scissorsPoint = Vector3.zero;
    Vector3 scissorsNormal = Vector3.zero;
    RaycastHit raycastInfo;
    bool continueClicked;

	/// <summary>
	/// Runs once the pet is found: hides the continue button, clears its flag and sets the fur
	/// length to 0.2.
	/// </summary>
	void PreInitCutAndGroom()
    {
        CutAndGroom.Instance.continueButton._object.active = false;
        continueClicked = false;
        _pet.furLength = 0.2f;
    }

	void InitCutAndGroom()
	{
        // The continue button slides in from 500 units away.
        CutAndGroom.Instance.continueButton._object.active = true;
        CutAndGroom.Instance.continueButton.ResetPos();
        CutAndGroom.Instance.continueButton.Slide(Slider.SlideMode.From, 500f, 0f, 0.1f);

		GamesMaker.currentPet.animation.CrossFade("Idle", 1);

		GamesMaker.currentParlourItem.Hide();
		// The first child of the parlour item is the part moved as scissors.
		scissors = GamesMaker.currentParlourItem.transform.GetChild(0);

        // The helper GameObject is created on the first init and kept; only its rotation is used
        // to steer the scissors.
        if (!scissorsLookAt)
            scissorsLookAt = new GameObject().transform;
    }

	/// <summary>
	/// Turtles count as cut on any hit on the pet, with no click needed. For other pets a held
	/// button cuts at the flipped UV, and only a cutaway that AddCutaway accepts restarts the
	/// particle timer.
	/// </summary>
	float UpdateCutAndGroom()
	{
        UpdateCamPos(true, 8f, 8f);

        GamesMaker.currentParlourItem.visible = true;
		
		Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        
        if (Physics.Raycast(ray, out raycastInfo, 1000f) && raycastInfo.collider.gameObject.tag == "Pet")
        {
            if (_pet.type == Pet.EPet.Turtle || (Input.GetMouseButton(0) && FurRenderTexture.Instance[_pet.type].AddCutaway(1f - raycastInfo.textureCoord.x, 1f - raycastInfo.textureCoord.y)))
            {
                lastCutTime = Time.time;
                GamesMaker.currentParlourItem.particleEmissionRate = 1f;
            }
            scissorsPoint = raycastInfo.point;
            scissorsNormal = raycastInfo.normal;
        }

        // Scissors ease toward the hit point lifted along the normal, faster while the button is
        // held (0.07 s against 0.2 s).
        if (scissorsPoint != Vector3.zero)
        {
            scissors.position = Vector3.SmoothDamp(scissors.position,
                                                   scissorsPoint + scissorsNormal * scissorsDist,
                                                   ref scissorsVel,
													Input.GetMouseButton (0) ? 0.07f : 0.2f);
            scissorsLookAt.position = scissors.position;
            // The helper sits at the scissors and faces a point 10 units out along the normal; the
            // scissors turn 10% of the way to its rotation each frame.
            scissorsLookAt.LookAt(scissorsPoint + scissorsNormal * 10);
            scissors.rotation = Quaternion.Lerp(scissors.rotation, scissorsLookAt.rotation, 0.1f);
        }

		// Set every frame, which also crossfades the pet animation and sets the scissors' distance
		// and animation speed.
		areScissorsCutting = Input.GetMouseButton(0);

        // Particles stop 0.2 s after the last accepted cut.
        if (Time.time > lastCutTime + 0.2f)
        {
			GamesMaker.currentParlourItem.particleEmissionRate = 0f;
        }

        // The continue button ends the game at once; otherwise e.g. 15 s in gives 0.5.
        return continueClicked ? 1f : (Time.time - _gameStart) / CUT_AND_GROOM_TIME;
	}

	void EndCutAndGroom()
	{
        CutAndGroom.Instance.continueButton.Slide(Slider.SlideMode.To, 500f, 0f, 0.1f);
		areScissorsCutting = false;
    }

    /// <summary>
    /// Write-only: cutting shows pet "Idle", plays the scissors' animation and brings them to 0.2
    /// from the surface; not cutting shows "Active", freezes the animation and sets 1.
    /// </summary>
    bool areScissorsCutting
    {
        set
        {
            GamesMaker.currentPet.animation.CrossFade(value ? "Idle" : "Active", 0.1f);
            GamesMaker.currentParlourItem.animSpeed = value ? 1 : 0;
			scissorsDist = value ? 0.2f : 1f;
        }
    }

	float lastCutTime = 0f;

    /// <summary>
    /// Picked up by the next UpdateCutAndGroom, which then returns 1.
    /// </summary>
    public void OnCutContinueClicked()
    {
        continueClicked = true;
    }
    #endregion

    #region FEEDING
    FoodStage foodStage;
    GameDataFacade.Food foodType = GameDataFacade.Food.None;
    GameObject foodModel;

    /// <summary>
    /// Runs once the pet is found. The bowl, found in InitialiseForGames, is hidden for a hedgehog.
    /// </summary>
    void PreInitFeedingTime()
    {
        // Reset stage
        foodStage = FoodStage.Selecting;

        // Update screen
        FoodScreen.Instance.buttonsVisible = false;

        // Show bowl
        bowl.SetActive(!(GamesMaker.Instance._pet.type == Pet.EPet.Hedgehog));
    }

    /// <summary>
    /// Fetches the food carousel and opens it through ShowCarousel, which also resets the stage.
    /// </summary>
    void InitFeedingTime()
    {
        // Initialise level
        _gameProgress = 0f;

        // Show carousel
        carousel = GamesMaker.Instance.transform.Find("Items/Food/Carousel").GetComponent<Carousel>();
        ShowCarousel();
    }

    float UpdateFeedingTime()
    {
        switch (foodStage)
        {
            case FoodStage.Selecting:
                if (wasCarouselItemClicked)
                {
                    wasCarouselItemClicked = false;

                    carousel.ResetScale();

                    // The first child of the selected carousel item is cloned at its world pose.
                    // Its lossyScale is copied as the local scale because the clone has no parent.
                    GameObject o = carousel.selectedItem.transform.GetChild(0).gameObject;
                    foodModel = Instantiate(o, o.transform.position, o.transform.rotation) as GameObject;
                    foodModel.transform.localScale = o.transform.lossyScale;
                    foodModel.AddComponent<Rigidbody>();
                    // Unity needs a MeshCollider to be convex when it sits on a non-kinematic
                    // Rigidbody, so the food can fall and collide.
                    foodModel.AddComponent<MeshCollider>();
                    (foodModel.collider as MeshCollider).convex = true;
                    _pet.food = foodModel.transform;  
                    foodType = carousel.selectedItem.GetComponent<FoodItem>().foodtype;
                    HideCarousel();

                    foodStage = FoodStage.Selected;
                    // The pet reacts 0.5 s later; meanwhile the Selected stage keeps progress at
                    // 0.
                    Invoke("StartReactionAnim", 0.5f);
                }
                break;

            case FoodStage.Selected:
                break;

            case FoodStage.Finished:
                return 1.0f;
        }
        return 0f;
    }

    /// <summary>
    /// A liked food plays notice then eat, and EndFeedingTime finishes the game after 3 s. A
    /// disliked food plays refuse then idle, and ShowCarousel reopens selection after 3 s, which
    /// also removes the rejected food.
    /// </summary>
    void StartReactionAnim()
    {
        if (Facades<GameDataFacade>.Instance.LikesFood(foodType))
        {
            GamesMaker.currentPet.animation.CrossFade("Notice_Food", 0.2f, PlayMode.StopAll);

            // Queue the eating loop when pet notices the food
            GamesMaker.currentPet.animation.PlayQueued("Eat_Food_Loop");

            // Make pet loop eating for a while, then end the game
            Invoke("EndFeedingTime", 3.0f);
        }
        else
        {
            GamesMaker.currentPet.animation.CrossFade("Refuse_Food", 0.5f);

            // As soon as reaction animation finishes, transition back to idle
            GamesMaker.currentPet.animation.CrossFadeQueued("Idle", 0.5f);

            // Restart the food finding
            Invoke("ShowCarousel", 3.0f);
        }
    }

    /// <summary>
    /// Used by init and by each retry: resets the stage and food type, brings the arrows in from
    /// ±800 and returns the pet to idle.
    /// </summary>
    void ShowCarousel()
    {
        foodStage = FoodStage.Selecting;
        foodType = GameDataFacade.Food.None;

        carousel.Show();

        FoodScreen.Instance.buttonsVisible = true;
        FoodScreen.Instance.leftButton.ResetPos();
        FoodScreen.Instance.rightButton.ResetPos();
        FoodScreen.Instance.leftButton.Slide(Slider.SlideMode.From,
                                             -800f,
                                             -1f,
                                             0.2f);
        FoodScreen.Instance.rightButton.Slide(Slider.SlideMode.From,
                                              800f,
                                              -1f,
                                              0.2f);
        
        _pet.animation.CrossFade("Idle", 1.0f);

        // Destroy current food item
        if (foodModel)
            HideFood();
    }

    /// <summary>
    /// The delayed path turns off the collider at once and destroys the object after 1 s.
    /// </summary>
    void HideFood(bool immediate = false)
    {
        if (immediate)
            Destroy(foodModel);
        else
        {
            foodModel.collider.enabled = false;
            Destroy(foodModel, 1f);
        }
    }

    /// <summary>
    /// Hides the carousel and select button and slides the arrows off to ±150.
    /// </summary>
    void HideCarousel()
    {
        carousel.Hide();
		FoodScreen.Instance.selectButton._object.active = false;
        FoodScreen.Instance.leftButton.Slide(Slider.SlideMode.To,
                                             -150f,
                                             -1f,
                                             0.05f);
        FoodScreen.Instance.rightButton.Slide(Slider.SlideMode.To,
                                              150f,
                                              -1f,
                                              0.05f);
    }

    /// <summary>
    /// The next UpdateFeedingTime returns 1, which ends the game.
    /// </summary>
    void EndFeedingTime()
    {
        foodStage = FoodStage.Finished;
    }

    /// <summary>
    /// Runs on the next location change: the pet goes back to "Active" and the food is destroyed at
    /// once.
    /// </summary>
    void CleanupFeedingTime()
    {
        GamesMaker.currentPet.animation.Play("Active");
        HideFood(true);
    }
    #endregion
    
    #region TEETH
    /// <summary>
    /// Toothbrush position at init, the anchor that every frame's offsets are added to.
    /// </summary>
    Vector3 initToothbrushPos;
    /// <summary>
    /// How far the brush is pulled back from the teeth: eases to 0 while the button is held and
    /// back to 0.2 on release.
    /// </summary>
    float toothbrushDist = 0.2f;
    float toothbrushDistVel;
    float toothBrushSpeed;
    float toothBrushSpeedVel;
    
	AudioSource teethSound;

    /// <summary>
    /// Keeps the loop's AudioSource so its volume can follow the brushing speed.
    /// </summary>
    void InitTeethClean()
    {
        toothBrushSpeed = 0f;

        initToothbrushPos = GamesMaker.currentParlourItem.transform.position;

        // Initialise animation
        GamesMaker.currentPet.animation.CrossFade("Idle", 1.0f);
        
        // Start sound
		teethSound = Facades<AudioFacade>.Instance.StartLoop("toothbrush");
   }

    /// <summary>
    /// Progress builds only while the button is held and the horizontal axis moves; the speed
    /// drives the brush animation, the toothpaste and the sound.
    /// </summary>
    float UpdateTeethClean()
    {
        if (Input.GetMouseButton(0))
        {
            float speed;
            _gameProgress = UpdateHorizontalInput(2f,
                                                  1f / 5000f,
                                                  1000f,
                                                  out speed);
            toothBrushSpeed = Mathf.SmoothDamp(toothBrushSpeed,
                                               speed,
                                               ref toothBrushSpeedVel,
                                               0.2f);
            toothbrushDist = Mathf.SmoothDamp(toothbrushDist,
                                              0f,
                                              ref toothbrushDistVel,
                                              0.05f);
            _pet.toothpasteEmissionRate = speed;
        }
        else
        {
            GamesMaker.currentPet.animation.CrossFade("Idle", 0.1f);
            toothBrushSpeed = Mathf.SmoothDamp(toothBrushSpeed,
                                               0f,
                                               ref toothBrushSpeedVel,
                                               0.2f);
            toothbrushDist = Mathf.SmoothDamp(toothbrushDist,
                                              0.2f,
                                              ref toothbrushDistVel,
                                              0.05f);
            _pet.toothpasteEmissionRate = 0f;
        }

        // The two blend weights always add to 1, so the brush animation replaces the idle as the
        // speed rises.
        GamesMaker.currentPet.animation.Blend("Teeth_Brush", toothBrushSpeed);
        GamesMaker.currentPet.animation.Blend("Idle", 1 - toothBrushSpeed);

        // The mouse moves the brush around the anchor: PingPong keeps the up offset within ±0.125
        // and the right offset within ±0.075, e.g. x = -0.2 gives t = 0.1, so 0.1 - 0.125 = -0.025
        // on up. The forward term pulls it back by toothbrushDist.
        GamesMaker.currentParlourItem.transform.position = initToothbrushPos
                                                         + GamesMaker.currentParlourItem.transform.up
                                                         * (Mathf.PingPong(-normalisedMousePosRelativeToScreenCentre.x * 0.5f, 0.25f)- 0.125f)
                                                         + GamesMaker.currentParlourItem.transform.right
                                                         * (Mathf.PingPong(-normalisedMousePosRelativeToScreenCentre.y * 0.5f, 0.15f) - 0.075f)
                                                         + GamesMaker.currentParlourItem.transform.forward
                                                         * -toothbrushDist;

        // Volume follows the smoothed speed, so the loop is silent when brushing stops without
        // being stopped.
        teethSound.volume = toothBrushSpeed;
		return _gameProgress;
    }

    /// <summary>
    /// Places the pet again in the CleanTeeth state, turns on the sparkle and stops the toothbrush
    /// loop.
    /// </summary>
    void EndTeethClean()
    {
        // Update pet state
        currentState = "CleanTeeth";
        InitialisePet();

        // Play "Accept clean" animation
        _pet.animation.CrossFade("Active", 0.5f);

        // Update pet sparkle
        _pet.teethSparkle.enableEmission = true;
        _pet.toothpasteEmissionRate = 0f;

        // Reset sfx pitch
        Facades<AudioFacade>.Instance.sfxPitch = 1f;

        // Stop toothbrush sound
		Facades<AudioFacade>.Instance.StopLoop("toothbrush");
    }

    /// <summary>
    /// Runs on the next location change and turns the sparkle off.
    /// </summary>
    void CleanupTeethClean()
    {
        _pet.teethSparkle.enableEmission = false;
    }
    #endregion

    #region WASH
    AudioSource showerSound;
    /// <summary>
    /// Seconds the button must be held in total to finish the wash.
    /// </summary>
    const float WASH_TIME = 10.0f;

    /// <summary>
    /// Sets the shower angles from the mouse at once, so it starts aimed. Pitch is clamp01(y + 0.5)
    /// * -90: 0 at y = -0.5 or lower, -45 at the centre, -90 at y = 0.5 or higher. Yaw is -x * 90.
    /// </summary>
    void InitWash()
    {
        GamesMaker.currentPet.animation.CrossFade("Idle", 1);
        GamesMaker.currentParlourItem.Hide();
        GamesMaker.currentParlourItem.particleEmissionRate = 0f;
        GamesMaker.currentParlourItem.transform.parent.localEulerAngles = Vector3.right * Mathf.Clamp01(normalisedMousePosRelativeToScreenCentre.y + 0.5f) * -90f;
        GamesMaker.currentParlourItem.transform.parent.parent.localEulerAngles = Vector3.up * -normalisedMousePosRelativeToScreenCentre.x * 90;

        // Start sound
		showerSound = Facades<AudioFacade>.Instance.StartLoop("shower_loop");
    }

    /// <summary>
    /// The camera follows the mouse with a 0.3 vertical offset, and the shower angles follow the
    /// same mapping as in InitWash.
    /// </summary>
    float UpdateWash()
    {
        UpdateCamPos(true, 1f, 1f, 0.3f);

        GamesMaker.currentParlourItem.visible = true;
        
        GamesMaker.currentParlourItem.transform.parent.localEulerAngles = Vector3.right * Mathf.Clamp01(normalisedMousePosRelativeToScreenCentre.y + 0.5f) * -90f;
        GamesMaker.currentParlourItem.transform.parent.parent.localEulerAngles = Vector3.up * -normalisedMousePosRelativeToScreenCentre.x * 90;

        if (Input.GetMouseButton(0))
        {
            // Each held frame adds deltaTime / 10, so 10 s of holding in total ends the game.
            _gameProgress += Time.deltaTime / WASH_TIME;
            GamesMaker.currentPet.animation.CrossFade("Active", 0.5f);
            GamesMaker.currentParlourItem.particleEmissionRate = 1f;
        }
        else
        {
            GamesMaker.currentPet.animation.CrossFade("Idle", 0.5f);
            GamesMaker.currentParlourItem.particleEmissionRate = 0f;
        }

        // The loop keeps playing and is muted when the button is released.
        showerSound.volume = Input.GetMouseButton(0) ? 1 : 0;
        return _gameProgress;
    }

    /// <summary>
    /// Places the pet again with clean fur, then plays the fur pop after 1.5 s.
    /// </summary>
    void EndWash()
    {
        currentState = "CleanFur";
        InitialisePet();
        
        // Let the fur pop animation play. Do this after the PlacePet event so the nubs
		// don't walk back in the hierarchy before the animation plays
		Invoke("FurPop", 1.5f);

        // Stop shower sound
		Facades<AudioFacade>.Instance.StopLoop("shower_loop");
    }

	void FurPop()
	{
		if(GamesMaker.currentPet.furPopAnim != null)
			GamesMaker.currentPet.animation.CrossFade(GamesMaker.currentPet.furPopAnim.name, 0.2f);
		// CompleteOthers starts "Active" only after the other animations, including the optional
		// fur pop, have finished.
		GamesMaker.currentPet.animation.CrossFadeQueued("Active", 1f, QueueMode.CompleteOthers);
	}
    #endregion
}
