// The player: plays the engine's part for the game. It builds the first scene's boot objects, steps
// frames at about 60 a second and hands the page's messages (standard input) to SendMessage.
using System;
using System.Collections.Concurrent;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.Globalization;
using System.IO;
using System.Threading;
using UnityEngine;

public static class Player {
	public const float FRAME = 1f / 60;
	public const float LINGER = 3f; // seconds played on after the input ends
	public const string PARLOUR_LEVEL = "Parlour";
	public const string PAGE_OBJECT = "ExternalMessageHandler";
	// every clip name the code plays
	public static readonly string[] SOUNDS = { "game_start", "music_menu", "fur_pop", "success", "cash", "failure", "rollover_bedroom", "toothbrush", "shower_loop" };

	public static int Main(string[] args) {
		string resources = args.Length > 0 ? args[0] : FindResources();
		string prefs = args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), "TorroNorPlayerPrefs");
		int uplinkPort = args.Length > 2 ? int.Parse(args[2], CultureInfo.InvariantCulture) : 0;
		if (resources == null || !Directory.Exists(resources)) {
			Console.Error.WriteLine("usage: Player [resources folder (001_TorroNor/Resources)] [PlayerPrefs folder] [inspector uplink port]");
			return 2;
		}
		Directory.CreateDirectory(prefs);
		Console.WriteLine("Player: Resources " + Path.GetFullPath(resources) + ", PlayerPrefs " + prefs);

		ConcurrentQueue<string> page = new ConcurrentQueue<string>();
		bool inputEnded = false;
		Thread reader = new Thread(() => {
			string line;
			while ((line = Console.In.ReadLine()) != null) page.Enqueue(line);
			Volatile.Write(ref inputEnded, true);
		});
		reader.IsBackground = true;

		Boot(resources, prefs, uplinkPort);
		reader.Start();
		Stopwatch clock = Stopwatch.StartNew();
		double end = double.MaxValue;
		int levels = 0;
		long frame = 0;
		while (clock.Elapsed.TotalSeconds < end) {
			bool ended = Volatile.Read(ref inputEnded);
			string message;
			while (page.TryDequeue(out message)) Deliver(message);
			if (ended && end == double.MaxValue) {
				end = clock.Elapsed.TotalSeconds + LINGER;
				Console.WriteLine("Player: page input ended at frame " + Time.frameCount + ", stopping in " + LINGER + " s");
			}
			Engine.Step(FRAME);
			for (; levels < Application.LoadedLevels.Count; levels++)
				Console.WriteLine("Player: level " + Application.LoadedLevels[levels] + " loaded additively (its scene is engine content, not part of this build)");
			frame++;
			int wait = (int)(frame * FRAME * 1000 - clock.ElapsedMilliseconds);
			if (wait > 0) Thread.Sleep(wait);
		}
		Console.WriteLine("Player: stopped after " + Time.frameCount + " frames, " + Time.time.ToString("0.00", CultureInfo.InvariantCulture) + " s of game time");
		return 0;
	}

	/// <summary>
	/// Empties the engine and builds the first scene's objects: the page's message handler, the audio
	/// library, the parlour loader, the flow loader with the scene initialiser, and last the TorroNorRef
	/// whose Awake instantiates the TorroNor prefab, which boots the node tree. A port above 0 sets
	/// the prefab's createUplink to it.
	/// </summary>
	public static void Boot(string resources, string prefs = null, int uplinkPort = 0) {
		Engine.Reset();
		Resources.Folder = resources;
		PlayerPrefs.Folder = prefs;

		new GameObject(PAGE_OBJECT).AddComponent<ExternalMessageHandler>();

		new GameObject("AudioLibrary").AddComponent<AudioLibrary>().audioClips = Array.ConvertAll(SOUNDS, s => new AudioClip { name = s });

		GameObject parlour = new GameObject("ParlourLoader");
		AdditiveSceneLoader loader = parlour.AddComponent<AdditiveSceneLoader>();
		loader.levelName = PARLOUR_LEVEL;
		loader.onLoadComplete = new SignalSender { receivers = new ReceiverItem[0] };
		parlour.AddComponent<SendSignalsByCode>().signals = new SignalSender { receivers = new[] { new ReceiverItem { receiver = parlour } } };

		GameObject scene = new GameObject("SceneInitialise");
		FlowLoader flow = scene.AddComponent<FlowLoader>();
		flow.flowXml = Text("Flow");
		flow.startLocation = "Intro";
		scene.AddComponent<FriendsSceneInitialise>();

		FontPack font = Prefab("DefaultFont").AddComponent<FontPack>();
		font.fontsets = new[] { new FontSet { name = "default", font = Text("Fonts/DefaultFont") }, new FontSet { name = "CJK", font = Text("Fonts/DefaultFont") } };
		GameObject torroNor = Prefab("TorroNor");
		torroNor.AddComponent<XMLLoaderBehaviour>();
		TorroNorBehaviour behaviour = torroNor.AddComponent<TorroNorBehaviour>();
		behaviour.rootXml = Text("Root");
		behaviour.createUplink = uplinkPort > 0;
		behaviour.uplinkPort = uplinkPort;
		behaviour.launchPrefabs = behaviour.launchPrefabs_Web = behaviour.launchPrefabs_Mobile = new GameObject[0];
		torroNor.AddComponent<FriendsApplicationBinder>().fonts = new[] { font };

		GameObject boot = new GameObject("TorroNorRef");
		boot.SetActive(false);
		boot.AddComponent<TorroNorRef>().torroNor = torroNor;
		boot.SetActive(true);
	}

	/// <summary>
	/// One page message, "GameObjectName method [argument]", sent as the page's SendMessage does; a
	/// number argument arrives as a number.
	/// </summary>
	public static void Deliver(string line) {
		string[] parts = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
		if (parts.Length < 2) {
			if (parts.Length > 0) Console.Error.WriteLine("Player: expected '<GameObject> <method> [argument]', got: " + line);
			return;
		}
		GameObject target = GameObject.Find(parts[0]);
		if (target == null) {
			Debug.LogError("SendMessage: object " + parts[0] + " not found!");
			return;
		}
		if (parts.Length == 2) {
			target.SendMessage(parts[1]);
			return;
		}
		int number;
		float real;
		if (int.TryParse(parts[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out number)) target.SendMessage(parts[1], number);
		else if (float.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out real)) target.SendMessage(parts[1], real);
		else target.SendMessage(parts[1], parts[2]);
	}

	// a prefab: an object held by Resources, outside the scene
	static GameObject Prefab(string name) {
		GameObject prefab = new GameObject(name);
		Resources.Add(name, prefab);
		return prefab;
	}

	static TextAsset Text(string path) {
		return (TextAsset)Resources.Load(path, typeof(TextAsset));
	}

	// 001_TorroNor/Resources, looked for above the working folder and above the program
	public static string FindResources() {
		foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
			for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent) {
				string candidate = Path.Combine(d.FullName, "001_TorroNor", "Resources");
				if (Directory.Exists(candidate)) return candidate;
			}
		return null;
	}
}
