// Replacement for Unity's player: the program; starts a Session, then runs the commands of a file or of standard input, one a line, printing what each shows
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace MimiPlayer
{
	public static class Program
	{
		public static int Main (string[] args)
		{
			TextReader input = args.Length > 0 ? File.OpenText (args [0]) : Console.In;
			bool echo = args.Length > 0 || Console.IsInputRedirected;
			using (var session = new Session ()) {
				session.Start ();
				Console.WriteLine ("Mimi is running (scene " + session.Scene () + ", http_proxy " + Environment.GetEnvironmentVariable ("http_proxy") + ")");
				while (true) {
					if (!echo) {
						Console.Write ("> ");
					}
					string line = input.ReadLine ();
					if (line == null) {
						break;
					}
					line = line.Trim ();
					if (line.Length == 0 || line.StartsWith ("#")) {
						continue;
					}
					if (echo) {
						Console.WriteLine ("> " + line);
					}
					if (!Run (session, line)) {
						break;
					}
				}
			}
			return 0;
		}

		/// Runs one command and prints what it shows; false when the program ends (quit, or the app quit).
		static bool Run (Session session, string line)
		{
			string[] words = line.Split (new[] { ' ', '\t' }, 2, StringSplitOptions.RemoveEmptyEntries);
			string rest = words.Length > 1 ? words [1].Trim () : "";
			string output;
			try {
				switch (words [0]) {
				case "tap":
					output = session.Tap (rest);
					break;
				case "type":
					int space = rest.IndexOf (' ');
					output = space < 0 ? session.Type (rest, "") : session.Type (rest.Substring (0, space), rest.Substring (space + 1));
					break;
				case "drag":
					string[] drag = rest.Split (' ');
					output = session.Drag (drag [0], float.Parse (drag [drag.Length - 1], CultureInfo.InvariantCulture));
					break;
				case "call":
					string[] parts = rest.Split (new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
					output = parts.Length == 0 ? "call TYPE.METHOD [ARGS]" : session.Call (parts [0], parts.Skip (1).ToArray ());
					break;
				case "wait":
					output = session.Wait (rest.Length > 0 ? float.Parse (rest, CultureInfo.InvariantCulture) : 1f);
					break;
				case "show":
					output = session.Show (rest.Length > 0 ? rest : null);
					break;
				case "scene":
					output = session.Scene ();
					break;
				case "pages":
					output = session.Pages ();
					break;
				case "track":
					session.Track (int.Parse (rest));
					output = "";
					break;
				case "lost":
					session.Lost (int.Parse (rest));
					output = "";
					break;
				case "quit":
					return false;
				default:
					output = "Unknown command " + words [0] + " (tap, type, drag, call, wait, show, scene, pages, track, lost, quit)";
					break;
				}
			} catch (Exception e) {
				output = "Error: " + e.GetType ().Name + ": " + e.Message;
			}
			if (output.Length > 0) {
				Console.WriteLine (output);
			}
			if (Application.LastOpenedURL != null) {
				Console.WriteLine ("The app opened " + Application.LastOpenedURL);
				Application.LastOpenedURL = null;
			}
			if (EngineLoop.QuitRequested) {
				Console.WriteLine ("The app quit.");
				return false;
			}
			return true;
		}
	}
}
