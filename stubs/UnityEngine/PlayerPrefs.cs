// Stand-in for UnityEngine.PlayerPrefs: string prefs in memory, and in PlayerPrefs.json when the host sets a folder.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine {
	public static class PlayerPrefs {
		static Dictionary<string, string> values = new Dictionary<string, string>();
		static string folder;

		// setting it reads the prefs kept there; each change is written back
		public static string Folder {
			get { return folder; }
			set {
				folder = value;
				values = new Dictionary<string, string>();
				if (folder != null && File.Exists(FilePath))
					values = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath));
			}
		}

		static string FilePath { get { return Path.Combine(folder, "PlayerPrefs.json"); } }

		public static bool HasKey(string key) { return values.ContainsKey(key); }

		public static string GetString(string key) {
			string v;
			return values.TryGetValue(key, out v) ? v : "";
		}

		public static void SetString(string key, string value) {
			values[key] = value;
			Save();
		}

		public static void DeleteKey(string key) {
			if (values.Remove(key)) Save();
		}

		public static void Save() {
			if (folder == null) return;
			Directory.CreateDirectory(folder);
			File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
		}

		internal static void Reset() {
			folder = null;
			values = new Dictionary<string, string>();
		}
	}
}
