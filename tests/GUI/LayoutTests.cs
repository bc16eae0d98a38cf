/*
 * Boots the GUI scene and builds screens whose GUIEd_Object children have set rects, anchors and
 * units. It starts them for one frame, then checks each object's screenBounds against values
 * worked out on the 1024x768 screen the facade holds at boot. The second test also adds objects
 * from layout XML, moves and resizes their parent and changes an anchor, and checks that the
 * bounds follow without another frame.
 */
using TorroNor;
using UnityEngine;
using Xunit;

// Issue 4, job 1: a screen's objects get screenBounds from their rects, units, anchors, parent and depth.
public class LayoutTests {
	[Fact]
	public void ScreenObjectsGetScreenBoundsFromRectsAnchorsAndParents() {
		GuiScene.Boot();
		GUIEd_Screen screen = GuiScene.Screen("Layout");
		// An xoffset of 10.7 comes back as 10, because pixel offsets are floored.
		GUIEd_Object px = GuiScene.Obj(screen, "px", o => { o.xoffset = 10.7f; o.yoffset = 20; o.width = 100; o.height = 50; o.zdepth = 3; });
		// A percent width is a fraction of the parent, so 0.5 of px's 100 is 50. Offsets add to
		// the parent's (10+5 = 15, 20+5 = 25), and depth adds too (3+2 = 5).
		GUIEd_Object child = GuiScene.Obj(px, "child", o => { o.xoffset = 5; o.yoffset = 5; o.width = 0.5f; o.widthunit = MeasurementUnit.Percent; o.height = 10; o.zdepth = 2; });
		// Percent values at the top level take the screen size: 0.25 x 1024 = 256, 0.5 x 1024 =
		// 512 and 0.1 x 768 = 76.8.
		GUIEd_Object pc = GuiScene.Obj(screen, "pc", o => { o.xoffset = 0.25f; o.xoffsetunit = MeasurementUnit.Percent; o.width = 0.5f; o.widthunit = MeasurementUnit.Percent; o.height = 0.1f; o.heightunit = MeasurementUnit.Percent; });
		// Right-bottom anchoring measures offsets inward from the far edges: 1024-50-200 = 774 and
		// 768-30-100 = 638.
		GUIEd_Object br = GuiScene.Obj(screen, "br", o => { o.left = false; o.right = true; o.top = false; o.bottom = true; o.xoffset = 50; o.yoffset = 30; o.width = 200; o.height = 100; });
		GUIEd_Object dock = GuiScene.Obj(screen, "dock", o => { o.right = true; o.anchorModeH = AnchorMode.Dock; o.height = 40; });
		// Stretch reads the width as the right margin, so the object spans from 10 to 1024-20 and
		// is 994 wide. Its unset height comes back as 100.
		GUIEd_Object stretch = GuiScene.Obj(screen, "stretch", o => { o.right = true; o.anchorModeH = AnchorMode.Stretch; o.xoffset = 10; o.width = 20; });
		// Centre mode ignores the offsets: (1024-200)/2 = 412 and (768-100)/2 = 334.
		GUIEd_Object centre = GuiScene.Obj(screen, "centre", o => { o.right = true; o.bottom = true; o.anchorModeH = AnchorMode.Center; o.anchorModeV = AnchorMode.Center; o.width = 200; o.height = 100; });
		// A vertical lock derives height from width: 200 x 0.5 = 100.
		GUIEd_Object aspect = GuiScene.Obj(screen, "aspect", o => { o.width = 200; o.lockaspect = GUIAnchor.LockAspect.Vertical; o.lockratio = 0.5f; });
		GuiScene.Start(screen);

		Assert.Equal(new Rect(10, 20, 100, 50), px._object.screenBounds);
		Assert.Equal(new Rect(15, 25, 50, 10), child._object.screenBounds);
		Assert.Equal(5f, child._object.depth);
		Assert.Equal(new Rect(256, 0, 512, 76.8f), pc._object.screenBounds);
		Assert.Equal(new Rect(774, 638, 200, 100), br._object.screenBounds);
		Assert.Equal(new Rect(0, 0, 1024, 40), dock._object.screenBounds);
		Assert.Equal(new Rect(10, 0, 994, 100), stretch._object.screenBounds);
		Assert.Equal(new Rect(412, 334, 200, 100), centre._object.screenBounds);
		Assert.Equal(new Rect(0, 0, 200, 100), aspect._object.screenBounds);
		Assert.Same(screen._object, GuiScene.Layout.GetDock("Layout"));
		Assert.Same(screen._object.gameObject.transform, px._object.gameObject.transform.parent);
		Assert.Same(px._object.gameObject.transform, child._object.gameObject.transform.parent);

		// the dock fills the size the facade holds
		Assert.Equal(new Rect(0, 0, 1024, 768), screen._object.screenBounds);
		// The resize goes through the facade, and the dock's bounds follow with no frame step.
		GuiScene.Layout.SetScreenDimensions(800, 600);
		Assert.Equal(new Rect(0, 0, 800, 600), screen._object.screenBounds);
	}

