using System.Linq;
using UnityEngine;
using Xunit;

// Issue 8, job 6: Feeding Time. The food chosen on the carousel drops; one the pet likes
// (GameDataFacade.LikesFood, tracked) is eaten and ends the task, another is refused and the carousel
// comes back.
public class FeedingTests {
	static bool Shown(GameObject item) { return item.transform.GetComponentInChildren<MeshRenderer>().enabled; }

	[Fact]
	public void ARefusedFoodBringsTheCarouselBackAndALikedOneIsEatenAndEndsTheTask() {
		ParlourScene.Arrive();
		ParlourScene.Freestyle(Pet.EPet.Cat); // the cat likes fish and clams
		AccessoriesTests.PlayTask(4);
		Assert.Equal("FeedingTime", ParlourScene.Flow.CurrentLocation);
		Carousel carousel = GameObject.Find("Games Maker/Items/Food/Carousel").GetComponent<Carousel>();
		FoodScreen food = FoodScreen.Instance;
		Animation pet = GamesMaker.currentPet.animation;
		Assert.All(carousel.initialItems, i => Assert.True(Shown(i)));
		Assert.True(food.selectButton._object.active && food.leftButton._object.active);

		// the bone: a copy of its model drops (a rigid body), the carousel and its select button go
		Assert.Equal("Bone", carousel.selectedItem.name);
		StoryScene.ToScreen("FeedingTime", "ItemSelected");
		Engine.Step(0.1f);
		GameObject bone = GameObject.Find("Model(Clone)");
		Assert.NotNull(bone.GetComponent<Rigidbody>());
		Assert.Same(bone.transform, GamesMaker.currentPet.food);
		Assert.DoesNotContain(carousel.initialItems, Shown);
		Assert.False(food.selectButton._object.active);
		// half a second later the cat refuses it, and the choice is tracked
		Playtomic.Log.Calls.Clear();
		Scene.Run(0.6f);
		Assert.True(pet.IsPlaying("Refuse_Food"));
		Assert.Equal(new[] { "CustomMetric(Bone,food)", "CustomMetric(FeedCat,)" }, Playtomic.Log.Calls.Take(2));
		// three seconds later the carousel is back and the bone goes
		Scene.Run(3.1f);
		Assert.All(carousel.initialItems, i => Assert.True(Shown(i)));
		Assert.True(food.selectButton._object.active);
		Assert.False(bone.collider.enabled);
		Scene.Run(1.1f);
		Assert.Null(GameObject.Find("Model(Clone)"));
		Assert.True(ParlourScene.Book._gameRunning);

		// the fish is noticed and eaten, and three seconds on the task ends
		StoryScene.ToScreen("FeedingTime", "RightPressed");
		StoryScene.ToScreen("FeedingTime", "ItemSelected");
		Scene.Run(0.7f);
		Assert.True(pet.IsPlaying("Notice_Food"));
		Scene.Run(1.2f);
		Assert.True(pet.IsPlaying("Eat_Food_Loop"));
		Assert.True(ParlourScene.Book._gameRunning);
		Scene.Run(2.1f);
		Assert.False(ParlourScene.Book._gameRunning);
		Assert.Equal("success", ParlourScene.Sfx.oneShots.Last().Key.name);
		Assert.True(ParlourScene.Part("FeedingTime/Footer/Right")._object.active);
		ParlourScene.NoErrors();
	}
}
