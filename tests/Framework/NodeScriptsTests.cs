/*
 * Checks the value node scripts: a processor that maps an input to an output written to other
 * nodes, a transform node that moves a scene object, the inherit and remove attributes, an
 * encrypted node and the StateMachine base class. Each test starts from a fresh scene, builds its
 * tree from XML, then drives it with messages, setValue and Scene.Run.
 */
using System.Collections.Generic;
using System.Globalization;
using TorroNor;
using UnityEngine;
using Xunit;

// Issue 3, jobs 2, 3 and 7: the value nodes, the encrypted node and the state machine.
public class NodeScriptsTests {
	[Fact]
	public void ProcessorPushesItsOutputOnChangeAndFollowsAConnectedTimelineOnTick() {
		TorroNorRoot root = Scene.Root(@"<root name=""root"">
			<node name=""tick""/>
			<node name=""level"" value=""0""/>
			<node name=""source"" value=""0""/>
			<Timeline name=""clock"" relay=""tick""/>
			<proc name=""double"" type=""mul"" factor=""2"" input=""0"" relay=""tick"">
				<node name=""outputs""><node name=""out"" value=""/level""/></node>
			</proc>
		</root>");
		Neuron proc = root.getNeuron("double");
		Neuron observe = Extensions.CreateMessage("addObserver");
		observe.NeuronRef = proc;
		// addObserver with proc as its reference makes source report to proc. Setting 3 then makes
		// the mul processor, factor 2, write 3 × 2 = 6 to /level, the node its out output names.
		root.getNeuron("source").message(observe);
		root.setValue("source", 3.0);
		Assert.Equal(6.0, root.getNumber("level"));

		Neuron connect = Extensions.CreateMessage("connect");
		connect.NeuronRef = root.getNeuron("clock");
		proc.message(connect);
		((TimelineNeuron)root.getNeuron("clock")).start();
		// Once connected to the started clock timeline, proc follows it on ticks. After one second
		// level is 2, which is factor 2 times an input of 1.
		Scene.Run(1f, 0.25f);
		Assert.Equal(2.0, root.getNumber("level"));

		proc.message(Extensions.CreateMessage("disconnect"));
		Scene.Run(1f, 0.25f);
		Assert.Equal(2.0, root.getNumber("level"));
	}

	/// <summary>
	/// lerp maps the range min to max onto 0 to 1. So 15 gives (15 − 10) / (20 − 10) = 0.5, 25 is
	/// held at 1, and an empty range gives 0. step gives 1 at its threshold and 0 above it, and an
	/// unknown type passes the input through.
	/// </summary>
	[Theory]
	[InlineData("lerp", @"min=""10"" max=""20""", 15, 0.5)]
	[InlineData("lerp", @"min=""10"" max=""20""", 25, 1)]
	[InlineData("lerp", @"min=""5"" max=""5""", 5, 0)]
	[InlineData("step", @"threshold=""2""", 2, 1)]
	[InlineData("step", @"threshold=""2""", 2.5, 0)]
	[InlineData("range", @"min=""0"" max=""1""", 1, 1)]
	[InlineData("add", @"delta=""-1""", 3, 2)]
	[InlineData("pow", @"exp=""2""", 3, 9)]
	[InlineData("invsqr", "", 0.5, 0.75)]
	[InlineData("easeout", "", -1, 1)]
	[InlineData("unknown", "", 4, 4)]
	public void ProcessorTypesComputeTheirOutputFromTheInput(string type, string parameters, double input, double expected) {
		Scene.Fresh();
		// The input is formatted in the invariant culture so that 0.5 is written with a point in
		// any culture.
		SignalProcessorNeuron proc = (SignalProcessorNeuron)Neuron.generate(
			string.Format(CultureInfo.InvariantCulture, "<proc name=\"p\" type=\"{0}\" {1} input=\"{2}\"/>", type, parameters, input));
		Assert.Equal(expected, proc.output, 5);
	}

	[Fact]
	public void TransformPlacesItsObjectAtThePositionOrOffsetOnInitialiseAndOnChange() {
		Scene.Fresh();
		Transform cube = new GameObject("Cube").transform;
		Transform ball = new GameObject("Ball").transform;
		ball.localPosition = new Vector3(1, 2, 0);
		Neuron scene = Neuron.generate(@"<node name=""scene"">
			<transform name=""place"" value=""Cube""><vector4 name=""position"" x=""1"" y=""2"" z=""3"" w=""9""/></transform>
			<transform name=""nudge"" value=""Ball""><vector4 name=""offset"" x=""0"" y=""1"" z=""0"" w=""0""/></transform>
		</node>");
		// place puts Cube at the x, y and z of its vector and leaves out w. nudge adds its offset
		// to Ball's (1, 2, 0), giving (1, 3, 0).
		scene.message(Extensions.CreateMessage("initialise", "down"));
		Assert.Equal(new Vector3(1, 2, 3), cube.localPosition);
		Assert.Equal(new Vector3(1, 3, 0), ball.localPosition);

		((VectorNeuron)scene.getNeuron("place/position")).z = -1;
		scene.setValue("nudge/offset/x", 2.0);
		// Later changes are applied again. Cube moves to z −1, and Ball ends at (3, 3, 0), which
		// equals the starting (1, 2, 0) plus the new offset (2, 1, 0).
		Assert.Equal(new Vector3(1, 2, -1), cube.localPosition);
		Assert.Equal(new Vector3(3, 3, 0), ball.localPosition);
	}

	[Fact]
	public void InheritCopiesAndRemoveTakesAwayTheParentsValues() {
		Scene.Fresh();
		Neuron tree = Neuron.generate(@"<node name=""top"">
			<node name=""style"" colour=""red"" size=""3"" secret=""x"">
				<node name=""copy"" inherit=""colour,size,missing"" remove=""secret""/>
			</node>
			<node name=""elsewhere"" inherit=""size"" inheritPath=""/style""/>
		</node>");
		Neuron copy = tree.getNeuron("style/copy");
		// inherit copies the listed values from the parent and skips any the parent lacks. remove
		// deletes secret from the parent itself, and inheritPath names another node to copy from.
		Assert.Equal("red", copy.getText("colour"));
		Assert.Equal(3.0, copy.getNumber("size"));
		Assert.Null(copy.tryGetChild("missing"));
		Assert.Null(tree.getNeuron("style").tryGetChild("secret"));
		Assert.Equal("3", tree.getText("elsewhere/size"));
	}

	[Fact]
	public void EncryptedNeuronRoundTripsItsDataWithoutKeepingThePlainText() {
		Scene.Fresh();
		EncryptedNeuron vault = (EncryptedNeuron)Neuron.generate(@"<EncryptedNeuron name=""vault"" data=""secret""/>");
		Assert.Equal("secret", vault.getData());
		// The data attribute is taken in at build but not kept readable: the data value is empty,
		// and the serialized tree does not hold the secret.
		Assert.Equal("", vault.getText("data"));
		Assert.DoesNotContain("secret", vault.serialize());

		vault.setData("pin 1234");
		Assert.Equal("pin 1234", vault.getData());
		vault.message(@"<Neuron name=""setData"" data=""hello""/>");
		Assert.Equal("hello", vault.getData());
		Assert.Equal("hello", vault.message(@"<Neuron name=""getData""/>").getText("data"));
		Assert.DoesNotContain("hello", vault.serialize());
	}

	[Fact]
	public void EncryptedNeuronStartsEmptyAndAnswersMarkupInItsDataAsText() {
		Scene.Fresh();
		EncryptedNeuron vault = (EncryptedNeuron)Neuron.generate(@"<EncryptedNeuron name=""vault""/>");
		Assert.Equal("", vault.getData());
		vault.message(@"<Neuron name=""setData"" data=""say &quot;hi&quot; &lt;b/&gt; &amp; go""/>");
		// Escaped quotes, tags and ampersands in data come back as plain text.
		Assert.Equal(@"say ""hi"" <b/> & go", vault.message(@"<Neuron name=""getData""/>").getText("data"));
	}

	enum Mood { Calm, Angry, Bored }

	class Moods : StateMachine {
		public List<string> log = new List<string>();

		public Moods() {
			foreach(Mood m in new[] { Mood.Calm, Mood.Angry }) {
				// Only Calm and Angry get states. Each lambda captures its own m, because a
				// foreach variable is new on each pass.
				addState(m, () => log.Add("start " + m), () => log.Add("update " + m), () => log.Add("end " + m), m + " anim");
			}
		}
	}

	[Fact]
	public void StateMachineEndsTheOldStateBeforeStartingTheNewAndUpdatesOnlyTheCurrent() {
		Moods moods = new Moods();
		moods.setState(Mood.Calm);
		moods.setState(Mood.Calm);
		moods.update();
		moods.setState(Mood.Angry);
		moods.update();
		Assert.Equal(new[] { "start Calm", "update Calm", "end Calm", "start Angry", "update Angry" }, moods.log);
		Assert.Equal(Mood.Angry, moods.currentStateId);
		Assert.Equal("Angry anim", moods.mainAnim);

		// Bored has no state, yet end Angry is the last log entry, so the current state is ended
		// before the missing key throws.
		Assert.Throws<KeyNotFoundException>(() => moods.setState(Mood.Bored));
		Assert.Equal("end Angry", moods.log[moods.log.Count - 1]);
	}
}
