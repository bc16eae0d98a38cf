using UnityEngine;

// Sends its signals when Send() is called from code.
public class SendSignalsByCode : MonoBehaviour
{
	public SignalSender signals;
	
	public void Send()
	{
		signals.SendSignals(this);
	}
	
	/// <summary>
	/// Handled as a Unity message. It sets every receiver's cancel flag.
	/// </summary>
	void OnCancelSignals()
	{
		signals.Cancel();
	}
}
