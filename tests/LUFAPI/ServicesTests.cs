/*
 * Runs the player's remote-service paths against a local StateServer: sign-in, loading the common
 * and parlour saves, buying, deposits, the toplist, the login URL, retries and failures. Each test
 * gets a fresh server on a free port and a throwaway prefs directory. The constructor boots the
 * first scene and rewrites the config URLs to that port. It then resets the static sign-in flag
 * and request cache and builds a LegoAPI. Tests then drive UserAccountFacade, GameDataFacade or
 * LegoAPI and call StoryScene.Settle so queued requests finish before anything is asserted on the
 * server or the facades.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security;
using System.Threading;
using System.Xml;
using LUFAPI.application;
using LUFAPI.net.request;
using LUFAPI.net.stateservice;
using StandIn;
using TorroNor;
using UnityEngine;
using Xunit;

namespace Tests.LUFAPI {
  // The remote services as the player meets them: the first scene built by Player.Boot, the root XML's
  // service URLs pointed at the stand-in server on a free port, page messages through Player.Deliver.
  public class ServicesTests : IDisposable {
    /// <summary>
    /// xUnit builds a new instance for each test, so each test has its own server and its own
    /// users, states and balances.
    /// </summary>
    StateServer server = new StateServer();
    /// <summary>
    /// A unique temp directory per instance keeps PlayerPrefs from leaking between tests; Dispose
    /// deletes it.
    /// </summary>
    string prefs = Path.Combine(Path.GetTempPath(), "TorroNorServices" + Guid.NewGuid().ToString("N"));

    public ServicesTests() {
      // Registers both slots with their keys. A key that differs from the client's makes replies
      // unreadable, which is how the retry test forces failures by re-adding common.
      server.AddGame("common", "YOUR-COMMON-STATE-GAME-ID");
      server.AddGame("parlour", "YOUR-PARLOUR-STATE-GAME-ID");
      server.User = "tester";
      // Port 0 lets the system pick a free port, which is read back through server.Port.
      server.Start(0);
      Directory.CreateDirectory(prefs);
      Player.Boot(Player.FindResources(), prefs);
      foreach (Neuron service in Facades<TorroNorRoot>.Instance.getChild("config"))
        foreach (Neuron setting in service)
          if (setting.Text != null) setting.Text = setting.Text.Replace(":8787/", ":" + server.Port + "/");
      // what a run starts with: no sign-in known, no cached state, a LegoAPI reading this config
      AStateServiceRequest.IsSignedIn = false;
      // Without clearing, a GetState could be answered from an earlier test's cached save instead
      // of reaching this server.
      AStateServiceRequest.clearCache();
      // Built after the URL rewrite so that it reads the rewritten config.
      new LegoAPI();
      // played on until the flow has started, as in the player; before that the flow facade is an earlier boot's
      Scene.Run(0.5f, Player.FRAME);
    }

    /// <summary>
    /// Stops the server first, then removes the prefs directory and everything in it.
    /// </summary>
    public void Dispose() {
      server.Stop();
      Directory.Delete(prefs, true);
    }


    // The MainMenu screen, which LegoAPI tells of a new balance (a launch prefab of the first scene).
    static MainMenu Menu() {
      // Built inactive so that MainMenu's startup callbacks, which run on activation, find white,
      // its image and petIcons already assigned.
      GameObject menu = new GameObject("MainMenu");
      menu.SetActive(false);
      menu.AddComponent<GUIEd_Screen>();
      MainMenu main = menu.AddComponent<MainMenu>();
      GameObject white = new GameObject("white");
      white.transform.parent = menu.transform;
      main.white = white.AddComponent<GUIEd_Object>();
      main.white.image = new Texture2D(4, 4, TextureFormat.ARGB32, false) { name = "white" };
      // An empty array, so there are no pet icons to refresh.
      main.petIcons = new PetIcon[0];
      menu.SetActive(true);
      return main;
    }

    // The player's girl as the parlour scene holds her: a model with one mesh per part, and her animations.
    static GameObject Girl(string name) {
      // Built inactive, like Menu, so the Girl component's startup sees the tag, the part meshes,
      // the clips and startAnim already in place.
      GameObject girl = new GameObject(name);
      girl.SetActive(false);
      girl.tag = "Girl";
      foreach (string part in new[] { "H_Loose_curl", "T_Body", "L_Layered_Miniskirt", "S_Boots", "Head" }) {
        GameObject mesh = new GameObject(part);
        mesh.AddComponent<SkinnedMeshRenderer>().material = new Material((Shader)null);
        mesh.transform.parent = girl.transform;
      }
      Animation animation = girl.AddComponent<Animation>();
      foreach (string clip in new[] { "nina@bored", "nina@walking_8", "nina@joyful_jump", "nina@dance", "nina@wave", "nina@wave_backwards", "nina@turn_180", "nina@turn_180_BACK" })
        animation.AddClip(new AnimationClip { name = clip }, clip);
      Girl g = girl.AddComponent<Girl>();
      g.startAnim = new AnimationClip { name = "nina@bored" };
      // Sign-in later registers the loaded common save in AvatarFacade under this name, which the
      // dressing test looks up as "Custom".
      g.avatarName = "Custom";
      girl.SetActive(true);
      return girl;
    }

    [Fact]
    public void SignInFromThePageFetchesTheBalanceTheFriendsAndTheSaves() {
      // Seeds the account: a balance of 120, one friend bob with a common save, and a completed
      // parlour save. The tester gets no common save.
      server.SetBalance("tester", 120);
      server.AddFriend("tester", "bob");
      server.SetState("bob", "common", "0", "0", "<save><name>Bob</name></save>");
      server.SetState("tester", "parlour", "0", "0", "<save><Completed>true</Completed></save>");
      MainMenu menu = Menu();
      Engine.Step(Player.FRAME);

      // The page's sign-in message, delivered as the browser would deliver it; Settle then lets
      // the balance, friends and save requests finish.
      Player.Deliver("ExternalMessageHandler OnLEGOSignInComplete 1");
      StoryScene.Settle();

      LegoAPI api = LegoAPI.Instance;
      Assert.True(api.IsSignedIn);
      Assert.Equal("tester", PlayerPrefs.GetString("Previous Username"));
      Assert.Equal(120, Facades<GameDataFacade>.Instance.cash);
      Assert.True(menu.doUpdateBallance);
      // The friends list holds bob's common save escaped once with SecurityElement.Escape.
      Assert.Equal(new[] { SecurityElement.Escape("<save><name>Bob</name></save>") }, api.friendsList);
      // The tester has no common state, so the loaded common save is the empty "<save></save>".
      Assert.Equal("<save></save>", api.xmlStringLoaded);
      Assert.Equal("<save><Completed>true</Completed></save>", api.xmlStringGameLoaded);

      // nobody signed in: the check ends not signed in and tells the caller
      new LegoAPI();
      // Resets both the client's and the server's sign-in, so CheckLogIn must end not signed in
      // and call its callback exactly once.
      AStateServiceRequest.IsSignedIn = false;
      server.User = null;
      int notSignedIn = 0;
      Facades<UserAccountFacade>.Instance.CheckLogIn(() => notSignedIn++);
      StoryScene.Settle();
      Assert.Equal(1, notSignedIn);
      Assert.Equal(ESignedIn.NOT_SIGNED_IN, LegoAPI.Instance.isSignedIn);
    }

    [Fact]
    public void TheCommonSlotDressesThePlayersGirlAndTheParlourSlotGivesWhatIsOwned() {
      // The parlour save lists Cat and Dog as owned, along with A_Starpin, and marks the game
      // completed.
      server.SetState("tester", "parlour", "0", "0", "<save><FreestylePets>Cat,Dog</FreestylePets><FreestyleAccessories>A_Starpin</FreestyleAccessories><Completed>true</Completed></save>");
      Menu();
      GameObject girl = Girl(UserAccountFacade.PLAYER_PREFAB_NAME);
      Engine.Step(Player.FRAME);
      // not yet signed in, the player's girl wears Nina from the shipped data; her save is the common slot
      AvatarItem nina = girl.GetComponent<Girl>().avatar;
      Assert.Same(Facades<AvatarFacade>.Instance["Nina"], nina);
      // The tester's common save is Nina's saveString, so after sign-in the girl's avatar comes
      // from the server rather than the shipped data.
      server.SetState("tester", "common", "0", "0", "<save>" + nina.saveString() + "</save>");

      Facades<UserAccountFacade>.Instance.CheckLogIn();
      StoryScene.Settle();

      AvatarItem custom = Facades<AvatarFacade>.Instance["Custom"];
      Assert.NotNull(custom);
      Assert.Same(custom, girl.GetComponent<Girl>().avatar);
      Assert.Equal("", custom.hairAccessoryName);
      GameDataFacade data = Facades<GameDataFacade>.Instance;
      // Ownership follows FreestylePets: Cat and Dog are listed, Deer is not.
      Assert.True(data.OwnsPet(Pet.EPet.Cat) && data.OwnsPet(Pet.EPet.Dog) && !data.OwnsPet(Pet.EPet.Deer));
      Assert.Contains(AccessoryItem.EAccessory.A_Starpin, data.ownedAccessories);
      Assert.True(Facades<UserAccountFacade>.Instance.hasCompleted);
    }

    [Fact]
    public void BuyingSavesTheParlourSlotAndPaysTheTasksPayAndCompletionIsSaved() {
      // Prices as the balance shows them: 100 falls to 60 after the Dog (40), then to 50 after
      // A_Starpin (10); the Wash task then pays 2, giving 52.
      server.SetBalance("tester", 100);
      server.SetState("tester", "parlour", "0", "0", "<save><FreestylePets>Cat</FreestylePets></save>");
      Menu();
      Engine.Step(Player.FRAME);
      Facades<UserAccountFacade>.Instance.CheckLogIn();
      StoryScene.Settle();
      GameDataFacade data = Facades<GameDataFacade>.Instance;

      data.UnlockPet(Pet.EPet.Dog);
      StoryScene.Settle();
      Assert.Equal("<save><FreestylePets>Cat,Dog</FreestylePets></save>", server.State("tester", "parlour", "0", "0"));
      Assert.Equal(60, server.Balance("tester"));
      data.UnlockAccessory(AccessoryItem.EAccessory.A_Starpin);
      StoryScene.Settle();
      // The saved accessory list is the owned set with A_Starpin appended at the end.
      Assert.Contains("<FreestyleAccessories>A_Bow,A_Butterflypin,A_Heartpin,A_Musicnote,A_Rosette,A_Pin,A_Starpin</FreestyleAccessories>", server.State("tester", "parlour", "0", "0"));
      Assert.Equal(50, server.Balance("tester"));
      data.AddWinnings("Wash");
      StoryScene.Settle();
      Assert.Equal(52, server.Balance("tester"));
      Assert.Equal(52, data.cash);
      Facades<UserAccountFacade>.Instance.LogCompleted();
      StoryScene.Settle();
      Assert.EndsWith("<Completed>true</Completed></save>", server.State("tester", "parlour", "0", "0"));

      // not signed in: each fails at once and nothing reaches the services
      new LegoAPI();
      string saved = server.State("tester", "parlour", "0", "0");
      int failed = 0;
      LegoAPI.Instance.SaveParlourGame(new XmlDocument(), null, () => failed++);
      LegoAPI.Instance.WithdrawCurrency(5, null, () => failed++);
      LegoAPI.Instance.DepositCurrency(5, null, () => failed++);
      Assert.Equal(3, failed);
      data.UnlockPet(Pet.EPet.Deer);
      data.AddWinnings("Wash");
      Facades<UserAccountFacade>.Instance.LogCompleted();
      // No UnityUrlRequest exists and the server's state and balance are unchanged, so none of
      // these calls reached the services.
      Assert.Empty(UnityEngine.Object.FindObjectsOfType(typeof(UnityUrlRequest)));
      Assert.Equal(saved, server.State("tester", "parlour", "0", "0"));
      Assert.Equal(52, server.Balance("tester"));
    }

    [Fact]
    public void ToplistLoginUrlAndALoadAfterASaveFromTheCache() {
      // Bob's score at stage 1 is outside GetToplist(0, 0), so only ann (30) and bob (10) come
      // back, highest first.
      server.AddScore("bob", "common", "0", "0", 10);
      server.AddScore("ann", "common", "0", "0", 30);
      server.AddScore("bob", "common", "1", "0", 99);
      LegoAPI api = LegoAPI.Instance;
      int gotUrl = 0;
      // Only a success callback is given; it runs once, and loginURL is the server's base with
      // "/login" added.
      api.GetLoginURL(() => gotUrl++, null);
      StoryScene.Settle();
      Assert.Equal(1, gotUrl);
      Assert.Equal("http://127.0.0.1:" + server.Port + "/login", api.loginURL);

      GetToplist toplist = new GetToplist(0, 0);
      toplist.execute();
      StoryScene.Settle();
      Assert.Equal(new[] { "ann", "bob" }, Array.ConvertAll(toplist.Scores, s => s.User));
      Assert.Equal(new[] { 30, 10 }, Array.ConvertAll(toplist.Scores, s => s.Value));

      XmlDocument save = new XmlDocument();
      save.LoadXml("<save><FreestylePets>Cat</FreestylePets></save>");
      // Saves at stage 2 and difficulty 1, which the server stores as "2" and "1" under the common
      // slot.
      SaveState saving = new SaveState(save, 2, 1);
      saving.execute();
      StoryScene.Settle();
      Assert.Equal("<save><FreestylePets>Cat</FreestylePets></save>", server.State("tester", "common", "2", "1"));
      // the same stage and difficulty answer from the cache at once, as the service would answer
      string cached = null, served = null;
      GetState load = new GetState(2, 1);
      // getVal("save") yields the save element's inner XML, set here before any Settle because the
      // answer comes from the cache.
      load.setListeners(e => cached = e.getVal("save"), null, null, null);
      load.execute();
      Assert.Equal("<FreestylePets>Cat</FreestylePets>", cached);
      // After clearing the cache, the same load has to reach the server, and its answer must equal
      // the cached one.
      AStateServiceRequest.clearCache();
      load = new GetState(2, 1);
      load.setListeners(e => served = e.getVal("save"), null, null, null);
      load.execute();
      StoryScene.Settle();
      Assert.Equal(cached, served);
    }

    [Fact]
    public void AFailingRequestIsSentThreeTimesBeforeItsFailPathRuns() {
      // Re-adding common with another key makes every reply unreadable. The check is sent three
      // times, and only then does its not-signed-in path run.
      server.AddGame("common", "NOT-THE-CLIENTS-KEY");
      int notSignedIn = 0;

      Facades<UserAccountFacade>.Instance.CheckLogIn(() => notSignedIn++);
      StoryScene.Settle();

      // each try logs the check, and the page hears every log line
      Assert.Equal(3, Application.ExternalCalls.FindAll(c => c == "DebugLog( *********** CHECK SIGN IN ************* )").Count);
      Assert.Equal(1, notSignedIn);
      Assert.Equal(ESignedIn.NOT_SIGNED_IN, LegoAPI.Instance.isSignedIn);
    }

    // nothing listens on port 1: a friends service that cannot be reached fails the request
    const string Unreachable = "http://127.0.0.1:1/friends";

    [Fact]
    public void AWithdrawThatCannotReachTheServiceFails() {
      Menu();
      Engine.Step(Player.FRAME);
      Facades<UserAccountFacade>.Instance.CheckLogIn();
      StoryScene.Settle();
      // Pointed at the unreachable URL only after sign-in, so sign-in itself still succeeds.
      ApplicationSettings.Instance.withdrawUrl = Unreachable;
      int withdrawn = 0, failed = 0;
      LegoAPI.Instance.WithdrawCurrency(5, () => withdrawn++, () => failed++);
      StoryScene.Settle();
      Assert.Equal(0, withdrawn);
      Assert.Equal(1, failed);
    }

    [Fact]
    public void AfterSignInTheBalanceAndTheFriendsListEachFailOnTheirOwnAndTheSavesStillLoad() {
      server.SetState("tester", "parlour", "0", "0", "<save><Completed>true</Completed></save>");
      // Both URLs are unreachable before sign-in. The balance and friends requests each retry
      // three times and then fail on their own, while the parlour save still loads and sets
      // hasCompleted.
      ApplicationSettings.Instance.balanceUrl = ApplicationSettings.Instance.tokenUrl = Unreachable;

      Facades<UserAccountFacade>.Instance.CheckLogIn();
      StoryScene.Settle();

      Assert.Equal(3, Application.ExternalCalls.FindAll(c => c == "DebugLog(************ PRE BALANCE *********************)").Count);
      Assert.Contains("DebugLog(----------Failed to get ballance)", Application.ExternalCalls);
      Assert.Equal(3, Application.ExternalCalls.FindAll(c => c == "DebugLog(----------------getting friendship list..)").Count);
      Assert.Contains("DebugError(--------------------------Friend Avatar data failed)", Application.ExternalCalls);
      Assert.True(Facades<UserAccountFacade>.Instance.hasCompleted);
    }

    [Fact]
    public void ASavesEscapedTextIsUnescapedOnceAndALaterLoadReplacesWhatWasParsed() {
      // The stored text is escaped. One unescape gives "<name>I &lt;3 pets</name>", and parsing
      // that gives the inner text "I <3 pets".
      server.SetState("tester", "common", "0", "0", "<save>" + SecurityElement.Escape("<name>I &lt;3 pets</name>") + "</save>");
      server.SetState("tester", "parlour", "0", "0", "<save><Completed>true</Completed></save>");
      Menu();
      Engine.Step(Player.FRAME);
      Facades<UserAccountFacade>.Instance.CheckLogIn();
      StoryScene.Settle();
      LegoAPI api = LegoAPI.Instance;
      Assert.Equal("I <3 pets", api.loadedCommonXml.InnerText);
      Assert.Equal("true", api.loadedGameXml.InnerText);

      // New server saves for both slots. Loading them again must replace loadedCommonXml, the
      // neuron hierarchy and loadedGameXml, rather than merge into what was parsed before.
      server.SetState("tester", "common", "0", "0", "<save><avatar><name>Bob</name></avatar></save>");
      server.SetState("tester", "parlour", "0", "0", "<save><FreestylePets>Cat</FreestylePets></save>");
      api.LoadCommonGame(null, null);
      StoryScene.Settle();
      api.LoadParlourGame(null, null);
      StoryScene.Settle();
      Assert.Equal("Bob", api.loadedCommonXml.InnerText);
      Assert.Equal("Bob", api.loadedDataNeuronHierarchy.getText("avatar/name"));
      Assert.Equal("Cat", api.loadedGameXml.InnerText);
    }
  }
}
