using System.Collections.Generic;
using TorroNor;
using UnityEngine;
using Xunit;

// Issue 4, job 4: GUIDragger, GUIScrollArea (its camera, and its shift and clipping of input) and
// GUIEd_Textfield, each polling the mouse or keys.
public class DragScrollTextfieldTests {
	// a layout part added under a built object as the program adds one: the XML, then initialise down
	static Neuron Add(GUIObject parent, string xml) {
		Neuron n = parent.add(xml);
		n.message(Extensions.CreateMessage("initialise", "down"));
		return n;
	}

	static string Rect(float x, float y, float w, float h) {
		return string.Format("<rect name=\"bounds\" xoffset=\"{0}\" yoffset=\"{1}\" width=\"{2}\" height=\"{3}\"/>", x, y, w, h);
	}

	[Fact]
	public void DraggerDragsItsDrageeAndFollowsItsPercentage() {
		GuiScene.Boot();
		GUIEd_Screen menu = GuiScene.Screen("Menu");
		GUIEd_Object track = GuiInput.Obj(menu, "Track", 100, 100, 250, 50);
		GuiScene.Start(menu);
		Add(track._object, "<uiobj name=\"Knob\">" + Rect(0, 0, 50, 50) + "<dragger name=\"dragger\"/></uiobj>");
		GUIObject knob = (GUIObject)track._object.getChild("Knob");
		GUIDragger dragger = (GUIDragger)knob.getChild("dragger");
		// a dragger is a plain node: it ticks through a relay in the tick list, as the facades add theirs
		((Relay)Extensions.CreateNode("knob", "relay", Facades<TorroNorRoot>.Instance.GetTickRelayList())).SetTarget(dragger);

		GuiInput.Mouse(110, 110, true);
		GuiInput.Mouse(210, 140, true);
		Assert.Equal(100f, knob.bounds.xoffset);
		Assert.Equal(0.5, dragger.getNumber("xPercentage"));
		GuiInput.Mouse(900, 140, true);
		Assert.Equal(200f, knob.bounds.xoffset);
		Assert.Equal(1.0, dragger.getNumber("xPercentage"));
		GuiInput.Mouse(900, 140, false);
		dragger.setValue("xPercentage", 0.25);
		Assert.Equal(50f, knob.bounds.xoffset);
		GuiInput.Mouse(0, 0, false);
		Assert.Equal(50f, knob.bounds.xoffset);
	}

	// a scroll box at (x, 100) showing 200 x 200 of 200 x h contents, with an XML-built button 300 down the contents
	static GUIScrollArea ScrollList(GUIObject parent, float x, string name, float h = 600) {
		Add(parent, "<uiobj name=\"ScrollContents\">" + Rect(x, 100, 200, h) +
			"<uiobj name=\"Item\">" + Rect(0, 300, 200, 50) + "<button name=\"button\" relay=\"tick\"><sequence name=\"onPress\"><node name=\"0\">" +
			"<synapse name=\"sendMessageToScreen\" target=\"/guiLayout\" screen=\"Menu\" unityMessage=\"OnPlay\"/></node></sequence></button></uiobj></uiobj>");
		Add(parent, "<uiobj name=\"Box\">" + Rect(x, 100, 200, 200) + "<uiobj name=\"Container\">" + Rect(0, 0, 200, 200) +
			"<scrollarea name=\"" + name + "\"><node name=\"vScrollBar\" value=\"\"/><node name=\"vScrollBarDragger\" value=\"\"/>" +
			"<node name=\"hScrollBar\" value=\"\"/><node name=\"hScrollBarDragger\" value=\"\"/></scrollarea></uiobj></uiobj>");
		return (GUIScrollArea)parent.getNeuron("Box/Container/" + name);
	}

