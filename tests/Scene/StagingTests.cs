using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

// Issue 7, job 6: the parlour's staging. GamesMaker hears SelectPet and PlacePet through the game item
// facade (as Intro, the Shop and the Book send them) and places the pet, its look-at, tool, particles and
// the girls at the named spawns; Pet swaps its textures; the girls dress from the avatar and apparel data;
// a carousel turns to its selected item.
public class StagingTests {
	// beyond the story scene's Start and Complete spawns
	static readonly string[] Spawns = {
		"Spawns/Pets/Wash", "Spawns/Pets/Wash [Cat]", "Spawns/Pets/Teeth Clean",
		"Spawns/Lookat/Wash [Cat]", "Spawns/Items/Wash", "Spawns/Items/Teeth Clean [Cat]", "Particles/Particles_Wash_Cat", "Particles/Particles_Wash",
		"Spawns/Girls/Wash [Customer]", "Spawns/Girls/Wash [Worker]", "Spawns/Girls/Wash [Assistant]" };

	static Transform Spawn(string path) { return GameObject.Find("Games Maker/" + path).transform; }
	static Vector3 At(string name) { return GameObject.Find(name).transform.position; }
	static Pet PetOf(string name) { return GameObject.Find("Games Maker/Pets/" + name).GetComponent<Pet>(); }
	// as Unity's == on vectors: within 1e-5
	static void Near(Vector3 expected, Vector3 actual) { Assert.True(expected == actual, expected.x + "," + expected.y + "," + expected.z + " != " + actual.x + "," + actual.y + "," + actual.z); }

	// four carousel items named after pets, each with a renderer to show or hide
	static GameObject[] PetItems() {
		return new[] { "Cat", "Dog", "Deer", "Rabbit" }.Select(n => {
			GameObject item = new GameObject(n);
			item.AddComponent<MeshRenderer>();
			return item;
		}).ToArray();
	}
	static void Send(string message, params string[] args) { Facades<GameItemFacade>.Instance.SendMessage("Games Maker", message, args); }

