/*
 * On the first OnSignal, an event is built as XML from this object's name and its events, added
 * under the neuron at the eventRoot path, and sent; later signals reuse the stored Synapse. If the
 * root lookup throws or finds nothing, or the add does not yield a Synapse, a warning is logged
 * and the setup is retried on the next signal.
 */
using UnityEngine;
using TorroNor;

public class SendEventsOnSignal : MonoBehaviour {
	public string				eventRoot = "/events";                          
	public GUIEd_Event[]		events;
	
	private Neuron				_eventRoot = null;
	private Synapse				_event = null;
	
	void AddEventsToSystem ()
	{
		try
		{
			_eventRoot = Facades<TorroNorRoot>.Instance.getNeuron(eventRoot);
		}
		catch (System.Exception)
		{
			_eventRoot = null;
		}
		
		if (_eventRoot == null)
		{
			Debug.LogWarning("Could not find event root at : " + eventRoot);
			return;
		}
		string xml = GUIEd_Event.GetEventXml(gameObject.name, events);
		
		
		Debug.Log("Create event XML for " + gameObject.name + ": " + xml);					
		
		
		
		_event = _eventRoot.add(xml) as Synapse;
		
		if (_event != null)
			Debug.Log(_event.serialize());
		
		if (_event == null)
		{
			Debug.LogWarning("Could not create event at " + eventRoot + " with following xml string:");
			Debug.Log(xml);
		}
	}

	public void OnSignal()
	{
		if (_event == null)
			AddEventsToSystem();
		
		if (_event == null)
		{
			Debug.LogWarning("Could not call event " + gameObject.name);
			return;
		}
		
		_event.Send();
	}
}
