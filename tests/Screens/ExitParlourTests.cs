using System.Linq;
using UnityEngine;
using Xunit;

// Issue 7, job 5: leaving the parlour celebrates a finished sequence once, records completion and
// fades back to the main menu; an unfinished one sends the pet back to the start.
public class ExitParlourTests {
	static Vector3 Spawn(GamesMaker maker, string name) { return maker.transform.Find("Spawns/" + name).position; }

	static int Heard(string line) { return Application.ExternalCalls.Count(c => c == "DebugLog(" + line + ")"); }

	// the Book marks each pet done as its session starts, then follows Exit Parlour
	static void FinishSequence() {
		foreach (int pet in StoryScene.Data.petSequence) StoryScene.Data.CompletedPet((Pet.EPet)pet);
		StoryScene.Flow.CurrentLocation = "ExitParlour";
	}

	[Fact]
	public void AFinishedSequenceCelebratesRecordsCompletionOnceAndFadesToTheMenu() {
		GamesMaker maker = StoryScene.Arrive("tester");
		ExitParlour exit = StoryScene.Exit;
		ParticleSystem confetti = GameObject.Find("Confetti").GetComponent<ParticleSystem>();
		int[] sequence = StoryScene.Data.petSequence;

		FinishSequence();
		Assert.True(confetti.isPlaying && confetti.enableEmission);
		Assert.Equal(Spawn(maker, "Girls/Complete [Worker]"), maker.girl_worker.position);
		Assert.True(maker.girl_worker.animation.IsPlaying("nina@dance"));
		Assert.True(maker.girl_customer.animation.IsPlaying("nina@joyful_jump"));
		for (int i = 0; i < 4; i++) Assert.Equal(Spawn(maker, "Pets/Complete [" + i + "]"), maker.transform.Find("Pets/" + (Pet.EPet)sequence[i]).position);
		Assert.True(Facades<UserAccountFacade>.Instance.hasCompleted);
		Assert.True(StoryScene.Menu.doShowFreestyleIndicator);
		Assert.Equal(0, StoryScene.Data.numPetsCompleted);
		Assert.Equal(Vector3.zero, exit.petCollection._object.gameObject.transform.position);

		// the camera's zoom ends: the celebration plays on for four seconds, then white, then the menu
		StoryScene.ToScreen("ExitParlour", "ZoomComplete");
		Scene.Run(3.9f, Player.FRAME);
		Assert.Equal(0f, exit.white._object.alpha);
		Scene.Run(1.2f, Player.FRAME);
		Assert.Equal(1f, exit.white._object.alpha);
		Assert.False(confetti.enableEmission);
		Scene.Run(1f, Player.FRAME);
		Assert.Equal("MainMenu", StoryScene.Flow.CurrentLocation);
		Assert.True(StoryScene.Menu.freestyleButton._object.active);

		// a second finished sequence celebrates again but records nothing more
		FinishSequence();
		Assert.True(confetti.enableEmission);
		Assert.False(StoryScene.Menu.doShowFreestyleIndicator);
		StoryScene.Settle();
		Assert.Equal(1, Heard("-------------'Completed' set to true"));
	}

	[Fact]
	public void AnUnfinishedSequenceSendsThePetBackAndFadesAtOnce() {
		GamesMaker maker = StoryScene.Arrive();
		ExitParlour exit = StoryScene.Exit;
		maker._pet.transform.position = Vector3.one;
		StoryScene.Data.CompletedPet((Pet.EPet)StoryScene.Data.petSequence[0]);

		StoryScene.Flow.CurrentLocation = "ExitParlour";
		Assert.Equal(Spawn(maker, "Pets/Start"), maker._pet.transform.position);
		Assert.Equal(Vector3.up * 1000f, exit.petCollection._object.gameObject.transform.position);
		Assert.False(GameObject.Find("Confetti").GetComponent<ParticleSystem>().isPlaying);
		Assert.False(Facades<UserAccountFacade>.Instance.hasCompleted);
		StoryScene.ToScreen("ExitParlour", "ZoomComplete");
		Scene.Run(1.1f, Player.FRAME);
		Assert.Equal(1f, exit.white._object.alpha);
		Scene.Run(1f, Player.FRAME);
		Assert.Equal("MainMenu", StoryScene.Flow.CurrentLocation);
	}
}
