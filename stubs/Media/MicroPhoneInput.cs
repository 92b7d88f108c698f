// Stand-in for the MicroPhoneInput microphone script: records silence for as long as the user holds the button, as 8 kHz 16-bit mono WAV
using System;
using System.IO;
using System.Text;
using UnityEngine;

[StandIn]
public class MicroPhoneInput : MonoBehaviour
{
	public delegate void EventHandler ();

	// Raised when a recording reaches the longest allowed time (it is then stopped).
	public static event EventHandler RecordEnd;

	const int SampleRate = 8000;
	const float MaxRecordTime = 10f;

	static MicroPhoneInput instance;

	public bool IsRecording { get; private set; }

	float startTime;
	float recordedTime;

	public static MicroPhoneInput getInstance ()
	{
		if (instance == null) {
			GameObject go = new GameObject ("MicroPhoneInput");
			DontDestroyOnLoad (go);
			go.AddComponent<AudioSource> ();
			instance = go.AddComponent<MicroPhoneInput> ();
		}
		return instance;
	}

	// Whole seconds recorded: so far while recording, else of the last recording.
	public int RealTime {
		get { return (int)(IsRecording ? Elapsed : recordedTime); }
	}

	float Elapsed {
		get { return Mathf.Min (Time.time - startTime, MaxRecordTime); }
	}

	public void StartRecord ()
	{
		AudioSource source = GetComponent<AudioSource> ();
		source.Stop ();
		source.clip = null;
		startTime = Time.time;
		IsRecording = true;
	}

	public void StopRecord ()
	{
		if (!IsRecording) {
			return;
		}
		recordedTime = Elapsed;
		IsRecording = false;
		GetComponent<AudioSource> ().clip = AudioClip.Create ("Record", Samples (recordedTime), 1, SampleRate, false);
	}

	public void PlayRecord ()
	{
		AudioSource source = GetComponent<AudioSource> ();
		if (source.clip != null) {
			source.Play ();
		}
	}

	// The last recording as a WAV file: RIFF header, then 16-bit mono PCM.
	public byte[] GetClipData ()
	{
		if (GetComponent<AudioSource> ().clip == null) {
			return null;
		}
		int dataSize = Samples (recordedTime) * 2;
		MemoryStream stream = new MemoryStream ();
		BinaryWriter w = new BinaryWriter (stream);
		w.Write (Encoding.ASCII.GetBytes ("RIFF"));
		w.Write (36 + dataSize);
		w.Write (Encoding.ASCII.GetBytes ("WAVEfmt "));
		w.Write (16);
		w.Write ((short)1);
		w.Write ((short)1);
		w.Write (SampleRate);
		w.Write (SampleRate * 2);
		w.Write ((short)2);
		w.Write ((short)16);
		w.Write (Encoding.ASCII.GetBytes ("data"));
		w.Write (dataSize);
		w.Write (new byte[dataSize]);
		w.Flush ();
		return stream.ToArray ();
	}

	// A clip as long as the sound in bytes: a WAV file as GetClipData makes, or bare 16-bit PCM at 8 kHz.
	public AudioClip GetClipFromByte (byte[] data)
	{
		bool wav = data.Length >= 44 && Encoding.ASCII.GetString (data, 0, 4) == "RIFF";
		int rate = wav ? BitConverter.ToInt32 (data, 24) : SampleRate;
		int samples = (wav ? data.Length - 44 : data.Length) / 2;
		return AudioClip.Create ("Record", Math.Max (1, samples), 1, rate, false);
	}

	void Update ()
	{
		if (IsRecording && Time.time - startTime >= MaxRecordTime) {
			StopRecord ();
			if (RecordEnd != null) {
				RecordEnd ();
			}
		}
	}

	static int Samples (float seconds)
	{
		return Math.Max (1, (int)(seconds * SampleRate));
	}
}
