/*
 * Tests the root's tick list: relays under "tick" pass each frame to their targets, a sequence
 * fires its timed synapses through a relay it adds and then removes, and a synapse delivers itself
 * to its target path. Scene.Run is called with a total time and a step, so Run(1f, 0.25f) gives
 * four frames of 0.25 s.
 */
using System.Collections.Generic;
using TorroNor;
using UnityEngine;
using Xunit;

// Issue 3, job 1: the root's tick list drives relays, sequences and synapses frame by frame.
public class TickTests {
	[Fact]
	public void TickRelaysReachTheirTargetsAndALimitKeepsTheInitialiseBroadcastOut() {
		// Without the limit the listed relay would forward initialise, and "limited" would make a
		// second relay of its own and tick three times a frame.
		TorroNorRoot root = Scene.Root(@"<root name=""root"">
			<node name=""tick"">
				<relay name=""relay"" target=""/limited"" limit=""tick""/>
			</node>
			<Timeline name=""limited"" relay=""tick""/>
			<Timeline name=""own"" relay=""tick""/>
		</root>");
		// Three relays: the listed one plus one made by each Timeline with relay="tick".
		List<Neuron> relays = new List<Neuron>();
		root.getNeuron("tick").getChildren("relay", relays);
		Assert.Equal(3, relays.Count);
		// A timeline's own relay is named after it and targets it.
		Assert.Same(root.getNeuron("own"), root.getNeuronRef("tick/own/target"));
		((TimelineNeuron)root.getNeuron("limited")).start();
		((TimelineNeuron)root.getNeuron("own")).start();

		// "limited" is reached by the listed relay and by its own, so it gains 0.5 s a frame: 4 ×
		// 0.5 = 2.0, against 1.0 for "own".
		Scene.Run(1f, 0.25f);
		Assert.Equal(2.0, root.getNumber("limited/currentTime"));
		Assert.Equal(1.0, root.getNumber("own/currentTime"));
	}

	[Fact]
	public void SequenceFiresEachSynapseAtItsTimeThenRemovesItsRelay() {
		TorroNorRoot root = Scene.Root(@"<root name=""root"">
			<node name=""tick""/>
			<node name=""out"" value=""0""/>
			<sequence name=""seq"">
				<node name=""0""><synapse name=""setNumber"" target=""/out"" value=""1""/></node>
				<node name=""1""><synapse name=""setNumber"" target=""/out"" value=""2"" time=""1""/></node>
				<node name=""2""><synapse name=""setNumber"" target=""/out"" value=""3"" time=""3""/></node>
			</sequence>
		</root>");
		// Send fires the time-0 synapse at once and adds "seq_relay" to drive the later ones.
		Neuron tick = root.getNeuron("tick");
		((Sequence)root.getNeuron("seq")).Send();
		Assert.Equal(1.0, root.getNumber("out"));
		Assert.NotNull(tick.tryGetChild("seq_relay"));

		// Three frames reach 0.75 s, short of the 1 s synapse.
		Scene.Run(0.75f, 0.25f);
		Assert.Equal(1.0, root.getNumber("out"));
		Scene.Run(0.25f, 0.25f);
		Assert.Equal(2.0, root.getNumber("out"));
		// 1.0 + 1.75 = 2.75 s, still short of the 3 s synapse, so the relay is still present.
		Scene.Run(1.75f, 0.25f);
		Assert.Equal(2.0, root.getNumber("out"));
		Assert.NotNull(tick.tryGetChild("seq_relay"));
		// Reaching 3.0 s fires the last synapse, and the sequence then removes its relay, leaving
		// tick with no children.
		Scene.Run(0.25f, 0.25f);
		Assert.Equal(3.0, root.getNumber("out"));
		Assert.Equal(0, tick.numChildren);
	}

	[Fact]
	public void ASequenceSentAgainWhileRunningRestartsOnASingleRelay() {
		TorroNorRoot root = Scene.Root(@"<root name=""root"">
			<node name=""tick""/>
			<node name=""out"" value=""0""/>
			<sequence name=""seq"">
				<node name=""0""><synapse name=""setNumber"" target=""/out"" value=""1""/></node>
				<node name=""1""><synapse name=""setNumber"" target=""/out"" value=""2"" time=""1""/></node>
			</sequence>
		</root>");
		Sequence seq = (Sequence)root.getNeuron("seq");
		seq.Send();
		Scene.Run(0.5f, 0.25f);
		// The second Send at 0.5 s restarts the clock and reuses the one relay rather than adding
		// another.
		seq.Send();
		Assert.Equal(1, root.getNeuron("tick").numChildren);
		// Only 0.75 s since the restart, so the 1 s synapse has not fired, though 1.25 s have
		// passed since the first Send.
		Scene.Run(0.75f, 0.25f);
		Assert.Equal(1.0, root.getNumber("out"));
		Scene.Run(0.25f, 0.25f);
		Assert.Equal(2.0, root.getNumber("out"));
	}

	[Fact]
	public void SynapseDeliversItselfToItsTargetPathOnSend() {
		TorroNorRoot root = Scene.Root(@"<root name=""root"">
			<node name=""tick""/>
			<node name=""events"">
				<synapse name=""setNumber"" target=""/score"" value=""7""/>
				<synapse name=""lost"" target=""/nowhere""/>
			</node>
			<node name=""score"" value=""0""/>
		</root>");
		// Only Error-level log lines are kept, so the unresolved-reference message can be checked
		// below.
		List<string> errors = new List<string>();
		Application.RegisterLogCallback((text, stack, type) => { if(type == LogType.Error) errors.Add(text); });

		// A "send" message makes the synapse deliver itself to /score, where setNumber applies its
		// value of 7.
		root.getNeuron("events/setNumber").message(Extensions.CreateMessage("send"));
		Assert.Equal(7.0, root.getNumber("score"));
		((Synapse)root.getNeuron("events/lost")).Send();
		Assert.Contains(errors, e => e.Contains("Unresolved Neuron reference [/nowhere]"));
	}
}
