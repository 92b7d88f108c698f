using UnityEngine;
using System;
using System.IO;

/// <summary>
/// Records the camera's picture; when done, answers the video file and the orientation
/// </summary>
public class RecorderController : MonoBehaviour
{
	/// <summary>
	/// Recording done (video file, screen orientation)
	/// </summary>
	public Action<string, int> RecordFinshed;

	/// <summary>
	/// Starts recording
	/// </summary>
	public void StartToRecord ()
	{
		ScreenRecorder.RecordFinished += On_Record_Finished;
		ScreenRecorder._SR.StartRecord ();
	}

	/// <summary>
	/// Stops recording
	/// </summary>
	public void StopRecord ()
	{
		ScreenRecorder._SR.StopRecord ();
	}

	private void On_Record_Finished (bool result)
	{
		ScreenRecorder.RecordFinished -= On_Record_Finished;
		if (result && RecordFinshed != null) {
			RecordFinshed (Path.Combine (Application.persistentDataPath, "output.mp4"), (int)Screen.orientation);
		}
	}
}
