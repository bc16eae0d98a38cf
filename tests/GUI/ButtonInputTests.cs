using System.Collections.Generic;
using System.Linq;
using TorroNor;
using UnityEngine;
using Xunit;

/// <summary>
/// Objects with a rect, and with the empty signal senders Unity's serializer gives each one (Over
/// reaches the delegates only when a sender exists); the mouse in GUI pixels (y down).
/// </summary>
public static class GuiInput {
	public static GUIEd_Object Obj(Component parent, string name, float x, float y, float w, float h, System.Action<GUIEd_Object> set = null) {
		return GuiScene.Obj(parent, name, o => {
			o.xoffset = x; o.yoffset = y; o.width = w; o.height = h;
			o.onOverSignals = Signals(); o.onLeaveSignals = Signals(); o.onPressSignals = Signals();
			o.onReleaseSignals = Signals(); o.onHeldSignals = Signals();
			if (set != null) set(o);
		});
	}

	public static SignalSender Signals(GameObject receiver = null, string action = "OnSignal", float delay = 0) {
		return new SignalSender { receivers = receiver == null ? new ReceiverItem[0] : new[] { new ReceiverItem { receiver = receiver, action = action, delay = delay } } };
	}

	/// <summary>An event list whose one synapse asks the layout facade to send a message to a screen's script.</summary>
	public static GUIEd_Event[] ToScreen(string screen, string message) {
		GUIEd_EventArg[] args = { new GUIEd_EventArg { key = "screen", value = screen }, new GUIEd_EventArg { key = "unityMessage", value = message } };
		return new[] { new GUIEd_Event { target = "/guiLayout", message = "sendMessageToScreen", arguments = args } };
	}

	/// <summary>One frame with the mouse at (x, y) and the left button as given.</summary>
	public static void Mouse(float x, float y, bool down) {
		Input.mousePosition = new Vector3(x, Screen.height - y, 0);
		Input.SetMouseButton(0, down);
		Engine.Step(0.1f);
	}

	public static void Click(float x, float y) {
		Mouse(x, y, true);
		Mouse(x, y, false);
	}
}

/// <summary>A screen script that notes the messages it gets.</summary>
public class ScreenLog : MonoBehaviour {
	public List<string> got = new List<string>();
	void OnPlay() { got.Add("OnPlay"); }
	void OnLeft() { got.Add("OnLeft"); }
	void OnSignal() { got.Add("OnSignal"); }
}

// Issue 4, job 4 (buttons) and the enable rules: GUIInputButton on each tick, the GUIEd_Object's events,
// signals and delegates, and the Button scripts.
public class ButtonInputTests {
	static List<string> Sounds() {
		return GameObject.Find("Audio Controller").GetComponent<AudioSource>().oneShots.Select(s => s.Key.name).ToList();
	}

	static void Library(params string[] sounds) {
		new GameObject("Sounds").AddComponent<AudioLibrary>().audioClips = sounds.Select(s => new AudioClip { name = s }).ToArray();
	}

	[Fact]
	public void TheMouseOverAButtonReachesItsEventsSignalsAndButtonScript() {
		GuiScene.Boot("<AudioFacade name=\"audio\"/>");
		Library("over", "down", "up", "out");
		GUIEd_Screen menu = GuiScene.Screen("Menu");
		ScreenLog log = menu.gameObject.AddComponent<ScreenLog>();
		GUIEd_Object play = GuiInput.Obj(menu, "Play", 100, 100, 200, 50, o => {
			o.onPressEvents = GuiInput.ToScreen("Menu", "OnPlay");
			o.onReleaseSignals = GuiInput.Signals(menu.gameObject, "OnSignal", 0.25f);
			o.dragOnHeld = false;
		});
		Button button = play.gameObject.AddComponent<Button>();
		button.overSound = "over"; button.downSound = "down"; button.releaseSound = "up"; button.outSound = "out";
		GUIEd_Object over = GuiInput.Obj(play, "Rollover", 0, 0, 200, 50);
		GUIEd_Object down = GuiInput.Obj(play, "Down", 0, 0, 200, 50);
		GuiScene.Start(menu);

		GuiInput.Mouse(10, 10, false);
		Assert.False(over._object.visible);
		GuiInput.Mouse(150, 120, false);
		Assert.True(over._object.visible);
		GuiInput.Mouse(150, 120, true);
		Assert.True(down._object.visible);
		Assert.False(over._object.visible);
		Assert.Equal(new[] { "OnPlay" }, log.got);
		GuiInput.Mouse(150, 120, true);
		GuiInput.Mouse(150, 120, false);
		Assert.False(down._object.visible);
		Assert.Equal(new[] { "OnPlay" }, log.got);
		Scene.Run(0.3f);
		Assert.Equal(new[] { "OnPlay", "OnSignal" }, log.got);
		GuiInput.Mouse(500, 500, false);
		Assert.False(over._object.visible);
		Assert.Equal(new[] { "over", "down", "up", "over", "out" }, Sounds());
	}

