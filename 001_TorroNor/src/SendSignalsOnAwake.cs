using UnityEngine;

// Sends its signals as soon as the object wakes up.
public class SendSignalsOnAwake : MonoBehaviour
{
	public SignalSender signals;
	
	/// <summary>
	/// Fires in Awake, before other objects' Start methods have run.
	/// </summary>
	void Awake()
	{
		signals.SendSignals(this);
	}
	
	void OnCancelSignals()
	{
		signals.Cancel();
	}
}
