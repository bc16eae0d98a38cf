using System.Collections.Generic;
using System.Linq;
using TorroNor;

/// <summary>A node (tag "Probe") that keeps a copy of each message it gets, as the message was then.</summary>
public class Probe : Neuron {
	public List<Neuron> got = new List<Neuron>();

	public Probe(Neuron parent, CreationParameters parameters) : base(parent, parameters) {}

	public static void Register() {
		NeuronFactoryStore.add<Probe>("Probe");
	}

	public override void onMessage(Neuron messageItem, Neuron resultItem) {
		got.Add(Neuron.generate(messageItem.serialize()));
	}

	public Neuron[] Named(string name) {
		return got.Where(m => m.getName() == name).ToArray();
	}
}
