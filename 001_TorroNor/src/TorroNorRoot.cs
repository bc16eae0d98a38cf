/*
 * Root neuron that drives per-frame messaging. Initialise caches the tick and lateTick relay lists
 * and their reusable messages, then registers this root as the facade. After that, Update,
 * LateUpdate and the render and GUI hooks each forward one message to every relay in the matching
 * list. Initialise must run before Update, or the tick list stays null.
 */
using TorroNor;
using System.Collections.Generic;
using UnityEngine;
 
public sealed class TorroNorRoot : NeuronEx {
	TorroNorBehaviour _torroNorBehaviour;
	Neuron tickMessage;
	Neuron lateTickMessage;

	Neuron tickRelayList;
	Neuron lateTickRelayList;

	public bool LocalisationLoaded;
	
	public TorroNorRoot(Neuron parent, CreationParameters parameters) : base(parent, parameters) {}

	public TorroNorBehaviour TorroNor {
		get {
			return _torroNorBehaviour;
		}
	}

	public Neuron GetTickRelayList() {
		return tickRelayList;
	}

	public Neuron GetLateTickRelayList() {
		return lateTickRelayList;
	}
		
	/// <summary>
	/// Registers this root before broadcasting initialise, because NeuronEx handles initialise by
	/// looking up Facades&lt;TorroNorRoot&gt;.Instance and does nothing while it is null.
	/// </summary>
	public void Initialise(TorroNorBehaviour torroNorBehaviour) {
		_torroNorBehaviour = torroNorBehaviour;
		tickMessage = Extensions.CreateMessage("tick");
		tickRelayList = tryGetChild("tick");
		lateTickMessage = Extensions.CreateMessage("lateTick");
		lateTickRelayList = tryGetChild("lateTick");
		Facades<TorroNorRoot>.Register(this);

		message(Extensions.CreateMessage("initialise", "down"));
	}

	public void Update() {
		// Update warns on every call while the tick list is missing, whereas LateUpdate and the
		// other hooks skip silently.
		if(tickRelayList == null) {
			Debug.LogWarning("tick relay root is null. Many things rely on tick.");
			return;
		}
		SendRelays(tickRelayList, tickMessage);
	}

	public void LateUpdate() {
		SendRelays(lateTickRelayList, lateTickMessage);
	}

	void SendRelays(Neuron relayRoot, Neuron message) {
		if(relayRoot == null) {
			return;
		}
		// Relays are gathered into a fresh list before sending, and each entry is cast to Relay
		// and sent the same message neuron.
		List<Neuron> relays = new List<Neuron>();
		relayRoot.getChildren("relay", relays);
		foreach(Relay relay in relays) {
			relay.Send(message);
		}
	}

	// The GUI and post-render hooks send to optional relay lists of the same names, like lateTick.
	public void PostRender() {
		SendRelays(tryGetChild("postRender"), Extensions.CreateMessage("postRender"));
	}
	
	public void GUIRepaint() {
		SendRelays(tryGetChild("guiRepaint"), Extensions.CreateMessage("guiRepaint"));
	}
	
	public void GUIEvent() {
		SendRelays(tryGetChild("guiEvent"), Extensions.CreateMessage("guiEvent"));
	}
	
	public void DrawGizmos() {
	}
}
