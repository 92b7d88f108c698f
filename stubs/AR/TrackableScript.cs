// Stand-in for the armarkerless AR SDK: a marker the camera tracks; the player says when the camera finds or loses it (Track)
using System;
using System.Collections.Generic;
using UnityEngine;

[StandIn]
public class TrackableScript : MonoBehaviour
{
	public enum MarkerType
	{
		IMAGE_MARKER,
		FRAME_MARKER
	}

	public ARScriptWrapper arScript;
	public MarkerType type;
	public SourceType sourceType;
	public string markerFileOrURL;

	// The app's additions: tracking changes (tracked, marker name), the current state, and whether tracking is heeded.
	public event Action<bool, string> _OnTrack;
	public bool _ThisTracking;
	public bool _CanTrack = true;

	// Live trackables in creation order.
	static readonly List<TrackableScript> live = new List<TrackableScript> ();

	// Whether the camera sees the marker now.
	bool inView;

	void Awake ()
	{
		live.Add (this);
	}

	void OnDestroy ()
	{
		live.Remove (this);
	}

	// Each frame the tracker's state is compared with what the camera sees, as the SDK polls it.
	void Update ()
	{
		if (!_CanTrack || inView == _ThisTracking) {
			return;
		}
		_ThisTracking = inView;
		if (_OnTrack != null) {
			_OnTrack (_ThisTracking, gameObject.name);
		}
	}

	// Forgets the tracking state and heeds tracking again: a marker still in view is found again on the next frame.
	public void Reset ()
	{
		_ThisTracking = false;
		_CanTrack = true;
	}

	// The camera finds (found) or loses the marker of the index-th live, active and enabled trackable (0-based, creation order).
	public static void Track (int index, bool found)
	{
		List<TrackableScript> tracked = live.FindAll (t => t.isActiveAndEnabled);
		if (index < 0 || index >= tracked.Count) {
			Debug.Log ("No marker " + index + ": " + tracked.Count + " in the camera's scene");
			return;
		}
		tracked[index].inView = found;
	}
}

public enum SourceType
{
	FILE_MARKER,
	ASSEST_MARKER,
	DOWNLOAD_MARKER
}
