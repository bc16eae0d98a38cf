/*
 * Builds small scenes from the scene scripts, runs them with Scene.Run or Engine.Step, and checks
 * the results through what they leave behind: clone counts, the audio controller's one-shots, GUI
 * alpha and text, Application.ExternalCalls and the Gizmos.drawn list. To, Signals, Sounds, Gems,
 * Item and Spawner are helpers the tests share. The signal and effect tests start from
 * PlayerScene.Boot(), so the audio and event facades they query exist. The carousel and gizmo
 * tests start from Engine.Reset() and need no player scene.
 */
using System.Collections.Generic;
using System.Linq;
using TorroNor;
using UnityEngine;
using Xunit;

// Issue 7, job 7: the data-driven scene scripts as a scene joins them: signal senders and their delayed,
// cancellable receivers, the events they send into the tree, the prefab loader, the fader; the small
// effect and audio scripts; the carousel item sets and their spawners; the gizmos.
public class SceneScriptsTests {
	/// <summary>
	/// Targets the receiver's GameObject rather than the component, so the action is looked up by
	/// name on that object; omitting action sends "OnSignal".
	/// </summary>
	static ReceiverItem To(Component receiver, float delay, string action = "OnSignal") {
		return new ReceiverItem { receiver = receiver.gameObject, delay = delay, action = action };
	}

	static SignalSender Signals(params ReceiverItem[] receivers) { return new SignalSender { receivers = receivers }; }

	/// <summary>
	/// Lists the names of the one-shots played on the audio controller's own AudioSource, in play
	/// order; music on its child sources is not included.
	/// </summary>
	static List<string> Sounds() {
		return Facades<AudioFacade>.Instance.audioController.GetComponent<AudioSource>().oneShots.Select(s => s.Key.name).ToList();
	}

	/// <summary>
	/// Counts Transforms named "Gem(Clone)", the name Instantiate gives copies of the "Gem" prefab,
	/// so it counts spawned gems across the whole scene.
	/// </summary>
	static int Gems() { return Object.FindObjectsOfType(typeof(Transform)).Count(t => t.name == "Gem(Clone)"); }

