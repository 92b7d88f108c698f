// Replacement for Mimi's backend server: a small HTTP/1.1 server that the app reaches as its HTTP proxy, answering by host and path
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace MimiServer
{
	/// <summary>One HTTP request: the host and path it names and its form fields.</summary>
	public class Request
	{
		public string Method, Host, Path;
		public byte[] Body;
		public Dictionary<string, string> Form = new Dictionary<string, string> ();

		/// <summary>A form field, null when absent.</summary>
		public string this [string name] {
			get { string v; return Form.TryGetValue (name, out v) ? v : null; }
		}

		/// <summary>A field the app passed through Globe.strEncode (Uri.EscapeDataString).</summary>
		public string Enc (string name)
		{
			string v = this [name];
			return v == null ? null : Uri.UnescapeDataString (v);
		}

		public long Long (string name)
		{
			long v;
			return long.TryParse (this [name], out v) ? v : 0;
		}
	}

	/// <summary>An answer other than a JSON body with status 200.</summary>
	public class Reply
	{
		public int Status = 200;
		public string Type = "application/json; charset=utf-8";
		public byte[] Body = new byte[0];
	}

	public partial class Backend : IDisposable
	{
		public int Port { get; private set; }
		public string ProxyUrl { get { return "http://127.0.0.1:" + Port; } }
		public Store Data { get; private set; }
		/// <summary>The access log: "path user" of each API call answered (user: the caller its token names, if any).</summary>
		public readonly List<string> Calls = new List<string> ();
		string dataPath; // where the store is kept across runs (null: in memory only)

		TcpListener listener;
		bool stopped;
		readonly object gate = new object ();
		readonly HashSet<TcpClient> clients = new HashSet<TcpClient> ();
		readonly Dictionary<string, Func<Request, object>> routes = new Dictionary<string, Func<Request, object>> ();
		static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		public static Backend Start (int port = 0, string seedPath = null, string dataPath = null)
		{
			if (seedPath == null)
				seedPath = Path.Combine (Path.GetDirectoryName (typeof (Backend).Assembly.Location), "seed.json");
			Backend b = new Backend ();
			b.Data = Store.Load (dataPath != null && File.Exists (dataPath) ? dataPath : seedPath);
			b.dataPath = dataPath;
			b.AddUserRoutes ();
			b.AddDynamicRoutes ();
			b.AddCommentRoutes ();
			b.AddScoreRoutes ();
			b.AddActivityRoutes ();
			b.AddMissAsiaRoutes ();
			b.listener = new TcpListener (IPAddress.Loopback, port);
			b.listener.Start ();
			b.Port = ((IPEndPoint)b.listener.LocalEndpoint).Port;
			b.AcceptLoop ();
			return b;
		}

		public void Dispose ()
		{
			stopped = true;
			listener.Stop ();
			lock (clients) {
				foreach (TcpClient c in clients)
					c.Close ();
			}
		}

		/// <summary>Adds a handler for an API path under mimi/ (for example "user/login").</summary>
		void Route (string path, Func<Request, object> handler)
		{
			routes ["/mimi/" + path] = handler;
		}

		/// A route that answers only a caller whose token is right (HTTP 401 otherwise); the handler gets the caller.
		void Route (string path, Func<Request, User, object> handler)
		{
			Route (path, req => {
				User me = Caller (req);
				return me == null ? Unauthorized () : handler (req, me);
			});
		}

		async void AcceptLoop ()
		{
			while (!stopped) {
				TcpClient client;
				try {
					client = await listener.AcceptTcpClientAsync ();
				} catch {
					return;
				}
				lock (clients)
					clients.Add (client);
				_ = Task.Run (() => Serve (client));
			}
		}

		void Serve (TcpClient client)
		{
			using (client) {
				try {
					Stream stream = new BufferedStream (client.GetStream ());
					while (!stopped) {
						string line = ReadLine (stream);
						if (line == null)
							return;
						if (line.Length == 0)
							continue;
						string[] parts = line.Split (' ');
						Dictionary<string, string> headers = new Dictionary<string, string> (StringComparer.OrdinalIgnoreCase);
						string h;
						while (!string.IsNullOrEmpty (h = ReadLine (stream))) {
							int colon = h.IndexOf (':');
							if (colon > 0)
								headers [h.Substring (0, colon).Trim ()] = h.Substring (colon + 1).Trim ();
						}
						string value;
						if (headers.TryGetValue ("Expect", out value) && value.ToLowerInvariant () == "100-continue") {
							Write (stream, "HTTP/1.1 100 Continue\r\n\r\n");
							stream.Flush ();
						}
						byte[] body = ReadBody (stream, headers);
						Request req = MakeRequest (parts [0], parts.Length > 1 ? parts [1] : "/", headers, body);
						Reply rep = Answer (req);
						if (dataPath != null && req.Method != "GET")
							lock (gate)
								Data.Save (dataPath);
						Write (stream, "HTTP/1.1 " + rep.Status + " " + (rep.Status == 200 ? "OK" : "Error") + "\r\nContent-Type: " + rep.Type + "\r\nContent-Length: " + rep.Body.Length + "\r\n\r\n");
						stream.Write (rep.Body, 0, rep.Body.Length);
						stream.Flush ();
						if (headers.TryGetValue ("Connection", out value) && value.ToLowerInvariant () == "close" || parts.Length > 2 && parts [2] == "HTTP/1.0")
							return;
					}
				} catch (Exception) {
					// the connection was closed or broke: drop it
				} finally {
					lock (clients)
						clients.Remove (client);
				}
			}
		}

		static string ReadLine (Stream s)
		{
			List<byte> bytes = new List<byte> ();
			int b;
			while ((b = s.ReadByte ()) >= 0) {
				if (b == '\n')
					return Encoding.UTF8.GetString (bytes.ToArray ()).TrimEnd ('\r');
				bytes.Add ((byte)b);
			}
			return bytes.Count > 0 ? Encoding.UTF8.GetString (bytes.ToArray ()) : null;
		}

		static byte[] ReadBody (Stream s, Dictionary<string, string> headers)
		{
			string value;
			if (headers.TryGetValue ("Transfer-Encoding", out value) && value.ToLowerInvariant ().Contains ("chunked")) {
				MemoryStream all = new MemoryStream ();
				while (true) {
					int size = int.Parse (ReadLine (s).Split (';') [0].Trim (), NumberStyles.HexNumber);
					if (size == 0) {
						while (!string.IsNullOrEmpty (ReadLine (s))) {
						}
						return all.ToArray ();
					}
					byte[] chunk = ReadExactly (s, size);
					all.Write (chunk, 0, size);
					ReadLine (s);
				}
			}
			if (headers.TryGetValue ("Content-Length", out value))
				return ReadExactly (s, int.Parse (value));
			return new byte[0];
		}

		static byte[] ReadExactly (Stream s, int count)
		{
			byte[] buffer = new byte[count];
			int done = 0;
			while (done < count) {
				int n = s.Read (buffer, done, count - done);
				if (n <= 0)
					throw new IOException ("connection closed in a body");
				done += n;
			}
			return buffer;
		}

		static void Write (Stream s, string text)
		{
			byte[] b = Encoding.ASCII.GetBytes (text);
			s.Write (b, 0, b.Length);
		}

		/// <summary>Splits an absolute-form (proxied) or origin-form target into host and path, and reads the form.</summary>
		static Request MakeRequest (string method, string target, Dictionary<string, string> headers, byte[] body)
		{
			Request req = new Request { Method = method.ToUpperInvariant (), Body = body };
			string host;
			headers.TryGetValue ("Host", out host);
			if (target.StartsWith ("http://", StringComparison.OrdinalIgnoreCase)) {
				int slash = target.IndexOf ('/', 7);
				host = slash < 0 ? target.Substring (7) : target.Substring (7, slash - 7);
				target = slash < 0 ? "/" : target.Substring (slash);
			}
			req.Host = (host ?? "").ToLowerInvariant ();
			int q = target.IndexOf ('?');
			string query = q < 0 ? "" : target.Substring (q + 1);
			req.Path = Regex.Replace (q < 0 ? target : target.Substring (0, q), "/+", "/");
			ParseForm (query, req.Form);
			string type;
			if (req.Method == "POST" && body.Length > 0 && (!headers.TryGetValue ("Content-Type", out type) || type.Contains ("x-www-form-urlencoded")))
				ParseForm (Encoding.UTF8.GetString (body), req.Form);
			return req;
		}

		static void ParseForm (string text, Dictionary<string, string> form)
		{
			foreach (string pair in text.Split ('&')) {
				if (pair.Length == 0)
					continue;
				int eq = pair.IndexOf ('=');
				string name = eq < 0 ? pair : pair.Substring (0, eq);
				string value = eq < 0 ? "" : pair.Substring (eq + 1);
				form [FormDecode (name)] = FormDecode (value);
			}
		}

		static string FormDecode (string s)
		{
			return Uri.UnescapeDataString (s.Replace ('+', ' '));
		}

		/// <summary>Routes a request by host: the media store, the time service, or the API.</summary>
		Reply Answer (Request req)
		{
			string host = req.Host;
			int colon = host.IndexOf (':');
			string name = colon < 0 ? host : host.Substring (0, colon);
			try {
				lock (gate) {
					if (name.EndsWith (".media-store.example"))
						return MediaStore (req, name);
					if (name == "api.map.baidu.com")
						return Json (LbsCloud (req));
					if (name == "api.time.3023.com")
						return Json (new Dictionary<string, object> { { "stime", DateTimeOffset.UtcNow.ToUnixTimeSeconds () } });
					Func<Request, object> handler;
					if (!routes.TryGetValue (req.Path.TrimEnd ('/'), out handler))
						return Text (404, "no such endpoint: " + req.Path);
					object result = handler (req);
					User caller = Caller (req);
					Calls.Add (req.Path + (caller == null ? "" : " " + caller.Id));
					return Json (result);
				}
			} catch (Exception e) {
				return Text (500, e.ToString ());
			}
		}

		/// <summary>A handler's result as an answer: a Reply as it is, a string as the body text, anything else as JSON.</summary>
		static Reply Json (object result)
		{
			Reply rep = result as Reply;
			if (rep != null)
				return rep;
			string text = result as string ?? JsonSerializer.Serialize (result, JsonOptions);
			return new Reply { Body = Encoding.UTF8.GetBytes (text) };
		}

		static Reply Text (int status, string text)
		{
			return new Reply { Status = status, Type = "text/plain; charset=utf-8", Body = Encoding.UTF8.GetBytes (text) };
		}

		/// <summary>The answer to a call whose token does not belong to the user it names.</summary>
		static Reply Unauthorized ()
		{
			return Text (401, "bad token");
		}

		/// <summary>The user a request acts for: tokenId (or userId) with a token issued to that user; null otherwise.</summary>
		User Caller (Request req)
		{
			return Data.Authorize (req ["tokenId"] ?? req ["userId"], req ["token"]);
		}

		static Dictionary<string, object> Obj (params object[] pairs)
		{
			Dictionary<string, object> d = new Dictionary<string, object> ();
			for (int i = 0; i < pairs.Length; i += 2)
				d [(string)pairs [i]] = pairs [i + 1];
			return d;
		}

		static string Num (double v)
		{
			return v.ToString ("0.##", CultureInfo.InvariantCulture);
		}

		static string Date (DateTime t)
		{
			return t.ToString ("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
		}

		static int Number (Request req, int fallback)
		{
			int n;
			return int.TryParse (req ["number"], out n) && n > 0 ? n : fallback;
		}
	}
}
