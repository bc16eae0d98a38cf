using System.Linq;
using UnityEngine;
using Xunit;

// Issue 8, job 5: the Accessories task. Its carousel shows the owned accessories (story) or all of them
// with price, padlock and Buy (freestyle: an affordable one is bought, tracked, and saved when signed
// in); the chosen one follows the mouse to the pet's nearest accessory point and a click attaches it.
public class AccessoriesTests {
	static AccessoriesScreen Screen { get { return AccessoriesScreen.Instance; } }
	static Carousel Carousel { get { return GameObject.Find("Games Maker/Items/Accessories/Carousel").GetComponent<Carousel>(); } }
	static bool Shown(GameObject item) { return item.GetComponent<MeshRenderer>().enabled; }
	static Transform Point(string name) { return GamesMaker.currentPet.transform.Find(name); }
	static void Press(string what) { StoryScene.ToScreen("Accessories", what); }
	static string LastSound { get { return ParlourScene.Sfx.oneShots.Last().Key.name; } }

	/// <summary>
	/// From the Book to the given task: each earlier one is begun (OnPlay) and its screen follows
	/// `complete` at once, unplayed (their play is the other jobs'); then OnPlay and its clip.
	/// </summary>
	internal static void PlayTask(int task) {
		for (int i = 0; i < task; i++) {
			ParlourScene.ToBook("OnPlay");
			ParlourScene.Flow.FollowLink("complete");
		}
		ParlourScene.Play();
	}

	[Fact]
	public void StoryShowsTheOwnedOnesAndTheChosenOneFollowsTheMouseToTheNearestPointAndAClickAttachesIt() {
		ParlourScene.Arrive();
		ParlourScene.Story();
		PlayTask(3);
		Assert.Equal("Accessories", ParlourScene.Flow.CurrentLocation);
		Assert.True(ParlourScene.Book._gameRunning);
		Assert.Equal(new[] { "A_Bow", "A_Butterflypin", "A_Heartpin", "A_Musicnote", "A_Pin", "A_Rosette" }, Carousel.initialItems.Where(Shown).Select(i => i.name));
		Assert.True(Screen.selectButton._object.active && Screen.leftButton._object.active);
		Assert.False(Screen.buyButton.GetComponent<GUIEd_Object>()._object.active || Screen.padlock._object.visible);

		// right twice and select (an owned one is only chosen): the carousel goes, a copy of the item
		// eases to the point nearest to where the mouse meets the pet, and follows the mouse
		Press("RightPressed");
		Press("RightPressed");
		Input.mousePosition = ParlourScene.Centre + new Vector2(0, 40);
		Press("BuyPressed");
		Scene.Run(1f);
		Assert.DoesNotContain(Carousel.initialItems, Shown);
		Assert.False(Screen.selectButton._object.active);
		Transform chosen = GameObject.Find("A_Heartpin(Clone)").transform;
		Assert.True(Vector3.Distance(Point("Head").position, chosen.position) < 0.01f);
		Input.mousePosition = ParlourScene.Centre - new Vector2(0, 40);
		Scene.Run(1f);
		Assert.True(Vector3.Distance(Point("Tail").position, chosen.position) < 0.01f);
		// off the pet it stays at the last point
		Input.mousePosition = ParlourScene.Centre + new Vector2(20, -300);
		Scene.Run(0.5f);
		Assert.True(Vector3.Distance(Point("Tail").position, chosen.position) < 0.01f);

		// a click attaches it there and ends the task
		Input.SetMouseButton(0, true);
		Scene.Run(0.2f);
		Assert.Same(Point("Tail"), chosen.parent);
		Assert.Same(chosen, GamesMaker.currentPet.accessory);
		Assert.False(ParlourScene.Book._gameRunning);
		Assert.Equal("success", LastSound);
		ParlourScene.NoErrors();
	}

