using UnityEngine;
using System;

/// <summary>
/// Mimi's camera: opens the device camera for a use (AR tracking / recording / marker quality)
/// </summary>
public class MimiCamera : MonoBehaviour
{
	public enum CameraType
	{
		None,
		AR,
		RECORD,
		QUALIFY
	}

	private static MimiCamera _mimiCamera;

	public static MimiCamera mimiCamera {
		get {
			if (_mimiCamera == null) {
				GameObject camObj = new GameObject ("MimiCamera");
				camObj.AddComponent<Camera> ();
				camObj.AddComponent<MimiCamera> ();
			}
			return _mimiCamera;
		}
	}

	/// <summary>
	/// The camera the AR content is seen through (on this object)
	/// </summary>
	public Camera cam { get; private set; }

	/// <summary>
	/// The opened camera (a child carrying the AR SDK's script), null when closed
	/// </summary>
	public Camera ThisCamera { get; private set; }

	private CameraType _Type = CameraType.None;

	void Awake ()
	{
		_mimiCamera = this;
		cam = GetComponent<Camera> ();
		DontDestroyOnLoad (gameObject);
	}

	/// <summary>
	/// Opens the AR camera
	/// </summary>
	/// <param name="finished">1 opened, 0 failed</param>
	/// <param name="layer">layer of the camera</param>
	/// <param name="cullingMask">layers it renders</param>
	public void openARCamera (Action<int> finished, int layer, int cullingMask)
	{
		OpenCamera (CameraType.AR);
		ThisCamera.gameObject.layer = layer;
		ThisCamera.cullingMask = cullingMask;
		finished (1);
	}

	/// <summary>
	/// Opens the recording camera
	/// </summary>
	public void openRecordCamera (Action<int> finished)
	{
		OpenCamera (CameraType.RECORD);
		finished (1);
	}

	/// <summary>
	/// Opens the marker quality camera
	/// </summary>
	public void openQualifyCamera (Action<int> finished)
	{
		OpenCamera (CameraType.QUALIFY);
		finished (1);
	}

	/// <summary>
	/// Closes the camera
	/// </summary>
	public void closeCamera ()
	{
		if (ThisCamera) {
			Destroy (ThisCamera.gameObject);
		}
		ThisCamera = null;
		_Type = CameraType.None;
	}

	private void OpenCamera (CameraType type)
	{
		if (ThisCamera && _Type == type) {
			return;
		}
		closeCamera ();

		GameObject camObj = new GameObject (type.ToString () + "Camera");
		camObj.transform.parent = transform;
		camObj.transform.localPosition = Vector3.zero;
		camObj.transform.localRotation = Quaternion.Euler (Vector3.zero);
		camObj.transform.localScale = Vector3.one;
		ThisCamera = camObj.AddComponent<Camera> ();
		camObj.AddComponent<AudioListener> ();
		camObj.AddComponent<ARScriptWrapper> ();
		switch (type) {
			case CameraType.QUALIFY:
				camObj.AddComponent<MarkerCamera> ();
				break;
			case CameraType.RECORD:
				GameObject helper = new GameObject ("RecorderHelper");
				helper.transform.parent = camObj.transform;
				helper.AddComponent<RecorderHelper> ();
				break;
		}
		_Type = type;
	}
}
