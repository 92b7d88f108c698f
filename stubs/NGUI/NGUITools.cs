// Replacement for NGUI: NGUITools, NGUIDebug and UICamera (the camera lookup, the log, the last touch).
using UnityEngine;

static public class NGUITools
{
	/// The camera that draws the given layer: here every camera sees every layer, so the first live camera.
	static public Camera FindCameraForLayer (int layer)
	{
		foreach (GameObject root in EngineLoop.Roots) {
			Camera[] cams = root.GetComponentsInChildren<Camera> ();
			if (cams.Length > 0) return cams[0];
		}
		return null;
	}

	/// The nearest component of type T on the transform or one of its parents.
	static public T FindInParents<T> (Transform trans) where T : Component
	{
		for (Transform t = trans; t != null; t = t.parent) {
			T[] comps = t.GetComponents<T> ();
			if (comps.Length > 0) return comps[0];
		}
		return null;
	}
}

static public class NGUIDebug
{
	static public void Log (string text)
	{
		Debug.Log (text);
	}
}

/// Stands on the UI camera; keeps where the last touch landed.
[StandIn]
public class UICamera : MonoBehaviour
{
	static public Vector3 lastWorldPosition;
}