	[Fact]
	public void GamesMakerStagesPetToolsParticlesAndGirlsAtTheNamedSpawns() {
		GamesMaker maker = StoryScene.Arrive();
		float x = 20;
		foreach (string s in Spawns) Parlour.Obj(s, maker.transform, new Vector3(x++, 0, 0));
		ParlourItem shower = Parlour.Tool("Shower"), brush = Parlour.Tool("Toothbrush");
		Spawn("Spawns/Items/Wash").gameObject.AddComponent<ItemSpawner>().parlourItem = shower;
		Spawn("Spawns/Items/Teeth Clean [Cat]").gameObject.AddComponent<ItemSpawner>().parlourItem = brush;
		ParticleSystem catSpray = Spawn("Particles/Particles_Wash_Cat").gameObject.AddComponent<ParticleSystem>();
		Spawn("Particles/Particles_Wash").gameObject.AddComponent<ParticleSystem>();
		Engine.Step(Player.FRAME);
		Assert.Equal(Spawn("Spawns/Girls/Start [Customer]").position, At("Customer"));

		// SelectPet shows only that pet, reset, at Start; the customer gets another avatar
		Send("SelectPet", "Cat", "");
		Assert.Equal(new[] { "Cat" }, Pet.pets.Where(p => PetOf(p).visible));
		Pet cat = PetOf("Cat");
		Assert.Equal(Spawn("Spawns/Pets/Start").position, cat.transform.position);
		Assert.Same(cat.dirtyFur, cat.model.sharedMaterial.mainTexture);
		Assert.Contains(GameObject.Find("Customer").GetComponent<Girl>().avatarName, new[] { "Andrea", "Mia", "Olivia", "Stephanie" });

		// PlacePet: the pet's own spawn and look-at win over the plain ones; its collider and the polaroid
		// camera follow; the state swaps the texture; the tool shows at its spawn with the pet's particles
		Send("PlacePet", "Wash", "CleanFur", "");
		Engine.Step(Player.FRAME); // the polaroid camera is found at the end of a frame
		Assert.Equal(Spawn("Spawns/Pets/Wash [Cat]").position, cat.transform.position);
		Assert.Equal(cat.transform.position, cat.meshCollider.transform.position);
		Near(cat.polaroidCamPos, At("Pet Photo Camera"));
		Assert.Same(Spawn("Spawns/Lookat/Wash [Cat]"), GamesMaker.currentLookat);
		Assert.Same(cat.cleanFur, cat.model.sharedMaterial.mainTexture);
		Assert.True(shower.visible);
		Assert.Same(shower, GamesMaker.currentParlourItem);
		Assert.Equal(Spawn("Spawns/Items/Wash").position, shower.transform.position);
		Assert.Same(catSpray, shower.particles);
		Assert.Equal(0f, catSpray.emissionRate);
		Assert.Equal(Spawn("Spawns/Girls/Wash [Customer]").position, At("Customer"));
		Assert.Equal(Spawn("Spawns/Girls/Wash [Worker]").position, At("PCWorker"));
		Assert.Equal(Spawn("Spawns/Girls/Wash [Assistant]").position, At("Assistant"));

		// the next game: the plain pet spawn, the pet's tool; the last tool hides and lets go of its
		// particles; without particles nor girls' spawns the rest stays
		Send("PlacePet", "Teeth Clean", "DirtyTeeth", "");
		Assert.Equal(Spawn("Spawns/Pets/Teeth Clean").position, cat.transform.position);
		Assert.Null(GamesMaker.currentLookat);
		Assert.Same(cat.dirtyTeeth, cat.model.sharedMaterial.mainTexture);
		Assert.False(shower.visible);
		Assert.False(catSpray.gameObject.active);
		Assert.Equal(10f, catSpray.emissionRate);
		Assert.True(brush.visible);
		Assert.Null(brush.particles);
		Assert.Equal(Spawn("Spawns/Girls/Wash [Customer]").position, At("Customer"));
		// a state that is no Pet state leaves the texture
		cat.ChangeState("Sparkly");
		Assert.Same(cat.dirtyTeeth, cat.model.sharedMaterial.mainTexture);

		// the sequence's pets stand at Complete [their place]
		GameDataFacade data = Facades<GameDataFacade>.Instance;
		data.UpdatePetSequence();
		GamesMaker.Instance.PositionPets("Complete");
		for (int i = 0; i < 4; i++) {
			Pet.EPet pet = (Pet.EPet)data.petSequence[i];
			Assert.True(PetOf(pet.ToString()).visible);
			Assert.Equal(Spawn("Spawns/Pets/Complete [" + i + "]").position, PetOf(pet.ToString()).transform.position);
		}
	}

	[Fact]
	public void GirlsDressFromTheDataRandomAvoidsTheOtherGirlsAndCustomIsNinaUntilSignedIn() {
		StoryScene.Arrive();
		// not signed in, the player's own girl is Nina, dressed from the avatar and apparel data
		Girl worker = GameObject.Find("PCWorker").GetComponent<Girl>();
		Assert.Equal("Nina", worker.avatarName);
		Assert.Same(Facades<AvatarFacade>.Instance["Nina"], worker.avatar);
		Transform hair = worker.transform.Find("H_Loose_curl");
		Assert.True(hair.gameObject.active);
		Assert.False(worker.transform.Find("H_Ponytail").gameObject.active);
		Assert.Equal(new Color(1f, 220 / 255f, 190 / 255f, 1f), hair.renderer.material.GetColor("_SkinColor"));

		// with five of the six names worn by girls, Random can only give the sixth
		Girl customer = GameObject.Find("Customer").GetComponent<Girl>();
		foreach (string name in new[] { "Andrea", "Mia", "Olivia" }) StoryScene.Girl(name, name);
		Engine.Step(Player.FRAME);
		for (int seed = 0; seed < 10; seed++) {
			customer.avatarName = "Default"; // her own name counts too: with all six worn Random never ends
			UnityEngine.Random.seed = seed;
			customer.SetAvatar("Random");
			Assert.Equal("Stephanie", customer.avatarName);
		}
		Assert.Same(Facades<AvatarFacade>.Instance["Stephanie"], customer.avatar);
	}

