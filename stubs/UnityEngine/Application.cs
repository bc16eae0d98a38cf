// Stand-in for UnityEngine.Application: player settings the host sets, and page calls the host can read back.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public static class Application {
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		internal static LogCallback logCallback;

		public static bool isPlaying { get; set; } = true;
		public static bool isEditor { get; set; }
		public static bool isWebPlayer { get; set; } = true;
		public static string srcValue { get; set; } = "";
		public static string absoluteURL { get; set; } = "";
		public static string dataPath { get; set; } = "";
		public static bool runInBackground { get; set; }

		// what the game asked of the page and the player, for the host to read
		public static List<string> ExternalCalls { get; } = new List<string>();
		public static List<string> OpenedURLs { get; } = new List<string>();
		public static List<string> LoadedLevels { get; } = new List<string>();

		// Unity 4 keeps one callback; null removes it
		public static void RegisterLogCallback(LogCallback handler) { logCallback = handler; }

		public static void ExternalCall(string functionName, params object[] args) {
			string call = functionName + "(" + string.Join(",", args) + ")";
			Console.WriteLine("ExternalCall: " + call);
			ExternalCalls.Add(call);
		}

		public static void OpenURL(string url) {
			Console.WriteLine("OpenURL: " + url);
			OpenedURLs.Add(url);
		}

		// nothing is loaded: the name is recorded and the operation is done at the next frame
		public static AsyncOperation LoadLevelAdditiveAsync(string levelName) {
			LoadedLevels.Add(levelName);
			return new AsyncOperation(Time.frameCount + 1);
		}

		internal static void Reset() {
			logCallback = null;
			isPlaying = true;
			isEditor = false;
			isWebPlayer = true;
			srcValue = absoluteURL = dataPath = "";
			runInBackground = false;
			ExternalCalls.Clear();
			OpenedURLs.Clear();
			LoadedLevels.Clear();
		}
	}

	public enum LogType {
		Error = 0,
		Assert = 1,
		Warning = 2,
		Log = 3,
		Exception = 4
	}
}
