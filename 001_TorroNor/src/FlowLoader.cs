/*
 * Builds the flow facade from an XML asset under the scene's TorroNor root and registers it. It
 * also hooks the facade's debug menu to the GUI relays and can later move it to a start location.
 */
using TorroNor;
using UnityEngine;

public class FlowLoader : MonoBehaviour
{
	public TextAsset flowXml;
	
	public string startLocation;

	private TorroNorBehaviour torroNor;
	private FlowFacade _flowFacade;
	
	private bool _initialised;
	
	public bool showFlowDebug = true;

	// Use this for initialization
	public void Initialise()
	{
		// Only a full success sets _initialised, so a call that failed on missing XML or a missing
		// root can be retried.
		if(_initialised) { return; }
		
		if(flowXml == null)
		{
			Debug.LogWarning("Flow loader has no XML assigned: ignoring");
			return;
		}
		
		torroNor = FindObjectOfType(typeof (TorroNorBehaviour)) as TorroNorBehaviour;
		
		if(torroNor == null)
		{
			Debug.LogError("Flow Loader could not find TorroNor!");
			return;
		}
		
		// The factory entry must exist before the XML is added, so that its FlowFacade node is
		// built as that type.
		NeuronFactoryStore.add<FlowFacade>("FlowFacade");
		
		// Load the flow from XML
		_flowFacade = torroNor.RootNeuron.add(flowXml.text) as FlowFacade;
		
		if(_flowFacade == null)
		{
			Debug.LogError("Loaded " + flowXml.name + " did not contain a flow facade!");
			return;
		}
		
		Facades<FlowFacade>.Register(_flowFacade);
		_flowFacade.ShowFlowDebug = showFlowDebug;
		// The debug menu is drawn on the root's GUI relay lists, the way AudioFacade joins tick.
		foreach(string list in new string[] { "guiEvent", "guiRepaint" })
		{
			Neuron relays = torroNor.RootNeuron.tryGetChild(list);
			if(relays != null) { (Extensions.CreateNode("flowFacade", "relay", relays, string.Empty) as Relay).SetTarget(_flowFacade); }
		}

		_initialised = true;
	}
	
	public void SetStartLocation()
	{
		// Needs Initialise to have succeeded. Clearing history afterwards leaves the start
		// location with no back target.
		_flowFacade.CurrentLocation = startLocation;
		_flowFacade.ClearHistory();
	}
}
