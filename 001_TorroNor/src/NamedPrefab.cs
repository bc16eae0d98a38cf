/*
 * Pairs a prefab with the name CreatePrefabsOnSignal gives each spawned instance.
 */
using UnityEngine;

[System.Serializable]
public class NamedPrefab {
	
	public GameObject prefab;
	
	public string name;
	
}
