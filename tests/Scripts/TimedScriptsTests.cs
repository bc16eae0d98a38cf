/*
 * Checks the timed helper scripts by stepping the engine and then reading the objects left in the
 * scene. TimedSpawner spawns one clone after its timeout and then destroys itself. TimedEnabler
 * keeps child cameras and renderers off until its timeout and then destroys itself.
 * CreatePrefabsOnSignal answers OnSignal by making renamed clones.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class TimedScriptsTests {
	public TimedScriptsTests() {
		// xUnit builds a new instance for each fact, so the reset runs before every test and no
		// objects carry over.
		Engine.Reset();
	}

	[Fact]
	public void TimedSpawnerSpawnsOnceAfterItsTimeoutThenRemovesItself() {
		GameObject prefab = new GameObject("Balloon");
		TimedSpawner spawner = new GameObject("Spawner").AddComponent<TimedSpawner>();
		spawner.prefab = prefab;
		spawner.timeout = 1f;

		// 0.5 s runs as five 0.1 s steps, all before the 1 s timeout.
		Scene.Run(0.5f);
		Assert.Null(GameObject.Find("Balloon(Clone)"));
		Scene.Run(1f);
		Assert.NotNull(GameObject.Find("Balloon(Clone)"));
		// A destroyed component compares equal to null, so this shows the spawner removed itself.
		Assert.True(spawner == null);
		Scene.Run(2f);
		// Two more seconds still leave exactly one clone, so the spawner fires only once.
		Assert.Single(Object.FindObjectsOfType(typeof(GameObject)).Cast<GameObject>(), go => go.name == "Balloon(Clone)");
	}

	[Fact]
	public void TimedEnablerHidesChildCamerasAndRenderersUntilItsTimeout() {
		GameObject root = new GameObject("Root");
		GameObject child = new GameObject("Child");
		child.transform.parent = root.transform;
		Camera cam = child.AddComponent<Camera>();
		MeshRenderer mesh = child.AddComponent<MeshRenderer>();
		TimedEnabler enabler = root.AddComponent<TimedEnabler>();
		enabler.timeout = 1f;

		Engine.Step(0.1f);
		Assert.False(cam.enabled);
		Assert.False(mesh.enabled);
		Scene.Run(1.5f);
		Assert.True(cam.enabled);
		Assert.True(mesh.enabled);
		Assert.True(enabler == null);
	}

	[Fact]
	public void CreatePrefabsOnSignalAnswersOnSignalWithNamedClones() {
		GameObject hat = new GameObject("Hat");
		GameObject bow = new GameObject("Bow");
		GameObject holder = new GameObject("Holder");
		CreatePrefabsOnSignal creator = holder.AddComponent<CreatePrefabsOnSignal>();
		creator.prefabs = new[] {
			new NamedPrefab { prefab = hat, name = "Left Hat" },
			new NamedPrefab { prefab = bow, name = "Right Bow" }
		};

		// SendMessage reaches OnSignal on the holder's components synchronously, so the clones
		// exist at once.
		holder.SendMessage("OnSignal");
		Assert.NotNull(GameObject.Find("Left Hat"));
		Assert.NotNull(GameObject.Find("Right Bow"));
		// Only the clones take the given names, and the prefab keeps its own.
		Assert.Equal("Hat", hat.name);
	}
}
