using UnityEngine;

// Loading this script onto a GO will allow you to
// clone a prefab when you send it an OnSignal() message.
// If you supply a spawnPoint name this script will clone the object
// at the spawnPoint's position and rotation.
// Great for spawning gems quickly.
public class PrefabLoader : MonoBehaviour
{
	public GameObject prefab;
	public string spawnPoint;
	
	void OnSignal ()
	{
		Transform spawnPointTransform = null;
		if (spawnPoint != null && spawnPoint != string.Empty)
		{
			GameObject parent = GameObject.Find (spawnPoint);
			if (parent != null)
				spawnPointTransform = parent.transform;
		}
		
		// Falls back to this object's own transform when no spawn point name is set or no object
		// with that name is found.
		if (spawnPointTransform == null)
			spawnPointTransform = transform;
		
		Instantiate (prefab, spawnPointTransform.position, spawnPointTransform.rotation);
	}
}
