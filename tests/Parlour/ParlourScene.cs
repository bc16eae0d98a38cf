using System;
using System.Collections.Generic;
using System.Linq;
using TorroNor;
using UnityEngine;

/// <summary>
/// The parlour session's scene: the story screens and parlour level (StoryScene), plus the Book screen,
/// the five task screens (GameScreen, with CutAndGroom, AccessoriesScreen and FoodScreen), each task's
/// pet spawn (with its camera rig), tool, particles and camera clip, the accessory and food carousels,
/// Bathtub, Bowl and a FurRenderTexture per pet; blank placeholder art. The camera looks along +z at
/// the pets' task spawns, where the pet's collider (tagged Pet, a unit box) sits.
/// </summary>
public static class ParlourScene {
	public static readonly string[] Tasks = { "Wash", "Cut And Groom", "Teeth Clean", "Accessories", "Feeding Time" };
	public static readonly string[] Screens = { "Wash", "CutAndGroom", "TeethClean", "Accessories", "FeedingTime" };
	public static readonly string[] CameraClips = { "BathCamera", "CutCamera", "TeethBrushCamera", "AccessoryCamera", "FoodCamera" };
	public static readonly string[] Accessories = Enum.GetNames(typeof(AccessoryItem.EAccessory));
	public static readonly GameDataFacade.Food[] Foods = { GameDataFacade.Food.Bone, GameDataFacade.Food.Fish, GameDataFacade.Food.Apple, GameDataFacade.Food.Carrot };
	public const float CLIP = 1f; // every camera clip's length
	public static readonly Vector2 Centre = new Vector2(512, 384);

	public static readonly List<string> Errors = new List<string>(); // exceptions in scripts since Arrive
	public static void NoErrors() { Xunit.Assert.True(Errors.Count == 0, string.Join("\n", Errors.Distinct().Take(3))); }
	public static Book Book { get { return Book.Instance; } }
	public static FlowFacade Flow { get { return Facades<FlowFacade>.Instance; } }
	public static GameDataFacade Data { get { return Facades<GameDataFacade>.Instance; } }
	public static GUIEd_Object Part(string path) { return GameObject.Find(path).GetComponent<GUIEd_Object>(); }
	public static ParlourItem Tool(int task) { return GameObject.Find("Games Maker/Spawns/Items/" + Tasks[task]).GetComponent<ItemSpawner>().parlourItem; }
	public static Transform Spawn(int task) { return GameObject.Find("Games Maker/Spawns/Pets/" + Tasks[task]).transform; }
	public static AudioSource Sfx { get { return Facades<AudioFacade>.Instance.audioController.GetComponent<AudioSource>(); } }
	// a task screen's progress dial: shown above 0, its _Angle is the progress
	public static float Progress(int task) {
		GUIEd_Object timer = Part(Screens[task] + "/Header/Paw/Timer");
		return timer._object.active ? timer._object.imageData.material.GetFloat("_Angle") : 0f;
	}

	/// <summary>The player's boot with the story screens; the parlour level arrives and Intro selects the sequence's first pet.</summary>
	public static GamesMaker Arrive(string user = null) {
		StoryScene.Boot(user);
		Errors.Clear();
		Application.RegisterLogCallback((text, stack, type) => { if (type == LogType.Exception) Errors.Add(Time.frameCount + " " + text + "\n" + stack); });
		GamesMaker maker = StoryScene.Parlour();
		Build(maker);
		StoryScene.Settle();
		return maker;
	}

	/// <summary>Story: Main Menu → Play → CallToAction → Play → Book.</summary>
	public static void Story() {
		Flow.FollowLink("Main Menu");
		Flow.FollowLink("Play");
		Flow.FollowLink("Play");
	}

	/// <summary>Freestyle: Main Menu → Shop; an owned pet is played as Shop.BuyPressed plays it → Book.</summary>
	public static void Freestyle(Pet.EPet pet) {
		Flow.FollowLink("Main Menu");
		Flow.FollowLink("Shop");
		Data.isFreestyle = true;
		Data.freestylePet = pet;
		Facades<GameItemFacade>.Instance.SendMessage("Games Maker", "SelectPet", pet.ToString(), "");
		Flow.FollowLink("Play");
	}

	/// <summary>What the Book's buttons ask (sendMessageToScreen), e.g. OnPlay.</summary>
	public static void ToBook(string message) { StoryScene.ToScreen("Book", message); }

