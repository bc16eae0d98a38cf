using System.Linq;
using UnityEngine;
using Xunit;

// Issue 7, job 4: the freestyle pet shop. Its screen is reached through the flow, its buttons reach it
// through the layout facade's sendMessageToScreen (as the buttons' events send it), the pet carousel and
// its camera are parlour objects.
public class ShopTests {
	Shop shop;
	GUIEd_Object totalPets, cashTotal, price, cashIcon, cashIconGray, tick, padlock, buy;

	void Enter() {
		GUIEd_Screen s = GuiScene.Screen("Shop");
		shop = s.gameObject.AddComponent<Shop>();
		shop.totalPets = totalPets = Parlour.Ui(s, "totalPets");
		shop.cashTotal = cashTotal = Parlour.Ui(s, "cashTotal");
		shop.buyButtonLabel = price = Parlour.Ui(s, "buyButtonLabel");
		shop.cashIcon = cashIcon = Parlour.Ui(s, "cashIcon");
		shop.cashIconGray = cashIconGray = Parlour.Ui(s, "cashIconGray");
		shop.tickIcon = tick = Parlour.Ui(s, "tickIcon");
		shop.padlock = padlock = Parlour.Ui(s, "padlock");
		shop.backButton = Parlour.Ui(s, "backButton");
		shop.pawFlash = Parlour.Ui(s, "pawFlash");
		buy = Parlour.Ui(s, "buyButton");
		shop.buyButton = buy.gameObject.AddComponent<Button>();
		Parlour.Ui(buy, "Rollover");
		Parlour.Ui(buy, "Down");
		s.gameObject.SetActive(true);
		Engine.Step(Player.FRAME);
		Facades<FlowFacade>.Instance.FollowLink("Main Menu");
		Facades<FlowFacade>.Instance.FollowLink("Shop");
	}

	static void Press(string what) { StoryScene.ToScreen("Shop", what); }

	static Carousel Carousel { get { return GameObject.Find("PetCarousel").GetComponent<Carousel>(); } }
	static GameDataFacade Data { get { return Facades<GameDataFacade>.Instance; } }
	static AudioSource Sfx { get { return Facades<AudioFacade>.Instance.audioController.GetComponent<AudioSource>(); } }
	static string LastSound { get { return Sfx.oneShots.Last().Key.name; } }

	[Fact]
	public void TheShopShowsThePetsAndPlaysOwnedOnesBuysAffordableOnesAndRefusesTheRest() {
		StoryScene.Arrive();
		Enter();
		Assert.True(Data.isFreestyle);
		Assert.All(Carousel.initialItems, i => Assert.True(i.GetComponent<MeshRenderer>().enabled));
		Assert.Equal(GameObject.Find("PetCarouselCamera").transform.position, Camera.main.transform.position);
		// the first pet of the carousel, Cat (30), with no cash: locked, gray cash icon, padlock
		Assert.Equal("Cat", Carousel.selectedItem.name);
		Assert.Equal("0/8", totalPets._object.guiText);
		Assert.Equal("0", cashTotal._object.guiText);
		Assert.Equal("30", price._object.guiText);
		Assert.True(shop.buyButton.isLocked && padlock._object.visible && cashIconGray._object.visible);
		Assert.False(cashIcon._object.visible || tick._object.visible);

		// refused: the failure sound and a paw flash, nothing bought
		Press("BuyPressed");
		Assert.Equal("failure", LastSound);
		Assert.False(Data.OwnsPet(Pet.EPet.Cat));
		Scene.Run(0.3f, 0.1f);
		Assert.True(shop.pawFlash._object.alpha > 0 && shop.pawFlash._object.imageScaleX > 1);

		// left wraps to the last pet; right and right again comes to Poodle (40)
		Data.cash = 45;
		Press("LeftPressed");
		Assert.Equal("Dog", Carousel.selectedItem.name);
		Press("RightPressed");
		Press("RightPressed");
		Assert.Equal("Poodle", Carousel.selectedItem.name);
		Scene.Run(1f);
		Assert.Equal(45f, Carousel.transform.Find("wheel").localEulerAngles.y, 1);
		Assert.Equal("40", price._object.guiText);
		Assert.True(cashIcon._object.visible);
		Assert.False(shop.buyButton.isLocked || cashIconGray._object.visible);

		// affordable: bought, tracked, cash down by its price, the HUD shows it owned
		Playtomic.Log.Calls.Clear();
		Press("BuyPressed");
		Assert.Equal("cash", LastSound);
		Assert.Equal(5, Data.cash);
		Assert.True(Data.OwnsPet(Pet.EPet.Poodle));
		Assert.Equal("CustomMetric(PurchasePoodle,)", Playtomic.Log.Calls.First());
		Assert.Equal("1/8", totalPets._object.guiText);
		Assert.Equal("5", cashTotal._object.guiText);
		Assert.True(tick._object.visible);
		Assert.False(padlock._object.visible || price._object.visible || cashIcon._object.visible || shop.buyButton.isLocked);
		Assert.True(Carousel.selectedItem.animation.IsPlaying("Active"));

		// owned: played in the Book, the Games Maker shows that pet
		Press("BuyPressed");
		Assert.Equal("rollover_bedroom", LastSound);
		Assert.Equal(Pet.EPet.Poodle, Data.freestylePet);
		Assert.Equal("Book", Facades<FlowFacade>.Instance.CurrentLocation);
		Assert.Equal("Poodle", Data.CurrentPet.getName());
		Assert.Same(GameObject.Find("Games Maker/Pets/Poodle").GetComponent<Pet>(), GamesMaker.currentPet);
		Assert.True(GamesMaker.currentPet.visible);
		Assert.Equal(5, Data.cash);
	}
}
