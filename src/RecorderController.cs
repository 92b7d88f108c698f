/*
 * Wraps ScreenRecorder: starts and stops recording and, on success, reports the output file path
 * and the screen orientation as an int.
 */
using UnityEngine;
using System;
using System.IO;

/// <summary>
/// 录制相机画面；完成后返回视频文件和屏幕方向
/// </summary>
public class RecorderController : MonoBehaviour
{
	/// <summary>
	/// 录制完成（视频文件，屏幕方向）
	/// </summary>
	public Action<string, int> RecordFinshed;

	/// <summary>
	/// 开始录制
	/// </summary>
	public void StartToRecord ()
	{
		// Subscribes on each start; the handler removes itself when the result arrives.
		ScreenRecorder.RecordFinished += On_Record_Finished;
		ScreenRecorder._SR.StartRecord ();
	}

	/// <summary>
	/// 停止录制
	/// </summary>
	public void StopRecord ()
	{
		ScreenRecorder._SR.StopRecord ();
	}

	private void On_Record_Finished (bool result)
	{
		ScreenRecorder.RecordFinished -= On_Record_Finished;
		if (result && RecordFinshed != null) {
			// Reported path is fixed: output.mp4 under persistentDataPath.
			RecordFinshed (Path.Combine (Application.persistentDataPath, "output.mp4"), (int)Screen.orientation);
		}
	}
}
