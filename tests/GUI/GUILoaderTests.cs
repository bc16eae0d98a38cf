using System.Collections.Generic;
using TorroNor;
using UnityEngine;
using Xunit;

// Issue 4, job 7: GUILoader loads a layout file under a dock or an object and keeps only a root that
// fits there: a dock where the parent is no ui object, a ui object where it is one.
public class GUILoaderTests {
	const string DockLayout = @"<dock name=""Loaded"">
		<uiobj name=""panel""><rect name=""bounds"" xoffset=""100"" yoffset=""100"" width=""200"" height=""100""/></uiobj>
	</dock>";
	const string PartLayout = @"<uiobj name=""part""><rect name=""bounds"" xoffset=""5"" yoffset=""5"" width=""0.5"" height=""10"" widthunit=""percent""/></uiobj>";

	[Fact]
	public void LoadersKeepOnlyARootThatFitsWhereTheyLoad() {
		List<string> warnings = new List<string>();
		TorroNorRoot root = GuiScene.Boot(@"
			<GUILoader name=""dockLoader"" value=""Layouts/Dock"" create=""self"" parent=""/guiLayout/root"" isActive=""false"">
				<GUILoader name=""partLoader"" value=""Layouts/Part"" parent=""/guiLayout/root/Loaded/panel"" isActive=""true""/>
				<GUILoader name=""wrongLoader"" value=""Layouts/Other"" parent=""/guiLayout/root/Loaded/panel"" isActive=""true""/>
			</GUILoader>
			<GUILoader name=""wrongLoader"" value=""Layouts/Part"" create=""self"" parent=""/guiLayout/root"" isActive=""true""/>
			<GUILoader name=""plainLoader"" value=""Layouts/Plain"" create=""self"" parent=""/guiLayout/root"" isActive=""true""/>", "EN_UK", () => {
			Resources.Add("Layouts/Dock", new TextAsset(DockLayout));
			Resources.Add("Layouts/Part", new TextAsset(PartLayout));
			Resources.Add("Layouts/Other", new TextAsset(DockLayout.Replace("Loaded", "Other")));
			Resources.Add("Layouts/Plain", new TextAsset(@"<node name=""plain""/>"));
			Application.RegisterLogCallback((text, stack, type) => { if (type != LogType.Log) warnings.Add(text); });
		});

		// the dock joins the facade's docks, hidden as its loader is not active
		GUIScreenDock dock = GuiScene.Layout.GetDock("Loaded");
		Assert.Same(dock, ((GUILoader)root.getChild("dockLoader")).Root);
		Assert.False(dock.active);
		GUIObject panel = dock.getChild("panel") as GUIObject;
		Assert.Equal(new Rect(100, 100, 200, 100), panel.screenBounds);
		// the nested loader put its ui object under the panel, laid out in it
		GUIObject part = panel.getChild("part") as GUIObject;
		Assert.Same(part, ((GUILoader)root.getNeuron("dockLoader/partLoader")).Root);
		Assert.Equal(new Rect(105, 105, 100, 10), part.screenBounds);

		// a ui object where a dock belongs, a dock under a ui object, and a root that is no ui object are dropped
		Assert.Null(GuiScene.Layout.getChild("root").tryGetChild("part"));
		Assert.Null(GuiScene.Layout.getChild("root").tryGetChild("plain"));
		Assert.Null(panel.tryGetChild("Other"));
		Assert.Equal(new[] {
			"Could not add loaded GUI. Root node must NOT be a screen dock if parent IS a ui object",
			"Could not add loaded GUI. Root node must be a screen dock if parent is NOT a ui object.",
			"Could not add loaded GUI. Root node must be a ui object" }, warnings);
	}
}