	[Fact]
	public void SignalsReachTheirReceiversAfterEachHopsDelayUnlessCancelled() {
		PlayerScene.Boot();
		GameObject gem = new GameObject("Gem");
		Resources.Add("Gem", gem);
		Parlour.Obj("Gem Spot", null, new Vector3(5, 0, 0));
		PrefabLoader loader = new GameObject("Loader").AddComponent<PrefabLoader>();
		loader.prefab = gem;
		loader.spawnPoint = "Gem Spot";
		SendEventsOnSignal events = new GameObject("Cash Events").AddComponent<SendEventsOnSignal>();
		events.events = new[] { new GUIEd_Event { target = "/audio", message = "play", arguments = new[] { new GUIEd_EventArg { key = "sound", value = "cash" } } } };
		SendSignalsOnSignal relay = new GameObject("Relay").AddComponent<SendSignalsOnSignal>();
		relay.signals = Signals(To(loader, 0.5f), To(events, 1f));

		// on awake, then each hop after its own delay: relay at 0.2 s, the gem at 0.7 s, the events at 1.2 s
		GameObject wake = new GameObject("Wake");
		// Deactivated before the component is added so SendSignalsOnAwake wakes only on
		// reactivation, after its signals are assigned.
		wake.SetActive(false);
		wake.AddComponent<SendSignalsOnAwake>().signals = Signals(To(relay, 0.2f));
		wake.SetActive(true);
		// Trace: the relay fires at 0.2 s and the loader at 0.2 + 0.5 = 0.7 s, so at 0.6 s no gem
		// exists yet.
		Scene.Run(0.6f);
		Assert.Equal(0, Gems());
		// 0.8 s in total has passed the loader's 0.7 s but not the events' 1.2 s, so there is a
		// gem but no cash sound.
		Scene.Run(0.2f);
		Assert.Equal(new Vector3(5, 0, 0), GameObject.Find("Gem(Clone)").transform.position);
		Assert.DoesNotContain("cash", Sounds());
		Scene.Run(0.5f);
		Assert.Equal(new[] { "cash" }, Sounds());
		// The events component has registered itself as a node under "/events" in the TorroNor
		// tree.
		Assert.NotNull(Facades<TorroNorRoot>.Instance.getNeuron("/events/Cash Events"));

		// a trigger fires only for colliders on its layer; without a spawn point the clone comes at the loader
		loader.spawnPoint = "Nowhere";
		loader.transform.position = new Vector3(0, 3, 0);
		GameObject door = new GameObject("Door");
		door.SetActive(false);
		SendSignalsOnTrigger trigger = door.AddComponent<SendSignalsOnTrigger>();
		trigger.layer = "Water";
		trigger.signals = Signals(To(loader, 0f));
		door.SetActive(true);
		GameObject duck = new GameObject("Duck");
		// The duck's collider is on the default layer, not "Water", so this entry must not fire.
		door.SendMessage("OnTriggerEnter", duck.AddComponent<Collider>());
		Engine.Step(0.1f);
		// Still one gem, the one from the relay, so the wrong-layer entry spawned nothing.
		Assert.Equal(1, Gems());
		duck.layer = LayerMask.NameToLayer("Water");
		door.SendMessage("OnTriggerEnter", duck.collider);
		Engine.Step(0.1f);
		Assert.Equal(2, Gems());
		// Of the two clones, only the newest sits at the loader's own position (0,3,0), because
		// "Nowhere" names no object; the first stays at (5,0,0).
		Assert.Equal(1, Object.FindObjectsOfType(typeof(Transform)).Cast<Transform>().Count(t => t.name == "Gem(Clone)" && t.position == new Vector3(0, 3, 0)));

		// sent by code to a fader: cancelled before its delay it never arrives; sent again it does
		GUIEd_Screen screen = GuiScene.Screen("Hud");
		GUIEd_Object banner = Parlour.Ui(screen, "Banner");
		Fader fader = banner.gameObject.AddComponent<Fader>();
		fader.fadeType = Fader.FadeType.Linear;
		GuiScene.Start(screen);
		banner._object.alpha = 0.25f;
		SendSignalsByCode code = new GameObject("Code").AddComponent<SendSignalsByCode>();
		code.signals = Signals(To(fader, 0.5f, "OnFade"));
		code.Send();
		Scene.Run(0.2f);
		// Sent 0.2 s in, before the 0.5 s delay expires, so the pending OnFade is dropped and the
		// alpha stays 0.25.
		code.SendMessage("OnCancelSignals");
		Scene.Run(1f);
		Assert.Equal(0.25f, banner._object.alpha);
		code.Send();
		// One second after the second send is 0.5 s past its delay, so the linear fade is
		// part-way; by the further 0.7 s it has reached 0.
		Scene.Run(1f);
		Assert.InRange(banner._object.alpha, 0.35f, 0.65f);
		Scene.Run(0.7f);
		Assert.Equal(0f, banner._object.alpha);
	}

