/*
 * Checks the node tree rules that other node code relies on: path lookup, typed reads and writes,
 * change reports climbing to ancestors, merging, message spreading and serialization. Build resets
 * the scene, registers Recorder under the element name recorder and clears its log. Each log is
 * therefore made only by that test's own tree.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using TorroNor;
using UnityEngine;
using Xunit;

// Issue 3: the node framework rules the tick and value jobs rest on.
public class NeuronRulesTests {
	// Notes what reaches it; a "stop" child makes it keep a change from going on up.
	class Recorder : NeuronEx {
		public static List<string> heard = new List<string>();

		public Recorder(Neuron parent, CreationParameters parameters) : base(parent, parameters) {}

		public override bool onChange(string changePath) {
			base.onChange(changePath);
			heard.Add(getName() + " " + changePath);
			return tryGetChild("stop") != null;
		}

		public override void onMessage(Neuron messageItem, Neuron resultItem) {
			heard.Add(getName() + " " + messageItem.getName());
		}
	}

	static Neuron Build(string xml) {
		Scene.Fresh();
		NeuronFactoryStore.add<Recorder>("recorder");
		Recorder.heard.Clear();
		return Neuron.generate(xml);
	}

	[Fact]
	public void PathsResolveFromAnyNodeAndOnlyGetNeuronThrowsWhenOneIsMissing() {
		Neuron top = Build(@"<node name=""top""><node name=""a""><node name=""b"" value=""1""/></node><node name=""c""/></node>");
		Neuron b = top.getNeuron("a/b");
		Neuron c = top.getNeuron("c");
		// Paths are given from the root, so b's path is /a/b even though top has a name. A leading
		// / starts at the root from any node, and .. climbs one parent.
		Assert.Equal("/a/b", b.getPath());
		Assert.Same(b, c.getNeuron(b.getPath()));
		Assert.Same(b, c.getNeuron("../a/b"));
		Assert.Same(c, b.getNeuron("/c"));
		Assert.Same(top, b.getNeuron("../.."));

		// getNeuron and getNumber throw on a missing path, while tryGetNeuron and getChild give
		// null. With true, getChild and getNeuron create what is missing, so p/q made here is the
		// same node found next.
		Assert.ThrowsAny<Exception>(() => top.getNeuron("a/x"));
		Assert.ThrowsAny<Exception>(() => top.getNumber("a/x"));
		Assert.Null(top.tryGetNeuron("a/x"));
		Assert.Null(top.tryGetNeuron("../not a path, just text"));
		Assert.Null(top.getChild("x"));
		Neuron made = top.getChild("x", true);
		Assert.Same(made, top.tryGetChild("x"));
		Assert.Equal("", made.Value.getText());
		Assert.Same(top.getNeuron("p/q", true), top.getNeuron("p/q"));
	}

	[Fact]
	public void ValuesReadAsAnyTypeWithBooleansInAnyCaseAndNumbersInTheInvariantCulture() {
		Neuron n = Build(@"<node name=""n"" upper=""True"" lower=""true"" shout=""FALSE"" half=""2.5"" neg=""-3"" word=""abc""/>");
		Assert.True(n.getBoolean("upper"));
		Assert.True(n.getBoolean("lower"));
		// Case is ignored for booleans. Text that is neither true nor false reads as false, and as
		// a number it reads as 0.
		Assert.False(n.getBoolean("shout"));
		Assert.False(n.getBoolean("word"));
		Assert.Equal(0.0, n.getNumber("word"));
		Assert.Equal(-3, n.getNeuron("neg").Value.Int);
		Assert.Equal(2.5f, n.getNeuron("half").Value.Float);

		// A culture with a comma decimal separator is put in place to check that 2.5 is read, and
		// 0.25 written, with a point. The finally block restores the old culture for later tests.
		CultureInfo saved = CultureInfo.CurrentCulture;
		CultureInfo comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
		comma.NumberFormat.NumberDecimalSeparator = ",";
		try {
			CultureInfo.CurrentCulture = comma;
			Assert.Equal(2.5, n.getNumber("half"));
			n.setValue("neg", 0.25);
			Assert.Equal("0.25", n.getText("neg"));
		} finally {
			CultureInfo.CurrentCulture = saved;
		}
		n.setValue("word", true);
		Assert.Equal(1.0, n.getNumber("word"));
		Assert.Equal("true", n.getText("word"));
	}

	[Fact]
	public void ChangesClimbWithEachNameUntilOneIsHandledButNotWhileBuildingOrMerging() {
		Neuron top = Build(@"<recorder name=""top"">
			<node name=""mid""><node name=""leaf"" value=""1""/></node>
			<recorder name=""wall"" stop=""true""><node name=""inner"" value=""1""/></recorder>
		</recorder>");
		Assert.Empty(Recorder.heard);

		// The first set reaches top as mid/leaf.Number, with the name of each node passed added in
		// front. Setting the same 2 again adds nothing. wall logs inner.Number and, since it has a
		// stop child, keeps that change from reaching top.
		top.setValue("mid/leaf", 2.0);
		top.setValue("mid/leaf", 2.0);
		top.setValue("wall/inner", 5.0);
		top.getNeuron("mid").change("N.Number");
		Assert.Equal(new[] { "top mid/leaf.Number", "wall inner.Number", "top mid/N.Number" }, Recorder.heard);

		Recorder.heard.Clear();
		((NeuronEx)top.getNeuron("mid")).AddChangeRef("leaf", top.getNeuron("wall"));
		top.merge(@"<node><node name=""mid""><node name=""leaf"" value=""9""/></node></node>");
		Assert.Empty(Recorder.heard);
		Assert.Equal(9.0, top.getNumber("mid/leaf"));
		top.setValue("mid/leaf", 3.0);
		Assert.Equal(new[] { "wall mid/leaf.Number", "top mid/leaf.Number" }, Recorder.heard);
	}

	[Fact]
	public void MergeAddsWhatIsMissingAndConstructorDefaultsKeepTheXmlValues() {
		Scene.Fresh();
		// Only r and a are given in the XML. They keep their values, while g and b read 1.
		GUIColor colour = (GUIColor)Neuron.generate(@"<color name=""tint"" r=""0.5"" a=""0.25""/>");
		Assert.Equal(new Color(0.5f, 1f, 1f, 0.25f), colour.color);

		Neuron live = Neuron.generate(@"<node name=""live"" music=""true""><node name=""pets""><node name=""cat"" value=""1""/></node></node>");
		Neuron pets = live.getNeuron("pets");
		Neuron stored = Neuron.generate(@"<node name=""stored"" sfx=""false""><node name=""pets""><node name=""dog"" value=""2""/></node></node>");
		// merge keeps live's own pets node and adds only what stored has beyond it, dog and sfx.
		// stored gains nothing.
		live.merge(stored);
		Assert.Same(pets, live.getNeuron("pets"));
		Assert.Equal(1.0, live.getNumber("pets/cat"));
		Assert.Equal(2.0, live.getNumber("pets/dog"));
		Assert.True(live.getBoolean("music"));
		Assert.False(live.getBoolean("sfx"));
		Assert.NotNull(stored.tryGetNeuron("pets/dog"));
		Assert.Null(stored.tryGetNeuron("pets/cat"));
	}

	[Fact]
	public void ADownMessageReachesEachNodeParentBeforeChildAndAPlainOneOnlyItsTarget() {
		Neuron top = Build(@"<recorder name=""a""><recorder name=""b""><recorder name=""c""/></recorder><recorder name=""d""/></recorder>");
		// A down message reaches each node before its children and a whole branch before the next
		// sibling: a, b, c, d. A plain message reaches only b, and zap with propagate down reaches
		// b and c.
		top.message(Extensions.CreateMessage("ping", "down"));
		top.getNeuron("b").message(Extensions.CreateMessage("pong"));
		top.getNeuron("b").message(@"<node name=""zap"" propagate=""down""/>");
		Assert.Equal(new[] { "a ping", "b ping", "c ping", "d ping", "b pong", "b zap", "c zap" }, Recorder.heard);
	}

	[Fact]
	public void SerializedTreesGenerateTheSameTree() {
		Scene.Fresh();
		Neuron first = Neuron.generate(@"<node name=""top"">
			<sequence name=""seq""><node name=""0""><synapse name=""go"" target=""/text"" time=""1.5""/></node></sequence>
			<node name=""text"" value=""a &lt; b &amp; &quot;c&quot;"" flag=""True""/>
		</node>");
		first.setValue("text/count", 0.1);
		first.getChild("blank", true);
		// The tree holds escaped text, a sequence, a synapse, a value added after build and an
		// empty node. Generating from either output must give back the same compact text.
		string compact = first.serialize(Neuron.SerializationFormatting.Compact);
		Neuron second = Neuron.generate(compact);
		Assert.Equal(compact, second.serialize(Neuron.SerializationFormatting.Compact));
		Assert.Equal(compact, Neuron.generate(first.serialize()).serialize(Neuron.SerializationFormatting.Compact));

		Assert.Equal(1.5f, Assert.IsType<Synapse>(second.getNeuron("seq/0/go")).Time);
		Assert.IsType<Sequence>(second.getNeuron("seq"));
		Assert.Equal("a < b & \"c\"", second.getText("text"));
		Assert.True(second.getBoolean("text/flag"));
		Assert.Equal(0.1, second.getNumber("text/count"));
		Assert.Equal("", second.getText("blank"));
	}
}
