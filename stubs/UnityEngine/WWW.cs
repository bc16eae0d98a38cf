// Stand-ins for UnityEngine.WWW, WWWForm and ThreadPriority: GET/POST of file:// and http(s):// URLs on a background task.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine {
	/// <summary>
	/// Each WWW starts its fetch on a background task as soon as it is built. File URIs are read
	/// from disk, and other URLs go through one shared HttpClient. Results read as empty until the
	/// volatile done flag is set at the end of the task.
	/// </summary>
	public sealed class WWW : IDisposable {
		static readonly HttpClient client = new HttpClient();

		volatile bool done;
		byte[] data = new byte[0];
		string failure;

		public WWW(string url) { Fetch(url, null, null); }

		public WWW(string url, WWWForm form) {
			Dictionary<string, string> headers = new Dictionary<string, string>();
			headers["Content-Type"] = "application/x-www-form-urlencoded";
			Fetch(url, form.Encode(), headers);
		}

		public WWW(string url, byte[] postData, Dictionary<string, string> headers) { Fetch(url, postData, headers); }

		public bool isDone { get { return done; } }
		/// <summary>
		/// This stub reports only 0 until the fetch ends and 1 after, unlike Unity's WWW, which
		/// reports progress in between.
		/// </summary>
		public float progress { get { return done ? 1f : 0f; } }
		public byte[] bytes { get { return done ? data : new byte[0]; } }
		public string text { get { return done ? Decode(data) : ""; } }

		// null on success; the reason on failure or an HTTP status of 400 and above
		public string error { get { return done ? failure : null; } }

		public ThreadPriority threadPriority { get; set; }

		public static string UnEscapeURL(string s) { return Uri.UnescapeDataString(s.Replace('+', ' ')); }

		public void Dispose() {}

		// UTF-8, without a byte order mark
		internal static string Decode(byte[] b) {
			using (StreamReader r = new StreamReader(new MemoryStream(b), System.Text.Encoding.UTF8, true)) return r.ReadToEnd();
		}

		void Fetch(string url, byte[] post, Dictionary<string, string> headers) {
			Task.Run(async () => {
				try {
					Uri uri;
					if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
						uri = Application.absoluteURL.Length > 0 ? new Uri(new Uri(Application.absoluteURL), url) : new Uri(Path.GetFullPath(url));
					if (uri.IsFile) data = File.ReadAllBytes(uri.LocalPath);
					else {
						HttpRequestMessage request = new HttpRequestMessage(post == null ? HttpMethod.Get : HttpMethod.Post, uri);
						if (post != null) request.Content = new ByteArrayContent(post);
						if (headers != null)
							foreach (KeyValuePair<string, string> h in headers)
								if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null)
									request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
						using (HttpResponseMessage response = await client.SendAsync(request)) {
							data = await response.Content.ReadAsByteArrayAsync();
							if ((int)response.StatusCode >= 400) failure = (int)response.StatusCode + " " + response.ReasonPhrase;
						}
					}
				} catch (Exception e) {
					failure = e.Message;
					data = new byte[0];
				}
				done = true;
			});
		}
	}

	public sealed class WWWForm {
		List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

		public WWWForm() {}

		public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }

		internal byte[] Encode() {
			List<string> parts = new List<string>();
			foreach (KeyValuePair<string, string> f in fields) parts.Add(Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value ?? ""));
			return System.Text.Encoding.UTF8.GetBytes(string.Join("&", parts));
		}
	}

	public enum ThreadPriority {
		Low = 0
	}
}