	[Fact]
	public void AnAvatarSavedAndLoadedUnderADecimalCommaKeepsItsColoursAndAGirlStartingSignedInWearsIt() {
		StoryScene.Arrive();
		AvatarItem nina = GameObject.Find("PCWorker").GetComponent<Girl>().avatar;
		nina.Hair.Color = new Color(0.5f, 0.25f, 0.75f, 1f);
		CultureInfo culture = CultureInfo.CurrentCulture;
		CultureInfo.CurrentCulture = new CultureInfo("de-DE"); // 0,5
		try {
			StoryScene.server.User = "tester";
			StoryScene.server.SetState("tester", "common", "0", "0", "<save>" + nina.saveString() + "</save>");
			Facades<UserAccountFacade>.Instance.CheckLogIn();
			StoryScene.Settle();
		} finally {
			CultureInfo.CurrentCulture = culture;
		}
		AvatarItem custom = Facades<AvatarFacade>.Instance["Custom"];
		Assert.Equal(nina.Hair.Color, custom.Hair.Color);
		Assert.Equal(nina.skinColor, custom.skinColor);

		// a girl meant to wear the custom avatar who starts once it has loaded wears it
		Girl mine = StoryScene.Girl("Mine", "Custom");
		Engine.Step(Player.FRAME);
		Assert.Same(custom, mine.avatar);
	}

	[Fact]
	public void AGirlDressesInAnAvatarLackingAPartAndWearsOneHairAccessoryAtATime() {
		StoryScene.Arrive();
		Facades<AvatarFacade>.Instance.avatars.add("<AvatarItem name=\"Barefoot\"><color name=\"skin\" r=\"255\" g=\"220\" b=\"190\" a=\"255\" byte=\"true\"/>"
			+ "<ApparelItem name=\"hair\" bodyPart=\"0\" mesh=\"1\" material=\"1\"/><ApparelItem name=\"top\" bodyPart=\"1\" mesh=\"1\" material=\"1\"/>"
			+ "<ApparelItem name=\"bottom\" bodyPart=\"2\" mesh=\"1\" material=\"1\"/><ApparelItem name=\"face\" bodyPart=\"4\" mesh=\"1\" material=\"1\"/>"
			+ "<node name=\"face_eyes\" material=\"1\"/><node name=\"face_cheek\" material=\"1\"/><node name=\"face_mouth\" material=\"1\"/></AvatarItem>");
		Girl girl = StoryScene.Girl("Barefoot", "Barefoot");
		GameObject bow = StoryScene.Go("A_Bow_1", girl.gameObject), star = StoryScene.Go("A_Starpin_1", girl.gameObject);
		bow.AddComponent<SkinnedMeshRenderer>();
		star.AddComponent<SkinnedMeshRenderer>();
		Engine.Step(Player.FRAME);
		Assert.True(girl.transform.Find("H_Loose_curl").gameObject.active);
		Assert.True(girl.transform.Find("T_Body").gameObject.active);
		Assert.False(bow.renderer.enabled); // the avatar wears no accessory

		girl.setHairAccessory("A_Bow");
		Assert.True(bow.active);
		girl.setHairAccessory("A_Starpin");
		Assert.False(bow.active);
		Assert.True(star.active);
	}

