/*
 * Wraps the LUFAPI state and friends services behind one shared instance: sign-in checks, saving
 * and loading a common and a parlour save slot, reading a login URL, and the currency balance,
 * withdraw, deposit and friends-list calls. A request method stores its callbacks and arguments in
 * fields, records the command in lastRequest, and fires an asynchronous request whose listeners
 * lead either to a private success handler or to Fail. Fail resends the recorded command until
 * MAX_ATTEMPTS is reached, then runs the stored fail callback. Because lastRequest, attempts and
 * the callback fields are shared, start a request only after the previous one has called back, as
 * the login chain does. Loaded saves are kept as strings and parsed lazily into cached XML and
 * Neuron views.
 */
using System;
using System.Linq;
using System.Xml;
using TorroNor;
using LUFAPI.net.friends;
using UnityEngine;
using LUFAPI;
using LUFAPI.application;
using LUFAPI.events;
using LUFAPI.net.stateservice;
using GetState = LUFAPI.net.stateservice.GetState;

/// <summary>
/// One object is shared through Instance, and the constructor registers itself as that object, so
/// every caller reads and writes the same request state.
/// </summary>
public class LegoAPI
{
    private const bool IS_STANDALONE = false;

    // Data definition ///////////////////////////////

    private static bool DO_DEBUG = true;

    /// <summary>
    /// Counts the total tries per command, including the first. With attempts starting at 1, Fail
    /// resends at 1 and at 2 and gives up when it reaches 3, so three requests go out before the
    /// fail callback runs.
    /// </summary>
    private static int MAX_ATTEMPTS = 3;

    /// <summary>
    /// Stays PENDING until a sign-in check answers; IsSignedIn reads PENDING as false, so guarded
    /// calls made before that fail at once.
    /// </summary>
    public ESignedIn isSignedIn = ESignedIn.PENDING;

    /// <summary>
    /// Parse caches for the two slots; onSuccessfulLoad sets the matching one to null when it
    /// replaces the slot string, so the next getter call parses again.
    /// </summary>
    private System.Xml.XmlDocument _loadedCommonXml;
    private System.Xml.XmlDocument _loadedGameXml;
    /// <summary>
    /// Neuron view of the common slot, reset together with _loadedCommonXml.
    /// </summary>
    private TorroNor.Neuron _loadedDataNeuronHierarchy;


    private static LegoAPI _instance;

    /// <summary>
    /// Each request first applies the settings for its slot: common for sign-in, the login URL and
    /// common save or load, parlour for parlour save or load. The currency and friends calls apply
    /// neither.
    /// </summary>
    private LUFSettings commonGameSettings;
    private LUFSettings parlourGameSettings;

    /// <summary>
    /// Common slot text, either empty or the loaded save value wrapped in a save element; the lazy
    /// getters parse it.
    /// </summary>
    public string xmlStringLoaded = string.Empty;
    /// <summary>
    /// The parlour slot's counterpart, read only by loadedGameXml.
    /// </summary>
    public string xmlStringGameLoaded = string.Empty;
    /// <summary>
    /// Copied from the request object when the login URL call succeeds.
    /// </summary>
    public string loginURL = string.Empty;
    /// <summary>
    /// Starts as an empty array, not null, and is replaced by the friends from the last successful
    /// friends-list call.
    /// </summary>
    public string[] friendsList = new string[0];

    public delegate void ReturnFunction();

    // login related
    private ReturnFunction onLoggedInSuccess;
    /// <summary>
    /// The next call of the same kind overwrites each callback pair, and Fail reads these fields to
    /// resend or report, so only the latest caller of a command is told the outcome.
    /// </summary>
    private ReturnFunction onLoggedInFail;

    // save related
    private ReturnFunction onSaveSuccess;
    private ReturnFunction onSaveFail;

    /// <summary>
    /// Common saves keep callbacks apart from parlour saves, so a retry or failure of one reports
    /// to that slot's caller only.
    /// </summary>
    private ReturnFunction onSaveCommonSuccess;
    private ReturnFunction onSaveCommonFail;

    /// <summary>
    /// Kept so that a retry from Fail sends the same document again.
    /// </summary>
    private System.Xml.XmlDocument saveCommonXML;
    private System.Xml.XmlDocument saveParlourXML;
    private System.Xml.XmlDocument saveStableXML;
    private System.Xml.XmlDocument saveAvatarImageXML;

    // load related
    private ReturnFunction onLoadSuccess;
    private ReturnFunction onLoadFail;

    // login URL
    private ReturnFunction onGetLoginURLSuccess;
    private ReturnFunction onGetLoginURLFail;

    // used to check which command how many attempts have been made for that command.
    private int attempts = 1;

    // balance
    private ReturnFunction onBalanceSuccess;
    private ReturnFunction onBalanceFail;

    // deposit
    private ReturnFunction onDepositSuccess;
    private ReturnFunction onDepositFail;

    // withdraw
    private ReturnFunction onWithdrawSuccess;
    private ReturnFunction onWithdrawFail;

    //friends
    private ReturnFunction onFriendshipListSuccess;
    private ReturnFunction onFriendshipListFail;

    // luf data about last command.

