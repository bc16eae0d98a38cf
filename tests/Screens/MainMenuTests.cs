/*
 * Drives the main menu through the story scene's flow. Each test boots with StoryScene.Arrive,
 * moves between locations either by FollowLink or by setting CurrentLocation, and advances
 * simulated time with Scene.Run in frame steps. It then checks screen positions, camera
 * animations, the flow's location and facade state. The timed checks depend on their order:
 * resting positions are captured before the arrival or click that moves them, and each location
 * change is bracketed by one step just before it and one just after. The freestyle case changes
 * static state and resets the button flag to true in a finally block.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// Issue 7, job 2: the main menu resets the title on each arrival, gates the freestyle button, shows
// the cash and the completed pets, nudges to sign in after Intro, and Play leaves for the parlour.
public class MainMenuTests {
	/// <summary>
	/// Finds a spawn under the Games Maker's Spawns child by relative path, such as "Girls/Start
	/// [Customer]", and returns its world position; a wrong path makes Find return null and the
	/// call throw.
	/// </summary>
	static Vector3 Spawn(GamesMaker maker, string name) { return maker.transform.Find("Spawns/" + name).position; }

	[Fact]
	public void FromIntroTheMenuShowsThenAsksToSignInAndPlayZoomsIntoTheParlour() {
		// Arriving without a user leaves the player signed out, and that is what lets the menu
		// send the player to Sign In later.
		GamesMaker maker = StoryScene.Arrive();
		MainMenu menu = StoryScene.Menu;
		Assert.False(LegoAPI.Instance.IsSignedIn);
		// Three seconds lets the first arrival finish, so the header captured next is at rest.
		Scene.Run(3f, Player.FRAME);
		Vector3 header = StoryScene.Pos(menu.header);
		// The tilt shift, the customer's position and the cash are disturbed here so the next
		// arrival can be seen resetting or showing each one.
		Camera.main.GetComponent<TiltShift>().enabled = true;
		maker.girl_customer.position = Vector3.zero;
		StoryScene.Data.cash = 12;

		StoryScene.Flow.FollowLink("Main Menu");
		Assert.False(Camera.main.GetComponent<TiltShift>().enabled);
		Assert.True(Camera.main.animation.IsPlaying("FocusedIntroWave"));
		Assert.Equal(Spawn(maker, "Girls/Start [Customer]"), maker.girl_customer.position);
		Assert.True(maker.girl_worker.animation.IsPlaying("nina@bored"));
		Assert.False(menu.freestyleButton._object.active);
		Assert.Equal("12", menu.cashTotal._object.guiText);
		Assert.All(menu.petIcons, i => Assert.False(i.iconVisible));
		// On arrival the header starts at (-1, 150, 0) from rest and is back within 0.3 s.
		Assert.Equal(header + new Vector3(-1, 150, 0), StoryScene.Pos(menu.header));
		Scene.Run(0.3f, Player.FRAME);
		Assert.Equal(header, StoryScene.Pos(menu.header));
		// After 0.3 + 1.6 = 1.9 s the menu is still shown, and by 2.1 s the flow has moved to Sign
		// In.
		Scene.Run(1.6f, Player.FRAME);
		Assert.Equal("MainMenu", StoryScene.Flow.CurrentLocation);
		Scene.Run(0.2f, Player.FRAME);
		Assert.Equal("Sign In", StoryScene.Flow.CurrentLocation);

		// closed again, then Play: the menu slides out, the music fades, the camera zooms and the parlour follows
		StoryScene.Flow.FollowLink("Main Menu");
		// The play button's rest position is captured before PlayClicked slides it out by (-1,
		// -180, 0).
		Vector3 play = StoryScene.Pos(menu.playButton);
		StoryScene.ToScreen("MainMenu", "PlayClicked");
		Assert.True(Camera.main.animation.IsPlaying("ZoomIntoParlour"));
		Scene.Run(2f, Player.FRAME);
		Assert.Equal(play + new Vector3(-1, -180, 0), StoryScene.Pos(menu.playButton));
		Assert.Equal(0.6f, Facades<AudioFacade>.Instance.actualMusicVol, 2);
		// A second PlayClicked; about two seconds later the InsideParlour events follow the Play
		// link, which from the menu leads to CallToAction.
		StoryScene.ToScreen("MainMenu", "PlayClicked");
		Scene.Run(1.9f, Player.FRAME);
		Assert.Equal("MainMenu", StoryScene.Flow.CurrentLocation);
		Scene.Run(0.2f, Player.FRAME);
		Assert.Equal("CallToAction", StoryScene.Flow.CurrentLocation);
	}

	[Fact]
	public void PlayBeforeTwoSecondsOrASignedInPlayerGetsNoSignInPopup() {
		StoryScene.Arrive();
		StoryScene.Flow.FollowLink("Main Menu");
		Scene.Run(1f, Player.FRAME);
		// PlayClicked at 1 s, well before the sign-in delay: three seconds after arrival the flow
		// is still on the menu.
		StoryScene.ToScreen("MainMenu", "PlayClicked");
		Scene.Run(2f, Player.FRAME);
		Assert.Equal("MainMenu", StoryScene.Flow.CurrentLocation);

		// A second Arrive reboots with a signed-in user; 2.5 s on the menu passes the delay, yet
		// no popup follows.
		StoryScene.Arrive("tester");
		Assert.True(LegoAPI.Instance.IsSignedIn);
		StoryScene.Flow.FollowLink("Main Menu");
		Scene.Run(2.5f, Player.FRAME);
		Assert.Equal("MainMenu", StoryScene.Flow.CurrentLocation);
	}

	[Fact]
	public void FreestyleShowsWhenCompletedOrInTheEditorAndBackFromTheParlourTheNextPetComes() {
		GamesMaker maker = StoryScene.Arrive();
		MainMenu menu = StoryScene.Menu;
		GameDataFacade data = StoryScene.Data;
		UserAccountFacade account = Facades<UserAccountFacade>.Instance;
		// Sets the three inputs, leaves through Sign In and re-enters Main Menu so that arrival
		// judges the gate again, then reports whether the button is active. Traced: editor with
		// flag, shown; editor without flag, hidden; not editor with completion, shown; not editor
		// with only the flag, hidden.
		System.Func<bool, bool, bool, bool> shown = (editor, flag, completed) => {
			Application.isEditor = editor;
			MainMenu.ALWAYS_SHOW_FREESTYLE_BUTTON = flag;
			account.hasCompleted = completed;
			StoryScene.Flow.CurrentLocation = "Sign In";
			StoryScene.Flow.FollowLink("Main Menu");
			return menu.freestyleButton._object.active;
		};
		try {
			Assert.True(shown(true, true, false));
			Assert.False(shown(true, false, false));
			// On arrival a pending indicator moves to the button's override, and the menu's own
			// flag is cleared.
			menu.doShowFreestyleIndicator = true;
			Assert.True(shown(false, false, true));
			Assert.True(menu.freestyleButton.GetComponent<Button>().showIndicatorOverride);
			Assert.False(menu.doShowFreestyleIndicator);
			Assert.False(shown(false, true, false));
		} finally {
			MainMenu.ALWAYS_SHOW_FREESTYLE_BUTTON = true;
		}

		// back from the parlour (the Book marked the pet done): the next pet, a fade from white, the done pet's icon flashing
		int done = data.petSequence[0];
		data.CompletedPet((Pet.EPet)done);
		StoryScene.Flow.CurrentLocation = "ExitParlour";
		StoryScene.Flow.FollowLink("Main Menu");
		Assert.Equal(((Pet.EPet)data.petSequence[1]).ToString(), data.CurrentPet.getName());
		Assert.Equal(data.CurrentPet.getName(), maker._pet.name);
		Assert.Equal(1f, menu.white._object.alpha);
		Assert.Equal(Pet.EPet.None, data.latestCompletedPet);
		Assert.Equal(new[] { (Pet.EPet)done }, menu.petIcons.Where(i => i.iconVisible).Select(i => i.pet));
		// At 0.25 s only the finished pet's icon flashes white; the white cover is gone by 1.65 s.
		Scene.Run(0.25f, Player.FRAME);
		Assert.True(menu.petIcons[done].white > 0.5f);
		Assert.Equal(0f, menu.petIcons[data.petSequence[1]].white);
		Scene.Run(1.4f, Player.FRAME);
		Assert.Equal(0f, menu.white._object.alpha);
	}
}
