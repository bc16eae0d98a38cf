using System.Collections.Generic;
using TorroNor;
using UnityEngine;
using Xunit;

// Issue 4, job 8: in the editor (not playing) GUIEd_Layout builds its own facades and previews the
// selected screen, sized by the GUIEd_Camera, with the languages from the localisation data.
public class EditorPreviewTests {
	[Fact]
	public void TheLayoutPreviewsOnlyTheSelectedScreenWithItsOwnFacades() {
		Engine.Reset();
		Resources.Folder = GuiScene.Data;
		FontPack font = new GameObject("DefaultFont").AddComponent<FontPack>();
		font.fontsets = new[] { new FontSet { name = "default", font = (TextAsset)Resources.Load("Fonts/DefaultFont", typeof(TextAsset)) } };
		Application.isPlaying = false;
		List<string> errors = new List<string>();
		Application.RegisterLogCallback((c, st, t) => { if (t == LogType.Error || t == LogType.Exception) errors.Add(c); });
		Screen.width = 800;
		Screen.height = 600;

		GameObject camera = new GameObject("GUICamera");
		camera.AddComponent<Camera>();
		camera.AddComponent<GUIEd_Camera>();
		GameObject root = new GameObject("Layout");
		root.SetActive(false);
		GUIEd_Layout layout = root.AddComponent<GUIEd_Layout>();
		layout.GuiCamera = camera.camera;
		layout.fonts = new[] { font };
		layout.localisationXML = "Localisation";
		layout.screens = new List<GUIEd_Screen>();
		layout.currentScreen = 1;
		GUIEd_Screen[] screens = new GUIEd_Screen[2];
		GUIEd_Object[] buttons = new GUIEd_Object[2];
		for (int i = 0; i < 2; i++) {
			screens[i] = new GameObject(i == 0 ? "MainMenu" : "Shop").AddComponent<GUIEd_Screen>();
			screens[i].transform.parent = root.transform;
			screens[i].localisationRoot = "MainMenu";
			buttons[i] = GuiInput.Obj(screens[i], "Play", 100, 50, 200, 100, o => { o.textid = "Play"; o.fontPack = font; });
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
		Assert.Equal("Play", buttons[1]._object.textData.GetLocalisedText());

		// the gizmos: the screen's outline, then a selected object's box, in the camera's world units (centre origin, y up)
		screens[1].gameObject.SendMessage("OnDrawGizmos");
		buttons[1].gameObject.SendMessage("OnDrawGizmosSelected");
		Assert.Equal(new Vector3(-400, -299, 0), Gizmos.drawn[0].from);
		Assert.Equal(new Vector3(399, -299, 0), Gizmos.drawn[0].to);
		Assert.Equal(new Vector3(-300, 150, 0), Gizmos.drawn[4].from);
		Assert.Equal(new Vector3(-100, 150, 0), Gizmos.drawn[4].to);

		// another screen is picked in the inspector
		layout.currentScreen = 0;
		Engine.Step(0.1f);
		Assert.True(screens[0].gameObject.active);
		Assert.False(screens[1].gameObject.active);
		Assert.Equal(new Rect(100, 50, 200, 100), buttons[0]._object.screenBounds);
		// an inspector edit reaches the previewed object
		buttons[0].xoffset = 150;
		Engine.Step(0.1f);
		Assert.Equal(new Rect(150, 50, 200, 100), buttons[0]._object.screenBounds);

		// a resize rebuilds the preview a second after the last change
		Screen.width = 1000;
		Scene.Run(0.5f);
		Assert.Equal(800f, Facades<GUILayoutFacade>.Instance.ScreenWidth);
		Scene.Run(1f);
		Assert.Equal(1000f, Facades<GUILayoutFacade>.Instance.ScreenWidth);
		Assert.Empty(errors);
	}

	[Fact]
	public void ATextStyleKeepsTheGlowColourItIsGiven() {
		GuiScene.Boot();
		GUIEd_TextStyle style = new GameObject("Glow").AddComponent<GUIEd_TextStyle>();
		style.glowColor = Color.red;
		style.Refresh();
		Assert.Equal(Color.red, ((GUIColor)style._style.getChild("glowColor")).color);
	}
}
