// Replacement for NGUI: EventDelegate, the callback lists of the widgets (add, set, remove and execute).
using System.Collections.Generic;

[System.Serializable]
public class EventDelegate
{
	public delegate void Callback ();

	Callback mCallback;

	public EventDelegate (Callback call)
	{
		mCallback = call;
	}

	/// Run the callback it holds.
	public bool Execute ()
	{
		if (mCallback == null) return false;
		mCallback ();
		return true;
	}

	/// Run every delegate of the list; a callback may change the list while it runs.
	static public void Execute (List<EventDelegate> list)
	{
		if (list == null) return;
		// NGUI drops oneShot delegates after they run; this stub has no oneShot, so every delegate
		// stays in the list.
		for (int i = 0; i < list.Count; ++i) {
			EventDelegate del = list[i];
			if (del != null) del.Execute ();
		}
	}

	/// Replace the list's delegates by this callback.
	static public EventDelegate Set (List<EventDelegate> list, Callback callback)
	{
		if (list == null) return null;
		EventDelegate del = new EventDelegate (callback);
		list.Clear ();
		list.Add (del);
		return del;
	}

	/// Add the callback unless the list holds it already.
	static public EventDelegate Add (List<EventDelegate> list, Callback callback)
	{
		if (list == null) return null;
		foreach (EventDelegate del in list) {
			if (del != null && del.mCallback == callback) return del;
		}
		EventDelegate added = new EventDelegate (callback);
		list.Add (added);
		return added;
	}

	static public bool Remove (List<EventDelegate> list, Callback callback)
	{
		if (list == null) return false;
		for (int i = 0; i < list.Count; ++i) {
			if (list[i] != null && list[i].mCallback == callback) {
				list.RemoveAt (i);
				return true;
			}
		}
		return false;
	}
}
