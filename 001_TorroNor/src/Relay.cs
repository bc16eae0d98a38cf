/*
 * Forwards each incoming message to the neuron its target child resolves to, which SetTarget
 * stores as a value. A limit child holding a comma list lets only those message names through.
 */
using TorroNor;
using System;
 
public class Relay : NeuronEx {
	Neuron _limit;
	
	public Relay(Neuron parent, CreationParameters parameters) : base(parent, parameters)
	{
		_limit = tryGetChild("limit");
	}

	public void Send(Neuron messageItem) {
		Neuron resolved = Reference;
		if(resolved != null) {
			resolved.message(messageItem);
		}
	}
	
	bool IgnoreMessage(string message) {
		if(_limit == null) {
			return false;
		}
		string text = _limit.Text;
		if(text == null || text == string.Empty) {
			return false;
		}
		// Example: limit "tick,lateTick" passes tick and drops send. A missing or empty limit
		// passes everything.
		string[] values = text.Split(',');
		foreach(string value in values) {
			if(value == message) {
				return false;
			}
		}
		return true;
	}
	
	public override void onMessage (Neuron messageItem, Neuron resultItem)
	{
		if(IgnoreMessage(messageItem.getName())) {
			return;
		}
		Send(messageItem);
	}

	public void SetTarget(Neuron target) {
		setValue("target", target);
	}
}
