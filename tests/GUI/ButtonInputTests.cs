using System.Collections.Generic;
using System.Linq;
using TorroNor;
using UnityEngine;
using Xunit;

/// <summary>Screens built as a scene holds them, under a root tree with the GUI facades; the mouse in GUI pixels (y down).</summary>
public static class GuiRig {
	public const string RootXml =
		"<root name=\"root\"><node name=\"tick\"/>" +
		"<node name=\"config\"><node name=\"shop\" value=\"http://shop.example/\"/></node>" +
		"<GUILayoutFacade name=\"guiLayout\"><node name=\"root\"/><node name=\"fonts\"/></GUILayoutFacade>" +
		"<GUIRenderFacade name=\"guiRender\"><node name=\"guiCameras\"><camera name=\"gui00\" farClipPlane=\"102\"/></node></GUIRenderFacade>" +
		"<AudioFacade name=\"audio\"/></root>";

	public static TorroNorRoot Boot() { return Scene.Root(RootXml); }

	public static GUIEd_Screen Screen(string name) {
		return new GameObject(name).AddComponent<GUIEd_Screen>();
	}

	public static GUIEd_Object Obj(Component parent, string name, float x, float y, float w, float h) {
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		GUIEd_Object o = go.AddComponent<GUIEd_Object>();
		o.xoffset = x;
		o.yoffset = y;
		o.width = w;
		o.height = h;
		// as a scene holds it: the inspector gives every signal list an (empty) sender
		o.onOverSignals = new SignalSender { receivers = new ReceiverItem[0] };
		o.onLeaveSignals = new SignalSender { receivers = new ReceiverItem[0] };
		o.onPressSignals = new SignalSender { receivers = new ReceiverItem[0] };
		o.onReleaseSignals = new SignalSender { receivers = new ReceiverItem[0] };
		o.onHeldSignals = new SignalSender { receivers = new ReceiverItem[0] };
		return o;
	}

	public static GUIEd_Event[] Event(string target, string message, params string[] keyValues) {
		GUIEd_EventArg[] args = new GUIEd_EventArg[keyValues.Length / 2];
		for (int i = 0; i < args.Length; i++) args[i] = new GUIEd_EventArg { key = keyValues[2 * i], value = keyValues[2 * i + 1] };
		return new[] { new GUIEd_Event { target = target, message = message, arguments = args } };
	}

	/// <summary>One frame with the mouse at (x, y) in GUI pixels and the left button as given.</summary>
	public static void Mouse(float x, float y, bool down) {
		Input.mousePosition = new Vector3(x, UnityEngine.Screen.height - y, 0);
		Input.SetMouseButton(0, down);
		Engine.Step(0.1f);
	}
}

/// <summary>Records the messages a screen script gets.</summary>
public class ScreenLog : MonoBehaviour {
	public List<string> got = new List<string>();
	void OnPlay() { got.Add("OnPlay"); }
	void OnSignal() { got.Add("OnSignal"); }
}

public class ButtonInputTests {
	[Fact]
	public void MouseOverAButtonReachesItsEventsSignalsAndScript() {
		GuiRig.Boot();
		Application.RegisterLogCallback((c, st, t) => System.IO.File.AppendAllText("/tmp/g4b.log", t + ": " + c + "\n" + (t == LogType.Exception ? st + "\n" : "")));
		GUIEd_Screen menu = GuiRig.Screen("Menu");
		ScreenLog log = menu.gameObject.AddComponent<ScreenLog>();
		GUIEd_Object play = GuiRig.Obj(menu, "Play", 100, 100, 200, 50);
		play.onPressEvents = GuiRig.Event("/guiLayout", "sendMessageToScreen", "screen", "Menu", "unityMessage", "OnPlay");
		play.onReleaseSignals = new SignalSender { receivers = new[] { new ReceiverItem { receiver = menu.gameObject, delay = 0.25f } } };
		play.gameObject.AddComponent<Button>();
		GUIEd_Object over = GuiRig.Obj(play, "Rollover", 0, 0, 200, 50);
		GUIEd_Object down = GuiRig.Obj(play, "Down", 0, 0, 200, 50);
		Engine.Step(0.1f);

		GuiRig.Mouse(10, 10, false);
		Assert.False(over._object.visible);
		GuiRig.Mouse(150, 120, false);
		Assert.True(over._object.visible);
		GuiRig.Mouse(150, 120, true);
		Assert.True(down._object.visible);
		Assert.False(over._object.visible);
		Assert.Equal(new[] { "OnPlay" }, log.got);
		GuiRig.Mouse(150, 120, true);
		GuiRig.Mouse(150, 120, false);
		Assert.False(down._object.visible);
		Assert.Equal(new[] { "OnPlay" }, log.got);
		Scene.Run(0.3f);
		Assert.Equal(new[] { "OnPlay", "OnSignal" }, log.got);
	}
}
