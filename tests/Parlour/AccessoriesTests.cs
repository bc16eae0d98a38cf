using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using LUFAPI.net.request;
using StandIn;
using TorroNor;
using UnityEngine;
using Xunit;

/// <summary>
/// The parlour for the Accessories and Feeding Time tasks, on the player's boot with blank art: the
/// Book and the five task screens (GameScreen docks; Accessories and FeedingTime with their scripts),
/// the Games Maker with its pets (collider tagged Pet, two accessory points), their spawns (with the
/// camera rig) and the two carousels, the girls, Bowl, Bathtub and the Main Camera with its clips.
/// </summary>
public static class TaskScene {
	public static Book Book;
	public static AccessoriesScreen Acc;
	public static FoodScreen Food;
	public static GameDataFacade Data { get { return Facades<GameDataFacade>.Instance; } }
	public static FlowFacade Flow { get { return Facades<FlowFacade>.Instance; } }
	public static string LastSound { get { return Facades<AudioFacade>.Instance.audioController.GetComponent<AudioSource>().oneShots.Last().Key.name; } }
	public static Carousel Carousel(string items) { return GameObject.Find("Games Maker/Items/" + items + "/Carousel").GetComponent<Carousel>(); }

	static GUIEd_Object Ui(Component parent, string name) { return Parlour.Ui(parent, name); }

	static GUIEd_Screen Task(string name) {
		GUIEd_Screen s = GuiScene.Screen(name);
		GUIEd_Object footer = Ui(s, "Footer"), help = Ui(s, "Help");
		Ui(footer, "Left");
		Ui(footer, "Right");
		Ui(help, "mouse");
		Ui(help, "mouseDown");
		s.gameObject.AddComponent<GameScreen>();
		return s;
	}

	static GUIEd_Object Icon(GUIEd_Screen book, string name) {
		GUIEd_Object icon = Ui(book, name);
		foreach (string c in new[] { "Disable", "DisableIcon", "Tick" }) Ui(icon, c);
		Ui(Ui(icon, "Cash"), "Amount");
		return icon;
	}

	static GameObject Item(string name, Transform carousel, GameDataFacade.Food food = GameDataFacade.Food.None) {
		GameObject item = Parlour.Obj(name, carousel);
		MeshRenderer model = Parlour.Obj("model", item.transform).AddComponent<MeshRenderer>();
		if (food != GameDataFacade.Food.None) {
			FoodItem f = item.AddComponent<FoodItem>();
			f.foodtype = food;
			f.models = new[] { model };
		}
		return item;
	}

