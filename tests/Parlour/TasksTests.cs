using System.Linq;
using UnityEngine;
using Xunit;

// Issue 8, jobs 2, 3 and 4: the Book's first three tasks, played with the mouse (and the Horizontal
// axis) through the engine's frames on the parlour scene's pet, tools and screens.
public class TasksTests {
	static Book Book { get { return ParlourScene.Book; } }
	static Pet Pet { get { return GamesMaker.currentPet; } }
	static string LastSound { get { return ParlourScene.Sfx.oneShots.Last().Key.name; } }
	static bool Looping(string loop) { return Object.FindObjectsOfType(typeof(AudioSource)).Cast<AudioSource>().Any(s => s.loop && s.clip != null && s.clip.name == loop && s.isPlaying); }

	[Fact]
	public void WashSpraysWhileTheMouseIsHeldForTenSecondsThenThePetIsCleanAndItsFurPops() {
		ParlourScene.Arrive();
		ParlourScene.Freestyle(Pet.EPet.Cat);
		ParlourScene.Play();
		ParlourItem shower = ParlourScene.Tool(0);
		Assert.True(Looping("shower_loop"));
		// held: the progress grows with the time held, the shower sprays, the rig turns after the mouse
		ParlourScene.Hold(true, 4f, new Vector2(1024, 384));
		Assert.Equal(0.4f, ParlourScene.Progress(0), 3);
		Assert.Equal(10f, shower.particles.emissionRate);
		Assert.Equal(270f, shower.transform.parent.parent.localEulerAngles.y, 1);
		Assert.Equal(315f, shower.transform.parent.localEulerAngles.x, 1);
		// released: nothing counts, the spray stops
		ParlourScene.Hold(false, 3f);
		Assert.Equal(0.4f, ParlourScene.Progress(0), 3);
		Assert.Equal(0f, shower.particles.emissionRate);
		Assert.True(Book._gameRunning);
		// ten seconds held in all: the task ends, the pet is clean, the screen offers Continue
		ParlourScene.Hold(true, 5.9f);
		Assert.True(Book._gameRunning);
		ParlourScene.Hold(true, 0.15f);
		Assert.False(Book._gameRunning);
		Assert.Same(Pet.cleanFur, Pet.model.sharedMaterial.mainTexture);
		Assert.False(shower.visible);
		Assert.False(Looping("shower_loop"));
		Assert.Equal("success", LastSound);
		Assert.True(ParlourScene.Part("Wash/Footer/Right")._object.active);
		Assert.Equal(1f, Camera.main.GetComponent<TiltShift>().maxBlurSpread);
		// the fur pops 1.5 s later
		Assert.False(Pet.animation.IsPlaying("FurPop"));
		ParlourScene.Hold(false, 1.5f);
		Assert.True(Pet.animation.IsPlaying("FurPop"));
		ParlourScene.NoErrors();
	}

	static int Cuts(Pet.EPet pet) { return FurRenderTexture.Instance[pet].transform.childCount; }

	[Fact]
	public void CutAndGroomCutsTheFurUnderTheHeldMouseAndEndsOnContinue() {
		ParlourScene.Arrive();
		ParlourScene.Freestyle(Pet.EPet.Cat);
		ParlourScene.Skip(0);
		ParlourScene.Play();
		Assert.Equal("CutAndGroom", ParlourScene.Flow.CurrentLocation);
		Assert.Equal(0.2f, Pet.furLength);
		Assert.True(CutAndGroom.Instance.continueButton._object.active);
		// over the pet's middle: nothing is cut until the mouse is held, then that spot once (mirrored uv)
		ParlourScene.Hold(false, 0.5f);
		Assert.Equal(0, Cuts(Pet.EPet.Cat));
		ParlourScene.Hold(true, 0.5f);
		Assert.Equal(1, Cuts(Pet.EPet.Cat));
		Vector3 cut = FurRenderTexture.Instance[Pet.EPet.Cat].transform.GetChild(0).localPosition;
		Assert.True(Vector3.Distance(new Vector3(0.5f, 0, 0.5f), cut) < 0.01f, cut.x + "," + cut.y + "," + cut.z);
		// held while moving: the camera turns after the mouse and new spots are cut
		for (int x = 1; x < 6; x++) ParlourScene.Hold(true, 0.2f, ParlourScene.Centre + new Vector2(x * 20, 0));
		Assert.InRange(Cuts(Pet.EPet.Cat), 4, 12);
		Assert.True(Book._gameRunning);
		// Continue (its button's sendMessageToScreen) ends the task at once
		StoryScene.ToScreen("CutAndGroom", "OnContinueClicked");
		Engine.Step(Player.FRAME);
		Assert.False(Book._gameRunning);
		Assert.True(ParlourScene.Part("CutAndGroom/Footer/Right")._object.active);
		ParlourScene.NoErrors();
	}