    private LUFAPI.net.stateservice.GetLoginUrl getLoginURLRequest;
    /// <summary>
    /// The live request objects are kept in fields because success handlers read results from them,
    /// such as LoginUrl, value and friends.
    /// </summary>
    private LUFAPI.net.stateservice.IsUserSignedIn isUserSignedInRequest;
    private LUFAPI.net.stateservice.SaveState saveState;
    private LUFAPI.net.stateservice.GetState loadState;
    private LUFAPI.net.friends.GetBalance getBalance;
    private LUFAPI.net.friends.WithdrawCurrency withdrawCurrency;
    private LUFAPI.net.friends.DepositCurrency depositCurrency;
    private LUFAPI.net.friends.GetFriendshipList getFriendshipList;

    /// <summary>
    /// Tells Fail which command to resend or report. Success handlers set it to NOTHING, and Fail
    /// then ignores later fail events.
    /// </summary>
    private ELastRequest lastRequest;

    private bool isSaveCommon;
    private bool isLoadCommon;

    /// <summary>
    /// Last balance the service returned; OnGetBallanceSuccess copies it into the game data's cash.
    /// </summary>
    public int currentBalance;
    /// <summary>
    /// Amounts kept so that a retry sends the same withdraw or deposit again.
    /// </summary>
    private int currentWithdraw;
    private int currentDeposit;

    /// <summary>
    /// Raw XML of the last friends-list response.
    /// </summary>
    public System.Xml.XmlDocument xmlFriendshipList;

    /// <summary>
    /// Reads the config child of the root Neuron facade and builds one settings object per save
    /// slot.
    /// </summary>
    public LegoAPI()
    {
        Debug.LogWarning("LUF INITIALISING...");

        TorroNor.Neuron api = Facades<TorroNorRoot>.Instance.getChild("config");
        this.commonGameSettings = new LUFSettings(api.getChild("stateServiceCommonConfiguration"),
            "YOUR-COMMON-STATE-GAME-ID");
        this.parlourGameSettings = new LUFSettings(api.getChild("stateServiceParlourConfiguration"),
            "YOUR-PARLOUR-STATE-GAME-ID");

        // The friends block is optional; without it the encryption flag and all four service URLs
        // keep whatever ApplicationSettings already holds.
        TorroNor.Neuron friendsService = api.getChild("friendsServices");
        
        if (friendsService != null)
        {
            TorroNor.Neuron serviceIsAes = friendsService.getChild("isAes");
            if (serviceIsAes != null)
            {
                ApplicationSettings.FRIENDS_IS_ENCRYPTED = serviceIsAes.Value.Bool;
            }

            // setValueIfAttributeExists returns the old URL when the child is missing, so only
            // URLs present in config are replaced.
            ApplicationSettings.Instance.tokenUrl = setValueIfAttributeExists(friendsService, ApplicationSettings.Instance.tokenUrl, "tokenUrl");
            ApplicationSettings.Instance.balanceUrl = setValueIfAttributeExists(friendsService, ApplicationSettings.Instance.balanceUrl, "balanceUrl");
            ApplicationSettings.Instance.depositUrl = setValueIfAttributeExists(friendsService, ApplicationSettings.Instance.depositUrl, "depositUrl");
            ApplicationSettings.Instance.withdrawUrl = setValueIfAttributeExists(friendsService, ApplicationSettings.Instance.withdrawUrl, "withdrawUrl");
        }

        attempts = 1; // might as well do this, just in case.

        Debug.LogWarning("LUF INITIALISATION COMPLETE!");

        // Assigned last, so building an object directly replaces the shared instance even if one
        // already exists.
        _instance = this;
    }


    /// <summary>
    /// Returns without calling anything when the user is already signed in. Otherwise a successful
    /// check continues in OnLoggedIn with the balance, then friends, then the saved game.
    /// </summary>
    public void DoLoginStuff(ReturnFunction onNotLoggedIn)
    {
        UnityEngine.Debug.Log("Checking if logged in ... ");
        if (IsSignedIn)
        {
            return;
        }

        checkLogIn(new ReturnFunction(OnLoggedIn), onNotLoggedIn);
    }

    private void OnLoggedIn()
    {

        // The balance, the friends list and the saved game share the single tracked request, so
        // each is started once the one before it has succeeded or failed.
        GetBalance(new ReturnFunction(OnGetBallanceSuccess), new ReturnFunction(OnGetBallanceFail));

    }

