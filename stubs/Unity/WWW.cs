// Stand-in for Unity (UnityEngine): WWW, downloads of http(s) URLs through EngineLoop.Http and reads of file paths
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		readonly string address;
		byte[] data;
		string failure;
		volatile bool done;

		/// Files are read at once; http(s) URLs are fetched in the background (isDone turns true from there, so a loop polling isDone ends too).
		public WWW (string url)
		{
			address = url;
			if (url.StartsWith ("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith ("https://", StringComparison.OrdinalIgnoreCase)) {
				EngineLoop.BeginRequest ();
				System.Threading.Tasks.Task.Run (Fetch);
				return;
			}
			try {
				data = File.ReadAllBytes (LocalPath (url));
			} catch (Exception e) {
				failure = "Couldn't open file " + LocalPath (url) + ": " + e.Message;
			}
			done = true;
		}

		/// file:// URLs and Android's jar:file://<dataPath>!/assets/ (the StreamingAssets folder) as disk paths.
		static string LocalPath (string url)
		{
			int assets = url.IndexOf ("!/assets/", StringComparison.Ordinal);
			if (url.StartsWith ("jar:file://", StringComparison.Ordinal) && assets >= 0) {
				return Path.Combine (Application.streamingAssetsPath, url.Substring (assets + "!/assets/".Length));
			}
			if (url.StartsWith ("file://", StringComparison.OrdinalIgnoreCase)) {
				url = url.Substring ("file://".Length);
				while (url.StartsWith ("//")) {
					url = url.Substring (1);
				}
			}
			return url;
		}

		async System.Threading.Tasks.Task Fetch ()
		{
			try {
				using (HttpResponseMessage response = await EngineLoop.Http.GetAsync (address)) {
					byte[] body = await response.Content.ReadAsByteArrayAsync ();
					if ((int)response.StatusCode >= 200 && (int)response.StatusCode < 300) {
						data = body;
					} else {
						data = body;
						failure = (int)response.StatusCode + " " + response.ReasonPhrase;
					}
				}
			} catch (Exception e) {
				failure = e.GetBaseException ().Message;
			}
			Thread.MemoryBarrier ();
			done = true;
			// Pending drops at the start of the next frame, the frame in which the waiting coroutine resumes.
			EngineLoop.Post (EngineLoop.EndRequest);
		}

		public bool isDone {
			get { return done; }
		}

		public float progress {
			get { return done ? 1f : 0f; }
		}

		/// Null on success; the reason on failure (a status that is not 2xx, a missing file, a network error).
		public string error {
			get { return done ? failure : null; }
		}

		public byte[] bytes {
			get { return done && data != null ? data : new byte[0]; }
		}

		public string text {
			get { return Encoding.UTF8.GetString (bytes); }
		}

		public Texture2D texture {
			get {
				var tex = new Texture2D (2, 2);
				tex.LoadImage (bytes);
				return tex;
			}
		}

		public AudioClip audioClip {
			get { return GetAudioClip (false, false, AudioType.UNKNOWN); }
		}

		public AudioClip GetAudioClip (bool threeD, bool stream, AudioType audioType)
		{
			return done && data != null && failure == null ? AudioClip.FromFile (data, audioType) : null;
		}

		public AssetBundle assetBundle {
			get { return done && data != null && failure == null ? new AssetBundle { data = data } : null; }
		}

		public void Dispose ()
		{
		}
	}
}
