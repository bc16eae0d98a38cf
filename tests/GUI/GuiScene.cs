using System;
using System.IO;
using TorroNor;
using UnityEngine;

/// <summary>
/// Screens as a scene holds them: a GameObject with a GUIEd_Screen and GUIEd_Object children, started
/// by the engine's frames after a root tree with the GUI facades and localisation has booted, with
/// the shipped data (Localisation.xml, Fonts/DefaultFont) under Resources.
/// </summary>
public static class GuiScene {
	public static readonly string Data = FindData();

	public const string RootXml = @"<root name=""root"">
		<node name=""tick""/>
		<node name=""config""><node name=""webLanguage"" value=""{1}""/></node>
		<GUILayoutFacade name=""guiLayout"">
			<node name=""root""/>
			<node name=""fonts""><GUIFont name=""DefaultFont"" value=""DefaultFont""/></node>
		</GUILayoutFacade>
		<GUIRenderFacade name=""guiRender"">
			<node name=""guiCameras""><camera name=""gui00"" farClipPlane=""102""/></node>
		</GUIRenderFacade>
		<LocalisationFacade name=""localisation"">
			<node name=""currentLanguage"" value=""EN_UK""/>
			<node name=""useWarnings"" value=""false""/>
			<node name=""useDoubleText"" value=""false""/>
			<xml name=""localisationXML"" value=""Localisation"" create=""init"" nodesAsNames=""true""/>
		</LocalisationFacade>
		{0}
	</root>";

	public static FontPack Font;

	/// <summary>Scene.Root with Resources pointing at the shipped data, the font pack prefab and any assets added.</summary>
	public static TorroNorRoot Boot(string extraXml = "", string language = "EN_UK", Action assets = null) {
		Engine.Reset();
		Resources.Folder = Data;
		if (assets != null) assets();
		GameObject pack = new GameObject("DefaultFont");
		Font = pack.AddComponent<FontPack>();
		FontSet set = new FontSet();
		set.name = "default";
		set.font = Resources.Load("Fonts/DefaultFont", typeof(TextAsset)) as TextAsset;
		Font.fontsets = new FontSet[] { set };
		Resources.Add("DefaultFont", pack);
		GameObject boot = new GameObject("TorroNor");
		boot.SetActive(false);
		boot.AddComponent<FriendsApplicationBinder>();
		TorroNorBehaviour torroNor = boot.AddComponent<TorroNorBehaviour>();
		torroNor.rootXml = new TextAsset(string.Format(RootXml, extraXml, language));
		// serialised arrays are empty, never null; screens here are scene objects, not launch prefabs
		torroNor.launchPrefabs = torroNor.launchPrefabs_Web = new GameObject[0];
		boot.SetActive(true);
		return boot.GetComponent<TorroNorBehaviour>().RootNeuron;
	}

	/// <summary>An inactive screen GameObject; Start activates it.</summary>
	public static GUIEd_Screen Screen(string name, Action<GUIEd_Screen> set = null) {
		GameObject go = new GameObject(name);
		go.SetActive(false);
		GUIEd_Screen s = go.AddComponent<GUIEd_Screen>();
		if (set != null) set(s);
		return s;
	}

	public static GUIEd_Object Obj(Component parent, string name, Action<GUIEd_Object> set = null) {
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		GUIEd_Object o = go.AddComponent<GUIEd_Object>();
		if (set != null) set(o);
		return o;
	}

	/// <summary>Activates the screens and steps one frame, so each GUIEd_Screen.Start builds its dock.</summary>
	public static void Start(params GUIEd_Screen[] screens) {
		foreach (GUIEd_Screen s in screens) s.gameObject.SetActive(true);
		Engine.Step(0.1f);
	}

	public static GUILayoutFacade Layout { get { return Facades<GUILayoutFacade>.Instance; } }

	static string FindData() {
		for (DirectoryInfo d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent) {
			string p = Path.Combine(d.FullName, "001_TorroNor", "Resources");
			if (Directory.Exists(p)) return p;
		}
		return null;
	}
}