	[Fact]
	public void EffectAudioAndCounterScriptsDoTheirPartOnStartAndInTime() {
		PlayerScene.Boot();
		GameObject walker = new GameObject("Walker");
		walker.SetActive(false);
		Parlour.Clips(walker, "walk", "run");
		AnimationOffsetter offsetter = walker.AddComponent<AnimationOffsetter>();
		offsetter.offset = 0.5f;
		offsetter.timescale = 2f;
		GameObject wanderer = new GameObject("Wanderer");
		wanderer.SetActive(false);
		Parlour.Clips(wanderer, "walk");
		AnimationOffsetter random = wanderer.AddComponent<AnimationOffsetter>();
		// An offset and timescale of -1 are expected to give a random start within the clip and a
		// speed near 1, as the range checks below show.
		random.offset = random.timescale = -1f;
		ParticleSystem sparks = new GameObject("Sparks").AddComponent<ParticleSystem>();
		sparks.gameObject.AddComponent<Asada>();
		GameObject puff = new GameObject("Puff");
		puff.AddComponent<asdas>();
		GameObject keeper = new GameObject("Keeper");
		keeper.AddComponent<DontDestroyOnLoad>();
		new GameObject("Counter").AddComponent<FPSCounter>();
		new GameObject("Audio").AddComponent<AudioAasdasd>();
		walker.SetActive(true);
		wanderer.SetActive(true);
		// Runs 1.25 s in steps of 0.25 s, five frames, so the frame counter reports 5 after its
		// first second.
		Scene.Run(1.25f, 0.25f);

		Assert.All(walker.animation.Cast<AnimationState>(), s => { Assert.Equal(0.5f, s.time); Assert.Equal(2f, s.speed); });
		AnimationState w = wanderer.animation["walk"];
		Assert.InRange(w.normalizedTime, 0f, 1f);
		Assert.InRange(w.speed, 0.9f, 1.1f);
		Assert.False(sparks.enableEmission);
		// frames counted over a second: 5 of 0.25 s
		Assert.Contains("DebugLog(5)", Application.ExternalCalls);

		// the intro sound at 2 s and the menu music at 3 s, the music fading on the tick it joined
		AudioSource music = Facades<AudioFacade>.Instance.audioController.transform.GetComponentsInChildren<AudioSource>()[1];
		Assert.Empty(Sounds());
		// Time is now 2.35 s, past the 2 s intro sound.
		Scene.Run(1.1f);
		Assert.Equal(new[] { "game_start" }, Sounds());
		// Time is now 3.75 s, so the menu music has started; the puff still exists.
		Scene.Run(1.4f);
		Assert.Equal("music_menu", music.clip.name);
		Assert.True(music.isPlaying && puff != null);
		// the puff goes 5 s after its start, the keeper stays
		Scene.Run(1.6f);
		// At 5.35 s the music volume has faded up to 1 and the puff, 5 s after its start, has been
		// destroyed.
		Assert.Equal(1f, music.volume, 3);
		Assert.True(puff == null);
		Assert.True(keeper != null);

		PlaySound sound = new GameObject("Chime").AddComponent<PlaySound>();
		sound.sound = "success";
		sound.Play();
		AudioSource sfx = Facades<AudioFacade>.Instance.audioController.GetComponent<AudioSource>();
		Assert.Equal("success", sfx.oneShots.Last().Key.name);
		// The one-shot volume and the source pitch are expected to fall within a range, so only
		// bounds are asserted.
		Assert.InRange(sfx.oneShots.Last().Value, 0.2f, 1f);
		Assert.InRange(sfx.pitch, 0.95f, 1.1f);

		GUIEd_Screen screen = GuiScene.Screen("Hud");
		GUIEd_Object cash = Parlour.Ui(screen, "Cash");
		GuiScene.Start(screen);
		cash.gameObject.AddComponent<CashTotal>().SetText("42");
		Assert.Equal("42", cash._object.guiText);
		// The achievement name is read from the achievementName child of the Neuron and logged
		// through an external DebugLog call.
		new GameObject("Trophies").AddComponent<AchievementNotification>().gameObject.SendMessage("OnAchievementComplete",
			Neuron.generate("<node name=\"achievement\"><node name=\"achievementName\" value=\"First Wash\"/></node>"));
		Assert.Equal("DebugLog(Achievement First Wash Completed)", Application.ExternalCalls.Last());
	}

	/// <summary>
	/// Builds an item whose only model is the MeshRenderer of a child "Mesh" object, so layer
	/// changes can be checked on a child.
	/// </summary>
	static T Item<T>(string name, Vector3 at) where T : ParlourItem {
		GameObject go = Parlour.Obj(name, null, at);
		T item = go.AddComponent<T>();
		item.models = new[] { Parlour.Obj("Mesh", go.transform).AddComponent<MeshRenderer>() };
		return item;
	}

	// an entry holding its item through an ItemSpawner
	static GameObject Spawner(ParlourItem item) {
		GameObject go = new GameObject(item.name + " Spawner");
		go.AddComponent<ItemSpawner>().parlourItem = item;
		return go;
	}

