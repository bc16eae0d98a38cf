/*
 * Builds the test world on demand. Boot creates one state server the first time it runs and keeps
 * it in a static field. It then points the services' settings at that server, boots the player and
 * adds the five story screens. Parlour adds the parlour scene's objects, Arrive chains Boot,
 * Parlour and Settle, and Settle steps frames until no service request remains. Later boots reuse
 * the server: they switch its user and reset its parlour save. ToScreen and the Go and Obj helpers
 * build the messages and objects the tests use.
 */
using System;
using System.Diagnostics;
using System.Threading;
using StandIn;
using TorroNor;
using UnityEngine;

/// <summary>
/// The story screens as the first scene holds them (Intro, MainMenu, Sign In, CallToAction,
/// ExitParlour, each a GUIEd_Screen with its script and GUIEd_Object children), booted by the player,
/// and the parlour scene that ParlourLoader brings (Games Maker with its pets and spawn points, the
/// girls, Main Camera, Confetti, the shop's pet carousel), with blank placeholder art; the services
/// are the stand-in server.
/// </summary>
public static class StoryScene {
	/// <summary>
	/// Camera clip names added to Main Camera in Parlour, each two seconds long, so IsPlaying
	/// checks find them by name.
	/// </summary>
	public static readonly string[] Clips = { "FocusedIntroWave", "ZoomIntoParlour", "ZoomoutSalon", "ZoomoutSalonComplete" };
	/// <summary>
	/// Null until the first Boot creates it; every later test shares it.
	/// </summary>
	public static StateServer server;

	public static MainMenu Menu { get { return MainMenu.Instance; } }
	public static ExitParlour Exit { get { return ExitParlour.Instance; } }
	public static GameDataFacade Data { get { return Facades<GameDataFacade>.Instance; } }
	public static FlowFacade Flow { get { return Facades<FlowFacade>.Instance; } }

	/// <summary>Boots to Intro with the screens, the services' signed-in user as given; no parlour yet.</summary>
	public static void Boot(string user = null) {
		// Only the first Boot creates and starts the server; later boots keep it and its port.
		if (server == null) {
			server = new StateServer();
			server.AddGame("common", "YOUR-COMMON-STATE-GAME-ID");
			server.AddGame("parlour", "YOUR-PARLOUR-STATE-GAME-ID");
			server.Start(0);
		}
		server.User = user;
		// Each boot resets the parlour save to an empty save for the user, with a null user stored
		// under the empty name.
		server.SetState(user ?? "", "parlour", "0", "0", "<save></save>");
		Player.Boot(Player.FindResources());
		// Rewrites any setting whose text names port 8787 so it names the server's port, which
		// sends the services' requests to this server.
		foreach (Neuron service in Facades<TorroNorRoot>.Instance.getChild("config"))
			foreach (Neuron setting in service)
				if (setting.Text != null) setting.Text = setting.Text.Replace(":8787/", ":" + server.Port + "/");
		// Clears the request layer's signed-in flag and cache from the previous test before a new
		// API instance is made.
		LUFAPI.net.stateservice.AStateServiceRequest.IsSignedIn = false;
		LUFAPI.net.stateservice.AStateServiceRequest.clearCache();
		new LegoAPI();

		FontPack font = ((GameObject)Resources.Load("DefaultFont")).GetComponent<FontPack>();
		// Each screen is built inactive, given its script and wired children, then activated.
		Screen("Intro", s => s.AddComponent<Intro>());
		Screen("MainMenu", s => {
			MainMenu m = s.AddComponent<MainMenu>();
			m.freestyleButton = Obj(s, "Freestyle");
			m.freestyleButton.gameObject.AddComponent<Button>();
			Obj(m.freestyleButton, "Rollover");
			Obj(m.freestyleButton, "Down");
			m.playButton = Obj(s, "Play");
			m.footer = Obj(s, "Footer");
			m.header = Obj(s, "Header");
			m.cashTotal = Obj(s, "Cash", o => { o.textid = "0"; o.fontPack = font; });
			m.white = Obj(s, "White", o => o.image = Blank());
			m.heartlake = Obj(s, "Heartlake");
			m.petCollection = Obj(s, "PetCollection");
			m.petIcons = Icons(m.petCollection);
			// ZoomAnim asks the game item facade to play ZoomIntoParlour on Main Camera, and
			// InsideParlour follows the flow's Play link.
			m.ZoomAnim = Events(s, "ZoomAnim", "/gameItems", "PlayAnimation", "gameObject", "Main Camera", "animation", "ZoomIntoParlour");
			m.insideParlour = Events(s, "InsideParlour", "/flowFacade", "followLink", "link", "Play");
		});
		Screen("Sign In", s => {
			SignInScreen sign = s.AddComponent<SignInScreen>();
			sign.popup = Obj(s, "Popup");
			sign.bg = Obj(s, "Bg", o => o.image = Blank());
			sign.title = Obj(s, "Title");
		}, true);
		Screen("CallToAction", s => {
			CallToAction call = s.AddComponent<CallToAction>();
			call.cashTotal = Obj(s, "Cash", o => { o.textid = "0"; o.fontPack = font; });
			call.playButton = Obj(s, "Play");
		});
		Screen("ExitParlour", s => {
			ExitParlour exit = s.AddComponent<ExitParlour>();
			exit.white = Obj(s, "White", o => o.image = Blank());
			exit.petCollection = Obj(s, "PetCollection");
			exit.petIcons = Icons(exit.petCollection);
		});
		// Half a second of frames lets the screens start and the flow reach Intro.
		Scene.Run(0.5f, Player.FRAME);
	}