    /// <summary>
    /// Both balance outcomes go on to the friends request, so a failed balance still reaches the
    /// friends list and the save load. currentBalance was set before this callback ran.
    /// </summary>
    private void OnGetBallanceSuccess()
    {
        GetFriendshipList(new ReturnFunction(OnGetFriendshipListSuccess), new ReturnFunction(OnGetFriendshipListFail));
        UnityEngine.Debug.Log("----------Got ballance: "+currentBalance);
        Facades<GameDataFacade>.Instance.cash = currentBalance;
        MainMenu.Instance.doUpdateBallance = true;
    }
    /// <summary>
    /// On failure the game data's cash is left as it was.
    /// </summary>
    private void OnGetBallanceFail()
    {
        UnityEngine.Debug.Log("----------Failed to get ballance");
        GetFriendshipList(new ReturnFunction(OnGetFriendshipListSuccess), new ReturnFunction(OnGetFriendshipListFail));
    }
    /// <summary>
    /// Parsed lazily from xmlStringLoaded and cached until the next load of the common slot.
    /// </summary>
    public System.Xml.XmlDocument loadedCommonXml
    {
        get
        {
            if (_loadedCommonXml == null)
            {
                _loadedCommonXml = new System.Xml.XmlDocument();
                // With XmlResolver null, LoadXml does not fetch external DTDs or entities named in
                // the text.
                _loadedCommonXml.XmlResolver = null;
                // Entity references are unescaped before parsing because the stored text arrives
                // escaped. "&amp;" is replaced last, so "&amp;lt;" turns into the literal text
                // "&lt;" rather than "<".
                string myStr = xmlStringLoaded.Replace("&lt;", "<")
                    .Replace("&gt;", ">")
                    .Replace("&quot;", "\"")
                    .Replace("&amp;", "&");
                _loadedCommonXml.LoadXml(myStr);
            }
            return _loadedCommonXml;
        }
    }

    /// <summary>
    /// Same lazy unescape and parse as loadedCommonXml, but over the parlour slot string.
    /// </summary>
    public System.Xml.XmlDocument loadedGameXml
    {
        get
        {
            if (_loadedGameXml == null)
            {
                _loadedGameXml = new System.Xml.XmlDocument();
                _loadedGameXml.XmlResolver = null;
                string myStr = xmlStringGameLoaded.Replace("&lt;", "<")
                    .Replace("&gt;", ">")
                    .Replace("&quot;", "\"")
                    .Replace("&amp;", "&");
                _loadedGameXml.LoadXml(myStr);
            }
            return _loadedGameXml;
        }
    }

    /// <summary>
    /// Built from the common slot string only and cached the same way.
    /// </summary>
    public TorroNor.Neuron loadedDataNeuronHierarchy
    {
        get
        {
            if (_loadedDataNeuronHierarchy == null)
            {
                // PreprocessXML gets the raw slot string, not the unescaped text that
                // loadedCommonXml parses.
                _loadedDataNeuronHierarchy = TorroNor.Neuron.generate(XMLLoader.PreprocessXML(xmlStringLoaded));
            }
            return _loadedDataNeuronHierarchy;
        }
    }

    public static LegoAPI Instance
    {
        get
        {
            return createInstance();
        }
    }

    /// <summary>
    /// Returns the existing object or builds one. The constructor stores itself too, so either path
    /// leaves _instance set.
    /// </summary>
    public static LegoAPI createInstance()
    {
        if (_instance == null)
        {
            _instance = new LegoAPI();
        }
        return _instance;
    }

    // Private functions ////////////////////

    private string setValueIfAttributeExists(Neuron parent, string returnString, string attributeName)
    {
        // With a child of that name its string value is returned; with none the passed value comes
        // back unchanged.
        Neuron att = parent.getChild(attributeName);
        if (att != null)
        {
            returnString = att.Value.String;
        }
        return returnString;
    }