	[Fact]
	public void AFurTextureOfAReloadedSceneTakesThePlaceOfTheDestroyedOne() {
		Engine.Reset();
		FurRenderTexture.Instance.Clear();
		GameObject unloaded = new GameObject("Cat");
		unloaded.AddComponent<FurRenderTexture>();
		Engine.Step(0.1f);
		UnityEngine.Object.Destroy(unloaded);
		Engine.Step(0.1f);
		FurRenderTexture cat = new GameObject("Cat").AddComponent<FurRenderTexture>();
		Engine.Step(0.1f);
		Assert.Same(cat, FurRenderTexture.Instance[Pet.EPet.Cat]);
	}

	[Fact]
	public void ACarouselSlidesInAndTurnsToItsSelectedItem() {
		Engine.Reset();
		Carousel carousel = new GameObject("Carousel").AddComponent<Carousel>();
		carousel.initialItems = PetItems();
		Engine.Step(0.1f);
		MeshRenderer[] shown = carousel.GetComponentsInChildren<MeshRenderer>();
		Assert.Equal(Vector3.up * 4, carousel.transform.position);
		Assert.DoesNotContain(shown, r => r.enabled);
		Near(new Vector3(1, 0, 0), carousel.initialItems[1].transform.localPosition);

		carousel.selectedIndex = 5;
		carousel.Show();
		Engine.Step(0.1f);
		Assert.All(shown, r => Assert.True(r.enabled));
		Assert.Equal(90f, carousel.transform.Find("wheel").localEulerAngles.y, 2);
		carousel.selectedIndex = -1;
		Scene.Run(2f);
		Assert.Equal("Rabbit", carousel.selectedItem.name);
		Assert.Equal(270f, carousel.transform.Find("wheel").localEulerAngles.y, 1);
		Assert.True(carousel.transform.position.magnitude < 0.02f);

		// a filter keeps only the items it names
		carousel.InitItemsList(new System.Collections.Generic.List<Enum> { Pet.EPet.Dog, Pet.EPet.Deer });
		Assert.Equal(new[] { false, true, true, false }, carousel.initialItems.Select(i => i.GetComponent<MeshRenderer>().enabled));
		carousel.Hide();
		Assert.DoesNotContain(shown, r => r.enabled);
	}

	[Fact]
	public void ACarouselThatStartsShownKeepsItsItemsShownAndSizedAndANarrowerListSelectsItsFirst() {
		Engine.Reset();
		Carousel carousel = new GameObject("Carousel").AddComponent<Carousel>();
		carousel.startHidden = false;
		carousel.initialItems = PetItems();
		Engine.Step(0.1f);
		carousel.transform.localScale = Vector3.one * 2; // grown once started: its items with it
		carousel.Show();
		Scene.Run(2f, Player.FRAME);
		Assert.All(carousel.GetComponentsInChildren<MeshRenderer>(), r => Assert.True(r.enabled));
		Assert.All(carousel.initialItems, i => Near(Vector3.one * 2, i.transform.lossyScale));

		carousel.selectedIndex = 3;
		carousel.InitItemsList(new System.Collections.Generic.List<Enum> { Pet.EPet.Dog, Pet.EPet.Deer });
		Assert.Equal("Dog", carousel.selectedItem.name);
		carousel.ResetScale();
	}

	[Fact]
	public void AnItemKeptAtItsUniformScaleTakesATurnedLocatorsPlaceAtItsOwnSize() {
		Engine.Reset();
		ParlourItem brush = Parlour.Tool("Toothbrush");
		brush.transform.localScale = Vector3.one * 2;
		ItemSpawner spawner = Parlour.Obj("Spawn", null, new Vector3(1, 0, 0)).AddComponent<ItemSpawner>();
		spawner.transform.eulerAngles = new Vector3(0, 45, 0);
		spawner.parlourItem = brush;
		spawner.doMaintainUniformScale = true;
		spawner.Show();
		Near(Vector3.one * 2, brush.transform.localScale);
		Near(spawner.transform.position, brush.transform.position);
		Assert.True(brush.visible);
	}
}