	/// <summary>OnPlay with the mouse at the centre, then frames until the camera clip has ended and the task runs.</summary>
	public static void Play() {
		Input.mousePosition = Centre;
		ToBook("OnPlay");
		Scene.Run(CLIP + 0.1f, Player.FRAME);
	}

	/// <summary>Moves on from the Book's current task without playing it: its link, then complete.</summary>
	public static void Skip(int task) {
		Flow.FollowLink(Tasks[task]);
		Flow.FollowLink("complete");
	}

	/// <summary>Holds (or releases) the mouse at a screen point and steps frames for the time given.</summary>
	public static void Hold(bool down, float seconds, Vector2? at = null) {
		Input.mousePosition = at ?? Centre;
		Input.SetMouseButton(0, down);
		Scene.Run(seconds, Player.FRAME);
	}

	static void Build(GamesMaker maker) {
		Resources.Add("FurCutaway", new GameObject("FurCutaway"));
		FurRenderTexture.Instance.Clear(); // a static of the game, filled by each scene's Start
		GameObject fur = StoryScene.Go("Fur Textures", null);
		foreach (string p in Pet.pets.Where(p => p != "Turtle")) StoryScene.Go(p, fur).AddComponent<FurRenderTexture>();
		StoryScene.Go("Bathtub", null);
		StoryScene.Go("Bowl", null);

		GameObject camera = GameObject.Find("Main Camera");
		camera.transform.position = new Vector3(0, 0, -5);
		foreach (string clip in CameraClips) camera.animation.AddClip(new AnimationClip { name = clip, length = CLIP }, clip);

		Transform gm = maker.transform;
		foreach (Transform pet in gm.Find("Pets")) {
			Pet p = pet.GetComponent<Pet>();
			foreach (string clip in new[] { "Teeth_Brush", "Notice_Food", "Refuse_Food", "FurPop" }) pet.animation.AddClip(new AnimationClip { name = clip, length = 1f }, clip);
			p.furPopAnim = new AnimationClip { name = "FurPop", length = 1f };
			p.meshCollider.gameObject.tag = "Pet";
			p.accessoryLocations = new[] { Obj("Head", pet, new Vector3(0, 0.5f, 0)).transform, Obj("Tail", pet, new Vector3(0, -0.5f, 0)).transform };
		}
		for (int i = 0; i < Tasks.Length; i++) {
			Obj("Spawns/Pets/" + Tasks[i] + "/CameraPivot/CameraTilt", gm);
			Obj("Particles/Particles_" + Tasks[i], gm).AddComponent<ParticleSystem>();
		}
		Obj("Spawns/Pets/Exit Parlour", gm);
		Obj("Spawns/Pets/Main Menu", gm);
		// the tools: the shower on its two rig joints, the scissors as the clipper's child 0, the toothbrush
		ParlourItem shower = Parlour.Tool("Shower");
		shower.transform.parent = Obj("Shower Yaw/Shower Pitch", gm).transform;
		ParlourItem clipper = Parlour.Tool("Clipper");
		Obj("Scissors", clipper.transform);
		ParlourItem[] tools = { shower, clipper, Parlour.Tool("Toothbrush") };
		for (int i = 0; i < tools.Length; i++) Obj("Spawns/Items/" + Tasks[i], gm, new Vector3(0, 0, -1)).AddComponent<ItemSpawner>().parlourItem = tools[i];

		Carousel accessories = Obj("Items/Accessories/Carousel", gm).AddComponent<Carousel>();
		accessories.initialItems = Array.ConvertAll(Accessories, a => { GameObject o = Obj(a, null); o.AddComponent<MeshRenderer>(); return o; });
		Carousel food = Obj("Items/Food/Carousel", gm).AddComponent<Carousel>();
		food.initialItems = Array.ConvertAll(Foods, f => {
			GameObject o = Obj(f.ToString(), null);
			FoodItem item = o.AddComponent<FoodItem>();
			item.foodtype = f;
			item.models = new[] { Obj("Model", o.transform).AddComponent<MeshRenderer>() };
			return o;
		});

		BookScreen();
		for (int i = 0; i < Screens.Length; i++) TaskScreen(i);
		GuiScene.Screen("Shop", s => s.isActive = false).gameObject.SetActive(true);
	}

