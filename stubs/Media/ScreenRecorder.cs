// Stand-in for the native screen recorder: a recording leaves a small placeholder video at persistentDataPath/output.mp4
using System;
using System.IO;
using UnityEngine;

[StandIn]
public class ScreenRecorder : MonoBehaviour
{
	// Raised on the frame loop when a recording is written (true) or failed.
	public static event Action<bool> RecordFinished;

	static ScreenRecorder instance;

	public static ScreenRecorder _SR {
		get {
			if (instance == null) {
				GameObject go = new GameObject ("ScreenRecorder");
				DontDestroyOnLoad (go);
				instance = go.AddComponent<ScreenRecorder> ();
			}
			return instance;
		}
	}

	bool recording;

	public static bool IsRecordingSupported ()
	{
		return true;
	}

	public void StartRecord ()
	{
		recording = true;
	}

	public void StopRecord ()
	{
		if (!recording) {
			return;
		}
		recording = false;
		File.WriteAllBytes (Path.Combine (Application.persistentDataPath, "output.mp4"), Placeholder ());
		EngineLoop.Post (() => {
			if (RecordFinished != null) {
				RecordFinished (true);
			}
		});
	}

	// The header box of an MP4 file ("ftyp", brand isom): no frames.
	static byte[] Placeholder ()
	{
		return new byte[] {
			0, 0, 0, 20, (byte)'f', (byte)'t', (byte)'y', (byte)'p', (byte)'i', (byte)'s', (byte)'o', (byte)'m',
			0, 0, 2, 0, (byte)'i', (byte)'s', (byte)'o', (byte)'m'
		};
	}
}