	[Fact]
	public void TheTurtleIsCutWheneverThePetIsUnderTheMouseAndCutAndGroomEndsByItselfAfterThirtySeconds() {
		ParlourScene.Arrive();
		ParlourScene.Freestyle(Pet.EPet.Turtle); // a turtle has no fur texture
		ParlourScene.Skip(0);
		ParlourScene.Play();
		ParlourItem clipper = ParlourScene.Tool(1);
		ParlourScene.Hold(false, 0.5f);
		Assert.Equal(10f, clipper.particles.emissionRate);
		ParlourScene.Hold(false, 28.9f);
		Assert.True(Book._gameRunning);
		ParlourScene.Hold(false, 0.6f);
		Assert.False(Book._gameRunning);
		Assert.False(clipper.visible);
		ParlourScene.NoErrors();
	}

	// frames of brushing: the held mouse and the Horizontal axis as given
	static void Brush(bool held, float axis, int frames) {
		Input.SetAxis("Horizontal", axis);
		Input.SetMouseButton(0, held);
		for (int i = 0; i < frames; i++) Engine.Step(Player.FRAME);
	}

	[Fact]
	public void TeethCleanBrushesWhileHeldAndMovedSidewaysThenTheTeethSparkle() {
		ParlourScene.Arrive();
		ParlourScene.Freestyle(Pet.EPet.Dog);
		ParlourScene.Skip(0);
		ParlourScene.Skip(1);
		ParlourScene.Play();
		Assert.Equal("TeethClean", ParlourScene.Flow.CurrentLocation);
		Assert.True(Camera.main.animation["TeethBrushCamera"].normalizedTime >= 1);
		Assert.Same(Pet.dirtyTeeth, Pet.model.sharedMaterial.mainTexture);
		Assert.True(Looping("toothbrush"));
		// the axis alone, or the button alone, brushes nothing
		Brush(false, 1, 100);
		Brush(true, 0, 100);
		Assert.Equal(0f, ParlourScene.Progress(2));
		// held and moved (either way): 1/5000 a frame of full axis, toothpaste flowing
		Brush(true, 1, 1000);
		Assert.Equal(0.2f, ParlourScene.Progress(2), 3);
		Assert.True(Pet.toothpasteEmissionRate > 0);
		Brush(true, -1, 3990);
		Assert.True(Book._gameRunning);
		Brush(true, -1, 11);
		Assert.False(Book._gameRunning);
		// clean: the clean-teeth texture, the sparkle on, no toothpaste, the loop stopped
		Assert.Same(Pet.cleanTeeth, Pet.model.sharedMaterial.mainTexture);
		Assert.True(Pet.teethSparkle.enableEmission);
		Assert.Equal(0f, Pet.toothpasteEmissionRate);
		Assert.False(Looping("toothbrush"));
		ParlourScene.NoErrors();
	}

	[Fact]
	public void PlayingWhileNoPetIsChosenWaitsFrameByFrameUntilOneIs() {
		ParlourScene.Arrive();
		ParlourScene.Freestyle(Pet.EPet.Cat);
		ParlourScene.Skip(0);
		// the object chosen has no Pet script: there is no current pet
		Parlour.Obj("Pets/Pony", GamesMaker.Instance.transform);
		Facades<GameItemFacade>.Instance.SendMessage("Games Maker", "SelectPet", "Pony", "");
		Assert.True(Pet == null);
		// Cut And Groom played (on a thread, so a wait that never yields fails), then Cat chosen
		System.Threading.Thread play = new System.Threading.Thread(() => ParlourScene.ToBook("OnPlay"));
		play.Start();
		bool returned = play.Join(5000);
		Facades<GameItemFacade>.Instance.SendMessage("Games Maker", "SelectPet", "Cat", "");
		play.Join();
		Assert.True(returned);
		Assert.Equal(0f, Pet.furLength);
		Engine.Step(Player.FRAME);
		Assert.Equal(0.2f, Pet.furLength);
		ParlourScene.NoErrors();
	}
}