    /// <summary>
    /// Shared fail listener for every request, and also the path success handlers take when a
    /// response carries error text. It resends the command in lastRequest with the stored arguments
    /// and callbacks, or after the last try resets attempts and reports failure.
    /// </summary>
    private void Fail(LUFAPI.events.IEventData eData)
    {
        Debug.LogError("...failed");

        // Success handlers set lastRequest to NOTHING, so a fail event arriving after a success
        // does nothing.
        if (lastRequest == ELastRequest.NOTHING)
        {
            return;
        }            

        Debug.LogWarning("LUF RETURNED FAIL RESPONSE.");

        if (eData == null)
        {
            Debug.LogWarning("LUF ERROR: eData NULL");
        }
        else
        {
            Debug.LogWarning("LUF ERROR: " + eData.ErrorText);
        }
                

        // With MAX_ATTEMPTS 3, the first failure moves attempts from 1 to 2 and resends. The
        // second moves it to 3 and resends. The third finds 3, which is not below 3, and takes the
        // report branch.
        if (attempts < MAX_ATTEMPTS)
        {
            // try again!
            attempts++;
            Debug.LogWarning("LUF making attempt " + attempts + "...");
            // Each resend calls the public method again with the saved arguments, so that method's
            // sign-in guard and settings apply again.
            switch (lastRequest)
            {
                case ELastRequest.CHECK_SIGN_IN:
                    checkLogIn(onLoggedInSuccess, onLoggedInFail);
                    break;
                case ELastRequest.LOAD_GAME:
                    LoadGame(isLoadCommon, onLoadSuccess, onLoadFail);
                    break;
                case ELastRequest.SAVE_COMMON_GAME:
                    SaveCommonGame(saveCommonXML, onSaveCommonSuccess, onSaveCommonFail);
                    break;
                case ELastRequest.SAVE_PARLOUR_GAME:
                    SaveParlourGame(saveParlourXML, onSaveSuccess, onSaveFail);
                    break;
                case ELastRequest.GET_LOG_IN_URL:
                    GetLoginURL(onGetLoginURLSuccess, onGetLoginURLFail);
                    break;
                case ELastRequest.BALANCE:
                    GetBalance(onBalanceSuccess, onBalanceFail);
                    break;
                case ELastRequest.WITHDRAW:
                    WithdrawCurrency(currentWithdraw, onWithdrawSuccess, onWithdrawFail);
                    break;
                case ELastRequest.DEPOSIT:
                    DepositCurrency(currentDeposit, onDepositSuccess, onDepositFail);
                    break;
                case ELastRequest.FRIENDSHIPLIST:
                    GetFriendshipList(onFriendshipListSuccess, onFriendshipListFail);
                    break;

            }
        }
        else
        {
            // fail
            Debug.LogError("LUF RETURNED FAIL RESPONSE " + attempts + " TIMES FOR COMMAND [" + lastRequest + "]. EXECUTING ON FAIL FUNCTION.");

            attempts = 1; // reset attempts count for next command.

            switch (lastRequest)
            {
                // A sign-in check that keeps failing counts as not signed in: the state becomes
                // NOT_SIGNED_IN and onLoggedInFail runs.
                case ELastRequest.CHECK_SIGN_IN:
                    UserNotSignedIn(eData);
                    break;
                case ELastRequest.LOAD_GAME:
                    if (onLoadFail != null)
                        onLoadFail();
                    break;
                case ELastRequest.SAVE_COMMON_GAME:
                    if (onSaveCommonFail != null)
                        onSaveCommonFail();
                    break;
                case ELastRequest.SAVE_PARLOUR_GAME:
                    if (onSaveFail != null)
                        onSaveFail();
                    break;
                case ELastRequest.GET_LOG_IN_URL:
                    if (onGetLoginURLFail != null)
                        onGetLoginURLFail();
                    break;
                case ELastRequest.BALANCE:
                    if (onBalanceFail != null)
                        onBalanceFail();
                    break;
                case ELastRequest.WITHDRAW:
                    if (onWithdrawFail != null)
                        onWithdrawFail();
                    break;
                case ELastRequest.DEPOSIT:
                    if (onDepositFail != null)
                        onDepositFail();
                    break;
                case ELastRequest.FRIENDSHIPLIST:
                    if (onFriendshipListFail != null)
                        onFriendshipListFail();
                    break;

            }
        }

    }

    // Data Control //////////////////

    public void checkLogIn(ReturnFunction onLoggedInSuccess, ReturnFunction onLoggedInFail)
    {
        checkLogIn(onLoggedInSuccess, onLoggedInFail, 0);
    }

    /// <summary>
    /// Applies the common settings, records the callbacks and CHECK_SIGN_IN, then fires the
    /// request. The answer comes later through UserSignedIn, UserNotSignedIn or Fail.
    /// </summary>
    public void checkLogIn(ReturnFunction onLoggedInSuccess, ReturnFunction onLoggedInFail, int logInResponse)
    {
        Debug.Log(" *********** CHECK SIGN IN ************* ");

        this.commonGameSettings.apply();

        this.onLoggedInSuccess = onLoggedInSuccess;
        this.onLoggedInFail = onLoggedInFail;

        lastRequest = ELastRequest.CHECK_SIGN_IN;

        isUserSignedInRequest = new LUFAPI.net.stateservice.IsUserSignedIn();
        // The first listener slot is null here, while the other requests put their success handler
        // there; a signed-in answer comes through the third slot.
        isUserSignedInRequest.setListeners(null,
                                            new StateServiceEvent(Fail),                   // fail
                                            new StateServiceEvent(UserSignedIn),           // 200
                                            new StateServiceEvent(UserNotSignedIn));       // fail
        isUserSignedInRequest.execute();

    }

    /// <summary>
    /// Also the third listener on every other request, so any of them can mark the user signed in.
    /// Error text other than "Response was empty" goes to Fail instead.
    /// </summary>
    private void UserSignedIn(LUFAPI.events.IEventData eData)
    {
        if (eData.ErrorText.Length > 0 && eData.ErrorText != "Response was empty")
        {
            UnityEngine.Debug.LogError("LUF ERROR LOGGING IN");
            Fail(eData);
            return;
        }

        if (DO_DEBUG)
        {
            UnityEngine.Debug.LogError("LUF PLPLPL = UserSignedIn. UserName [" + eData.getVal("username") + "]");
        }

        Debug.Log(" *********** UserSignedIn ************* ");
        
        isSignedIn = ESignedIn.SIGNED_IN;
        lastRequest = ELastRequest.NOTHING; // no need to handle this in the future!
        // Runs the callback stored by the latest checkLogIn, even when another request's listener
        // led here.
        onLoggedInSuccess();
        // PlayerPrefs.Save writes the stored name to disk now instead of waiting for the
        // application to quit.
        UnityEngine.PlayerPrefs.SetString("Previous Username",eData.getVal("username"));
        UnityEngine.PlayerPrefs.Save();

    }

