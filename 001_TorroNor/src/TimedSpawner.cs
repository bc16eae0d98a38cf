using UnityEngine;

/// <summary>
/// Creates one instance of the prefab after the timeout, then removes itself, so the spawn happens
/// only once.
/// </summary>
public class TimedSpawner : MonoBehaviour {

	public float timeout;
	public GameObject prefab;
	private float startTime;

	// Use this for initialization
	void Start () {
		//set timeout
		startTime = Time.time;
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (Time.time > startTime + timeout)
		{
			Debug.LogWarning("TimedSpawner spawning");
			Instantiate(prefab);
			Destroy(this);
		}
	}
}
