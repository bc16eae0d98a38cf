using System.Linq;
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

		GamesMaker maker = StoryScene.Parlour();
		Engine.Step(Player.FRAME);
		Assert.Equal(4, data.petSequence.Distinct().Count());
		Assert.All(data.petSequence, p => Assert.Contains((Pet.EPet)p, data.petsAvailable.Cast<Pet.EPet>()));
		Assert.Equal(((Pet.EPet)data.petSequence[0]).ToString(), data.CurrentPet.getName());
		Assert.Same(maker.transform.Find("Pets/" + data.CurrentPet.getName()).GetComponent<Pet>(), maker._pet);
		Assert.Single(Pet.pets, p => maker.transform.Find("Pets/" + p).GetComponent<Pet>().visible);
		Assert.Equal(new Vector3(0, 0, 5), maker._pet.transform.position);
		// the icons of the sequence's pets stand in sequence order, the others are hidden
		PetIcon icon = StoryScene.Menu.petIcons[data.petSequence[2]];
		Assert.Equal(new Vector3(2 * 36.7f, 0, 0), icon.obj._object.gameObject.transform.localPosition);
		Assert.Equal(4, StoryScene.Exit.petIcons.Count(i => i.visible));
		StoryScene.Settle();
		Assert.True(LegoAPI.Instance.IsSignedIn);
	}

	[Fact]
	public void EachSequenceHasFourDifferentPetsAndNeverStartsWithThePreviousLast() {
		StoryScene.Arrive();
		GameDataFacade data = StoryScene.Data;
		int previousLast = data.petSequence[3];
		for (int n = 0; n < 40; n++) {
			for (int i = 1; i < 4; i++) {
				data.UpdatePetSequence();
				Assert.Equal(((Pet.EPet)data.petSequence[i]).ToString(), data.CurrentPet.getName());
			}
			data.UpdatePetSequence();
			Assert.Equal(4, data.petSequence.Distinct().Count());
			Assert.NotEqual(previousLast, data.petSequence[0]);
			previousLast = data.petSequence[3];
		}
	}
}