    /// <summary>
    /// This is the fourth listener of every request, and Fail also calls it once sign-in retries
    /// run out. It clears lastRequest, so no retry follows.
    /// </summary>
    private void UserNotSignedIn(LUFAPI.events.IEventData eData)
    {
        if (DO_DEBUG)
        {
            UnityEngine.Debug.Log("LUF PLPLPL = UserNotSignedIn");
        }

        isSignedIn = ESignedIn.NOT_SIGNED_IN;
        lastRequest = ELastRequest.NOTHING; // no need to handle this in the future!

        if (onLoggedInFail != null)
            onLoggedInFail();
    }


    // Save /////////////////////////////

    public void SaveCommonGame(System.Xml.XmlDocument xmlSaveData, ReturnFunction onSaveSuccess, ReturnFunction onSaveFail)
    {
        // When not signed in, the fail callback runs at once. No request is sent, and lastRequest
        // and attempts stay as they were.
        if (!IsSignedIn)
        {
            Debug.LogWarning("Cannot save state. User not logged in.");
            if (onSaveFail != null)
            {
                onSaveFail();
            }
            return;
        }

        // The common settings are applied before the request is built, and the game id logged next
        // is read after this call.
        this.commonGameSettings.apply();

        Debug.Log(" - SAVE GAME ID: " + ApplicationSettings.STATESERVICE_GAME_ID);

        this.onSaveCommonSuccess = onSaveSuccess;
        this.onSaveCommonFail = onSaveFail;

        this.saveCommonXML = xmlSaveData;

        lastRequest = ELastRequest.SAVE_COMMON_GAME;

        saveState = new LUFAPI.net.stateservice.SaveState(xmlSaveData, /*isCommon*/0, /*isCircuit*/0);
        saveState.setListeners(new StateServiceEvent(onSuccessfulCommonSave),          // 200
                               new StateServiceEvent(Fail),                            // fail
                               new StateServiceEvent(UserSignedIn),                    // fail
                               new StateServiceEvent(UserNotSignedIn));                // fail

        saveState.execute();
    }

    /// <summary>
    /// Mirrors SaveCommonGame but applies the parlour settings and uses the onSaveSuccess and
    /// onSaveFail pair, which onSuccessfulSave and Fail read for this slot.
    /// </summary>
    public void SaveParlourGame(System.Xml.XmlDocument xmlSaveData, ReturnFunction onSaveSuccess, ReturnFunction onSaveFail)
    {
        if (!IsSignedIn)
        {
            Debug.LogWarning("Cannot save state. User not logged in.");
            if (onSaveFail != null)
            {
                onSaveFail();
            }
            return;
        }

        this.parlourGameSettings.apply();

        Debug.Log(" - SAVE GAME ID: " + ApplicationSettings.STATESERVICE_GAME_ID);

        this.onSaveSuccess = onSaveSuccess;
        this.onSaveFail = onSaveFail;

        this.saveParlourXML = xmlSaveData;

        lastRequest = ELastRequest.SAVE_PARLOUR_GAME;

        saveState = new LUFAPI.net.stateservice.SaveState(xmlSaveData, /*isCommon*/0, /*isCircuit*/0);
        saveState.setListeners(new StateServiceEvent(onSuccessfulSave),                // 200
                               new StateServiceEvent(Fail),                            // fail
                               new StateServiceEvent(UserSignedIn),                    // fail
                               new StateServiceEvent(UserNotSignedIn));                // fail

        saveState.execute();
    }

    /// <summary>
    /// A 200 response can still carry error text. Anything other than "Response was empty" is
    /// retried through Fail, so an empty response counts as a successful save.
    /// </summary>
    private void onSuccessfulSave(StateServiceEventData eData)
    {
        if (eData.ErrorText.Length > 0 && eData.ErrorText != "Response was empty")
        {
            UnityEngine.Debug.LogError("LUF ERROR SAVING DATA");
            Fail(eData);
            return;
        }

        attempts = 1; // on sucessful save, reset attempts count, for next command.

        lastRequest = ELastRequest.NOTHING; // no need to handle in the future !

        if (DO_DEBUG)
        {
            UnityEngine.Debug.LogError("LUF SAVED SUCCESSFULLY!");
            UnityEngine.Debug.LogError("LUF Response length: " + eData.ResponseText.Length);
            UnityEngine.Debug.LogError("LUF Response: " + eData.ResponseText);
        }
        

        if (onSaveSuccess != null)
        {
            onSaveSuccess();
        }
    }

    /// <summary>
    /// Same checks as onSuccessfulSave, but it reports to the common-save callbacks.
    /// </summary>
    private void onSuccessfulCommonSave(StateServiceEventData eData)
    {
        if (eData.ErrorText.Length > 0 && eData.ErrorText != "Response was empty")
        {
            UnityEngine.Debug.LogError("LUF ERROR SAVING DATA");
            Fail(eData);
            return;
        }

        attempts = 1; // on sucessful save, reset attempts count, for next command.

        lastRequest = ELastRequest.NOTHING; // no need to handle in the future !

        if (DO_DEBUG)
        {
            UnityEngine.Debug.LogError("LUF SAVED SUCCESSFULLY!");
            UnityEngine.Debug.LogError("LUF Response length: " + eData.ResponseText.Length);
            UnityEngine.Debug.LogError("LUF Response: " + eData.ResponseText);
        }


        if (onSaveCommonSuccess != null)
        {
            onSaveCommonSuccess();
        }
    }

