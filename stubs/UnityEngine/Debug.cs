// Stand-in for UnityEngine.Debug: logs a line to stdout and hands it to Application's log callback.
using System;

namespace UnityEngine {
	public static class Debug {
		public static void Log(object message) { Write(message, LogType.Log); }

		public static void LogWarning(object message) { Write(message, LogType.Warning); }

		public static void LogError(object message) { Write(message, LogType.Error); }

		// an exception a script threw inside an engine call
		internal static void Exception(Exception e) {
			Write(e.GetType().Name + ": " + e.Message, LogType.Exception, e.StackTrace);
		}

		static void Write(object message, LogType type, string stackTrace = null) {
			string text = message == null ? "Null" : message.ToString();
			Console.WriteLine(type == LogType.Log ? text : type + ": " + text);
			Application.LogCallback callback = Application.logCallback;
			if (callback != null) callback(text, stackTrace ?? Environment.StackTrace, type);
		}
	}
}
