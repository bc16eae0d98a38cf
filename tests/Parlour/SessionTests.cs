using System.Linq;
using LUFAPI;
using UnityEngine;
using Xunit;

// Issue 8, jobs 1 and 7: the parlour session. The Book hears the flow's location changes, shows the
// pet's record and the tasks, plays each task's link and camera clip, pays the winnings on complete
// and goes on to the results.
public class SessionTests {
	static Book Book { get { return ParlourScene.Book; } }
	static GUIEd_Object[] Icons { get { return new[] { Book.washIcon, Book.cutIcon, Book.teethIcon, Book.accessoriesIcon, Book.feedingIcon }; } }
	static bool Shown(GUIEd_Object icon, string child) { return ((GUIObject)icon._object.getNeuron(child)).visible; }
	static string Amount(GUIEd_Object icon) { return ((GUIObject)icon._object.getNeuron("Cash/Amount")).guiText; }
	static Pet Pet { get { return GamesMaker.currentPet; } }

	[Fact]
	public void ArrivingAtTheBookShowsThePetAndWinningsAndClickingWashsIconStartsItWhenTheClipEnds() {
		ParlourScene.Arrive();
		ParlourScene.Freestyle(Pet.EPet.Poodle);
		Assert.Equal("Book", ParlourScene.Flow.CurrentLocation);
		// the pet's record: its name, and its likes, dislikes and colour localised (Bone → Bones)
		Assert.Equal("Poodle", Book.nameText._object.guiText);
		Assert.Equal("Bones", Book.likesText._object.textData.GetLocalisedText());
		Assert.Equal("Fish", Book.dislikesText._object.textData.GetLocalisedText());
		Assert.Equal("Pink", Book.colorText._object.textData.GetLocalisedText());
		// each task's winnings; Wash is the one to play, nothing is ticked yet
		Assert.All(Icons, i => Assert.Equal("2", Amount(i)));
		Assert.Equal(new[] { false, true, true, true, true }, Icons.Select(i => Shown(i, "Disable")));
		Assert.DoesNotContain(Icons, i => Shown(i, "Tick"));
		Assert.False(ParlourScene.Data.HasCompletedPet(Pet.EPet.Poodle)); // freestyle completes nothing

		// Wash's icon clicked: its signal hands the icon to the Book, which plays (the mouse passes over
		// the icon first, and leaves it): the Wash location, its camera clip, the pet at the Wash spawn
		// with dirty fur, the screen's intro
		GuiInput.Mouse(150, 50, false);
		GuiInput.Click(50, 50);
		Assert.Equal("Wash", ParlourScene.Flow.CurrentLocation);
		Assert.True(Camera.main.animation.IsPlaying("BathCamera"));
		Assert.Null(Camera.main.transform.parent);
		Assert.Equal(Pet.EPet.Poodle, Pet.type);
		Assert.Equal(ParlourScene.Spawn(0).position, Pet.transform.position);
		Assert.Same(Pet.dirtyFur, Pet.model.sharedMaterial.mainTexture);
		Assert.False(ParlourScene.Part("Wash/Footer/Left")._object.active);
		Assert.False(Book._gameRunning);
		Assert.False(ParlourScene.Tool(0).visible);
		// the clip ends: the task runs, its screen offers quit, its tool shows
		Scene.Run(ParlourScene.CLIP + 0.1f, Player.FRAME);
		Assert.True(Book._gameRunning);
		Assert.True(ParlourScene.Part("Wash/Footer/Left")._object.active);
		Assert.True(ParlourScene.Tool(0).visible);
		ParlourScene.NoErrors();
	}

	// the friends service's balance for the signed-in player, asked as the game asks it
	static int Balance() {
		LegoAPI.Instance.currentBalance = -1;
		LegoAPI.Instance.GetBalance(null, null);
		StoryScene.Settle();
		return LegoAPI.Instance.currentBalance;
	}

