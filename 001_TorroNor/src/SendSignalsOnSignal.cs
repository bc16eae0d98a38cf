using UnityEngine;

// Passes an incoming OnSignal() message on to its own receivers.
public class SendSignalsOnSignal : MonoBehaviour
{
	public SignalSender signals;
	
	/// <summary>
	/// Lets OnSignal chains be linked, with each hop adding its own receivers' delays.
	/// </summary>
	void OnSignal()
	{
		signals.SendSignals(this);
	}
	
	void OnCancelSignals()
	{
		signals.Cancel();
	}
}
