using UnityEngine;

public class asdas : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	// The object survives scene loads but is still destroyed five seconds after Start.
	DontDestroyOnLoad (gameObject);
		Destroy(gameObject, 5f);
	}
}
