using System.IO;
using TorroNor;

/// <summary>
/// The player's start as `dotnet run --project player` makes it (prefs in memory), played on until
/// the flow has started; optionally on a copy of the shipped Resources with Root.xml edited.
/// </summary>
public static class PlayerScene {
	public static TorroNorRoot Boot(string resources = null, int uplinkPort = 0) {
		Playtomic.Log.Calls.Clear();
		Player.Boot(resources ?? Player.FindResources(), null, uplinkPort);
		Scene.Run(0.5f, Player.FRAME);
		return Facades<TorroNorRoot>.Instance;
	}

	public static string ResourcesWithRoot(string from, string to) {
		string shipped = Player.FindResources(), copy = Path.Combine(Path.GetTempPath(), "TorroNorResources-" + Path.GetRandomFileName());
		foreach (string file in Directory.GetFiles(shipped, "*", SearchOption.AllDirectories)) {
			string target = Path.Combine(copy, Path.GetRelativePath(shipped, file));
			Directory.CreateDirectory(Path.GetDirectoryName(target));
			File.Copy(file, target);
		}
		string root = Path.Combine(copy, "Root.xml");
		File.WriteAllText(root, File.ReadAllText(root).Replace(from, to));
		return copy;
	}
}
