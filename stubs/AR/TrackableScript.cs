// Stand-in for the armarkerless AR SDK: a marker the camera tracks through the app's ARScript; the player says when the camera finds or loses it (Track)
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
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

	// The tracker's id of the marker (-1: not loaded).
	int markerId = -1;

	[DllImport ("armarkerless")]
	static extern void ARStandIn_SetInView (int markerId, int found);

	void Awake ()
	{
		live.Add (this);
	}

	void OnDestroy ()
	{
		live.Remove (this);
		if (markerId >= 0) {
			arScript.arScript.unloadMarker (markerId);
		}
	}

	// The marker is loaded into the tracker, which starts with it.
	void Start ()
	{
		arScript.StartTracking ();
		markerId = arScript.arScript.loadImageMarker (markerFileOrURL, sourceType);
	}

	// Each frame the tracker is asked whether it tracks the marker (then the object is put where the marker is), as the SDK polls it.
	void Update ()
	{
		bool tracked = markerId >= 0 && arScript.arScript.isTrackingMarker (markerId);
		if (tracked) {
			arScript.arScript.transformModel (transform, markerId);
		}
		if (!_CanTrack || tracked == _ThisTracking) {
			return;
		}
		_ThisTracking = tracked;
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
		ARStandIn_SetInView (tracked[index].markerId, found ? 1 : 0);
	}
}

public enum SourceType
{
	FILE_MARKER,
	ASSEST_MARKER,
	DOWNLOAD_MARKER
}
