/*
 * Sends itself as the message to the neuron Reference resolves, either on Send or on a "send"
 * message. Time reads the time child as a number, 0 when absent, and Terminate does nothing here.
 */
using TorroNor;
using System.Collections.Generic;

using List = System.Collections.Generic.List<TorroNor.Neuron>;
 
public class Synapse : NeuronEx {
	
	public Synapse(Neuron parent, CreationParameters parameters) : base(parent, parameters) {}
	
	public virtual void Send() {
		Neuron resolved = Reference;
		if(resolved != null) {
			resolved.message(this);
		}
	}
	
	public override void onMessage(Neuron messageItem, Neuron resultItem) {
		if(messageItem.getName() == "send") {
			Send();
		}
	}

	public float Time {
		get {
			Neuron time = tryGetChild("time");
			if(time == null) {
				return 0.0f;
			}
			return (float)time.Number;
		}
	}

	public virtual void Terminate() {
	}
}
