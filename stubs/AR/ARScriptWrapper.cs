// Stand-in for the armarkerless AR SDK: the AR camera's component holding the app's ARScript; it runs the tracker through ARScript
// (the native side is the stand-in library built from armarkerless.c) once a marker is given to it, as the SDK's camera script does
using UnityEngine;

[StandIn]
public class ARScriptWrapper : MonoBehaviour
{
	public ARScript arScript = new ARScript ();

	const int MaxConcurrentMarkers = 6;

	bool tracking;

	// The tracker starts with the first marker: the camera with its background plane and shutter sound, then the AR processing.
	public void StartTracking ()
	{
		if (tracking) {
			return;
		}
		tracking = true;
		GameObject plane = transform.Find ("BackgroundPlane").gameObject;
		arScript.initCamera (GetComponent<PhotoScript> () ?? gameObject.AddComponent<PhotoScript> (), plane, GetComponent<AudioSource> ());
		arScript.initAR (MaxConcurrentMarkers);
		arScript.startAR ();
		arScript.setBackgroundPlaneTransform ();
	}

	// Each frame the tracker renders the camera frame and finds the markers in view.
	void Update ()
	{
		if (tracking) {
			arScript.processAR ();
		}
	}

	void OnDestroy ()
	{
		if (tracking) {
			arScript.stopProcessing ();
		}
	}

	// Swaps the front and back camera.
	public void switchCamera ()
	{
		if (tracking) {
			arScript.switchCamera ();
		} else {
			arScript.backCamera = !arScript.backCamera;
		}
	}
}
