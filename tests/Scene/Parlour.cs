using UnityEngine;

/// <summary>
/// Small builders of scene objects with blank art, for the parlour scene (StoryScene builds it) and
/// the scene scripts' tests: an object at a path, an animation with clips, a texture, a GUI object,
/// a tool.
/// </summary>
public static class Parlour {
	public static GameObject Obj(string path, Transform under = null, Vector3 at = default(Vector3)) {
		foreach (string name in path.Split('/')) {
			Transform t = under == null ? null : under.Find(name);
			if (t == null) {
				t = new GameObject(name).transform;
				t.parent = under;
			}
			under = t;
		}
		under.position = at;
		return under.gameObject;
	}

	public static Animation Clips(GameObject go, params string[] clips) {
		Animation a = go.AddComponent<Animation>();
		foreach (string c in clips) a.AddClip(new AnimationClip { name = c, length = 1f }, c);
		return a;
	}

	public static Texture2D Tex(string name) { return new Texture2D(4, 4, TextureFormat.ARGB32, false) { name = name }; }

	// a GUI object with blank placeholder art
	public static GUIEd_Object Ui(Component parent, string name) {
		return GuiScene.Obj(parent, name, o => o.image = Tex(name));
	}

	public static ParlourItem Tool(string name) {
		GameObject go = Obj(name);
		ParlourItem item = go.AddComponent<ParlourItem>();
		item.models = new[] { go.AddComponent<MeshRenderer>() };
		item.anim = Clips(go, "Use");
		return item;
	}
}
