using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// Issue 4, job 2: a text object shows its localised string, laid out with the shipped placeholder font
// (every glyph an 8x16 cell, advance 8, line height 16).
public class TextTests {
	static GUIEd_Object Text(GUIEd_Screen screen, string name, string textid, float width, float height, System.Action<GUIEd_Object> set = null) {
		return GuiScene.Obj(screen, name, o => {
			o.textid = textid; o.fontPack = GuiScene.Font; o.width = width; o.height = height; o.xoffset = 100; o.yoffset = 100;
			if (set != null) set(o);
		});
	}

	static Transform Block(GUIEd_Object o) {
		return o._object.gameObject.transform.Cast<Transform>().Last();
	}

	static Vector3[] Verts(GUIEd_Object o) {
		return Block(o).GetComponent<MeshFilter>().mesh.vertices;
	}

	[Fact]
	public void TextObjectsShowTheLocalisedStringLaidOutWithTheFont() {
		GuiScene.Boot();
		GUIEd_Screen screen = GuiScene.Screen("MainMenu", s => s.localisationRoot = "MainMenu");
		GUIEd_Object play = Text(screen, "play", "Play", 200, 50, o => { o.textalign = GUIObjectTextData.Alignment.LEFT; o.textanchor = GUIObjectTextData.Anchor.TOP; });
		GUIEd_Object right = Text(screen, "right", "Play", 200, 50, o => { o.textalign = GUIObjectTextData.Alignment.RIGHT; o.textanchor = GUIObjectTextData.Anchor.BOTTOM; });
		GUIEd_Object wrap = Text(screen, "wrap", "Nothing here", 80, 100);
		GUIEd_Object fit = Text(screen, "fit", "Nothing", 40, 100, o => o.wordwrap = false);
		GUIEd_Object keep = Text(screen, "keep", "Nothing", 40, 100, o => { o.wordwrap = false; o.textfitting = GUIObjectTextData.Fitting.KEEP; });
		// a style on a prefab: no Start of its own, so the first build must carry the settings
		GUIEd_TextStyle style = new GameObject("style").AddComponent<GUIEd_TextStyle>();
		Resources.Add("style", style.gameObject);
		style.edge = 0.3f;
		style.aascale = 0.1f;
		GUIEd_Object styled = Text(screen, "styled", "Play", 200, 50, o => o.textstyle = style);
		GuiScene.Start(screen);

		// "Play" under MainMenu in EN_UK: four glyph quads, the block at the object's top left
		// (world space: centre origin, y up; z = 100 - depth)
		Assert.Equal("Play", play._object.textData.GetLocalisedText());
		Assert.Equal("text - Play", Block(play).name);
		Assert.Equal(16, Verts(play).Length);
		Assert.Equal(new Vector3(-412, 284, 100), Block(play).position);
		Assert.Equal(new Vector3(-0.5f, 0.5f, 0.5f), Verts(play)[0]);
		Assert.Equal(new Vector3(31.5f, -15.5f, 0.5f), Verts(play)[15]);
		// right and bottom: the block sits at the bottom right corner, the glyphs end there
		Assert.Equal(new Vector3(-212, 234, 100), Block(right).position);
		Assert.Equal(new Vector3(-0.5f, 0.5f, 0.5f), Verts(right)[15]);

		// no key under the localisation root: the raw id, word-wrapped after the space
		Assert.Equal("Nothing here", wrap._object.textData.GetLocalisedText());
		List<float> lines = Enumerable.Range(0, 12).Select(i => wrap._object.GetCharacterPosition(i).y).Distinct().ToList();
		Assert.Equal(2, lines.Count);
		Assert.Equal(lines[0], wrap._object.GetCharacterPosition(7).y);
		Assert.Equal(lines[1], wrap._object.GetCharacterPosition(8).y);
		Assert.Equal(16, lines[1] - lines[0]);
		// 56 pixels of unwrapped text in 40: FIT_SMALLER scales the block down, KEEP leaves it
		Assert.Equal(40f / 56, Block(fit).localScale.x, 4);
		Assert.Equal(1f, Block(keep).localScale.x);

		// a GUIEd_TextStyle's settings reach the text's material (_Edge = edge, edge - aascale)
		Vector4 edge = Block(styled).GetComponent<MeshRenderer>().sharedMaterial.GetVector("_Edge");
		Assert.Equal(0.3f, edge.x, 4);
		Assert.Equal(0.2f, edge.y, 4);

		// changing the text rebuilds the block
		play._object.guiText = "Shop";
		Assert.Equal("Pet Shop", play._object.textData.GetLocalisedText());
		Assert.Equal(32, Verts(play).Length);
		Engine.Step(0.1f);
		Assert.Single(play._object.gameObject.transform.Cast<Transform>());

		// the current language picks the string
		GuiScene.Boot(language: "DE");
		screen = GuiScene.Screen("MainMenu", s => s.localisationRoot = "MainMenu");
		play = Text(screen, "play", "Play", 200, 50);
		GuiScene.Start(screen);
		Assert.Equal("Spielen", play._object.textData.GetLocalisedText());
		Assert.Equal(28, Verts(play).Length);
	}

