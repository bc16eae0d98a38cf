using System.Linq;
using UnityEngine;
using Xunit;

// Issue 4, job 3: an object with an image or a texture-pack rect gets a quad mesh of the right size and
// place (world space: centre origin, y up), its vertex colours and its alpha.
public class ImageTests {
	static Texture2D Texture(string name, int w, int h) {
		Texture2D t = new Texture2D(w, h, TextureFormat.ARGB32, false);
		t.name = name;
		return t;
	}

	static Transform Quad(GUIEd_Object o) {
		return o._object.gameObject.transform.Cast<Transform>().Single();
	}

	static Mesh MeshOf(GUIEd_Object o) {
		return Quad(o).GetComponent<MeshFilter>().mesh;
	}

	[Fact]
	public void ImageObjectsGetAPlacedQuadWithColoursAndAlpha() {
		GuiScene.Boot();
		Texture2D square = Texture("square", 100, 100);
		TexturePack pack = new GameObject("pack").AddComponent<TexturePack>();
		pack.texture = Texture("atlas", 128, 128);
		pack.map = new TextAsset("a = 0 0 64 32\nb = 64 0 64 64");
		GUIEd_Screen screen = GuiScene.Screen("Images");
		GUIEd_Object pic = GuiScene.Obj(screen, "pic", o => {
			o.image = square; o.xoffset = 100; o.yoffset = 100; o.width = 200; o.height = 200; o.zdepth = 10;
			o.topLeft = o.topRight = Color.red; o.bottomLeft = o.bottomRight = Color.blue;
		});
		GUIEd_Object wide = GuiScene.Obj(screen, "wide", o => { o.image = square; o.width = 200; o.height = 100; o.imagescalex = 0.5f; o.imageoffsetx = 10; o.imageoffsety = 20; });
		GUIEd_Object packed = GuiScene.Obj(screen, "packed", o => { o.texturePack = pack; o.texturePackIndex = 0; o.width = 64; o.height = 32; });
		GuiScene.Start(screen);

		// a square image filling a 200x200 rect at (100, 100), at z 100 - depth
		Mesh m = MeshOf(pic);
		Assert.Equal(new Vector3(-312, 184, 90), Quad(pic).localPosition);
		Assert.Equal(new[] { new Vector3(-100, 100, 0), new Vector3(100, 100, 0), new Vector3(-100, -100, 0), new Vector3(100, -100, 0) }, m.vertices);
		Assert.Equal(new[] { new Vector2(0, 1), new Vector2(1, 1), new Vector2(0, 0), new Vector2(1, 0) }, m.uv);
		Assert.Equal(new[] { 1f, 1, 0, 0 }, m.colors.Select(c => System.MathF.Round(c.r, 3)));
		Assert.Equal(new[] { 0f, 0, 1, 1 }, m.colors.Select(c => System.MathF.Round(c.b, 3)));
		Assert.Same(square, Quad(pic).GetComponent<MeshRenderer>().sharedMaterial.mainTexture);
		// fitted into 200x100 as 100x100, scaled by half in x, moved by the offsets (y down)
		Assert.Equal(new Vector3(-512 + 100 + 10, 384 - 50 - 20, 100), Quad(wide).localPosition);
		Assert.Equal(new Vector3(25, 50, 0), MeshOf(wide).vertices[1]);
		// a pack rect: its own size and its part of the atlas (top-left origin in the map)
		Assert.Equal(new Vector3(32, 16, 0), MeshOf(packed).vertices[1]);
		Assert.Equal(new[] { new Vector2(0, 1), new Vector2(0.5f, 1), new Vector2(0, 0.75f), new Vector2(0.5f, 0.75f) }, MeshOf(packed).uv);

		// alpha fades this image only, and reads back
		pic._object.alpha = 0.25f;
		Assert.Equal(0.25f, pic._object.alpha);
		Assert.Equal(0.25f, Quad(pic).GetComponent<MeshRenderer>().sharedMaterial.color.a);
		Assert.Equal(1f, Quad(wide).GetComponent<MeshRenderer>().sharedMaterial.color.a);

		// a change of image rebuilds the quad: the pack's other rect
		packed._object.texturePackImage = "b";
		Assert.Equal(new Vector3(16, 16, 0), MeshOf(packed).vertices[1]);
	}

	[Fact]
	public void APackMapSkipsALineWithoutAnEqualsSign() {
		GuiScene.Boot();
		TexturePack pack = new GameObject("pack").AddComponent<TexturePack>();
		pack.texture = Texture("atlas", 128, 128);
		pack.map = new TextAsset("# atlas\na = 0 0 64 32");
		Assert.True(pack.Init());
		Assert.Equal(new[] { "a" }, pack.GetNames());
	}

	[Fact]
	public void APackClearedWhileAClipPlaysLeavesTheObjectWithoutIt() {
		GuiScene.Boot();
		TexturePack pack = new GameObject("pack").AddComponent<TexturePack>();
		pack.texture = Texture("atlas", 128, 128);
		pack.map = new TextAsset("a = 0 0 64 32");
		GUIEd_Screen screen = GuiScene.Screen("Images");
		GUIEd_Object packed = GuiScene.Obj(screen, "packed", o => { o.texturePack = pack; o.fontPack = GuiScene.Font; o.guiAnimation = new AnimationClip { name = "fade", length = 1f }; });
		GuiScene.Start(screen);

		packed.OnPlayAnimation();
		packed.texturePack = null;
		packed.fontPack = null;
		packed.imageoffsetx = 5;
		Engine.Step(0.1f);
		Assert.Equal("", packed._object.getText("pack"));
		Assert.Equal("", packed._object.getText("textfont"));
		Assert.Equal(5, packed._object.getNumber("imageoffsetx"));
	}
}