    // Load /////////////////////////////

    public void LoadCommonGame(ReturnFunction onLoadSuccess, ReturnFunction onLoadFail)
    {
        LoadGame(true, onLoadSuccess, onLoadFail);
    }

    public void LoadParlourGame(ReturnFunction onLoadSuccess, ReturnFunction onLoadFail)
    {
        LoadGame(false, onLoadSuccess, onLoadFail);
    }

    /// <summary>
    /// Shared by both load entry points. isLoadCommon is stored so that a retry repeats the same
    /// slot and onSuccessfulLoad knows which cache to refresh.
    /// </summary>
    private void LoadGame(bool isCommonLoad, ReturnFunction onLoadSuccess, ReturnFunction onLoadFail)
    {
        Debug.Log(" LOADING GAME isCommonLoad:"+isCommonLoad);

        if (!IsSignedIn)
        {
            Debug.LogWarning("Cannot load state. User not logged in.");
            if (onLoadFail != null)
            {
                onLoadFail();
            }
            return;
        }

        this.onLoadSuccess = onLoadSuccess;
        this.onLoadFail = onLoadFail;

        lastRequest = ELastRequest.LOAD_GAME;

        isLoadCommon = isCommonLoad;

        if (isCommonLoad)
        {
            this.commonGameSettings.apply();
        }
        else
        {
            this.parlourGameSettings.apply();
        }

        Debug.Log(" - IS COMMON: " + isCommonLoad);
        Debug.Log(" - LOAD GAME ID: " + ApplicationSettings.STATESERVICE_GAME_ID);

        // clearCache runs before every load, including the retries Fail sends.
        LUFAPI.net.stateservice.AStateServiceRequest.clearCache();

        loadState = new LUFAPI.net.stateservice.GetState(/*isCommon*/0, /*isCircuit*/0);
        loadState.setListeners(new StateServiceEvent(onSuccessfulLoad),                // 200
                               new StateServiceEvent(Fail),                            // fail
                               new StateServiceEvent(UserSignedIn),                    // fail
                               new StateServiceEvent(UserNotSignedIn));                // fail
        loadState.execute();
    }

    /// <summary>
    /// On a good response it replaces the slot string and drops that slot's parse caches, so the
    /// lazy getters parse the new text.
    /// </summary>
    private void onSuccessfulLoad(StateServiceEventData eData)
    {
        if (DO_DEBUG)
        {
            Debug.Log(" + onSuccessfulLoad");
        }

        if (eData.ErrorText.Length > 0 && eData.ErrorText != "Response was empty")
        {
            if (DO_DEBUG)
            {
                UnityEngine.Debug.LogError("LUF ERROR LOADING DATA");
            }
            Fail(eData);
            return;
        }

        attempts = 1; // on sucessful load (data retrieved), reset attempts count, for next command.

        lastRequest = ELastRequest.NOTHING; // no need to handle in the future !

        // A response with no save value empties the slot string rather than keeping the previous
        // save.
        if (eData == null || eData.getVal("save") == null)
        {
            if (isLoadCommon)
            {
                xmlStringLoaded = string.Empty;
                _loadedCommonXml = null;
                _loadedDataNeuronHierarchy = null;
            }
            else
            {
                xmlStringGameLoaded = string.Empty;
                _loadedGameXml = null;
            }
        }
        else
        {
            if (isLoadCommon)
            {
                // Wrapping gives one root element. A save value of "<a/><b/>" becomes
                // "<save><a/><b/></save>", which parses as a single document.
                xmlStringLoaded = "<save>" + eData.getVal("save") + "</save>";
                _loadedCommonXml = null;
                _loadedDataNeuronHierarchy = null;
            }
            else
            {
                xmlStringGameLoaded = "<save>" + eData.getVal("save") + "</save>";
                _loadedGameXml = null;
            }
        }

        // The success callback runs whether or not a save was found; callers can tell the two
        // apart by whether the slot string is empty.
        if (onLoadSuccess != null)
        {
            onLoadSuccess();
        }
    }

    // Login URL

    public void GetLoginURL(ReturnFunction onGetLoginURLSuccess, ReturnFunction onGetLoginURLFail)
    {
        // Applies the common settings like checkLogIn. This call has no sign-in guard, so it can
        // run before the user is signed in.
        this.commonGameSettings.apply();

        this.onGetLoginURLSuccess = onGetLoginURLSuccess;
        this.onGetLoginURLFail = onGetLoginURLFail;

        lastRequest = ELastRequest.GET_LOG_IN_URL;

        getLoginURLRequest = new LUFAPI.net.stateservice.GetLoginUrl();
        getLoginURLRequest.setListeners(new StateServiceEvent(onSuccessfulLoginURLRequest),                // 200
                                        new StateServiceEvent(Fail),                                    // fail
                                        new StateServiceEvent(UserSignedIn),                            // fail
                                        new StateServiceEvent(UserNotSignedIn));                        // fail
        getLoginURLRequest.execute();
    }