	[Fact]
	public void LockedButtonsIgnoreTheMouseLinkButtonsOpenTheirLinkSoundButtonsToggleSound() {
		GuiScene.Boot("<AudioFacade name=\"audio\"/>");
		Library("click");
		Facades<TorroNorRoot>.Instance.setValue("config/shop", "http://shop.example/");
		GUIEd_Screen menu = GuiScene.Screen("Menu");
		GUIEd_Object locked = GuiInput.Obj(menu, "Locked", 0, 0, 100, 100);
		Button lockedButton = locked.gameObject.AddComponent<Button>();
		lockedButton.downSound = "click";
		GUIEd_Object link = GuiInput.Obj(menu, "Link", 200, 0, 100, 100);
		link.gameObject.AddComponent<LinkButton>().linkId = "shop";
		GUIEd_Object sound = GuiInput.Obj(menu, "Sound", 400, 0, 100, 100);
		sound.gameObject.AddComponent<SoundButton>();
		foreach (GUIEd_Object o in new[] { locked, link, sound })
			foreach (string state in new[] { "Rollover", "Down", "Locked", "Cross" }) GuiInput.Obj(o, state, 0, 0, 100, 100);
		GuiScene.Start(menu);

		lockedButton.isLocked = true;
		Assert.True(locked.transform.Find("Locked").GetComponent<GUIEd_Object>()._object.visible);
		GuiInput.Mouse(50, 50, false);
		GuiInput.Mouse(50, 50, true);
		Assert.False(locked.transform.Find("Down").GetComponent<GUIEd_Object>()._object.visible);
		Assert.Empty(Sounds());

		GuiInput.Mouse(250, 50, false);
		GuiInput.Mouse(250, 50, true);
		GuiInput.Mouse(250, 50, true);
		GuiInput.Mouse(250, 50, false);
		Assert.Equal(new[] { "http://shop.example/" }, Application.OpenedURLs);

		Assert.False(sound.transform.Find("Cross").GetComponent<GUIEd_Object>()._object.visible);
		GuiInput.Mouse(450, 50, false);
		GuiInput.Mouse(450, 50, true);
		GuiInput.Mouse(450, 50, true);
		GuiInput.Mouse(450, 50, false);
		Assert.False(Facades<AudioFacade>.Instance.areAllSoundsEnabled);
		Assert.True(sound.transform.Find("Cross").GetComponent<GUIEd_Object>()._object.visible);
	}

	[Fact]
	public void OnlyActiveInteractiveObjectsWithInputTakeTheMouse() {
		GuiScene.Boot();
		GUIEd_Screen menu = GuiScene.Screen("Menu");
		ScreenLog log = menu.gameObject.AddComponent<ScreenLog>();
		System.Action<GUIEd_Object> events = o => { o.onPressEvents = GuiInput.ToScreen("Menu", "OnPlay"); o.onLeaveEvents = GuiInput.ToScreen("Menu", "OnLeft"); o.dragOnHeld = false; };
		GUIEd_Object play = GuiInput.Obj(menu, "Play", 0, 0, 100, 100, events);
		GUIEd_Object hidden = GuiInput.Obj(menu, "Hidden", 200, 0, 100, 100, events);
		GUIEd_Object plain = GuiInput.Obj(menu, "Plain", 400, 0, 100, 100);
		GuiScene.Start(menu);

		// without events, signals, clips or a Button script an object gets no button at all
		Assert.Null(plain._object.tryGetChild("button"));
		// an object a script hid, and every object of a screen made non-interactive (as under a
		// modal) or inactive, passes the mouse by
		hidden._object.active = false;
		GuiInput.Click(250, 50);
		menu._object.interactive = false;
		GuiInput.Click(50, 50);
		menu._object.interactive = true;
		menu._object.active = false;
		GuiInput.Click(50, 50);
		Assert.Empty(log.got);
		// activating the screen activates all its objects again
		menu._object.active = true;
		GuiInput.Click(50, 50);
		GuiInput.Click(250, 50);
		Assert.Equal(new[] { "OnPlay", "OnLeft", "OnPlay" }, log.got);

		// a press held out of the bounds and back in counts as a new press
		GuiInput.Mouse(50, 50, false);
		log.got.Clear();
		GuiInput.Mouse(50, 50, true);
		GuiInput.Mouse(50, 50, true);
		GuiInput.Mouse(150, 50, true);
		GuiInput.Mouse(50, 50, true);
		GuiInput.Mouse(50, 50, false);
		Assert.Equal(new[] { "OnPlay", "OnLeft", "OnPlay" }, log.got);

		// an object deactivated under the mouse still sends its leave
		log.got.Clear();
		GuiInput.Mouse(60, 50, false);
		play._object.active = false;
		Assert.Equal(new[] { "OnLeft" }, log.got);
	}