	/// <summary>The parlour scene's objects, as the additive load brings them; started on the next frame.</summary>
	public static GamesMaker Parlour() {
		// The effect prefabs and the shadow projector are put into Resources before any parlour
		// object exists.
		foreach (string fx in new[] { "furPopSplash", "teethSparkle", "toothpaste" }) Resources.Add(fx, Go(fx, null).AddComponent<ParticleSystem>().gameObject);
		Resources.Add("Blob Shadow Projector", Go("Blob Shadow Projector", null).AddComponent<Projector>().gameObject);

		GameObject camera = Go("Main Camera", null);
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>();
		camera.AddComponent<TiltShift>();
		Animation anim = camera.AddComponent<Animation>();
		foreach (string clip in Clips) anim.AddClip(new AnimationClip { name = clip, length = 2f }, clip);
		camera.AddComponent<RegisterGameItem>();
		Go("Confetti", null).AddComponent<ParticleSystem>().enableEmission = false;
		Go("Pet Photo Camera", null).AddComponent<Camera>();
		Girl("Customer", "Default");
		Girl("Assistant", "Emma");
		Girl("PCWorker", "Custom");
		// The carousel camera sits at (0, 2, -6); the shop test expects the main camera at this
		// position.
		Go("PetCarouselCamera", null).AddComponent<Camera>().transform.position = new Vector3(0, 2, -6);
		Carousel carousel = Go("PetCarousel", null).AddComponent<Carousel>();
		carousel.startHidden = false; // the shop never calls Show: the scene's carousel starts shown
		carousel.initialItems = Array.ConvertAll(Pet.pets, p => {
			GameObject item = Go(p, null);
			item.AddComponent<MeshRenderer>();
			global::Parlour.Clips(item, "Idle", "Active");
			return item;
		});

		GameObject maker = Go("Games Maker", null);
		GameObject models = Go("Pets", maker);
		// Each name in Pet.pets is parsed as a Pet.EPet, so every entry must match an enum name.
		foreach (string pet in Pet.pets) PetModel(Go(pet, models), (Pet.EPet)Enum.Parse(typeof(Pet.EPet), pet));
		GameObject spawns = Go("Spawns", maker), pets = Go("Pets", spawns), girls = Go("Girls", spawns);
		// Pet Start is at (0,0,5) and Complete [i] is at (i,0,10). Girls' spawns take the role
		// name's length as x: Customer 8, Worker 6, Assistant 9, with z of 1 for Start and 2 for
		// Complete.
		Go("Start", pets).transform.position = new Vector3(0, 0, 5);
		for (int i = 0; i < 4; i++) Go("Complete [" + i + "]", pets).transform.position = new Vector3(i, 0, 10);
		foreach (string role in new[] { "Customer", "Worker", "Assistant" }) {
			Go("Start [" + role + "]", girls).transform.position = new Vector3(role.Length, 0, 1);
			Go("Complete [" + role + "]", girls).transform.position = new Vector3(role.Length, 0, 2);
		}
		// GamesMaker is added only after all its pets and spawns are its children.
		GamesMaker gamesMaker = maker.AddComponent<GamesMaker>();
		maker.AddComponent<RegisterGameItem>();
		return gamesMaker;
	}

	/// <summary>Boot, then the parlour arrives and the Intro's sign-in check is answered.</summary>
	public static GamesMaker Arrive(string user = null) {
		Boot(user);
		GamesMaker maker = Parlour();
		Settle();
		return maker;
	}

	/// <summary>Steps frames until no service request is left.</summary>
	public static void Settle() {
		// A ten-second wall-clock limit makes a silent service fail the test instead of hanging
		// it, and the 1 ms sleep yields the thread between frames.
		Stopwatch clock = Stopwatch.StartNew();
		do {
			if (clock.ElapsedMilliseconds > 10000) throw new TimeoutException("no answer from the services");
			Engine.Step(Player.FRAME);
			Thread.Sleep(1);
		} while (UnityEngine.Object.FindObjectsOfType(typeof(LUFAPI.net.request.UnityUrlRequest)).Length > 0);
	}

	/// <summary>What a button's sendMessageToScreen event asks of the layout facade.</summary>
	public static void ToScreen(string screen, string message) {
		// Builds the same message a button's event sends, naming the target screen and the Unity
		// message to deliver.
		Neuron send = Extensions.CreateMessage("sendMessageToScreen");
		send.setValue("screen", screen);
		send.setValue("unityMessage", message);
		Facades<GUILayoutFacade>.Instance.message(send);
	}

