/*
 * Tests that a settings facade's toggles reach player prefs through the save facade and come back
 * into a freshly built tree, and that the save facade stores its whole tree as one line of text
 * under a single key. Every scene is built from RootXml by Scene.Root, and player prefs are
 * pointed at a temporary directory unique to this instance, which Dispose removes.
 */
using System;
using System.IO;
using TorroNor;
using UnityEngine;
using Xunit;

public class SaveDataTests : IDisposable {
	/// <summary>
	/// The player-prefs key the tests read the stored save text from and write it back under.
	/// </summary>
	const string Key = "ninjago2012Save";
	/// <summary>
	/// A new GUID per instance, so each test's prefs land in a directory no other test writes to.
	/// </summary>
	readonly string dir = Path.Combine(Path.GetTempPath(), "savedata-" + Guid.NewGuid().ToString("N"));

	// a save tree with a slot for playerData, the settings facade with its change synapses, and the
	// synapses a GUI event would fire to save and load it
	const string RootXml = "<root name=\"root\"><node name=\"tick\"/><Probe name=\"listener\"/>"
		+ "<SaveDataFacade name=\"saveData\"><node name=\"playerData\"/><node name=\"progress\"><node name=\"level\" value=\"1\"/></node></SaveDataFacade>"
		+ "<PlayerDataFacade name=\"playerData\"><node name=\"music\" value=\"true\"/><node name=\"sfx\" value=\"true\"/>"
		+ "<synapse name=\"onMusicChanged\" target=\"/listener\"/><synapse name=\"onSfxChanged\" target=\"/listener\"/></PlayerDataFacade>"
		+ "<node name=\"progress\"><node name=\"level\" value=\"1\"/></node><node name=\"unsaved\" value=\"x\"/>"
		+ "<synapse name=\"save\" target=\"/saveData\" node=\"/playerData\"/><synapse name=\"load\" target=\"/saveData\" node=\"/playerData\"/></root>";

	public SaveDataTests() {
		// Registration lets the Probe tag in RootXml build a Probe, which the first test casts the
		// listener node to.
		Probe.Register();
	}

	public void Dispose() {
		if (Directory.Exists(dir)) Directory.Delete(dir, true);
	}

	static void Send(Neuron node, string message) {
		node.message(Extensions.CreateMessage(message));
	}

	/// <summary>
	/// Builds a message of the same shape the save and load synapses send, with the node to act on
	/// under "node", so the facade can be messaged directly.
	/// </summary>
	static Neuron Message(string name, Neuron node) {
		Neuron message = Extensions.CreateMessage(name);
		message.setValue("node", node);
		return message;
	}

	[Fact]
	public void SettingsToggleSaveToPlayerPrefsAndLoadBackIntoAFreshTree() {
		// Music and sfx start true in the XML, so one toggle each must leave both false and send
		// exactly one change message apiece to the listener.
		TorroNorRoot root = Scene.Root(RootXml);
		PlayerPrefs.Folder = dir;
		Send(root.getChild("playerData"), "toggleMusic");
		Send(root.getChild("playerData"), "toggleSfx");
		Assert.False(Facades<PlayerDataFacade>.Instance.MusicOn);
		Assert.False(Facades<PlayerDataFacade>.Instance.SfxOn);
		Probe listener = (Probe)root.getChild("listener");
		Assert.Single(listener.Named("onMusicChanged"));
		Assert.Single(listener.Named("onSfxChanged"));
		// The save synapse targets /saveData with node /playerData, so this stores the toggled
		// settings.
		Send(root.getChild("save"), "send");

		root = Scene.Root(RootXml);
		// The rebuilt tree shows music on again, so the false values asserted below can only come
		// from the load.
		Assert.True(Facades<PlayerDataFacade>.Instance.MusicOn);
		PlayerPrefs.Folder = dir;
		Send(root.getChild("load"), "send");
		Assert.False(Facades<PlayerDataFacade>.Instance.MusicOn);
		Assert.False(Facades<PlayerDataFacade>.Instance.SfxOn);
	}

	[Fact]
	public void TheWholeSaveTreeIsStoredUnderOneKeyAndNodesWithoutASlotAreSkipped() {
		TorroNorRoot root = Scene.Root(RootXml);
		Neuron saveData = root.getChild("saveData");
		root.setValue("progress/level", 4.0);
		root.setValue("playerData/music", false);
		// Only progress is saved here, after level goes from 1 to 4 and music is set false.
		saveData.message(Message("save", root.getChild("progress")));
		string stored = PlayerPrefs.GetString(Key);
		Assert.StartsWith("<SaveDataFacade name=\"saveData\">", stored);
		Assert.DoesNotContain("\n", stored);
		// The save copies the node's values into the save tree's own slot, so
		// saveData/progress/level reads 4 too.
		Assert.Equal(4, saveData.getNumber("progress/level"));
		// The playerData slot stays empty because playerData was not the node saved.
		Assert.Equal(0, saveData.getChild("playerData").numChildren);

		// a node with no slot in the save tree is neither saved nor loaded
		Assert.False(Facades<SaveDataFacade>.Instance.Save(root.getChild("unsaved")));
		Assert.False(Facades<SaveDataFacade>.Instance.Load(root.getChild("unsaved")));
		Assert.Equal(stored, PlayerPrefs.GetString(Key));

		// the stored text is what a fresh tree loads from
		root = Scene.Root(RootXml);
		// Writing the captured text back lets the load below read exactly what the save produced.
		PlayerPrefs.SetString(Key, stored);
		root.getChild("saveData").message(Message("load", root.getChild("progress")));
		// The fresh tree's level comes back as 4 rather than the XML's 1.
		Assert.Equal(4, root.getNumber("progress/level"));
	}
}