	[Fact]
	public void TheRightButtonPressesAButtonAndTheMiddleOneDoesNot() {
		GuiScene.Boot();
		GUIEd_Screen menu = GuiScene.Screen("Menu");
		ScreenLog log = menu.gameObject.AddComponent<ScreenLog>();
		GuiInput.Obj(menu, "Play", 0, 0, 100, 100, o => { o.onPressEvents = GuiInput.ToScreen("Menu", "OnPlay"); o.dragOnHeld = false; });
		GuiScene.Start(menu);

		GuiInput.Mouse(50, 50, false);
		foreach (int b in new[] { 2, 1 }) {
			Input.SetMouseButton(b, true);
			Engine.Step(0.1f);
			Input.SetMouseButton(b, false);
			Engine.Step(0.1f);
			Assert.Equal(b == 2 ? new string[0] : new[] { "OnPlay" }, log.got);
		}
	}

	[Fact]
	public void DragOnHeldMovesAnObjectWithinItsParent() {
		GuiScene.Boot();
		GUIEd_Screen menu = GuiScene.Screen("Menu");
		GUIEd_Object track = GuiInput.Obj(menu, "Track", 100, 100, 400, 50);
		GUIEd_Object knob = GuiInput.Obj(track, "Knob", 0, 0, 50, 50, o => o.forceButton = true);
		GuiScene.Start(menu);

		// each step stays inside the knob, which follows the mouse until the track's end
		GuiInput.Mouse(125, 125, true);
		for (int x = 145; x <= 225; x += 20) GuiInput.Mouse(x, 125, true);
		Assert.Equal(100f, knob._object.bounds.xoffset);
		Assert.Equal(0f, knob._object.bounds.yoffset);
		for (int x = 245; x <= 485; x += 20) GuiInput.Mouse(x, 140, true);
		Assert.Equal(new Rect(450, 100, 50, 50), knob._object.screenBounds);
		Assert.Equal(10.0, knob._object.getNumber("dragOverflowX"));
		Assert.Equal(15.0, knob._object.getNumber("dragOverflowY"));
	}

	[Fact]
	public void AButtonLockedBeforeItsFirstUpdateShowsLockedAndIgnoresTheMouse() {
		GuiScene.Boot("<AudioFacade name=\"audio\"/>");
		Library("over");
		GUIEd_Screen menu = GuiScene.Screen("Menu");
		GUIEd_Object buy = GuiInput.Obj(menu, "Buy", 0, 0, 100, 100);
		foreach (string state in new[] { "Rollover", "Down", "Locked" }) GuiInput.Obj(buy, state, 0, 0, 100, 100);
		GuiScene.Start(menu);
		// the script arrives on the built object and is locked at once
		Button button = buy.gameObject.AddComponent<Button>();
		button.overSound = "over";
		button.isLocked = true;
		Assert.True(buy.transform.Find("Locked").GetComponent<GUIEd_Object>()._object.visible);
		GuiInput.Mouse(50, 50, false);
		Assert.False(buy.transform.Find("Rollover").GetComponent<GUIEd_Object>()._object.visible);
		Assert.Empty(Sounds());
	}
}
