// Stand-in for UnityEngine.TextAsset: the text of a file loaded through Resources.
namespace UnityEngine {
	public sealed class TextAsset : Object {
		internal byte[] data;

		internal TextAsset(string name, byte[] data) {
			this.name = name;
			this.data = data;
		}

		// for a host that hands a script its text as a scene would
		public TextAsset(string text) : this("", System.Text.Encoding.UTF8.GetBytes(text)) {}

		public string text { get { return WWW.Decode(data); } }
		public byte[] bytes { get { return data; } }
	}
}