	[Fact]
	public void AnchorModesUnitsAndParentMovesFollowTheirRules() {
		GuiScene.Boot();
		GUIEd_Screen screen = GuiScene.Screen("Rules");
		GUIEd_Object holder = GuiScene.Obj(screen, "holder", o => { o.xoffset = 100; o.yoffset = 100; o.width = 400; o.height = 200; });
		// both edges with the editor's default mode (offsetBegin): no sizing, and the right edge is not used
		GUIEd_Object both = GuiScene.Obj(holder, "both", o => { o.right = true; o.xoffset = 10; o.width = 20; o.height = 10; });
		GUIEd_Object docked = GuiScene.Obj(holder, "docked", o => { o.right = true; o.bottom = true; o.anchorModeH = o.anchorModeV = AnchorMode.Dock; o.xoffset = 10; o.yoffset = 5; });
		// A horizontal lock derives width from height: 50 x 2 = 100.
		GUIEd_Object locked = GuiScene.Obj(holder, "locked", o => { o.height = 50; o.lockaspect = GUIAnchor.LockAspect.Horizontal; o.lockratio = 2; });
		GuiScene.Start(screen);
		// from layout XML: a missing mode means centre; an unknown unit means (floored) pixels; an
		// empty entry in the ignore list ignores no change
		GUIObject xml = holder._object.add(@"<uiobj name=""xml""><rect name=""bounds"" xoffset=""0"" yoffset=""0.5"" width=""20"" height=""10"" yoffsetunit=""Percent""/>
			<anchor name=""anchor"" left=""true"" right=""true""/><node name=""ignoreList"" value=""colour,""/></uiobj>") as GUIObject;
		// This object is added after Start, so it needs its own initialise message sent down
		// before its bounds hold.
		xml.message(Extensions.CreateMessage("initialise", "down"));

		Assert.Equal(new Rect(110, 100, 20, 10), both._object.screenBounds);
		Assert.Equal(new Rect(100, 100, 400, 200), docked._object.screenBounds);
		Assert.Equal(new Rect(100, 100, 100, 50), locked._object.screenBounds);
		// The object is centred in the 400-wide holder: 100 + (400-20)/2 = 290. The yoffset of 0.5
		// with the unit spelt Percent floors to 0, so y stays 100.
		Assert.Equal(new Rect(290, 100, 20, 10), xml.screenBounds);

		// moving or resizing the parent moves its children; an anchor change takes effect at once
		holder._object.bounds.xoffset = 200;
		holder._object.bounds.width = 600;
		Assert.Equal(new Rect(210, 100, 20, 10), both._object.screenBounds);
		Assert.Equal(new Rect(200, 100, 600, 200), docked._object.screenBounds);
		// It is centred again in the moved holder: 200 + (600-20)/2 = 490.
		Assert.Equal(new Rect(490, 100, 20, 10), xml.screenBounds);
		both._object.anchor.left = false;
		// With only the right edge left, x = 200 + 600 - 10 - 20 = 770.
		Assert.Equal(new Rect(770, 100, 20, 10), both._object.screenBounds);

		// an object under no ui group reads its rect as pixels, each time
		GUIObject loose = GuiScene.Layout.add(@"<uiobj name=""loose""><rect name=""bounds"" xoffset=""1"" yoffset=""2"" width=""3"" height=""4""/></uiobj>") as GUIObject;
		Assert.Equal(new Rect(1, 2, 3, 4), loose.screenBounds);
		// The bounds are read a second time, and the same result must come back.
		Assert.Equal(new Rect(1, 2, 3, 4), loose.screenBounds);
	}
}
