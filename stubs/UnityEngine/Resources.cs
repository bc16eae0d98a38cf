// Stand-in for UnityEngine.Resources: assets by path, from files in the host's folder or from objects the host adds.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

namespace UnityEngine {
	public static class Resources {
		static Dictionary<string, Object> assets = new Dictionary<string, Object>();
		static readonly string[] textKinds = { ".txt", ".xml", ".bytes", ".json", ".csv", ".htm", ".html", ".yaml" };

		// where Load looks for "path" + any extension
		public static string Folder { get; set; }

		// host side: Load(path) then gives this object; a GameObject becomes a prefab, out of the scene
		public static void Add(string path, Object asset) {
			if (asset is GameObject) {
				((GameObject)asset).asset = true;
				((GameObject)asset).Refresh();
			}
			assets[path] = asset;
		}

		public static Object Load(string path) { return Load(path, typeof(Object)); }

		// a text file gives a TextAsset; any other file a blank object of the asked type (or of its extension's kind)
		public static Object Load(string path, Type systemTypeInstance) {
			Object found;
			if (assets.TryGetValue(path, out found)) return Pick(found, systemTypeInstance);
			if (assets.TryGetValue(path + "|" + systemTypeInstance.Name, out found)) return found;
			string file = FindFile(path);
			if (file == null) return null;
			string name = Path.GetFileName(path), ext = Path.GetExtension(file).ToLowerInvariant();
			Type type = systemTypeInstance;
			if (type == typeof(Object) || type == typeof(Texture)) type = KindOf(ext) ?? type;
			// When a file is found but its kind differs from the asked type, a blank object of the
			// asked type is still made; Unity's Resources.Load gives null then.
			if (Array.IndexOf(textKinds, ext) >= 0 && type.IsAssignableFrom(typeof(TextAsset))) found = new TextAsset(name, File.ReadAllBytes(file));
			else found = Blank(type, name);
			if (found is null) return null;
			assets[path + "|" + systemTypeInstance.Name] = found;
			return found;
		}

		static Object Pick(Object asset, Type type) {
			if (type.IsInstanceOfType(asset)) return asset;
			if (asset is GameObject && typeof(Component).IsAssignableFrom(type)) return ((GameObject)asset).FindComponent(type);
			return null;
		}

		static string FindFile(string path) {
			if (Folder == null) return null;
			string full = Path.Combine(Folder, path), dir = Path.GetDirectoryName(full);
			if (!Directory.Exists(dir)) return null;
			foreach (string f in Directory.GetFiles(dir, Path.GetFileName(full) + ".*"))
				if (Path.GetFileNameWithoutExtension(f) == Path.GetFileName(full)) return f;
			return null;
		}

		static Type KindOf(string ext) {
			if (Array.IndexOf(textKinds, ext) >= 0) return typeof(TextAsset);
			switch (ext) {
				case ".prefab": return typeof(GameObject);
				case ".mat": return typeof(Material);
				case ".png": case ".jpg": case ".jpeg": case ".tga": case ".psd": return typeof(Texture2D);
				case ".anim": return typeof(AnimationClip);
				case ".wav": case ".ogg": case ".mp3": return typeof(AudioClip);
				case ".shader": return typeof(Shader);
			}
			return null;
		}

		static Object Blank(Type type, string name) {
			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)) {
				GameObject g = new GameObject(name, false);
				g.asset = true;
				return type == typeof(GameObject) ? g : g.AddComponent(type);
			}
			if (type.IsAbstract) return null;
			Object o;
			try {
				o = (Object)Activator.CreateInstance(type, true);
			} catch (MissingMethodException) {
				o = (Object)RuntimeHelpers.GetUninitializedObject(type);
				o.Register();
			}
			o.name = name;
			return o;
		}

		internal static void Reset() {
			Folder = null;
			assets.Clear();
		}
	}
}
