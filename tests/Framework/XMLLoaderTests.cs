/*
 * Tests XML loader nodes that fetch XML from file URLs or from names resolved under
 * Resources.Folder and add the result to the tree. They cover nested loaders that wait for their
 * parent, create modes that decide when a loader runs, the precedence of web and boot-parameter
 * overrides, and immediate loading outside play mode. Each loader tells its parent Probe with an
 * xmlLoadComplete message whose "xml" text is the loaded node's path, which Loaded collects in
 * order. Dispose restores Application.isPlaying, which one test turns off, and deletes the
 * temporary directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using TorroNor;
using UnityEngine;
using Xunit;

public class XMLLoaderTests : IDisposable {
	readonly string dir = Path.Combine(Path.GetTempPath(), "xmlloader-" + Guid.NewGuid().ToString("N"));

	public XMLLoaderTests() {
		Directory.CreateDirectory(dir);
		Probe.Register();
	}

	public void Dispose() {
		Application.isPlaying = true;
		Directory.Delete(dir, true);
	}

	string Write(string file, string xml) {
		string path = Path.Combine(dir, file);
		File.WriteAllText(path, xml);
		return "file://" + path;
	}

	// the paths of the nodes the probe was told of with xmlLoadComplete, in order
	static string[] Loaded(Probe probe) {
		return probe.Named("xmlLoadComplete").Select(m => m.getText("xml")).ToArray();
	}

	// frames, with real time for the loads in flight, until done or about 5 s
	internal static void RunUntil(Func<bool> done) {
		// At most 500 rounds; each sleeps 10 ms so the loads in flight get real time, then steps
		// one 0.02 s frame.
		for (int i = 0; i < 500 && !done(); i++) {
			Thread.Sleep(10);
			Engine.Step(0.02f);
		}
	}

	[Fact]
	public void LoadsAFileUrlThroughTheBootObjectThenItsNestedResourceLoader() {
		// With nodesAsNames each tag becomes a node name: cat's type attribute makes it a Probe
		// with its text as value, and dog's value attribute is used over its text.
		string pets = Write("pets.xml", "<pets><cat type=\"Probe\">Tom</cat><dog value=\"Rex\">ignored</dog></pets>");
		Write("food.xml", "<node name=\"food\"><node name=\"fish\" value=\"3\"/></node>");
		TorroNorRoot root = Scene.Root("<root name=\"root\"><node name=\"tick\"/><Probe name=\"data\">"
			+ "<xml name=\"petsLoader\" value=\"" + pets + "\" create=\"init\" nodesAsNames=\"true\">"
			+ "<xml name=\"foodLoader\" value=\"food\" parent=\"/data\"/></xml></Probe></root>");
		Probe data = (Probe)root.getChild("data");
		Resources.Folder = dir;
		// Nothing has loaded yet, because loads complete only while frames run.
		Assert.Empty(Loaded(data));

		// The food node appears only after its nested loader has run, and the order pets then food
		// shows the nested loader starting after its parent has loaded.
		RunUntil(() => data.tryGetChild("food") != null);
		Assert.Equal(new[] { "/data/pets", "/data/food" }, Loaded(data));
		Assert.Equal("Tom", data.getText("pets/cat"));
		Assert.IsType<Probe>(data.getNeuron("pets/cat"));
		Assert.Equal("Rex", data.getText("pets/dog"));
		Assert.Equal(3, data.getNumber("food/fish"));
	}

	[Fact]
	public void CreateModesDecideWhenALoaderRunsAndNestedLoadersWaitForTheirParent() {
		Scene.Fresh();
		Resources.Folder = dir;
		foreach (string n in new[] { "A", "B", "C" }) Write(n.ToLower() + ".xml", "<node name=\"" + n + "\"/>");
		Probe top = (Probe)Neuron.generate("<Probe name=\"top\">"
			+ "<xml name=\"self\" value=\"a\" create=\"self\"><xml name=\"nested\" value=\"c\" create=\"self\" parent=\"/\"/></xml>"
			+ "<xml name=\"init\" value=\"b\" create=\"init\"/>"
			+ "<xml name=\"idle\" value=\"c\"/>"
			+ "<xml name=\"missing\" value=\"none\" create=\"self\"><xml name=\"skipped\" value=\"b\" parent=\"/\"/></xml></Probe>");
		// The "self" loaders run as soon as the tree is generated: "self" loads A and then its
		// nested loader loads C. "missing" finds no file "none", so it sends nothing, and its
		// nested loader never runs.
		Assert.Equal(new[] { "/A", "/C" }, Loaded(top));

		// initialise starts only "init" loaders; a missing asset sends nothing and starts no nested loader
		top.message(Extensions.CreateMessage("initialise", "down"));
		Assert.Equal(new[] { "/A", "/C", "/B" }, Loaded(top));

		((XMLLoader)top.getChild("idle")).Initialise();
		Assert.Equal(new[] { "/A", "/C", "/B", "/C" }, Loaded(top));
		Assert.Null(top.tryGetChild("none"));
	}

	[Fact]
	public void WebOverrideBeatsBootParamWhichBeatsTheLoadersOwnValue() {
		Scene.Fresh();
		Resources.Folder = dir;
		Write("web.xml", "<node name=\"Web\"/>");
		Write("own.xml", "<node name=\"Own\"/>");
		List<string> logs = new List<string>();
		Application.RegisterLogCallback((text, stack, type) => logs.Add(text));
		// The xmlx parameter does not match the name "xml"; of the two xml values, the first,
		// decoded to "levels one.xml", is the one used.
		Application.srcValue = "game.unity3d?xmlx=no&xml=levels%20one.xml&xml=second.xml";
		string loaders = "<xml name=\"all\" value=\"own\" weboverride=\"web\" bootParamOverride=\"xml\"/>"
			+ "<xml name=\"boot\" value=\"own\" bootParamOverride=\"xml\"/>"
			+ "<xml name=\"unknownParam\" value=\"own\" bootParamOverride=\"lang\"/>";
		Probe top = (Probe)Neuron.generate("<Probe name=\"top\">" + loaders + "</Probe>");
		foreach (string name in new[] { "all", "boot", "unknownParam" }) ((XMLLoader)top.getChild(name)).Initialise();

		// "all" takes its weboverride and loads Web. "boot" tries "levels one.xml", which was
		// never written to the folder, so it adds no entry. "unknownParam" finds no lang parameter
		// and falls back to its own value.
		Assert.Equal(new[] { "/Web", "/Own" }, Loaded(top));
		Assert.Contains(">>>>>>>>>>> LOADING XML: " + XMLLoader.ValidateURL("levels one.xml"), logs);
		// ValidateURL decodes %20 to a space.
		Assert.Equal("http://host/a b.xml", XMLLoader.ValidateURL("http://host/a%20b.xml"));

		// outside the web player boot params are not read
		Application.isWebPlayer = false;
		((XMLLoader)top.getChild("boot")).Initialise();
		// With boot parameters unread, "boot" falls back to its own value and loads Own.
		Assert.Equal(new[] { "/Web", "/Own", "/Own" }, Loaded(top));
	}

	[Fact]
	public void OutsidePlayModeAUrlLoadsAtOnceThroughATemporaryObject() {
		Scene.Fresh();
		// Not playing, so the loader cannot wait for frames.
		Application.isPlaying = false;
		string c = Write("c.xml", "<node name=\"C\"/>");
		Probe top = (Probe)Neuron.generate("<Probe name=\"top\"><xml name=\"l\" value=\"" + c + "\"/></Probe>");
		((XMLLoader)top.getChild("l")).Initialise();

		// The file is loaded during Initialise with no frames run, and the temporary loader object
		// is gone afterwards.
		Assert.Equal(new[] { "/C" }, Loaded(top));
		Assert.Null(GameObject.Find("_tempEditorLoaderObject"));
	}
}
