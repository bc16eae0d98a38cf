using TorroNor;
using UnityEngine;
using Xunit;

// Issue 4, job 1: a screen's objects get screenBounds from their rects, units, anchors, parent and depth.
public class LayoutTests {
	[Fact]
	public void ScreenObjectsGetScreenBoundsFromRectsAnchorsAndParents() {
		GuiScene.Boot();
		GUIEd_Screen screen = GuiScene.Screen("Layout");
		GUIEd_Object px = GuiScene.Obj(screen, "px", o => { o.xoffset = 10.7f; o.yoffset = 20; o.width = 100; o.height = 50; o.zdepth = 3; });
		GUIEd_Object child = GuiScene.Obj(px, "child", o => { o.xoffset = 5; o.yoffset = 5; o.width = 0.5f; o.widthunit = MeasurementUnit.Percent; o.height = 10; o.zdepth = 2; });
		GUIEd_Object pc = GuiScene.Obj(screen, "pc", o => { o.xoffset = 0.25f; o.xoffsetunit = MeasurementUnit.Percent; o.width = 0.5f; o.widthunit = MeasurementUnit.Percent; o.height = 0.1f; o.heightunit = MeasurementUnit.Percent; });
		GUIEd_Object br = GuiScene.Obj(screen, "br", o => { o.left = false; o.right = true; o.top = false; o.bottom = true; o.xoffset = 50; o.yoffset = 30; o.width = 200; o.height = 100; });
		GUIEd_Object dock = GuiScene.Obj(screen, "dock", o => { o.right = true; o.anchorModeH = AnchorMode.Dock; o.height = 40; });
		GUIEd_Object stretch = GuiScene.Obj(screen, "stretch", o => { o.right = true; o.anchorModeH = AnchorMode.Stretch; o.xoffset = 10; o.width = 20; });
		GUIEd_Object centre = GuiScene.Obj(screen, "centre", o => { o.right = true; o.bottom = true; o.anchorModeH = AnchorMode.Center; o.anchorModeV = AnchorMode.Center; o.width = 200; o.height = 100; });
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
		GuiScene.Layout.SetScreenDimensions(800, 600);
		Assert.Equal(new Rect(0, 0, 800, 600), screen._object.screenBounds);
	}
}
