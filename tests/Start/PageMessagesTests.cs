/*
 * Drives messages from the page into the game and reads what the game sends back. Player.Deliver
 * hands an "object method argument" line to ExternalMessageHandler, and Application.ExternalCalls
 * records every call made to the page. The first test covers clearing the local save, restart and
 * quit moving to Results only from the game screen, and the sign-in check running only on a true
 * argument. It also checks that each log kind reaches the page under its own call. The second test
 * shows that a later copy of the handler is removed while the first keeps forwarding.
 */
using TorroNor;
using UnityEngine;
using Xunit;

// Issue 5, job 5: what the page sends to ExternalMessageHandler, and what reaches the page through
// ExternalCall.
public class PageMessagesTests {
	[Fact]
	public void PageMessagesClearTheSaveEndTheGameAndStartSignInAndEveryLogLineReachesThePage() {
		TorroNorRoot root = PlayerScene.Boot();
		FlowFacade flow = Facades<FlowFacade>.Instance;
		Assert.Contains("SetBuildNumber(0.1.0)", Application.ExternalCalls);

		// Saving first gives the clear something to remove.
		Facades<SaveDataFacade>.Instance.Save(root.getChild("playerData"));
		Assert.NotEmpty(SaveDataFacade.GetLocalSaveData());
		Player.Deliver("ExternalMessageHandler ClearLocalSave 1");
		Assert.Empty(SaveDataFacade.GetLocalSaveData());

		// restart and quit go to Results only from the game screen
		Player.Deliver("ExternalMessageHandler RestartGame 1");
		Assert.Equal("Intro", flow.CurrentLocation);
		flow.CurrentLocation = "Game Screen";
		Player.Deliver("ExternalMessageHandler RestartGame 1");
		Assert.Equal("Results", flow.CurrentLocation);
		// Going back returns to Game Screen, so QuitGame can move to Results again.
		flow.GoBack();
		Player.Deliver("ExternalMessageHandler QuitGame 0");
		Assert.Equal("Results", flow.CurrentLocation);

		Player.Deliver("ExternalMessageHandler OnLEGOSignInComplete 0");
		Assert.DoesNotContain("DebugLog(Checking if logged in ... )", Application.ExternalCalls);
		Player.Deliver("ExternalMessageHandler OnLEGOSignInComplete 1");
		Assert.Contains("DebugLog(Checking if logged in ... )", Application.ExternalCalls);

		// every log line, by its kind
		Application.ExternalCalls.Clear();
		flow.FollowLink("Nowhere");
		// No object is named Nobody, so delivery logs an error and the page hears it as
		// DebugError.
		Player.Deliver("Nobody Listens");
		Assert.Equal(new[] { "DebugWarning(Cannot follow unknown link: Nowhere)", "DebugError(SendMessage: object Nobody not found!)" }, Application.ExternalCalls);
	}

	[Fact]
	public void ACopyOfTheHandlerLoadedLaterGoesAndTheFirstKeepsForwardingTheLog() {
		PlayerScene.Boot();
		new GameObject(Player.PAGE_OBJECT).AddComponent<ExternalMessageHandler>();
		Engine.Step(Player.FRAME);
		Assert.Single(Object.FindObjectsOfType(typeof(ExternalMessageHandler)));
		Application.ExternalCalls.Clear();
		Player.Deliver("ExternalMessageHandler QuitGame 2");
		// The remaining handler logs each delivered message as DebugLog.
		Assert.Equal(new[] { "DebugLog(QuitGame 2)" }, Application.ExternalCalls);
	}
}
