// Stand-in for the Playtomic analytics library: records each call in Log.Calls and sends nothing.
using System.Collections.Generic;

public static class Playtomic
{
	public static string GameName { get; set; }
	public static string TrackerUrl { get; set; }
	public static string SubType { get; set; }

	public static void Initialise(long swfId, string guid, string apiKey, string url)
	{
		Log.Calls.Add("Initialise(" + swfId + "," + guid + "," + apiKey + "," + url + ")");
	}

	public static class Log
	{
		// e.g. "CustomMetric(name,group)", in call order
		public static readonly List<string> Calls = new List<string>();

		public static void View() { Calls.Add("View()"); }
		public static void Play() { Calls.Add("Play()"); }
		public static void ForceSend() { Calls.Add("ForceSend()"); }
		public static void Freeze() { Calls.Add("Freeze()"); }
		public static void UnFreeze() { Calls.Add("UnFreeze()"); }

		public static void CustomMetric(string name, string group = null)
		{
			Calls.Add("CustomMetric(" + name + "," + group + ")");
		}

		public static void Heatmap(string metric, string heatmap, long x, long y)
		{
			Calls.Add("Heatmap(" + metric + "," + heatmap + "," + x + "," + y + ")");
		}

		public static void LevelCounterMetric(string name, string level, bool unique)
		{
			Calls.Add("LevelCounterMetric(" + name + "," + level + "," + unique + ")");
		}

		public static void LevelRangedMetric(string name, string level, int value, bool unique)
		{
			Calls.Add("LevelRangedMetric(" + name + "," + level + "," + value + "," + unique + ")");
		}

		public static void LevelAverageMetric(string name, string level, double value, bool unique)
		{
			Calls.Add("LevelAverageMetric(" + name + "," + level + "," + value + "," + unique + ")");
		}
	}
}
