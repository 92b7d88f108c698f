/*
 * Scores the area inside a CuttingBox as a possible marker every frame once SetData has supplied a
 * callback; the SDK's quality processing is set up in Start, and nothing is reported before
 * SetData.
 */
using UnityEngine;
using System;

/// <summary>
/// 识别图质量相机：每帧评估取景框内画面作为识别图的质量（0..3）
/// </summary>
public class MarkerCamera : MonoBehaviour
{
	//AR SDK相机画面的尺寸
	private const int CameraWidth = 640;
	private const int CameraHeight = 480;

	private CuttingBox _Box;
	private Action<int> _OnQuality;

	/// <summary>
	/// 此相机上的AR脚本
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
		//取景框在相机画面上的尺寸
		Rect area = _Box._ViewBoxRect;
		// The screen-sized view box is mapped onto the fixed 640x480 frame: a 540x960 box on a
		// 1080x1920 screen gives 320x240.
		int width = (int)(area.width / Screen.width * CameraWidth);
		int height = (int)(area.height / Screen.height * CameraHeight);
		// The SDK score is clamped to 0..3 before the callback, matching the quality range
		// MakerSlider expects.
		_OnQuality (Mathf.Clamp (arScript.processQuality (width, height), 0, 3));
	}

	/// <summary>
	/// 设置取景框和质量回调
	/// </summary>
	public void SetData (CuttingBox box, Action<int> onQuality)
	{
		_Box = box;
		_OnQuality = onQuality;
	}

	/// <summary>
	/// 切换前后摄像头
	/// </summary>
	public void switchCamera ()
	{
		GetComponent<ARScriptWrapper> ().switchCamera ();
	}
}
