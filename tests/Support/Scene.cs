using TorroNor;
using UnityEngine;

/// <summary>
/// What the tests share: a fresh engine, and the game's boot object (TorroNorBehaviour with its
/// application binder) holding a root tree built from XML, as the first scene holds it.
/// </summary>
public static class Scene {
	public static void Fresh() {
		Engine.Reset();
		TorroNorApplicationBinder.StaticInitialise(null);
	}

	/// <summary>Boots the node tree from the root XML through TorroNorBehaviour.Awake.</summary>
	public static TorroNorRoot Root(string rootXml) {
		Engine.Reset();
		GameObject boot = new GameObject("TorroNor");
		boot.SetActive(false);
		boot.AddComponent<FriendsApplicationBinder>();
		TorroNorBehaviour behaviour = boot.AddComponent<TorroNorBehaviour>();
		behaviour.rootXml = new TextAsset(rootXml);
		behaviour.launchPrefabs = behaviour.launchPrefabs_Web = new GameObject[0];
		boot.SetActive(true);
		return boot.GetComponent<TorroNorBehaviour>().RootNeuron;
	}

	/// <summary>Steps frames of the given length until the time has passed.</summary>
	public static void Run(float seconds, float step = 0.1f) {
		for (float t = 0; t < seconds - 0.0001f; t += step) {
			Engine.Step(step);
		}
	}
}
