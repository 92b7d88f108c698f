// Stand-in for the armarkerless AR SDK: the AR camera's component holding the app's ARScript; it opens no camera and calls no native code
using UnityEngine;

[StandIn]
public class ARScriptWrapper : MonoBehaviour
{
	public ARScript arScript = new ARScript ();

	// Swaps the front and back camera (the native camera is not reached: only the flag changes).
	public void switchCamera ()
	{
		arScript.backCamera = !arScript.backCamera;
	}
}
