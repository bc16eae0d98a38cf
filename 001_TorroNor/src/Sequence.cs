/*
 * Runs child synapses one after another on a clock that advances with tick messages from a relay
 * it registers in the root's tick list.
 */
using TorroNor;
using System.Collections.Generic;
using UnityEngine;
 
using List = System.Collections.Generic.List<TorroNor.Neuron>;

public class Sequence : Synapse {
	List _synapses;
	int _currentSynapse;
	Neuron _timer;
	bool _active;
	Relay _relay;
	
	public Sequence(Neuron parent, CreationParameters parameters) : base(parent, parameters) {}
	
	#region Synapse interface
	/// <summary>
	/// Each child that has children contributes its first synapse-typed child, and with none at all
	/// MoveNext terminates at once. Timer reads 0 here because _timer is cleared, so the first tick
	/// rewrites timer to one frame's deltaTime. The tick relay is created only if Tick has not
	/// already run every step.
	/// </summary>
	public override void Send() {
		_synapses = new List();
		foreach(Neuron child in this) {
			if(child.numChildren > 0) {
				foreach(Neuron branchChild in child) {
					if(branchChild.getType() == "synapse") {
						_synapses.Add(branchChild);
						break;
					}
				}
			}
		}
		_currentSynapse = -1;
		_timer = null;
		_active = true;
		if(_relay != null) {
			_relay.kill();
		}
		_relay = null;
		MoveNext();
		Tick();
		if(_active) {
			Neuron tickRelayList = Facades<TorroNorRoot>.Instance.GetTickRelayList();
			_relay = Extensions.CreateNode(string.Format("{0}_relay", getName()), "relay", tickRelayList, string.Empty) as Relay;
			_relay.SetTarget(this);
		}
	}

	void MoveNext() {
		_currentSynapse++;
		if(_synapses == null || _currentSynapse == _synapses.Count) {
			Terminate();
			return;
		}
	}

	public override void onMessage(Neuron messageItem, Neuron resultItem) {
		if(messageItem.getName() == "tick") {
			setValue("timer", (double)(Timer + UnityEngine.Time.deltaTime));
			_timer = tryGetChild("timer");
			Tick();
		}
	}

	void Tick() {
		if(_active == false) {
			return;
		}
		Synapse synapse = _synapses[_currentSynapse] as Synapse;
		float timerDuration = synapse.Time;
		// Times count from the sequence start, not from the previous step. With times 0 and 0.5,
		// the first synapse fires at once and the second on the first tick where Timer reaches
		// 0.5.
		while (Timer >= timerDuration && _active) {
			synapse.Send();
			MoveNext();
			if(_active) {
				synapse = _synapses[_currentSynapse] as Synapse;
				timerDuration = synapse.Time;
			}
		}
	}
	#endregion
	
	public float Timer {
		get {
			return _timer == null ? 0.0f : (float)_timer.Number;
		}
	}

	public override void Terminate() {
		_active = false;
		if(_relay != null) {
			_relay.kill();
			_relay = null;
		}
	}
}