	public static void Build(params GameDataFacade.Food[] foods) {
		Parlour.Boot();
		GUIEd_Screen book = GuiScene.Screen("Book"), acc = Task("Accessories"), feed = Task("FeedingTime");
		Book = book.gameObject.AddComponent<Book>();
		Book.nameText = Ui(book, "name");
		Book.likesText = Ui(book, "likes");
		Book.dislikesText = Ui(book, "dislikes");
		Book.colorText = Ui(book, "colour");
		Book.washIcon = Icon(book, "Wash");
		Book.cutIcon = Icon(book, "Cut");
		Book.teethIcon = Icon(book, "Teeth");
		Book.accessoriesIcon = Icon(book, "Accessories");
		Book.feedingIcon = Icon(book, "Feeding");
		Book.petRecord = Ui(book, "petRecord");
		Book.backButton = Ui(book, "back");
		Book.cashTotal = Ui(book, "cashTotal");
		Book.pawFlash = Ui(book, "pawFlash");
		Acc = acc.gameObject.AddComponent<AccessoriesScreen>();
		Acc.leftButton = Ui(acc, "left");
		Acc.rightButton = Ui(acc, "right");
		Acc.selectButton = Ui(acc, "select");
		Acc.cashTotal = Ui(acc, "cashTotal");
		Acc.buyButtonLabel = Ui(acc, "price");
		Acc.cashIcon = Ui(acc, "cashIcon");
		Acc.cashIconGray = Ui(acc, "cashIconGray");
		Acc.tickIcon = Ui(acc, "tick");
		Acc.padlock = Ui(acc, "padlock");
		Acc.paw = Ui(acc, "paw");
		Acc.pawFlash = Ui(acc, "pawFlash");
		GUIEd_Object buy = Ui(acc, "buy");
		Ui(buy, "Rollover");
		Ui(buy, "Down");
		Acc.buyButton = buy.gameObject.AddComponent<Button>();
		Food = feed.gameObject.AddComponent<FoodScreen>();
		Food.leftButton = Ui(feed, "left");
		Food.rightButton = Ui(feed, "right");
		Food.selectButton = Ui(feed, "select");
		// MainMenu and ExitParlour hold the pet icons that a new sequence places (none here)
		GUIEd_Screen menu = GuiScene.Screen("MainMenu"), exit = GuiScene.Screen("ExitParlour");
		MainMenu m = Parlour.Obj("MainMenu script").AddComponent<MainMenu>();
		m.white = Ui(menu, "white");
		m.petIcons = new PetIcon[0];
		ExitParlour e = Parlour.Obj("ExitParlour script").AddComponent<ExitParlour>();
		e.white = Ui(exit, "white");
		e.petIcons = new PetIcon[0];
		foreach (GUIEd_Screen s in new[] { book, acc, feed, Task("Wash"), Task("CutAndGroom"), Task("TeethClean"), menu, exit }) s.gameObject.SetActive(true);

		GameObject cam = Parlour.Obj("Main Camera", null, new Vector3(0, 1, -5));
		cam.tag = "MainCamera";
		cam.AddComponent<Camera>();
		cam.AddComponent<TiltShift>();
		Parlour.Clips(cam, "AccessoryCamera", "FoodCamera");
		cam.AddComponent<RegisterGameItem>();
		Parlour.Obj("Pet Photo Camera").AddComponent<Camera>();
		Parlour.Obj("Bowl");
		Parlour.Obj("Bathtub");
		foreach (string g in new[] { "Customer", "Assistant", "PCWorker" }) Parlour.Girl(g, "Default").gameObject.SetActive(true);

		GameObject maker = Parlour.Obj("Games Maker");
		maker.SetActive(false);
		foreach (string name in Pet.pets) {
			GameObject go = Parlour.Obj("Pets/" + name, maker.transform);
			Parlour.Clips(go, "Active", "Idle", "Eat_Food_Loop", "Notice_Food", "Refuse_Food");
			Pet pet = go.AddComponent<Pet>();
			pet.type = Pet.StringToEPet(name);
			pet.model = Parlour.Obj("Model", go.transform).AddComponent<SkinnedMeshRenderer>();
			pet.model.sharedMaterial = new Material((Shader)null);
			pet.meshCollider = Parlour.Obj("Collider", go.transform).AddComponent<MeshCollider>();
			pet.meshCollider.center = new Vector3(0, 1, 0);
			pet.meshCollider.gameObject.tag = "Pet";
			pet.teethSparkleContainer = Parlour.Obj("Mouth", go.transform).transform;
			pet.accessoryLocations = new[] { Parlour.Obj("Ear", go.transform, new Vector3(0, 1.4f, -0.5f)).transform, Parlour.Obj("Collar", go.transform, new Vector3(0, 0.7f, -0.5f)).transform };
		}
		foreach (string spawn in new[] { "Start", "Accessories", "Feeding Time" }) Parlour.Obj("Spawns/Pets/" + spawn + "/CameraPivot/CameraTilt", maker.transform);
		Carousel carousel = Parlour.Obj("Items/Accessories/Carousel", maker.transform).AddComponent<Carousel>();
		carousel.initialItems = Array.ConvertAll(Enum.GetNames(typeof(AccessoryItem.EAccessory)), a => Item(a, carousel.transform));
		carousel = Parlour.Obj("Items/Food/Carousel", maker.transform).AddComponent<Carousel>();
		carousel.initialItems = Array.ConvertAll(foods, f => Item(f.ToString(), carousel.transform, f));
		maker.AddComponent<GamesMaker>();
		maker.AddComponent<RegisterGameItem>();
		maker.SetActive(true);
		Engine.Step(Player.FRAME);
	}