    /// <summary>
    /// This handler does not inspect ErrorText. It copies LoginUrl from the request object and
    /// reports success.
    /// </summary>
    private void onSuccessfulLoginURLRequest(StateServiceEventData eData)
    {
        lastRequest = ELastRequest.NOTHING; // no need to handle in the future !
        attempts = 1;
        loginURL = getLoginURLRequest.LoginUrl;

        if (onGetLoginURLSuccess != null)
        {
            onGetLoginURLSuccess();
        }
    }

    // Balance
    public void GetBalance(ReturnFunction onBalanceSuccess, ReturnFunction onBalanceFail)
    {

        // Guarded like the save and load calls: when not signed in, the fail callback runs at once
        // and no request is sent.
        if (!IsSignedIn)
        {
            Debug.LogWarning("Cannot load state. User not logged in.");
            if (onBalanceFail != null)
            {
                onBalanceFail();
            }
            return;
        }

        Debug.Log("************ PRE BALANCE *********************");
        this.onBalanceSuccess = onBalanceSuccess;
        this.onBalanceFail = onBalanceFail;

        lastRequest = ELastRequest.BALANCE;
        getBalance = new LUFAPI.net.friends.GetBalance();
        getBalance.setListeners(new FriendsEvent(onSuccessfulBalance),                      // 200
                                new FriendsEvent(Fail),                                  // fail
                                new FriendsEvent(UserSignedIn),                          // fail
                                new FriendsEvent(UserNotSignedIn));                      // fail
        getBalance.execute();
    }

    /// <summary>
    /// The balance comes from the request object's value, not from eData. It is stored before the
    /// success callback, so OnGetBallanceSuccess sees the new number.
    /// </summary>
    private void onSuccessfulBalance(FriendsEventData eData)
    {
        Debug.Log("************ BALANCE SUCCESS  !!!!  *********************");
        if (eData.ErrorText.Length > 0 && eData.ErrorText != "Response was empty")
        {
            Debug.Log("************ BALANCE SUCCESS - BUT EMPTY !!!!  *********************");
            if (DO_DEBUG)
            {
                UnityEngine.Debug.LogError("LUF ERROR LOADING DATA");
            }

            Fail(eData);
            return;
        }

        attempts = 1; // on sucessful load (data retrieved), reset attempts count, for next command.

        lastRequest = ELastRequest.NOTHING; // no need to handle in the future !
        currentBalance = getBalance.value;

        if (onBalanceSuccess != null)
        {
            onBalanceSuccess();
        }
    }

    // Friend stuff
    /// <summary>
    /// Withdraw the specified amount from the users account.
    /// </summary>
    /// <param name="withdrawAmount"> Amount to withdraw.</param>
    public void WithdrawCurrency(int withdrawAmount, ReturnFunction onWithdrawSuccess, ReturnFunction onWithdrawFail)
    {
        if (!IsSignedIn)
        {
            Debug.LogWarning("Cannot load state. User not logged in.");
            if (onWithdrawFail != null)
            {
                onWithdrawFail();
            }
            return;
        }

        this.onWithdrawSuccess = onWithdrawSuccess;
        this.onWithdrawFail = onWithdrawFail;

        // Kept so that a retry from Fail withdraws the same amount.
        currentWithdraw = withdrawAmount;


        lastRequest = ELastRequest.WITHDRAW;
        withdrawCurrency = new LUFAPI.net.friends.WithdrawCurrency(currentWithdraw);
        withdrawCurrency.setListeners(new FriendsEvent(onSuccessfulWithdraw),                // 200
                                      new FriendsEvent(Fail),                                  // fail
                                      new FriendsEvent(UserSignedIn),                          // fail
                                      new FriendsEvent(UserNotSignedIn));                      // fail

        Debug.LogError("withdrawing currency...");
        withdrawCurrency.execute();
    }

    /// <summary>
    /// No balance refresh happens here; currentBalance changes only when GetBalance succeeds.
    /// </summary>
    private void onSuccessfulWithdraw(FriendsEventData eData)
    {
        if (eData.ErrorText.Length > 0 && eData.ErrorText != "Response was empty")
        {
            if (DO_DEBUG)
            {
                UnityEngine.Debug.LogError("LUF ERROR LOADING DATA");
            }
            Fail(eData);
            return;
        }

        attempts = 1; // on sucessful load (data retrieved), reset attempts count, for next command.

        lastRequest = ELastRequest.NOTHING; // no need to handle in the future !

        Debug.LogError("...currency withdrawal successful");

        if (onWithdrawSuccess != null)
        {
            onWithdrawSuccess();
        }
    }

    /// <summary>
    /// Deposit passed amount into the users account.
    /// </summary>
    /// <param name="depositAmount"> Amount to deposit.</param>
    public void DepositCurrency(int depositAmount, ReturnFunction onDepositSuccess, ReturnFunction onDepositFail)
    {
        if (!IsSignedIn)
        {
            Debug.LogWarning("Cannot load state. User not logged in.");
            if (onDepositFail != null)
            {
                onDepositFail();
            }
            return;
        }

        this.onDepositSuccess = onDepositSuccess;
        this.onDepositFail = onDepositFail;

        // Kept so that a retry from Fail deposits the same amount.
        currentDeposit = depositAmount;

        lastRequest = ELastRequest.DEPOSIT;
        depositCurrency = new LUFAPI.net.friends.DepositCurrency(currentDeposit);
        depositCurrency.setListeners(new FriendsEvent(onSuccessfulDeposit),                // 200
                                     new FriendsEvent(Fail),                                  // fail
                                     new FriendsEvent(UserSignedIn),                          // fail
                                     new FriendsEvent(UserNotSignedIn));                      // fail
        Debug.LogError("depositing currency...");
        depositCurrency.execute();
    }