	[Fact]
	public void ScrollAreaShowsItsContentsThroughItsCameraAndShiftsInput() {
		GuiScene.Boot();
		GUIEd_Screen menu = GuiScene.Screen("Menu");
		ScreenLog log = menu.gameObject.AddComponent<ScreenLog>();
		GUIEd_Object list = GuiInput.Obj(menu, "List", 0, 0, 1024, 768);
		GUIEd_Object list2 = GuiInput.Obj(menu, "List2", 0, 0, 1024, 768);
		GuiScene.Start(menu);
		List<string> errors = new List<string>();
		Application.RegisterLogCallback((c, st, t) => { if (t == LogType.Exception && st.Contains("GUI")) errors.Add(c + st); });
		GUIScrollArea scroll = ScrollList(list._object, 100, "scroll");
		Camera cam = Facades<GUIRenderFacade>.Instance.GetCamera("scrollscrollCamera");
		Assert.Equal(new Rect(100, 468, 200, 200), cam.pixelRect);

		// the item is 300 down: not under the box until the contents scroll up by 300
		GuiInput.Click(150, 120);
		GuiInput.Click(150, 420);
		Assert.Empty(log.got);
		scroll.setValue("position/x", 30.0);
		Assert.Equal(0.0, scroll.getNumber("position/x"));
		scroll.setValue("position/y", -300.0);
		GuiInput.Click(150, 120);
		Assert.Equal(new[] { "OnPlay" }, log.got);
		Assert.Empty(errors);

		// each scroll area has its own band of world X, ten screen widths apart
		GUIScrollArea scroll2 = ScrollList(list2._object, 400, "scroll2", 200);
		Camera cam2 = Facades<GUIRenderFacade>.Instance.GetCamera("scroll2scrollCamera");
		Assert.Equal(10240 - 512 + 100 + 100, cam.transform.position.x);
		Assert.Equal(20480 - 512 + 100 + 400, cam2.transform.position.x);

		// contents that fit their box stay put when shifted
		Vector3 at = cam2.transform.position;
		scroll2.message("<Neuron name=\"shiftX\" value=\"10\"/>");
		scroll2.message("<Neuron name=\"shiftY\" value=\"-10\"/>");
		Assert.Equal(at, cam2.transform.position);
		// the camera follows its contents when they move
		((GUIObject)list._object.getChild("ScrollContents")).bounds.xoffset += 50;
		Assert.Equal(new Rect(150, 468, 200, 200), cam.pixelRect);
		Assert.Equal(10240 - 512 + 100 + 150, cam.transform.position.x);
	}

	static void Type(string text, KeyCode key = 0) {
		Input.inputString = text;
		if (key != 0) Event.current = new Event { type = EventType.KeyDown, keyCode = key };
		Engine.Step(0.1f);
	}

	[Fact]
	public void TextfieldTakesTypedTextAtItsCaretUntilEnterOrAClickOutside() {
		GuiScene.Boot();
		GUIEd_Screen form = GuiScene.Screen("Form");
		ScreenLog log = form.gameObject.AddComponent<ScreenLog>();
		GUIEd_Object field = GuiInput.Obj(form, "Field", 100, 100, 300, 40);
		field.onPressSignals = GuiInput.Signals(field.gameObject, "BeginEntry");
		field.dragOnHeld = false;
		GUIEd_Textfield text = field.gameObject.AddComponent<GUIEd_Textfield>();
		text.type = GUIEd_Textfield.TextfieldType.AlphaNumericCaps;
		text.maxTextLength = 5;
		text.deselectedState = new TextFieldState { text = "name", topLeft = Color.white };
		text.selectedState = new TextFieldState { text = "", topLeft = Color.red };
		text.onEnterText = GuiInput.Signals(form.gameObject);
		GUIEd_Object label = GuiInput.Obj(field, "Text", 0, 0, 300, 40, o => {
			o.textid = "name"; o.fontPack = GuiScene.Font; o.textalign = GUIObjectTextData.Alignment.LEFT;
		});
		GUIEd_Object caret = GuiInput.Obj(label, "Carat", 0, 0, 2, 40);
		GuiScene.Start(form);

		Type("ab");
		Assert.Equal("name", label._object.guiText);
		GuiInput.Click(150, 120);
		Assert.Equal(Color.red, label._object.vertexColours.topLeft.color);
		Assert.Equal("", label._object.guiText);
		Type("bob");
		Assert.Equal("BOB", label._object.guiText);
		float end = caret._object.bounds.xoffset;
		Type("", KeyCode.LeftArrow);
		Type("", KeyCode.LeftArrow);
		Type("\b");
		Assert.Equal("OB", label._object.guiText);
		// the caret sits after three 8-pixel glyphs, then before the first
		Assert.Equal(24f, end - caret._object.bounds.xoffset);
		Type("", KeyCode.Delete);
		Type("s-ixty");
		Assert.Equal("S-IXB", label._object.guiText);
		Type("\n");
		Assert.Equal(Color.white, label._object.vertexColours.topLeft.color);
		Assert.Equal("S-IXB", text.deselectedState.text);
		Type("zz");
		Assert.Equal("S-IXB", label._object.guiText);
		Assert.Equal(new[] { "OnSignal" }, log.got);

		// a click outside ends an entry too
		GuiInput.Click(150, 120);
		Type("\b");
		GuiInput.Click(600, 600);
		Assert.Equal("S-IB", text.deselectedState.text);
		Assert.Equal(new[] { "OnSignal", "OnSignal" }, log.got);

		// a field cleared during an entry takes the next key into its original text
		GuiInput.Click(150, 120);
		text.Clear();
		Type("a");
		Assert.Equal("A", label._object.guiText);
	}
}