	static GameObject Obj(string path, Transform under, Vector3 at = default(Vector3)) { return Parlour.Obj(path, under, at); }

	static GUIEd_Object Text(Component parent, string name) {
		return GuiScene.Obj(parent, name, o => { o.textid = "0"; o.fontPack = ((GameObject)Resources.Load("DefaultFont")).GetComponent<FontPack>(); });
	}

	static void BookScreen() {
		GUIEd_Screen s = GuiScene.Screen("Book", e => { e.isActive = false; e.localisationRoot = "Book"; });
		Book book = s.gameObject.AddComponent<Book>();
		GUIEd_Object record = book.petRecord = Parlour.Ui(s, "PetRecord");
		book.nameText = Text(record, "Name");
		book.likesText = Text(record, "Likes");
		book.dislikesText = Text(record, "Dislikes");
		book.colorText = Text(record, "Colour");
		// each task icon a button: an undrawn hit area in a row along the top, whose signals go to the Book
		int at = 0;
		GUIEd_Object[] icons = Array.ConvertAll(Tasks, t => GuiScene.Obj(s, t, o => {
			o.xoffset = 100 * at++; o.width = o.height = 100; o.isVisible = false;
			o.onPressSignals = GuiInput.Signals(s.gameObject, "ClickIcon");
			o.onOverSignals = GuiInput.Signals(s.gameObject, "OverIcon");
			o.onLeaveSignals = GuiInput.Signals(s.gameObject, "LeaveIcon");
		}));
		Array.ForEach(icons, icon => {
			foreach (string c in new[] { "Disable", "DisableIcon", "Tick" }) Parlour.Ui(icon, c);
			Text(Parlour.Ui(icon, "Cash"), "Amount");
		});
		book.washIcon = icons[0]; book.cutIcon = icons[1]; book.teethIcon = icons[2]; book.accessoriesIcon = icons[3]; book.feedingIcon = icons[4];
		book.backButton = Parlour.Ui(s, "Back");
		book.congratsText = Parlour.Ui(s, "Congrats");
		book.cashTotal = Text(s, "CashTotal");
		book.pawFlash = Parlour.Ui(s, "PawFlash");
		s.gameObject.SetActive(true);
	}

	static void TaskScreen(int task) {
		GUIEd_Screen s = GuiScene.Screen(Screens[task], e => e.isActive = false);
		foreach (string path in new[] { "Footer/Left", "Footer/Right", "Header/Paw/Timer", "Help/mouse", "Help/mouseDown" }) {
			Component under = s;
			foreach (string name in path.Split('/')) {
				Transform t = under.transform.Find(name);
				under = t != null ? t.GetComponent<GUIEd_Object>() : Parlour.Ui(under, name);
			}
		}
		s.gameObject.AddComponent<GameScreen>();
		if (task == 1) s.gameObject.AddComponent<CutAndGroom>().continueButton = Parlour.Ui(s, "Continue");
		if (task == 3) {
			AccessoriesScreen a = s.gameObject.AddComponent<AccessoriesScreen>();
			a.leftButton = Parlour.Ui(s, "Left"); a.rightButton = Parlour.Ui(s, "Right"); a.selectButton = Parlour.Ui(s, "Select");
			a.cashTotal = Text(s, "CashTotal"); a.buyButtonLabel = Text(s, "Price");
			a.cashIcon = Parlour.Ui(s, "CashIcon"); a.cashIconGray = Parlour.Ui(s, "CashIconGray"); a.tickIcon = Parlour.Ui(s, "Tick");
			a.padlock = Parlour.Ui(s, "Padlock"); a.paw = Parlour.Ui(s, "Paw"); a.pawFlash = Parlour.Ui(s, "PawFlash");
			GUIEd_Object buy = Parlour.Ui(s, "Buy");
			Parlour.Ui(buy, "Rollover");
			Parlour.Ui(buy, "Down");
			a.buyButton = buy.gameObject.AddComponent<Button>();
		}
		if (task == 4) {
			FoodScreen f = s.gameObject.AddComponent<FoodScreen>();
			f.leftButton = Parlour.Ui(s, "Left"); f.rightButton = Parlour.Ui(s, "Right"); f.selectButton = Parlour.Ui(s, "Select");
		}
		s.gameObject.SetActive(true);
	}
}
