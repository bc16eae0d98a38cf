using System.Linq;
using TorroNor;
using UnityEngine;
using Xunit;

// Issue 7, job 1: arriving at Intro waits for the parlour's Games Maker, then draws the story's pet
// sequence, shows its first pet and starts the sign-in check.
public class IntroTests {
	[Fact]
	public void IntroWaitsForTheParlourThenDrawsTheSequenceSelectsThePetAndChecksSignIn() {
		StoryScene.Boot("tester");
		GameDataFacade data = StoryScene.Data;
		Assert.Equal("Intro", StoryScene.Flow.CurrentLocation);
		Scene.Run(0.5f, Player.FRAME);
		Assert.Null(data.petSequence);

		Application.RegisterLogCallback((t, st, ty) => { if (ty == LogType.Exception) System.Console.WriteLine("STACK " + st); });
		GamesMaker maker = StoryScene.Parlour();
		Engine.Step(Player.FRAME);
		Assert.Equal(4, data.petSequence.Distinct().Count());
		Assert.All(data.petSequence, p => Assert.Contains((Pet.EPet)p, data.petsAvailable.Cast<Pet.EPet>()));
		Assert.Equal(((Pet.EPet)data.petSequence[0]).ToString(), data.CurrentPet.getName());
		System.Console.WriteLine(string.Join("\n", Application.ExternalCalls.Where(c => !c.StartsWith("DebugLog"))));
		Assert.Same(maker.transform.Find("Pets/" + data.CurrentPet.getName()).GetComponent<Pet>(), maker._pet);
		Assert.Single(Pet.pets, p => maker.transform.Find("Pets/" + p).GetComponent<Pet>().visible);
		Assert.Equal(new Vector3(0, 0, 5), maker._pet.transform.position);
		StoryScene.Settle();
		Assert.True(LegoAPI.Instance.IsSignedIn);
	}
}
