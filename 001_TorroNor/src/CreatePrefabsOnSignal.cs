using UnityEngine;

public class CreatePrefabsOnSignal : MonoBehaviour {
	
	public NamedPrefab[] prefabs;
	
	void OnSignal () {
		
		foreach (NamedPrefab prefab in prefabs) {
			
			// Calling Instantiate changes the name of the prefab attached to the NamedPrefab item, which in turn updates it in the editor.
			// This is not what I want so capture the prefab in a variable.
			GameObject iPrefab = prefab.prefab;
			GameObject instance = (GameObject)GameObject.Instantiate(iPrefab);
			// Each clone is given its entry's name in place of the default name that Instantiate
			// gives it.
			instance.name = prefab.name;
		}
	}
}