	[Fact]
	public void CarouselItemSetsShowHideAndLayerTheirItemsThroughTheirSpawners() {
		Engine.Reset();
		FoodItem apple = Item<FoodItem>("Apple", Vector3.one), bone = Item<FoodItem>("Bone", Vector3.one);
		apple.foodtype = GameDataFacade.Food.Apple;
		bone.foodtype = GameDataFacade.Food.Bone;
		bone.particles = new GameObject("Crumbs").AddComponent<ParticleSystem>();
		AccessoryItem bow = Item<AccessoryItem>("A_Bow", Vector3.one), star = Item<AccessoryItem>("A_Starpin", Vector3.one);
		GameObject set = Parlour.Obj("Food", null, new Vector3(0, 1, 2));
		set.SetActive(false);
		FoodItems food = set.AddComponent<FoodItems>();
		// Three kinds of entry: a direct item, an item reached through its ItemSpawner, and an
		// object with neither, which the set must tolerate.
		food.items = new[] { apple.gameObject, Spawner(bone), new GameObject("Empty") };
		GameObject tray = Parlour.Obj("Tray", null, new Vector3(3, 0, 0));
		tray.SetActive(false);
		Accessories accessories = tray.AddComponent<Accessories>();
		accessories.accessories = new[] { bow.gameObject, Spawner(star) };
		FoodItemsSpawner foodSpawner = new GameObject("Food Spawner").AddComponent<FoodItemsSpawner>();
		foodSpawner.food = food;
		AccessoryItemsSpawner accessorySpawner = new GameObject("Accessory Spawner").AddComponent<AccessoryItemsSpawner>();
		accessorySpawner.accessories = accessories;
		set.SetActive(true);
		tray.SetActive(true);
		Engine.Step(0.1f);
		Assert.False(apple.visible || bone.visible || bow.visible || star.visible);

		// Indexing by the food enum finds the item whose foodtype matches, even through a spawner;
		// Fish has no item, so the result is null.
		Assert.Same(bone, food[(int)GameDataFacade.Food.Bone]);
		Assert.Null(food[(int)GameDataFacade.Food.Fish]);
		foodSpawner.Show();
		Assert.True(apple.visible && bone.visible);
		// Showing moves an item reached through a spawner to the set's own position, (0,1,2).
		Assert.Equal(new Vector3(0, 1, 2), bone.transform.position);
		foodSpawner.Hide();
		Assert.False(apple.visible || bone.visible);
		// Hiding the set leaves the bone's particles null.
		Assert.Null(bone.particles);
		food.Show("Apple");
		Assert.True(apple.visible && !bone.visible);

		accessorySpawner.Show();
		Assert.True(bow.visible && star.visible);
		Assert.Equal(new Vector3(3, 0, 0), star.transform.position);
		// Layer sets the given layer on the items' model objects, including the model of the item
		// reached through a spawner.
		accessories.Layer(9);
		Assert.Equal(9, star.models[0].gameObject.layer);
		accessorySpawner.Hide();
		Assert.False(bow.visible || star.visible);
		// Both the direct bow and the star reached through its spawner are counted.
		Assert.Equal(2, accessories.count);
	}

	[Fact]
	public void GizmoScriptsDrawThroughTheEnginesGizmos() {
		Engine.Reset();
		SphereGizmo sphere = Parlour.Obj("Spot", null, new Vector3(1, 2, 3)).AddComponent<SphereGizmo>();
		sphere.SendMessage("OnDrawGizmos"); // as the editor draws the scene view
		Gizmos.DrawCall s = Gizmos.drawn.Single();
		// A sphere gizmo of radius 0.3 in red, drawn at the object's position.
		Assert.Equal(("Sphere", new Vector3(1, 2, 3), 0.3f, Color.red), (s.kind, s.from, s.radius, s.color));

		Gizmos.drawn.Clear();
		GizmosPlus.DrawArrow(Vector3.zero, Vector3.forward, Vector3.right, 0.1f, 0.3f, 0.5f, 2f);
		Assert.Equal(7, Gizmos.drawn.Count);
		// Arrow of length 2 along +z: the tip is at (0,0,2), and two of the seven lines end there.
		Assert.Equal(2, Gizmos.drawn.Count(d => d.to == new Vector3(0, 0, 2)));
		// One line runs from 0.1 along right to 1.5 along forward, that is from the shaft's offset
		// side up to 0.5 short of the tip.
		Assert.Contains(Gizmos.drawn, d => d.from == new Vector3(0.1f, 0, 0) && d.to == new Vector3(0.1f, 0, 1.5f));

		Gizmos.drawn.Clear();
		GizmosPlus.DrawBoundingBox(new Vector3(10, 0, 0), Quaternion.identity, new Bounds(Vector3.zero, new Vector3(2, 2, 2)));
		// A cube of size 2 centred on (10,0,0) has 12 edges, each of length 2, with corners at x 9
		// and 11.
		Assert.Equal(12, Gizmos.drawn.Count);
		Assert.All(Gizmos.drawn, d => Assert.Equal(2f, (d.to - d.from).magnitude, 4));
		Assert.Contains(Gizmos.drawn, d => d.from == new Vector3(9, 1, -1) && d.to == new Vector3(9, 1, 1));

		// an arc of 90 degrees at distance 2 about +z: 12 lines from -45 to +45 degrees, all at distance 2
		Gizmos.drawn.Clear();
		GizmosPlus.DrawArc(Vector3.zero, Vector3.forward, 90f, 2f);
		Assert.Equal(12, Gizmos.drawn.Count);
		// At ±45 degrees from +z, a point at distance 2 has x and z both equal to 2/√2, about
		// 1.414.
		float r = 2f / Mathf.Sqrt(2f);
		Assert.True(Gizmos.drawn.First().from == new Vector3(-r, 0, r));
		Assert.True(Gizmos.drawn.Last().to == new Vector3(r, 0, r));
		Assert.All(Gizmos.drawn, d => Assert.Equal(2f, d.to.magnitude, 4));
	}
}
