using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using Microsoft.Data.Sqlite;
using MimiServer;
using Xunit;

[assembly: CollectionBehavior (DisableTestParallelization = true)]

namespace Mimi.Tests
{
	/// The app as a user runs it: each Run starts the player (the app opened on the phone) in a data folder of its own,
	/// against a server replacement that the test holds, feeds it commands and returns what it printed.
	public sealed class AppSession : IDisposable
	{
		public static readonly string[] ToLogin = { "wait 3", "call GuideController.OnGotoMimi", "wait 2" };

		/// <summary>
		/// One server per session. Dispose stops it, so a Run after that finds no server.
		/// </summary>
		public readonly Backend Server = Backend.Start ();
		/// <summary>
		/// A folder of its own per session. Every Run of one session shares it, so a second Run is
		/// the app restarted with its data, login and database kept.
		/// </summary>
		public readonly string DataPath = Path.Combine (Path.GetTempPath (), "mimi-test-" + Guid.NewGuid ().ToString ("N"));
		/// More settings (environment variables) for the player, e.g. MIMI_CAMERA.
		public readonly Dictionary<string, string> Settings = new Dictionary<string, string> ();

		/// The commands that log in on the Login screen and wait for scene Main.
		public static string[] LogIn (string name, string password)
		{
			return new[] { "call LoginController.OnToLoginBtnClicked", "wait", "type _UserInput " + name, "type _PasswordInput " + password, "call LoginController.OnLoginBtnClicked", "wait 3" };
		}

		/// A first start through the Guide to Login, logged in as the seed's user marbury, then the commands.
		public static string[] LoggedIn (params string[] then)
		{
			return ToLogin.Concat (LogIn ("marbury", "marbury199")).Concat (then).ToArray ();
		}

		/// <summary>
		/// Each call starts a new player process, with nothing of the previous one but what it left
		/// in DataPath.
		/// </summary>
		public string Run (params string[] commands)
		{
			var start = new ProcessStartInfo ("dotnet", "\"" + Path.Combine (AppContext.BaseDirectory, "Player.dll") + "\"") {
				RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
				WorkingDirectory = AppContext.BaseDirectory
			};
			start.Environment ["MIMI_DATA"] = DataPath;
			// Routes the player's HTTP through the server this session holds.
			start.Environment ["http_proxy"] = Server.ProxyUrl;
			// Applied last, so a setting can override MIMI_DATA or http_proxy.
			foreach (KeyValuePair<string, string> setting in Settings) {
				start.Environment [setting.Key] = setting.Value;
			}
			using (Process player = Process.Start (start)) {
				// Both streams are read before any input is written, so a full pipe cannot stall
				// the player while the test waits on it.
				var error = player.StandardError.ReadToEndAsync ();
				var output = player.StandardOutput.ReadToEndAsync ();
				// "quit" is appended so the player ends after the last command. Closing the input
				// ends the stream.
				player.StandardInput.Write (string.Join ("\n", commands.Concat (new[] { "quit" })) + "\n");
				player.StandardInput.Close ();
				// Gives the player two minutes.
				Assert.True (player.WaitForExit (120000), "the player did not end");
				// Standard error follows all of standard output, not interleaved with it.
				return output.Result + error.Result;
			}
		}

		/// The rows of a query on the app's local database: columns joined by "|", rows by ",".
		public string Sql (string query)
		{
			using (var db = new SqliteConnection ("Data Source=" + DataPath + "/data/dbmimi_v5.db")) {
				db.Open ();
				var cmd = db.CreateCommand ();
				cmd.CommandText = query;
				var rows = new List<string> ();
				using (SqliteDataReader r = cmd.ExecuteReader ()) {
					while (r.Read ()) {
						// A NULL column becomes an empty field, e.g. "300|199|1|".
						rows.Add (string.Join ("|", Enumerable.Range (0, r.FieldCount).Select (i => r.GetValue (i).ToString ())));
					}
				}
				return string.Join (",", rows);
			}
		}

		/// What the app keeps in PlayerPrefs under key ("" when absent).
		public string PlayerPref (string key)
		{
			string path = Path.Combine (DataPath, "PlayerPrefs.json");
			if (!File.Exists (path)) {
				return "";
			}
			var prefs = JsonSerializer.Deserialize<Dictionary<string, JsonElement>> (File.ReadAllText (path));
			JsonElement v;
			// A stored number comes back as its text, e.g. 1 as "1".
			return prefs.TryGetValue (key, out v) ? v.ToString () : "";
		}

		public void Dispose ()
		{
			Server.Dispose ();
			// A file still held open makes the delete throw IOException. That is ignored, so the
			// test's own outcome stands.
			try {
				Directory.Delete (DataPath, true);
			} catch (IOException) {
			}
		}
	}
}