	[Fact]
	public void LineFeedsAndMovesLayTheTextOutAgain() {
		GuiScene.Boot();
		// the font given a line feed glyph, as fonts that hold one have it: no size, no advance
		List<TorroNor.Neuron> chars = new List<TorroNor.Neuron>();
		GuiScene.Layout.GetFont(GuiScene.Font)._pRootFontNeuron.getChildren("chars", chars);
		chars[0].add(@"<char id=""10"" x=""0"" y=""0"" width=""0"" height=""0"" xoffset=""0"" yoffset=""0"" xadvance=""0"" page=""0"" chnl=""15""/>");
		GUIEd_Screen screen = GuiScene.Screen("MainMenu", s => s.localisationRoot = "MainMenu");
		GUIEd_Object text = Text(screen, "text", "Play", 200, 100);
		GuiScene.Start(screen);

		// each line feed starts a line 16 lower: "ab", "cd" and "ef" stand one under another
		GUIObject o = text._object;
		o.guiText = "ab\ncd\nef";
		Assert.Equal(o.GetCharacterPosition(0), o.GetCharacterPosition(3) - new Vector2(0, 16));
		Assert.Equal(o.GetCharacterPosition(0), o.GetCharacterPosition(6) - new Vector2(0, 32));
		Assert.Equal(o.GetCharacterPosition(1), o.GetCharacterPosition(7) - new Vector2(0, 32));

		// moving the object moves its text
		Vector3 at = Block(text).position;
		o.bounds.xoffset = 300;
		Assert.Equal(at + new Vector3(200, 0, 0), Block(text).position);
		// a new colour reaches the glyphs, blended across the object: the first glyph's left edge is
		// 91.5 of 200 pixels from the red top left corner
		(o.getNeuron("colour/topLeft") as GUIColor).color = Color.red;
		Assert.Equal(91.5f / 200, Block(text).GetComponent<MeshFilter>().mesh.colors[0].g, 4);
	}

	[Fact]
	public void HiddenEmptiedAndBakedTextsRebuildAndGo() {
		GuiScene.Boot();
		GUIEd_TextStyle style = new GameObject("style").AddComponent<GUIEd_TextStyle>();
		Resources.Add("style", style.gameObject);
		GUIEd_Screen screen = GuiScene.Screen("MainMenu", s => s.localisationRoot = "MainMenu");
		GUIEd_Object styled = Text(screen, "styled", "Play", 200, 50, o => o.textstyle = style);
		GUIEd_Object baked = Text(screen, "[BAKED]baked", "Play", 200, 50);
		GuiScene.Start(screen);

		// a hidden text stays hidden when its string changes
		styled._object.visible = false;
		styled._object.guiText = "Shop";
		Assert.False(Block(styled).gameObject.active);

		// a styled text emptied, then taken down
		styled._object.guiText = "";
		styled._object.Deinitialise();
		Engine.Step(0.1f);
		Assert.Empty(styled._object.gameObject.transform.Cast<Transform>());

		// a baked text shows the bake of its current string: 32 (then 64) pixels wide plus 20 of margin
		Assert.Equal(52, Block(baked).GetComponent<MeshRenderer>().sharedMaterial.mainTexture.width);
		baked._object.guiText = "Shop";
		Assert.Equal(84, Block(baked).GetComponent<MeshRenderer>().sharedMaterial.mainTexture.width);
	}
}
