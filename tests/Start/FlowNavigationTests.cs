using System.Collections.Generic;
using TorroNor;
using UnityEngine;
using Xunit;

// Issue 5, job 2: the flow moves by followLink/back/clearHistory messages (synapses aimed at /flowFacade,
// as the screens' events send them), FollowLink calls and the debug menu's buttons.
public class FlowNavigationTests {
	static void Send(TorroNorRoot root, string synapseXml) {
		((Synapse)root.add(synapseXml)).Send();
	}

	[Fact]
	public void MessagesCallsAndTheDebugMenuMoveTheFlowWithHistoryAndMetrics() {
		TorroNorRoot root = PlayerScene.Boot();
		FlowFacade flow = Facades<FlowFacade>.Instance;
		Send(root, "<synapse name=\"followLink\" target=\"/flowFacade\" link=\"Main Menu\"/>");
		Assert.True(flow.FollowLink("Shop"));
		Assert.Equal("Shop", flow.CurrentLocation);
		Assert.Equal("MainMenu", flow.PreviousLocation);
		// MainMenu and Shop name tracker metrics
		Assert.Equal(new[] { "CustomMetric(MainMenu,)", "ForceSend()", "CustomMetric(Shop,)", "ForceSend()" }, Playtomic.Log.Calls.GetRange(4, 4));

		// the debug menu: the location, back, then one button per child of the location
		Engine.Step(Player.FRAME);
		Assert.Equal(new List<string> { "Label:Current Location: Shop", "Button:../", "Button:trackerManager", "Button:Play", "Button:Main Menu" }, GUILayout.drawn);
		GUILayout.clicks.Add("../");
		Engine.Step(Player.FRAME);
		Assert.Equal("MainMenu", flow.CurrentLocation);
		GUILayout.clicks.Add("Sign In");
		Engine.Step(Player.FRAME);
		Assert.Equal("Sign In", flow.CurrentLocation);

		Send(root, "<synapse name=\"back\" target=\"/flowFacade\"/>");
		Assert.Equal("MainMenu", flow.CurrentLocation);
		Send(root, "<synapse name=\"clearHistory\" target=\"/flowFacade\"/>");
		Assert.Null(flow.PreviousLocation);

		// no menu while ShowFlowDebug is off
		flow.ShowFlowDebug = false;
		GUILayout.drawn.Clear();
		Engine.Step(Player.FRAME);
		Assert.Empty(GUILayout.drawn);
	}

	[Fact]
	public void BackIsGreyedWithoutHistoryAndLogsNoMetricWhileEveryVisitDoes() {
		PlayerScene.Boot();
		FlowFacade flow = Facades<FlowFacade>.Instance;
		// at the start there is no history: a click on ../ is not taken, the buttons after it are
		GUILayout.clicks.Add("../");
		GUILayout.clicks.Add("Main Menu");
		Engine.Step(Player.FRAME);
		Assert.Equal("MainMenu", flow.CurrentLocation);
		Assert.Equal(new List<string> { "../" }, GUILayout.clicks);
		GUILayout.clicks.Clear();

		flow.FollowLink("Shop");
		flow.GoBack();
		flow.FollowLink("Shop");
		Assert.Equal(new[] { "MainMenu", "Shop", "Shop" }, Playtomic.Log.Calls.FindAll(c => c.StartsWith("CustomMetric")).ConvertAll(c => c.Substring(13, c.Length - 15)));
	}
}