	[Fact]
	public void CompletingATaskPaysItsWinningsAndMovesOnAndAfterTheFifthTheResultsLeadOut() {
		ParlourScene.Arrive("groomer");
		ParlourScene.Story();
		// story: from CallToAction, the sequence's pet is the one shown, and it counts as completed
		Assert.Equal(Pet.name, Book.nameText._object.guiText);
		Assert.Equal(ParlourScene.Data.CurrentPet.getName(), Pet.name);
		Assert.True(ParlourScene.Data.HasCompletedPet(Pet.type));
		int cash = ParlourScene.Data.cash, balance = Balance();
		Assert.Equal(cash.ToString(), Book.cashTotal._object.guiText);
		ParlourScene.Play();
		ParlourScene.Hold(true, 10.1f);
		Assert.False(Book._gameRunning);
		// complete (the Continue button's link): Wash's winnings, Cut And Groom next, Wash ticked
		ParlourScene.Flow.FollowLink("complete");
		Assert.Equal("Book", ParlourScene.Flow.CurrentLocation);
		Assert.Equal(cash + 2, ParlourScene.Data.cash);
		Assert.Equal(new[] { true, false, true, true, true }, Icons.Select(i => Shown(i, "Disable")));
		Assert.Equal(new[] { true, false, false, false, false }, Icons.Select(i => Shown(i, "Tick")));
		// the cash animation: Wash's cash shows, slides to the total after 1 s with the cash sound, and
		// 0.5 s later the total is updated, the paw flashes and Wash's cash hides
		Assert.True(Shown(Book.washIcon, "Cash"));
		ParlourScene.Hold(false, 1.05f);
		Assert.Equal("cash", ParlourScene.Sfx.oneShots.Last().Key.name);
		Assert.Equal(cash.ToString(), Book.cashTotal._object.guiText);
		ParlourScene.Hold(false, 0.5f);
		Assert.Equal((cash + 2).ToString(), Book.cashTotal._object.guiText);
		Assert.False(Shown(Book.washIcon, "Cash"));
		Assert.InRange(Book.pawFlash._object.alpha, 0.01f, 0.99f);
		Assert.Equal(balance + 2, Balance()); // deposited, signed in
		// OnPlay now plays Cut And Groom
		ParlourScene.Play();
		Assert.Equal("CutAndGroom", ParlourScene.Flow.CurrentLocation);
		Assert.True(Book._gameRunning);
		StoryScene.ToScreen("CutAndGroom", "OnContinueClicked");
		Engine.Step(Player.FRAME);
		ParlourScene.Flow.FollowLink("complete");

		// the other three; after the fifth the results: the record and back button go, congratulations,
		// every task ticked; Play leads out to Exit Parlour with the camera's zoom out
		for (int task = 2; task < 5; task++) ParlourScene.Skip(task);
		Assert.Equal(cash + 10, ParlourScene.Data.cash);
		Assert.False(Book.petRecord._object.active);
		Assert.False(Book.backButton._object.active);
		Assert.True(Book.congratsText._object.active);
		Assert.All(Icons, i => Assert.True(Shown(i, "Tick")));
		ParlourScene.ToBook("OnPlay");
		Assert.Equal("ExitParlour", ParlourScene.Flow.CurrentLocation);
		Assert.True(Camera.main.animation.IsPlaying("ZoomoutSalon"));
		ParlourScene.NoErrors();
	}

	[Fact]
	public void QuitReturnsToTheSameTaskUnpaidAndFreestyleEndsAtTheMainMenuWithoutAZoom() {
		ParlourScene.Arrive();
		ParlourScene.Freestyle(Pet.EPet.Rabbit);
		int cash = ParlourScene.Data.cash;
		ParlourScene.Play();
		ParlourScene.Hold(true, 3f);
		// quit (the Left button's link): back at the Book, Wash still to play, nothing paid
		ParlourScene.Flow.FollowLink("quit");
		Assert.Equal("Book", ParlourScene.Flow.CurrentLocation);
		Assert.Equal(cash, ParlourScene.Data.cash);
		Assert.Equal(new[] { false, true, true, true, true }, Icons.Select(i => Shown(i, "Disable")));
		// the quit task has stopped: held in the Book, the mouse washes nothing
		ParlourScene.Hold(true, 8f);
		Assert.False(Book._gameRunning);
		Assert.Same(GamesMaker.currentPet.dirtyFur, GamesMaker.currentPet.model.sharedMaterial.mainTexture);
		ParlourScene.Hold(false, 0.1f);
		// played again, Wash starts over
		ParlourScene.Play();
		Assert.Equal("Wash", ParlourScene.Flow.CurrentLocation);
		ParlourScene.Hold(true, 3f);
		Assert.Equal(0.3f, ParlourScene.Progress(0), 2);
		ParlourScene.Flow.FollowLink("quit");
		// Teeth Clean quit and played again: its toothbrush loop starts afresh
		ParlourScene.Skip(0);
		ParlourScene.Skip(1);
		ParlourScene.Play();
		ParlourScene.Flow.FollowLink("quit");
		ParlourScene.Play();
		Assert.Equal("TeethClean", ParlourScene.Flow.CurrentLocation);
		Assert.True(Book._gameRunning);
		ParlourScene.Flow.FollowLink("quit");

		// freestyle results: Play goes to the Main Menu, and the camera plays no zoom
		for (int task = 2; task < 5; task++) ParlourScene.Skip(task);
		Assert.True(Book.congratsText._object.active);
		ParlourScene.ToBook("OnPlay");
		Assert.Equal("MainMenu", ParlourScene.Flow.CurrentLocation);
		Assert.False(Camera.main.animation.IsPlaying("ZoomoutSalon") || Camera.main.animation.IsPlaying("ZoomoutSalonComplete"));
		ParlourScene.NoErrors();
	}
}
