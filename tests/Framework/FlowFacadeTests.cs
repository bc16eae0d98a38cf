/*
 * Checks a flow of named locations that FlowLoader reads from XML and that the FlowFacade
 * singleton steps through, with a Probe node acting as the screens that receive each
 * onLocationChange message. Boot builds the tree, loads the flow, adds the probe as a change
 * target and then sets the start location. Changes turns what the probe collected into
 * previous>current:link strings.
 */
using System.Linq;
using TorroNor;
using UnityEngine;
using Xunit;

public class FlowFacadeTests {
	/// <summary>
	/// Intro links only to MainMenu. MainMenu's Broken link names a location that does not exist,
	/// and SignIn's Close leads back to MainMenu.
	/// </summary>
	const string FlowXml = "<FlowFacade name=\"flowFacade\">"
		+ "<node name=\"Intro\"><node name=\"Next\" value=\"MainMenu\"/></node>"
		+ "<node name=\"MainMenu\"><node name=\"Sign In\" value=\"SignIn\"/><node name=\"Options\" value=\"SignIn\"/><node name=\"Broken\" value=\"Nowhere\"/></node>"
		+ "<node name=\"SignIn\"><node name=\"Close\" value=\"MainMenu\"/></node></FlowFacade>";

	TorroNorRoot root;
	Probe screens;

	public FlowFacadeTests() {
		Probe.Register();
	}

	// boots the tree, then adds the flow as FriendsSceneInitialise does, with a probe as the screens
	FlowFacade Boot() {
		root = Scene.Root("<root name=\"root\"><node name=\"tick\"/><Probe name=\"screens\"/>"
			+ "<synapse name=\"back\" target=\"/flowFacade\" link=\"Close\"/></root>");
		screens = (Probe)root.getChild("screens");
		FlowLoader loader = new GameObject("Flow").AddComponent<FlowLoader>();
		loader.flowXml = new TextAsset(FlowXml);
		loader.startLocation = "Intro";
		loader.Initialise();
		Facades<FlowFacade>.Instance.AddLocationChangeTarget(screens);
		loader.SetStartLocation();
		return Facades<FlowFacade>.Instance;
	}

	// each onLocationChange the screens got, as "previous>current:link"
	string[] Changes() {
		return screens.Named("onLocationChange").Select(m => m.getText("previousLocation") + ">" + m.getText("currentLocation") + ":" + m.getText("link")).ToArray();
	}

	void Fire(string synapse) {
		root.getChild(synapse).message(Extensions.CreateMessage("send"));
	}

	[Fact]
	public void OnlyKnownLinksToKnownLocationsAreFollowedAndBackStepsAreNotUndone() {
		FlowFacade flow = Boot();
		Assert.Null(flow.PreviousLocation);
		flow.GoBack();
		Assert.True(flow.FollowLink("Next"));
		// "Options" is never followed, even where it exists
		Assert.False(flow.FollowLink("Options"));
		Assert.False(flow.FollowLink("Missing"));
		Assert.False(flow.FollowLink("Broken"));
		flow.CurrentLocation = "MainMenu";
		flow.CurrentLocation = "Nowhere";
		Assert.Equal(2, Changes().Length);

		flow.CurrentLocation = "SignIn";
		Assert.Equal("MainMenu", flow.PreviousLocation);
		// a back message's link goes to the screens
		Fire("back");
		// Close has moved SignIn back to MainMenu. The first GoBack then reaches Intro, not
		// SignIn, with an empty link, and the second finds nothing earlier, since only three
		// changes follow the first two.
		flow.GoBack();
		flow.GoBack();
		Assert.Equal("Intro", flow.CurrentLocation);
		Assert.Null(flow.PreviousLocation);
		Assert.Equal(new[] { "MainMenu>SignIn:FlowFacade.CurrentLocation", "SignIn>MainMenu:Close", "MainMenu>Intro:" }, Changes().Skip(2));
	}
}
