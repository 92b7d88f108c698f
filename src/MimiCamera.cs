/*
 * Keeps one persistent MimiCamera object that holds the viewing camera, with at most one child
 * camera built on demand for a purpose. Each open method calls OpenCamera, which returns early if
 * a camera of the same type is already open; otherwise it closes the current one and builds a new
 * child with an ARScriptWrapper, plus a MarkerCamera for QUALIFY or a RecorderHelper for RECORD.
 * The open methods report 1 to their callback in every case.
 */
using UnityEngine;
using System;

/// <summary>
/// Mimi相机：按用途打开设备相机（AR追踪 / 录像 / 识别图质量）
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

	/// <summary>
	/// Adding the component runs Awake, which sets _mimiCamera, so the getter returns the new
	/// instance; Unity's null check also treats a destroyed instance as null.
	/// </summary>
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
	/// 观看AR内容所用的相机（在本物体上）
	/// </summary>
	public Camera cam { get; private set; }

	/// <summary>
	/// 当前打开的相机（挂有AR SDK脚本的子物体），关闭时为null
	/// </summary>
	public Camera ThisCamera { get; private set; }

	private CameraType _Type = CameraType.None;

	void Awake ()
	{
		_mimiCamera = this;
		cam = GetComponent<Camera> ();
		// Survives scene loads, so the same camera and open child are reused across scenes.
		DontDestroyOnLoad (gameObject);
	}

	/// <summary>
	/// 打开AR相机
	/// </summary>
	/// <param name="finished">1 打开成功，0 失败</param>
	/// <param name="layer">相机所在层</param>
	/// <param name="cullingMask">相机渲染的层</param>
	public void openARCamera (Action<int> finished, int layer, int cullingMask)
	{
		OpenCamera (CameraType.AR);
		// Layer and mask are applied even when OpenCamera reused an already open AR camera.
		ThisCamera.gameObject.layer = layer;
		ThisCamera.cullingMask = cullingMask;
		finished (1);
	}

	/// <summary>
	/// 打开录像相机
	/// </summary>
	public void openRecordCamera (Action<int> finished)
	{
		OpenCamera (CameraType.RECORD);
		finished (1);
	}

	/// <summary>
	/// 打开识别图质量相机
	/// </summary>
	public void openQualifyCamera (Action<int> finished)
	{
		OpenCamera (CameraType.QUALIFY);
		finished (1);
	}

	/// <summary>
	/// 关闭相机
	/// </summary>
	public void closeCamera ()
	{
		if (ThisCamera) {
			// Destroying the child also removes its wrapper and helper components.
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

		// Names follow the type, e.g. "ARCamera" or "QUALIFYCamera".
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
