using UnityEngine;

/// <summary>
/// Hides all child cameras and mesh renderers on start and turns them back on once the timeout has
/// passed, then removes itself.
/// </summary>
public class TimedEnabler : MonoBehaviour {

	public float timeout;
	private float startTime;

	// Use this for initialization
	void Start () {
		//turn off everything
		stuffEnabled = false;
		//set timeout
		startTime = Time.time;
	}
	
	// Update is called once per frame
	void Update () {
		if (Time.time > startTime + timeout)
		{
			stuffEnabled = true;
			Debug.LogWarning("TimedEnabler enabling");
			Destroy(this);
		}
	}
	
	/// <summary>
	/// Applies only to components present when it is called; children added later are not affected.
	/// </summary>
	private bool stuffEnabled
	{
		set
		{
			foreach (Camera cam in GetComponentsInChildren<Camera>())
			{
				cam.enabled = value;
			}
			foreach (MeshRenderer mr in GetComponentsInChildren<MeshRenderer>())
			{
				mr.enabled = value;
			}
		}
	}
}
