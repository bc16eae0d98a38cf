// One receiver of a SignalSender: after its delay, unless cancelled, it sends its message to its GameObject.
using System;
using System.Collections;
using UnityEngine;

[Serializable]
public class ReceiverItem
{
	public GameObject receiver;
	public string action = "OnSignal";
	public float delay;
	
	// Set by SignalSender.Cancel, cleared again on each SendSignals.
	public bool hasCancelled;
	
	public IEnumerator SendWithDelay(MonoBehaviour sender)
	{
		yield return new WaitForSeconds(delay);
		if (hasCancelled)
			yield break;
		
		if (receiver)
			receiver.SendMessage(action, sender);
		else
			Debug.LogWarning("No receiver for signal " + action + " sent by " + sender.name);
	}
}
