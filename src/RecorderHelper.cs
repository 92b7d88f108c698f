using UnityEngine;

/// <summary>
/// 录像相机上的辅助脚本：录制时切换前后摄像头
/// </summary>
public class RecorderHelper : MonoBehaviour
{
	/// <summary>
	/// 切换前后摄像头
	/// </summary>
	public void switchCamera ()
	{
		GetComponentInParent<ARScriptWrapper> ().switchCamera ();
	}
}
