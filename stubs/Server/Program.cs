// Replacement for Mimi's backend server: runs it on its own (dotnet run --project stubs/Server -- --port 8800 | --urls http://127.0.0.1:8800)
using System;
using System.Threading;

namespace MimiServer
{
	public static class Program
	{
		public static int Main (string[] args)
		{
			int port = 0;
			string seed = null;
			for (int i = 0; i + 1 < args.Length; i++) {
				if (args [i] == "--port")
					port = int.Parse (args [i + 1]);
				else if (args [i] == "--urls")
					port = new Uri (args [i + 1].Split (';') [0]).Port;
				else if (args [i] == "--seed")
					seed = args [i + 1];
			}
			using (Backend backend = Backend.Start (port, seed)) {
				Console.WriteLine ("Mimi server listening; use it as the HTTP proxy: http_proxy=" + backend.ProxyUrl);
				ManualResetEvent quit = new ManualResetEvent (false);
				Console.CancelKeyPress += (s, e) => { e.Cancel = true; quit.Set (); };
				quit.WaitOne ();
			}
			return 0;
		}
	}
}
