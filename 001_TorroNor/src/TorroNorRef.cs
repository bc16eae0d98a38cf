/*
 * On Awake, creates the TorroNor object from a prefab when the scene has none, and makes the app
 * keep running in the background.
 */
using UnityEngine;

public class TorroNorRef : MonoBehaviour
{
    public GameObject torroNor;

	// Use this for initialization
	void Awake()
    {
        Application.runInBackground = true;
        
        if (GameObject.FindObjectOfType(typeof(TorroNorBehaviour)) == null)
        {
            Instantiate(torroNor);
        }
	}
}