    /// <summary>
    /// The success log line comes before the error check, so it appears even when the response is
    /// sent on to Fail.
    /// </summary>
    private void onSuccessfulDeposit(FriendsEventData eData)
    {

        Debug.LogError("...deposit successful");
        if (eData.ErrorText.Length > 0 && eData.ErrorText != "Response was empty")
        {
            if (DO_DEBUG)
            {
                UnityEngine.Debug.LogError("LUF ERROR LOADING DATA");
            }
            Fail(eData);
            return;
        }

        attempts = 1; // on sucessful load (data retrieved), reset attempts count, for next command.

        lastRequest = ELastRequest.NOTHING; // no need to handle in the future !


        if (onDepositSuccess != null)
        {
            onDepositSuccess();
        }
    }

    // FRIENDS

    public void GetFriendshipList(ReturnFunction onFriendshipListSuccess, ReturnFunction onFriendshipListFail)
    {
        Debug.Log("----------------getting friendship list..");
        // Same guard as the other service calls: not signed in means an immediate fail callback
        // and no request.
        if (!IsSignedIn)
        {
            Debug.LogWarning("Cannot load GetFriendshipList. User not logged in.");
            if (onFriendshipListFail != null)
            {
                onFriendshipListFail();
            }
            return;
        }

        this.onFriendshipListSuccess = onFriendshipListSuccess;
        this.onFriendshipListFail = onFriendshipListFail;

        lastRequest = ELastRequest.FRIENDSHIPLIST;
        getFriendshipList = new LUFAPI.net.friends.GetFriendshipList();
        getFriendshipList.setListeners(new FriendsEvent(onSuccessfulFriendshipList),                // 200
                                     new FriendsEvent(Fail),                                  // fail
                                     new FriendsEvent(UserSignedIn),                          // fail
                                     new FriendsEvent(UserNotSignedIn));                      // fail
        getFriendshipList.execute();
    }

    /// <summary>
    /// Keeps both the friends array from the request object and the raw response XML, then reports
    /// success.
    /// </summary>
    private void onSuccessfulFriendshipList(FriendsEventData eData)
    {
        Debug.Log("---------------- ...onSuccessfulFriendshipList");

        if (eData.ErrorText.Length > 0 && eData.ErrorText != "Response was empty")
        {
            if (DO_DEBUG)
            {
                UnityEngine.Debug.LogError("LUF ERROR LOADING DATA");
            }
            Fail(eData);
            return;
        }

        attempts = 1; // on sucessful load (data retrieved), reset attempts count, for next command.

        lastRequest = ELastRequest.NOTHING; // no need to handle in the future !

        friendsList = getFriendshipList.friends;

        this.xmlFriendshipList = eData.XmlData;

        Debug.Log("----------------onFriendshipListSuccess = " + onFriendshipListSuccess);

        if (onFriendshipListSuccess != null)
        {
            onFriendshipListSuccess();
        }
    }

    // PROPERTIES

    public bool IsSignedIn
    {
        get
        {
            // Only SIGNED_IN counts; PENDING and NOT_SIGNED_IN both read as false.
            return isSignedIn == ESignedIn.SIGNED_IN;
        }
    }

    /// <summary>
    /// Final step of the login chain. The user account save is loaded first, and any friend entries
    /// are then only unescaped and written to the log.
    /// </summary>
    private void OnGetFriendshipListSuccess()
    {
        Debug.Log("OnGetFriendshipListSuccess");
        Facades<UserAccountFacade>.Instance.LoadGame();

        if (Instance.friendsList == null || Instance.friendsList.Length==0) // no avatar data
        {
            Debug.LogWarning("--------------------------------No Friend Avatar data");
            return;
        }

        AvatarFacade facade = Facades<AvatarFacade>.Instance;

        Debug.Log("--------FRIENDS' DATA-------------");
        foreach (string data in Instance.friendsList)
        {
            XmlDocument xmlDoc = new XmlDocument();

            // Same entity unescape as the slot getters, with "&amp;" replaced last.
            string myStr = data.Replace("&lt;", "<")
            .Replace("&gt;", ">")
            .Replace("&quot;", "\"")
            .Replace("&amp;", "&");
            Debug.Log("FriendData [" + myStr + "]");
        }

    }

    /// <summary>
    /// A failed friends list still loads the user account save, so the login chain ends in LoadGame
    /// either way.
    /// </summary>
    private void OnGetFriendshipListFail()
    {
        Debug.LogError("--------------------------Friend Avatar data failed");
        Facades<UserAccountFacade>.Instance.LoadGame();
    }
}
