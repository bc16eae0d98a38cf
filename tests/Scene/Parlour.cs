using System;
using System.Linq;
using LUFAPI.net.stateservice;
using TorroNor;
using UnityEngine;

/// <summary>
/// The 3D parlour scene as the parlour level holds it, built on the player's boot with blank art: the
/// Games Maker (its pets, spawn points, tools and particles), the three girls, the cameras and the
/// shop's pet carousel; and screens with GUIEd_Objects as the launch prefabs hold them.
/// </summary>
public static class Parlour {
	static readonly string[] GirlClips = { "nina@bored", "nina@walking_8", "nina@joyful_jump", "nina@dance", "nina@wave", "nina@wave_backwards", "nina@turn_180", "nina@turn_180_BACK" };

	/// <summary>The player's boot, nobody signed in, the effect prefabs Pet loads from Resources.</summary>
	public static TorroNorRoot Boot() {
		TorroNorRoot root = PlayerScene.Boot();
		AStateServiceRequest.IsSignedIn = false;
		new LegoAPI();
		foreach (string fx in new[] { "furPopSplash", "teethSparkle", "toothpaste" }) {
			GameObject p = new GameObject(fx);
			p.AddComponent<ParticleSystem>();
			Resources.Add(fx, p);
		}
		GameObject shadow = new GameObject("Blob Shadow Projector");
		shadow.AddComponent<Projector>();
		Resources.Add("Blob Shadow Projector", shadow);
		return root;
	}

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

	// a girl's model: one mesh per part (and a second hair), her clips, tagged Girl
	public static Girl Girl(string name, string avatar) {
		GameObject girl = Obj(name);
		girl.SetActive(false);
		girl.tag = "Girl";
		foreach (string part in new[] { "H_Loose_curl", "H_Ponytail", "T_Body", "L_Layered_Miniskirt", "S_Boots", "Head" })
			Obj(part, girl.transform).AddComponent<SkinnedMeshRenderer>().material = new Material((Shader)null);
		Clips(girl, GirlClips);
		Girl g = girl.AddComponent<Girl>();
		g.startAnim = new AnimationClip { name = "nina@bored" };
		g.avatarName = avatar;
		return g;
	}

	static Pet Pet(Transform pets, string name) {
		GameObject go = Obj(name, pets);
		Clips(go, "Active", "Idle", "Eat_Food_Loop");
		Pet pet = go.AddComponent<Pet>();
		pet.type = global::Pet.StringToEPet(name);
		pet.model = Obj("Model", go.transform).AddComponent<SkinnedMeshRenderer>();
		pet.model.sharedMaterial = new Material((Shader)null);
		pet.meshCollider = Obj("Collider").AddComponent<MeshCollider>();
		pet.teethSparkleContainer = Obj("Mouth", go.transform).transform;
		pet.accessoryLocations = new[] { Obj("Head", go.transform).transform };
		pet.dirtyFur = Tex(name + " dirty fur"); pet.cleanFur = Tex(name + " clean fur");
		pet.dirtyTeeth = Tex(name + " dirty teeth"); pet.cleanTeeth = Tex(name + " clean teeth");
		return pet;
	}

	// a GUI object with blank placeholder art
	public static GUIEd_Object Ui(Component parent, string name) {
		return GuiScene.Obj(parent, name, o => o.image = Tex(name));
	}

	static PetIcon[] Icons(GUIEd_Screen screen) {
		return Array.ConvertAll(global::Pet.pets, p => {
			GUIEd_Object o = Ui(screen, p + " icon");
			Ui(o, "icon");
			Ui(o, "white");
			return new PetIcon { pet = global::Pet.StringToEPet(p), obj = o };
		});
	}

	public static ParlourItem Tool(string name) {
		GameObject go = Obj(name);
		ParlourItem item = go.AddComponent<ParlourItem>();
		item.models = new[] { go.AddComponent<MeshRenderer>() };
		item.anim = Clips(go, "Use");
		return item;
	}

	/// <summary>
	/// The parlour level: Games Maker (registered) with its 8 pets and the spawns given as paths under
	/// it, the girls (PCWorker Custom), the cameras, the shop's carousel; and the screens given, with
	/// docks for MainMenu, ExitParlour and Book. One frame starts them all.
	/// </summary>
	public static void Build(string[] spawns, params GUIEd_Screen[] screens) {
		// MainMenu and ExitParlour hold the pet icons (MainMenu also hears of the balance): here their
		// scripts sit beside their docks, so passing those locations does not run those screens' jobs
		GUIEd_Screen menu = GuiScene.Screen("MainMenu"), exit = GuiScene.Screen("ExitParlour");
		MainMenu m = Obj("MainMenu script").AddComponent<MainMenu>();
		m.white = Ui(menu, "white");
		m.petIcons = Icons(menu);
		ExitParlour e = Obj("ExitParlour script").AddComponent<ExitParlour>();
		e.white = Ui(exit, "white");
		e.petIcons = Icons(exit);
		foreach (GUIEd_Screen s in screens.Concat(new[] { menu, exit, GuiScene.Screen("Book") })) s.gameObject.SetActive(true);

		GameObject cam = Obj("Main Camera");
		cam.tag = "MainCamera";
		cam.AddComponent<Camera>();
		Clips(cam, "FocusedIntroWave");
		cam.AddComponent<RegisterGameItem>();
		Obj("Pet Photo Camera").AddComponent<Camera>();
		Obj("PetCarouselCamera", null, new Vector3(0, 2, -6)).AddComponent<Camera>();
		Girl[] girls = { Girl("Customer", "Default"), Girl("Assistant", "Emma"), Girl("PCWorker", "Custom") };

		GameObject maker = Obj("Games Maker");
		maker.SetActive(false);
		foreach (string p in global::Pet.pets) Pet(Obj("Pets", maker.transform).transform, p);
		float x = 1;
		foreach (string s in spawns) Obj(s, maker.transform, new Vector3(x++, 0, 0));
		maker.AddComponent<GamesMaker>();
		maker.AddComponent<RegisterGameItem>();

		GameObject carousel = Obj("PetCarousel");
		Carousel c = carousel.AddComponent<Carousel>();
		c.startHidden = false; // the shop never calls Show: the scene's carousel starts shown
		c.initialItems = Array.ConvertAll(global::Pet.pets, p => {
			GameObject item = Obj(p);
			item.AddComponent<MeshRenderer>();
			Clips(item, "Idle", "Active");
			return item;
		});
		foreach (Girl g in girls) g.gameObject.SetActive(true);
		maker.SetActive(true);
		Engine.Step(Player.FRAME);
	}
}
