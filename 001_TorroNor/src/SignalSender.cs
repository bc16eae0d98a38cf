using System;
using UnityEngine;

// Signals are coroutines which helps us implement delays.
// To have a delay we have to use StartCoroutine
// But coroutines must be in MonoBehaviours
// Therefore we pass in a ref to our sending MB 
// to use it to run our receiver coroutines.

[Serializable]
public class SignalSender
{
	public bool onlyOnce;
	private bool hasFired;
	
	public ReceiverItem[] receivers;
	
	public void SendSignals(MonoBehaviour sender)
	{
		// With onlyOnce set, every call after the first is ignored. Cancel does not clear
		// hasFired.
		if (hasFired && onlyOnce)
			return;
		
		for (int i = 0; i < receivers.Length; i++)
		{
			// Here we reset the receivers cancel flag.
			// We do this so receivers can be reinstated after they've been told to cancel.
			receivers[i].hasCancelled = false;
			// Each receiver runs as a coroutine on the sender, so it stops if that sender is
			// destroyed or its object is deactivated.
			sender.StartCoroutine(receivers[i].SendWithDelay(sender));
		}
		
		hasFired = true;
	}
	
	public void Cancel()
	{
		for (int i = 0; i < receivers.Length; i++)
		{
			receivers[i].hasCancelled = true;
		}
	}
}
