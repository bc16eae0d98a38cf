/*
 * Checks the player's start. Player.Boot instantiates the game prefab, and that builds the node
 * tree and hangs every facade under one root before any frame runs. Stepping half a second of
 * frames then starts the flow at Intro and loads the Parlour level. The order of start-up is read
 * from the positions of log lines in the page's call list. The second test shows that a null slot
 * among the web launch prefabs is skipped.
 */
using System.Collections.Generic;
using TorroNor;
using UnityEngine;
using Xunit;

public class StartTests {
	// the root of the tree a node hangs in
	static Neuron Top(Neuron n) {
		while (n.getParent() != null) n = n.getParent();
		return n;
	}

	// where the page heard a log line (every log line reaches it through ExternalMessageHandler)
	static int Heard(string line) {
		// IndexOf gives the first occurrence, and -1 fails with the missing line named.
		int at = Application.ExternalCalls.IndexOf("DebugLog(" + line + ")");
		Assert.True(at >= 0, "the page did not hear: " + line);
		return at;
	}

	[Fact]
	public void PlayerBootBuildsTheTreeLoadsTheFlowAndTheParlour() {
		Player.Boot(Player.FindResources());

		// TorroNorRef instantiated the prefab, whose Awake built, registered and initialised the tree
		TorroNorBehaviour torroNor = (TorroNorBehaviour)Object.FindObjectOfType(typeof(TorroNorBehaviour));
		TorroNorRoot root = torroNor.RootNeuron;
		Assert.Equal("TorroNor(Clone)", torroNor.name);
		Assert.Same(root, Facades<TorroNorRoot>.Instance);
		// Each facade's topmost ancestor must be the same root, so none sits in a separate tree.
		foreach (Neuron facade in new Neuron[] { Facades<GUILayoutFacade>.Instance, Facades<GUIRenderFacade>.Instance, Facades<LocalisationFacade>.Instance,
				Facades<AudioFacade>.Instance, Facades<GameItemFacade>.Instance, Facades<GameDataFacade>.Instance, Facades<UserAccountFacade>.Instance,
				Facades<AvatarFacade>.Instance, Facades<PlayerDataFacade>.Instance, Facades<SaveDataFacade>.Instance, Facades<TrackingFacade>.Instance })
			Assert.Same(root, Top(facade));
		Assert.Equal(8, Facades<GameDataFacade>.Instance.petsAvailable.Count);
		Assert.NotNull(Facades<AvatarFacade>.Instance["Nina"]);
		Assert.Contains("SetBuildNumber(0.1.0)", Application.ExternalCalls);

		// localisation loaded (language from config) and released the boot
		Assert.True(root.LocalisationLoaded);
		Assert.Equal("EN_UK", Facades<LocalisationFacade>.Instance.Language);
		Assert.Equal("EN_UK|DE", Facades<LocalisationFacade>.Instance.GetMetadata("Languages", "list").Text);
		// Before any frame, "Initialising Game" has not been logged, so booting alone does not
		// start the game.
		Assert.Equal(-1, Application.ExternalCalls.IndexOf("DebugLog(Initialising Game)"));

		Scene.Run(0.5f, Player.FRAME);

		// the flow reached its start location and the layout facade heard it; the parlour loaded
		FlowFacade flow = Facades<FlowFacade>.Instance;
		Assert.Same(root, Top(flow));
		Assert.Equal("Intro", flow.CurrentLocation);
		Assert.Null(flow.PreviousLocation);
		int screens = Heard("Loading Screens"), game = Heard("Initialising Game"), start = Heard("Starting Flow");
		// The double space is the empty previous location in "From  to Intro".
		int layout = Heard("GUI Layout Facade: Flow Location Has Changed From  to Intro via link FlowFacade.CurrentLocation");
		int parlour = Heard("Loading Parlour"), level = Heard("Adding scene: Parlour");
		// Strictly rising positions prove the start-up order.
		Assert.True(screens < game && game < start && start < layout && layout < parlour && parlour < level);
		Assert.Equal(new List<string> { "Parlour" }, Application.LoadedLevels);
	}

	[Fact]
	public void AnEmptySlotInTheWebLaunchPrefabsIsSkippedAndTheGameStillStarts() {
		Player.Boot(Player.FindResources());
		GameObject screen = new GameObject("Screen");
		((TorroNorBehaviour)Object.FindObjectOfType(typeof(TorroNorBehaviour))).launchPrefabs_Web = new GameObject[] { null, screen };
		Scene.Run(0.5f, Player.FRAME);
		Assert.NotNull(GameObject.Find("Screen(Clone)"));
		Heard("Initialising Game");
		Assert.Equal("Intro", Facades<FlowFacade>.Instance.CurrentLocation);
	}
}
