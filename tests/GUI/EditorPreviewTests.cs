using System.Linq;
using TorroNor;
using UnityEngine;
using Xunit;

// Issue 4, job 8: in the editor (not playing) GUIEd_Layout builds its own facades and previews the
// selected screen, sized by the GUIEd_Camera, with the languages from the localisation data.
public class EditorPreviewTests {
	[Fact]
	public void TheLayoutPreviewsOnlyTheSelectedScreenWithItsOwnFacades() {
		GuiScene.Boot();
		Engine.Reset();
		Resources.Folder = GuiScene.Data;
		Resources.Add("DefaultFont", GuiScene.Font.gameObject);
		Application.isPlaying = false;
		Application.RegisterLogCallback((c, st, t) => { if (t != LogType.Log) System.IO.File.AppendAllText("/tmp/g4b.log", t + ": " + c + "\n" + st + "\n"); });
		Application.isEditor = true;
		Screen.width = 800;
		Screen.height = 600;

		GameObject camera = new GameObject("GUICamera");
		camera.AddComponent<Camera>();
		camera.AddComponent<GUIEd_Camera>();
		GameObject root = new GameObject("Layout");
		root.SetActive(false);
		GUIEd_Layout layout = root.AddComponent<GUIEd_Layout>();
		layout.GuiCamera = camera.camera;
		layout.fonts = new[] { GuiScene.Font };
		layout.localisationXML = "Localisation";
		layout.screens = new System.Collections.Generic.List<GUIEd_Screen>();
		layout.currentScreen = 1;
		GUIEd_Screen[] screens = new GUIEd_Screen[2];
		GUIEd_Object[] buttons = new GUIEd_Object[2];
		for (int i = 0; i < 2; i++) {
			screens[i] = new GameObject(i == 0 ? "MainMenu" : "Shop").AddComponent<GUIEd_Screen>();
			screens[i].transform.parent = root.transform;
			screens[i].localisationRoot = "MainMenu";
			buttons[i] = GuiInput.Obj(screens[i], "Play", 100, 50, 200, 100, o => { o.textid = "Play"; o.fontPack = GuiScene.Font; });
		}
		root.SetActive(true);
		Engine.Step(0.1f);

		Assert.Equal(800f, Facades<GUILayoutFacade>.Instance.ScreenWidth);
		Assert.Equal(600f, Facades<GUILayoutFacade>.Instance.ScreenHeight);
		Assert.Equal(new[] { "MainMenu", "Shop" }, layout.screenNames);
		Assert.Equal(new[] { "EN_UK", "DE" }, layout.GetLanguages());
		Assert.False(screens[0].gameObject.active);
		Assert.True(screens[1].gameObject.active);
		Assert.Null(screens[0]._object);
		Assert.Equal(new Rect(100, 50, 200, 100), buttons[1]._object.screenBounds);
		System.IO.File.AppendAllText("/tmp/g4b.log", buttons[1]._object.serialize() + buttons[1]._object.HasTextData() + buttons[1]._object.initialised + "\n");
		Assert.Equal("Play", buttons[1]._object.textData.GetLocalisedText());

		// the gizmos: the screen's outline, then a selected object's box and cross, in camera units
		screens[1].gameObject.SendMessage("OnDrawGizmos");
		buttons[1].gameObject.SendMessage("OnDrawGizmosSelected");
		Assert.Equal(4 + 6, Gizmos.drawn.Count);

		// another screen is picked in the inspector
		layout.currentScreen = 0;
		Engine.Step(0.1f);
		Assert.True(screens[0].gameObject.active);
		Assert.False(screens[1].gameObject.active);
		Assert.Equal(new Rect(100, 50, 200, 100), buttons[0]._object.screenBounds);

		// a resize rebuilds the preview a second after the last change
		Screen.width = 1000;
		Scene.Run(0.5f);
		Assert.Equal(800f, Facades<GUILayoutFacade>.Instance.ScreenWidth);
		Scene.Run(1f);
		Assert.Equal(1000f, Facades<GUILayoutFacade>.Instance.ScreenWidth);
	}
}
