// Stand-in for the push SDK's client: a client id kept per data folder (persistentDataPath/push_cid.txt)
using System;
using System.IO;
using UnityEngine;

public static class PushClient
{
	// Answers the client id on the frame loop, as the SDK does once it has registered.
	public static void GetClientId (Action<string> done)
	{
		string path = Path.Combine (Application.persistentDataPath, "push_cid.txt");
		if (!File.Exists (path)) {
			File.WriteAllText (path, Guid.NewGuid ().ToString ("N"));
		}
		string cid = File.ReadAllText (path).Trim ();
		EngineLoop.Post (() => done (cid));
	}
}
