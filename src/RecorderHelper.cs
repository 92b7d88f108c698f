using UnityEngine;

/// <summary>
/// Helper on the recording camera: swaps the front and back camera while recording
/// </summary>
public class RecorderHelper : MonoBehaviour
{
	/// <summary>
	/// Swaps the front and back camera
	/// </summary>
	public void switchCamera ()
	{
		GetComponentInParent<ARScriptWrapper> ().switchCamera ();
	}
}
