using System.Collections.Generic;
using System.Linq;
using TorroNor;
using UnityEngine;
using Xunit;

// Issue 4, job 5: the flow's location changes reach GUILayoutFacade, which shows and hides docks by the
// overlay and modal rules and tells the screen's own GameObject.
public class LocationChangeTests {
	// a screen script: what OnLocationChange and sendMessageToScreen bring
	public class ScreenScript : MonoBehaviour {
		public List<string[]> changes = new List<string[]>();
		public int pings;
		void OnLocationChange(string[] args) { changes.Add(args); }
		void Ping() { pings++; }
	}

	const string Flow = @"<FlowFacade name=""flowFacade"">
		<node name=""Menu""><node name=""Other"" value=""Other""/><node name=""Popup"" value=""Popup""/></node>
		<node name=""Other""><node name=""Back"" value=""Menu""/></node>
		<node name=""Popup""><node name=""Dialog"" value=""Dialog""/></node>
		<node name=""Dialog""><node name=""Dialog2"" value=""Dialog2""/></node>
		<node name=""Dialog2""><node name=""Lost"" value=""Nowhere""/></node>
		<node name=""Nowhere""/>
	</FlowFacade>";

	static GUIEd_Screen Screen(string name, bool overlay = false, bool modal = false) {
		GUIEd_Screen s = GuiScene.Screen(name, e => { e.isActive = false; e.overlay = overlay; e.modal = modal; });
		GuiScene.Obj(s, "button", o => o.forceButton = true);
		return s;
	}

	static bool Shown(GUIEd_Screen s) { return s._object.active; }
	static bool Live(GUIEd_Screen s) { return s._object.interactive; }
	static bool ButtonOn(GUIEd_Screen s) { return s.GetComponentsInChildren<GUIEd_Object>().Single().button.Enabled; }

	[Fact]
	public void FlowChangesShowAndHideDocksByTheOverlayAndModalRules() {
		TorroNorRoot root = GuiScene.Boot();
		GUIEd_Screen menu = Screen("Menu"), other = Screen("Other"), popup = Screen("Popup", true), dialog = Screen("Dialog", true, true), dialog2 = Screen("Dialog2", true, true);
		ScreenScript script = menu.gameObject.AddComponent<ScreenScript>();
		GuiScene.Start(menu, other, popup, dialog, dialog2);
		Assert.False(Shown(menu));
		Assert.False(ButtonOn(menu));

		// the scene's initialiser starts the flow as TorroNorBehaviour.Load calls it
		GameObject init = new GameObject("SceneInitialise");
		init.AddComponent<FlowLoader>().flowXml = new TextAsset(Flow);
		init.GetComponent<FlowLoader>().startLocation = "Menu";
		init.AddComponent<FriendsSceneInitialise>();
		Scene.Run(0.5f);
		FlowFacade flow = Facades<FlowFacade>.Instance;
		Assert.Equal("Menu", flow.CurrentLocation);
		Assert.True(Shown(menu) && Live(menu) && ButtonOn(menu));
		Assert.Equal(new[] { null, "FlowFacade.CurrentLocation" }, script.changes.Single());

		// a plain screen hides the previous one; coming back tells the screen where from and by which link
		flow.FollowLink("Other");
		Assert.False(Shown(menu) || ButtonOn(menu));
		Assert.True(Shown(other) && ButtonOn(other));
		Neuron follow = Extensions.CreateMessage("followLink");
		follow.setValue("link", "Back");
		root.getNeuron("flowFacade").message(follow);
		Assert.False(Shown(other));
		Assert.True(Shown(menu) && ButtonOn(menu));
		Assert.Equal(new[] { "Other", "Back" }, script.changes.Last());

		// an overlay keeps the previous screen shown and live
		flow.FollowLink("Popup");
		Assert.True(Shown(menu) && ButtonOn(menu) && Shown(popup) && ButtonOn(popup));
		// a modal overlay keeps it shown but not interactive
		flow.FollowLink("Dialog");
		Assert.True(Shown(popup) && Shown(dialog) && ButtonOn(dialog));
		Assert.False(Live(popup) || ButtonOn(popup));
		Assert.True(Shown(menu) && ButtonOn(menu));
		// a modal over a modal hides it
		flow.FollowLink("Dialog2");
		Assert.False(Shown(dialog) || ButtonOn(dialog));
		Assert.True(Shown(dialog2));
		// a location without a dock is an error and leaves the screens as they are
		List<string> errors = new List<string>();
		Application.RegisterLogCallback((text, stack, type) => { if (type == LogType.Error) errors.Add(text); });
		flow.FollowLink("Lost");
		Assert.Equal("Nowhere not found", errors.Single());
		Assert.True(Shown(dialog2) && ButtonOn(dialog2));

		// sendMessageToScreen reaches the screen's script
		Neuron send = Extensions.CreateMessage("sendMessageToScreen");
		send.setValue("screen", "Menu");
		send.setValue("unityMessage", "Ping");
		GuiScene.Layout.message(send);
		Assert.Equal(1, script.pings);
	}
}