	public static Vector3 Pos(GUIEd_Object o) { return o._object.gameObject.transform.localPosition; }

	public static GameObject Go(string name, GameObject parent) {
		GameObject go = new GameObject(name);
		if (parent != null) go.transform.parent = parent.transform;
		return go;
	}

	static void Screen(string name, Action<GameObject> build, bool overlay = false) {
		// The screen starts inactive so build can set its fields first; only Sign In passes
		// overlay as true.
		GUIEd_Screen s = GuiScene.Screen(name, e => { e.isActive = false; e.overlay = overlay; });
		build(s.gameObject);
		s.gameObject.SetActive(true);
	}

	static GUIEd_Object Obj(Component parent, string name, Action<GUIEd_Object> set = null) {
		return GuiScene.Obj(parent, name, set);
	}

	static GUIEd_Object Obj(GameObject parent, string name, Action<GUIEd_Object> set = null) {
		return GuiScene.Obj(parent.transform, name, set);
	}

	static Texture2D Blank() { return new Texture2D(4, 4, TextureFormat.ARGB32, false) { name = "blank" }; }

	// one icon per pet, each with its icon and white flash children
	static PetIcon[] Icons(GUIEd_Object collection) {
		// Eight icons where index i holds (Pet.EPet)i, so petIcons[(int)pet] reaches a pet's icon,
		// as the tests index it.
		PetIcon[] icons = new PetIcon[8];
		for (int i = 0; i < 8; i++) {
			GUIEd_Object icon = Obj(collection, ((Pet.EPet)i).ToString());
			Obj(icon, "icon", o => o.image = Blank());
			Obj(icon, "white", o => o.image = Blank());
			icons[i] = new PetIcon { pet = (Pet.EPet)i, obj = icon };
		}
		return icons;
	}

	// an event list under /events, one synapse with two arguments
	static SendEventsOnSignal Events(GameObject screen, string name, string target, string message, string k0, string v0, string k1 = null, string v1 = null) {
		SendEventsOnSignal events = Go(name, screen).AddComponent<SendEventsOnSignal>();
		// Without a second key the event carries one argument, otherwise two.
		GUIEd_EventArg[] args = k1 == null ? new[] { new GUIEd_EventArg { key = k0, value = v0 } }
			: new[] { new GUIEd_EventArg { key = k0, value = v0 }, new GUIEd_EventArg { key = k1, value = v1 } };
		events.events = new[] { new GUIEd_Event { target = target, message = message, arguments = args } };
		return events;
	}

	static void PetModel(GameObject pet, Pet.EPet type) {
		// Unity defers Awake on an inactive object, so the Pet wakes only after every field below
		// is set.
		pet.SetActive(false);
		GameObject model = Go("model", pet);
		SkinnedMeshRenderer renderer = model.AddComponent<SkinnedMeshRenderer>();
		renderer.sharedMaterial = new Material((Shader)null);
		Animation anim = pet.AddComponent<Animation>();
		foreach (string clip in new[] { "Active", "Idle", "Eat_Food_Loop" }) anim.AddClip(new AnimationClip { name = clip, length = 1f }, clip);
		Pet p = pet.AddComponent<Pet>();
		p.type = type;
		p.model = renderer;
		p.meshCollider = Go("collider", null).AddComponent<MeshCollider>(); // apart from the pet: moved to where it is placed
		p.teethSparkleContainer = Go("mouth", pet).transform;
		p.dirtyFur = global::Parlour.Tex(pet.name + " dirty fur"); p.cleanFur = global::Parlour.Tex(pet.name + " clean fur");
		p.dirtyTeeth = global::Parlour.Tex(pet.name + " dirty teeth"); p.cleanTeeth = global::Parlour.Tex(pet.name + " clean teeth");
		pet.SetActive(true);
	}

	// a parlour girl: one mesh per part (and a second hair), her animations, the avatar she wears
	public static Girl Girl(string name, string avatar) {
		GameObject girl = Go(name, null);
		// Kept inactive until avatarName is set, so the Girl component wakes already knowing her
		// avatar.
		girl.SetActive(false);
		girl.tag = "Girl";
		foreach (string part in new[] { "H_Loose_curl", "H_Ponytail", "T_Body", "L_Layered_Miniskirt", "S_Boots", "Head" })
			Go(part, girl).AddComponent<SkinnedMeshRenderer>().material = new Material((Shader)null);
		Animation animation = girl.AddComponent<Animation>();
		foreach (string clip in new[] { "nina@bored", "nina@walking_8", "nina@joyful_jump", "nina@dance", "nina@wave", "nina@wave_backwards", "nina@turn_180", "nina@turn_180_BACK", "nina@happy_idle" })
			animation.AddClip(new AnimationClip { name = clip, length = 1f }, clip);
		Girl g = girl.AddComponent<Girl>();
		// Starts on nina@bored, the clip the menu test expects the worker to be playing.
		g.startAnim = new AnimationClip { name = "nina@bored" };
		g.avatarName = avatar;
		girl.SetActive(true);
		return g;
	}
}