	/// <summary>
	/// A session with the pet, as the Shop (freestyle) or Intro and CallToAction (story) begin it,
	/// then through the flow to the given task: the earlier tasks' screens follow `complete` as their
	/// buttons do, unplayed.
	/// </summary>
	public static void Session(string pet, bool freestyle, string task) {
		Data.isFreestyle = freestyle;
		if (freestyle) Data.freestylePet = Pet.StringToEPet(pet);
		else do Data.UpdatePetSequence(); while (Data.CurrentPet.getName() != pet);
		Facades<GameItemFacade>.Instance.SendMessage("Games Maker", "SelectPet", pet, "");
		foreach (string link in new[] { "Main Menu", freestyle ? "Shop" : "Play", "Play" }) Flow.FollowLink(link);
		foreach (string done in new[] { "Wash", "Cut And Groom", "Teeth Clean", "Accessories" }.TakeWhile(t => t != task)) {
			Flow.FollowLink(done);
			Flow.FollowLink("complete");
		}
	}

	/// <summary>What a button's sendMessageToScreen event asks of the layout facade.</summary>
	public static void Press(string screen, string message) {
		Neuron send = Extensions.CreateMessage("sendMessageToScreen");
		send.setValue("screen", screen);
		send.setValue("unityMessage", message);
		Facades<GUILayoutFacade>.Instance.message(send);
	}

	/// <summary>OnPlay from the Book, then frames until the camera clip (1 s) has ended.</summary>
	public static void Play() {
		Press("Book", "OnPlay");
		Scene.Run(1.2f);
	}
}

// Issue 8, job 5: the Accessories task. The carousel shows the owned accessories (story) or all of them
// with price, padlock and Buy (freestyle); the chosen one follows the mouse to the nearest accessory
// point of the pet and a click attaches it there.
public class AccessoriesTests {
	static Transform Point(string name) { return GamesMaker.currentPet.transform.Find(name); }
	static bool Shown(GameObject item) { return item.transform.GetComponentInChildren<MeshRenderer>().enabled; }

	[Fact]
	public void StoryShowsTheOwnedAccessoriesAndTheChosenOneFollowsTheMouseToTheNearestPointAndAClickAttachesIt() {
		TaskScene.Build();
		TaskScene.Session("Rabbit", false, "Accessories");
		Assert.Equal(Book.Game.Accessories, TaskScene.Book.currGame);
		TaskScene.Play();
		Assert.Equal("Accessories", TaskScene.Flow.CurrentLocation);
		Assert.True(TaskScene.Book._gameRunning);
		Carousel carousel = TaskScene.Carousel("Accessories");
		Assert.Equal(new[] { "A_Bow", "A_Butterflypin", "A_Heartpin", "A_Musicnote", "A_Pin", "A_Rosette" }, carousel.initialItems.Where(Shown).Select(i => i.name));
		AccessoriesScreen acc = TaskScene.Acc;
		Assert.True(acc.selectButton._object.active && acc.leftButton._object.active);
		Assert.False(acc.buyButton.GetComponent<GUIEd_Object>()._object.active || acc.padlock._object.visible);

		// right twice, then select (an owned one is only chosen): the carousel goes, a copy of the
		// item stays and eases to the point nearest to where the mouse meets the pet
		TaskScene.Press("Accessories", "RightPressed");
		TaskScene.Press("Accessories", "RightPressed");
		Input.mousePosition = new Vector3(Screen.width / 2, Screen.height / 2, 0);
		TaskScene.Press("Accessories", "BuyPressed");
		Scene.Run(1f);
		Assert.DoesNotContain(carousel.initialItems, Shown);
		Assert.False(acc.selectButton._object.active);
		Transform chosen = GameObject.FindObjectsOfType(typeof(Transform)).Cast<Transform>().Single(t => t.name == "A_Heartpin(Clone)");
		Assert.True(Vector3.Distance(Point("Collar").position, chosen.position) < 0.01f);
		Input.mousePosition += new Vector3(0, 40, 0);
		Scene.Run(1f);
		Assert.True(Vector3.Distance(Point("Ear").position, chosen.position) < 0.01f);

		// a click attaches it there and ends the task
		Input.SetMouseButton(0, true);
		Scene.Run(0.2f);
		Assert.Same(Point("Ear"), chosen.parent);
		Assert.Same(chosen, GamesMaker.currentPet.accessory);
		Assert.False(TaskScene.Book._gameRunning);
		Assert.Equal("success", TaskScene.LastSound);
	}
}
