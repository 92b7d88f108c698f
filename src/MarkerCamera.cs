using UnityEngine;
using System;

/// <summary>
/// Marker quality camera: each frame judges the picture in the view box as a marker (quality 0..3)
/// </summary>
public class MarkerCamera : MonoBehaviour
{
	//size of the AR SDK's camera frame
	private const int CameraWidth = 640;
	private const int CameraHeight = 480;

	private CuttingBox _Box;
	private Action<int> _OnQuality;

	/// <summary>
	/// The AR script of this camera
	/// </summary>
	public ARScript arScript {
		get { return GetComponent<ARScriptWrapper> ().arScript; }
	}

	void Start ()
	{
		arScript.initQualifying ();
	}

	void Update ()
	{
		if (_OnQuality == null) {
			return;
		}
		//size of the view box on the camera frame
		Rect area = _Box._ViewBoxRect;
		int width = (int)(area.width / Screen.width * CameraWidth);
		int height = (int)(area.height / Screen.height * CameraHeight);
		_OnQuality (Mathf.Clamp (arScript.processQuality (width, height), 0, 3));
	}

	/// <summary>
	/// Sets the view box and the quality callback
	/// </summary>
	public void SetData (CuttingBox box, Action<int> onQuality)
	{
		_Box = box;
		_OnQuality = onQuality;
	}

	/// <summary>
	/// Swaps the front and back camera
	/// </summary>
	public void switchCamera ()
	{
		GetComponent<ARScriptWrapper> ().switchCamera ();
	}
}
