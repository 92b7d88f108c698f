// Replacement for the Advanced C# Messenger (community script): named events with listeners of no arguments
using System.Collections.Generic;

public delegate void Callback ();

public static class Messenger
{
	private static readonly Dictionary<string, Callback> eventTable = new Dictionary<string, Callback> ();

	public static void AddListener (string eventType, Callback handler)
	{
		Callback listeners;
		eventTable.TryGetValue (eventType, out listeners);
		eventTable[eventType] = listeners + handler;
	}

	public static void RemoveListener (string eventType, Callback handler)
	{
		Callback listeners;
		if (eventTable.TryGetValue (eventType, out listeners)) {
			eventTable[eventType] = listeners - handler;
		}
	}
}
