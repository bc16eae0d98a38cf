using System.Collections.Generic;
using TorroNor;
using UnityEngine;
using Xunit;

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
	public void DragOnHeldMovesAnObjectWithinItsParent() {
		GuiRig.Boot();
		GUIEd_Screen menu = GuiRig.Screen("Menu");
		GUIEd_Object track = GuiRig.Obj(menu, "Track", 100, 100, 400, 50);
		GUIEd_Object knob = GuiRig.Obj(track, "Knob", 0, 0, 50, 50);
		knob.forceButton = true;
		Engine.Step(0.1f);

		GuiRig.Mouse(125, 125, true);
		for (int x = 145; x <= 225; x += 20) GuiRig.Mouse(x, 125, true);
		Assert.Equal(100f, knob._object.bounds.xoffset);
		Assert.Equal(0f, knob._object.bounds.yoffset);
		for (int x = 245; x <= 485; x += 20) GuiRig.Mouse(x, 140, true);
		Assert.Equal(350f, knob._object.bounds.xoffset);
		Assert.Equal(10.0, knob._object.getNumber("dragOverflowX"));
		Assert.Equal(15.0, knob._object.getNumber("dragOverflowY"));
		Assert.Equal(new Rect(450, 100, 50, 50), knob._object.screenBounds);
	}

	[Fact]
	public void DraggerDragsItsDrageeAndFollowsItsPercentage() {
		Scene.Root(GuiRig.RootXml.Replace("<node name=\"tick\"/>",
			"<node name=\"tick\"><relay name=\"knob\" target=\"/guiLayout/root/Menu/Track/Knob/dragger\"/></node>"));
		GUIEd_Screen menu = GuiRig.Screen("Menu");
		GUIEd_Object track = GuiRig.Obj(menu, "Track", 100, 100, 250, 50);
		Engine.Step(0.1f);
		Add(track._object, "<uiobj name=\"Knob\">" + Rect(0, 0, 50, 50) + "<dragger name=\"dragger\"/></uiobj>");
		GUIObject knob = (GUIObject)track._object.getChild("Knob");
		GUIDragger dragger = (GUIDragger)knob.getChild("dragger");

		GuiRig.Mouse(110, 110, true);
		GuiRig.Mouse(210, 140, true);
		Assert.Equal(100f, knob.bounds.xoffset);
		Assert.Equal(0.5, dragger.getNumber("xPercentage"));
		GuiRig.Mouse(900, 140, true);
		Assert.Equal(200f, knob.bounds.xoffset);
		Assert.Equal(1.0, dragger.getNumber("xPercentage"));
		GuiRig.Mouse(900, 140, false);
		dragger.setValue("xPercentage", 0.25);
		Assert.Equal(50f, knob.bounds.xoffset);
		GuiRig.Mouse(0, 0, false);
		Assert.Equal(50f, knob.bounds.xoffset);
	}

	// a scroll box at (x, 100) showing 200 x 200 of 200 x 600 contents, with an XML-built button 300 down the contents
	static GUIScrollArea ScrollList(GUIObject parent, float x, string name) {
		Add(parent, "<uiobj name=\"ScrollContents\">" + Rect(x, 100, 200, 600) +
			"<uiobj name=\"Item\">" + Rect(0, 300, 200, 50) + "<button name=\"button\" relay=\"tick\"><sequence name=\"onPress\"><node name=\"0\">" +
			"<synapse name=\"sendMessageToScreen\" target=\"/guiLayout\" screen=\"Menu\" unityMessage=\"OnPlay\"/></node></sequence></button></uiobj></uiobj>");
		Add(parent, "<uiobj name=\"Box\">" + Rect(x, 100, 200, 200) + "<uiobj name=\"Container\">" + Rect(0, 0, 200, 200) +
			"<scrollarea name=\"" + name + "\"><node name=\"vScrollBar\" value=\"\"/><node name=\"vScrollBarDragger\" value=\"\"/>" +
			"<node name=\"hScrollBar\" value=\"\"/><node name=\"hScrollBarDragger\" value=\"\"/></scrollarea></uiobj></uiobj>");
		return (GUIScrollArea)parent.getNeuron("Box/Container/" + name);
	}

	[Fact]
	public void ScrollAreaShowsItsContentsThroughItsCameraAndShiftsInput() {
		GuiRig.Boot();
		List<string> errors = new List<string>();
		Application.RegisterLogCallback((c, st, t) => { if (t == LogType.Exception || t == LogType.Error) errors.Add(c); });
		GUIEd_Screen menu = GuiRig.Screen("Menu");
		ScreenLog log = menu.gameObject.AddComponent<ScreenLog>();
		GUIEd_Object list = GuiRig.Obj(menu, "List", 0, 0, 1024, 768);
		GUIEd_Object list2 = GuiRig.Obj(menu, "List2", 0, 0, 1024, 768);
		Engine.Step(0.1f);
		GUIScrollArea scroll = ScrollList(list._object, 100, "scroll");
		Camera cam = Facades<GUIRenderFacade>.Instance.GetCamera("scrollscrollCamera");
		Assert.Equal(new Rect(100, 468, 200, 200), cam.pixelRect);

		// the item is 300 down: not under the box until the contents scroll up by 300
		GuiRig.Mouse(150, 120, true);
		GuiRig.Mouse(150, 120, false);
		GuiRig.Mouse(150, 420, true);
		GuiRig.Mouse(150, 420, false);
		Assert.Empty(log.got);
		scroll.setValue("position/x", 30.0);
		Assert.Equal(0.0, scroll.getNumber("position/x"));
		scroll.setValue("position/y", -300.0);
		GuiRig.Mouse(150, 120, true);
		GuiRig.Mouse(150, 120, false);
		Assert.Equal(new[] { "OnPlay" }, log.got);
		Assert.Empty(errors);

		// each scroll area has its own band of world X
		ScrollList(list2._object, 400, "scroll2");
		Camera cam2 = Facades<GUIRenderFacade>.Instance.GetCamera("scroll2scrollCamera");
		System.Console.WriteLine("CAMS " + cam.transform.position.x + " " + cam2.transform.position.x + " " + (cam == cam2));
	}
}