	[Fact]
	public void FreestyleShowsAllWithPricesAndBuysAnAffordableOneTrackedAndSavedWhenSignedIn() {
		ParlourScene.Arrive();
		// the page signs the player in; the balance is read
		StoryScene.server.User = "accessory buyer";
		StoryScene.server.SetBalance("accessory buyer", 4);
		StoryScene.server.SetState("accessory buyer", "parlour", "0", "0", "<save></save>");
		Player.Deliver("ExternalMessageHandler OnLEGOSignInComplete 1");
		StoryScene.Settle();
		ParlourScene.Freestyle(Pet.EPet.Cat);
		PlayTask(3); // three tasks' winnings, 2 each, deposited
		StoryScene.Settle();
		Assert.Equal(10, ParlourScene.Data.cash);
		Assert.All(Carousel.initialItems, i => Assert.True(Shown(i)));
		Assert.True(Screen.buyButton.GetComponent<GUIEd_Object>()._object.active && Screen.paw._object.visible);
		Assert.Equal("10", Screen.cashTotal._object.guiText);
		// A_Bow is owned: a tick, no price nor padlock
		Assert.True(Screen.tickIcon._object.visible);
		Assert.False(Screen.padlock._object.visible || Screen.buyButtonLabel._object.visible || Screen.buyButton.isLocked);

		// A_Crownpin (10) is not owned: padlock and price; the cash is just enough
		for (int i = 0; i < 6; i++) Press("RightPressed");
		Assert.Equal("A_Crownpin", Carousel.selectedItem.name);
		Assert.True(Screen.padlock._object.visible && Screen.buyButtonLabel._object.visible && Screen.cashIcon._object.visible);
		Assert.Equal("10", Screen.buyButtonLabel._object.guiText);
		Assert.False(Screen.buyButton.isLocked || Screen.cashIconGray._object.visible || Screen.tickIcon._object.visible);

		Playtomic.Log.Calls.Clear();
		Press("BuyPressed");
		Assert.Equal("cash", LastSound);
		Assert.Equal(new[] { "CustomMetric(A_Crownpin,accessory)", "CustomMetric(PurchaseAccessory,)" }, Playtomic.Log.Calls.Take(2));
		Assert.True(ParlourScene.Data.OwnsAccessory(AccessoryItem.EAccessory.A_Crownpin));
		Assert.Equal(0, ParlourScene.Data.cash);
		Assert.Equal("0", Screen.cashTotal._object.guiText);
		Assert.False(Screen.padlock._object.visible);
		StoryScene.Settle();
		Assert.Equal(0, StoryScene.server.Balance("accessory buyer"));
		Assert.Equal("<save><FreestyleAccessories>A_Bow,A_Butterflypin,A_Heartpin,A_Musicnote,A_Rosette,A_Pin,A_Crownpin</FreestyleAccessories></save>",
			StoryScene.server.State("accessory buyer", "parlour", "0", "0"));
		// and it is the one chosen
		Assert.DoesNotContain(Carousel.initialItems, Shown);
		Assert.NotNull(GameObject.Find("A_Crownpin(Clone)"));
		ParlourScene.NoErrors();
	}

	[Fact]
	public void OneTooDearIsRefusedAndAnOwnedOneIsChosenForNothing() {
		ParlourScene.Arrive();
		ParlourScene.Freestyle(Pet.EPet.Cat);
		PlayTask(3);
		Assert.Equal(6, ParlourScene.Data.cash);
		for (int i = 0; i < 6; i++) Press("RightPressed");
		Assert.True(Screen.buyButton.isLocked && Screen.cashIconGray._object.visible && Screen.padlock._object.visible);
		Assert.False(Screen.cashIcon._object.visible);
		Press("BuyPressed");
		Assert.Equal("failure", LastSound);
		Assert.False(ParlourScene.Data.OwnsAccessory(AccessoryItem.EAccessory.A_Crownpin));
		Scene.Run(0.3f);
		Assert.True(Screen.pawFlash._object.alpha > 0);
		Assert.All(Carousel.initialItems, i => Assert.True(Shown(i)));

		// back to A_Rosette, owned: chosen, nothing spent nor sounded
		Press("LeftPressed");
		Assert.True(Screen.tickIcon._object.visible);
		Assert.False(Screen.buyButton.isLocked || Screen.padlock._object.visible);
		int cashSounds = ParlourScene.Sfx.oneShots.Count(s => s.Key.name == "cash");
		Press("BuyPressed");
		Scene.Run(0.2f);
		Assert.Equal(6, ParlourScene.Data.cash);
		Assert.Equal(cashSounds, ParlourScene.Sfx.oneShots.Count(s => s.Key.name == "cash"));
		Assert.NotNull(GameObject.Find("A_Rosette(Clone)"));
	}
}
