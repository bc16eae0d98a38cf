using UnityEngine;

// Sends its signals when a collider on the given layer enters the trigger.
public class SendSignalsOnTrigger : MonoBehaviour
{
	public SignalSender signals;
	public string layer;
	
	private int _layer;
	
	void Awake()
	{
		// An unknown layer name gives -1, which no object's layer matches, so nothing fires.
		_layer = LayerMask.NameToLayer(layer);
	}
	
	void OnTriggerEnter(Collider collider)
	{
		if (collider.gameObject.layer != _layer)
			return;
		
		signals.SendSignals(this);
	}
	
	void OnCancelSignals()
	{
		signals.Cancel();
	}
}
