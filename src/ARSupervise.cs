using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The AR session: validate the mimi → open the AR camera and parse the package → AR overlay → load the markers and content
/// </summary>
public class ARSupervise
{
	public static ARSupervise			_Instance;
	public ARMParameter					_ARMParameter;				//AR parameters
	public List<ARTrackObjData>			_ARTrackObjData = new List<ARTrackObjData> ();	//tracking data of each marker
	public TrackingState				TrackState { get; set; }	//Full: a full-screen video holds tracking to one marker

	private ARInit_Sup					_ARInit;
	private ARProgramInit_Sup			_ARProgramInit;
	private ARUI_Sup					_ARUI;
	private ARProgram_Sup				_ARProgram;
	private GameObject					_ARObj;						//parent of the AR objects

	/// <summary>
	/// A new AR session
	/// </summary>
	/// <param name="parm">AR parameters</param>
	/// <param name="start">start it now</param>
	public ARSupervise (ARMParameter parm, bool start)
	{
		_Instance = this;
		_ARMParameter = parm;
		if (start) {
			_ARInit = new ARInit_Sup (parm, On_ARInit_Finished);
		}
	}

	/// <summary>
	/// Validation done: 1 passed (the AR page is open), 0 the mimi is gone or the network failed (tip shown, page returned), -1 navigation not entered
	/// </summary>
	private void On_ARInit_Finished (int result)
	{
		if (result == 1) {
			Run ();
		}
	}

	/// <summary>
	/// Runs from the AR camera on (validation passed)
	/// </summary>
	private void Run ()
	{
		TrackState = TrackingState.Common;
		_ARTrackObjData = new List<ARTrackObjData> ();
		_ARObj = Object.Instantiate (Resources.Load ("Prefabs/ARObj")) as GameObject;
		_ARObj.name = "ARObj";
		_ARObj.SetActive (true);
		new ARProgramInit_Sup (_ARMParameter, _ARObj.transform, On_ARProgramInit_Finished);
		_ARProgramInit = _ARObj.GetComponentInChildren<ARProgramInit_Sup> ();
	}

	private void On_ARProgramInit_Finished (int result, Dictionary<string, object> parmDict, int errorID)
	{
		if (result != 1) {
			ARPage._AR.OnARFail (errorID);
			return;
		}
		parmDict.Add ("TrackData", _ARTrackObjData);

		//the overlay makes each marker's tracking data, then the markers are loaded
		_ARUI = _ARObj.GetComponentInChildren<ARUI_Sup> ();
		_ARUI.Initialize (_ARMParameter, parmDict, (uiResult) => {
			if (uiResult != 1) {
				ARPage._AR.OnARFail (6);
				return;
			}
			_ARProgram = _ARObj.AddComponent<ARProgram_Sup> ();
			_ARProgram.Initialize (_ARObj.transform, _ARMParameter, parmDict, On_ARProgram_Finished);
		});
	}

	private void On_ARProgram_Finished (int result)
	{
		if (result == 1) {
			ARPage._AR.OnARInitFinished ();
		} else {
			ARPage._AR.OnARFail (6);
		}
	}

	/// <summary>
	/// Runs again on coming back to the AR page (leaving it stopped the session)
	/// </summary>
	public void Return ()
	{
		Run ();
	}

	/// <summary>
	/// Stops: the sub-supervisors and downloads stop, the camera closes, the AR objects are destroyed
	/// </summary>
	public void Stop ()
	{
		if (_ARInit != null) {
			_ARInit.Stop ();
			_ARInit = null;
		}
		if (_ARProgramInit) {
			_ARProgramInit.Stop ();
		}
		if (_ARUI) {
			_ARUI.Stop ();
		}
		if (_ARProgram) {
			_ARProgram.Stop ();
		}
		foreach (ARTrackObjData data in _ARTrackObjData) {
			if (data.DownloaderObj != null) {
				data.DownloaderObj.Stop ();
			}
		}
		if (_ARObj) {
			Object.Destroy (_ARObj);
		}
		_ARProgramInit = null;
		_ARUI = null;
		_ARProgram = null;
		_ARObj = null;
		TrackState = TrackingState.Common;
		MimiCamera.mimiCamera.closeCamera ();
	}

	/// <summary>
	/// Closes the full-screen video and tracks every marker again
	/// </summary>
	public void CloseVideo ()
	{
		_ARProgram.Close_Video ();
		TrackState = TrackingState.Common;
	}

	/// <summary>
	/// Makes the content object of a download, places it on its marker and hands it to a TrackDataController
	/// </summary>
	/// <returns>the content object</returns>
	public GameObject CreateObj (ARObjParm parm, ARTrackObjData trackData)
	{
		DownloaderInfo info = parm.Info;
		GameObject obj;
		MimiContentType type;
		string key;
		switch (info.Type) {
			case MimiContentType.Model:
				obj = Object.Instantiate (info.Model.LoadAsset (parm.ModelName)) as GameObject;
				type = MimiContentType.Model;
				key = "model";
				break;
			case MimiContentType.CarveImage:
				obj = CreateCarveImage (info);
				type = MimiContentType.CarveImage;
				key = "carveimage";
				break;
			case MimiContentType.Video:
			case MimiContentType.ABVideo:
				obj = CreateVideo (info.Video);
				type = MimiContentType.ARVideo;
				key = "video";
				break;
			case MimiContentType.Audio:
			case MimiContentType.ABAudio:
			case MimiContentType.Mp3Audio:
				obj = CreateAudio (info.Audio);
				type = (info.Type == MimiContentType.Mp3Audio) ? MimiContentType.Mp3Audio : MimiContentType.Audio;
				key = "audio";
				break;
			default:
				obj = CreatePicture (info.Picture);
				type = MimiContentType.ARPicture;
				key = "picture";
				break;
		}
		obj.name = string.IsNullOrEmpty (parm.ObjName) ? key : parm.ObjName;
		obj.SetActive (true);
		obj.transform.parent = parm.Parent;
		obj.transform.localPosition = parm.Position;
		obj.transform.localScale = parm.Scale;
		obj.transform.localRotation = Quaternion.Euler (parm.Rotation);
		trackData.DataObj[key] = obj;

		TrackDataController controller = obj.AddComponent<TrackDataController> ();
		controller._DataObj = obj;
		if (MMTypeSupervise.IsLBS (_ARMParameter.MMType) || MMTypeSupervise.IsMMCamera (_ARMParameter.MMType)) {
			controller.InitTrackData (parm.Index, parm.Parent.GetComponent<LBSTrackableScript> (), type);
		} else {
			controller.InitTrackData (parm.Index, parm.Parent.GetComponent<TrackableScript> (), type);
		}
		return obj;
	}

	/// <summary>
	/// Height of the camera's view at a distance (the scale of a full-screen video)
	/// </summary>
	public float GetCameraFieldSize (float zDistance)
	{
		Camera cam = MimiCamera.mimiCamera.cam;
		return 2f * zDistance * Mathf.Tan (cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
	}

	private GameObject CreatePicture (Texture2D picture)
	{
		GameObject obj = new GameObject ("Picture");
		UITexture tex = obj.AddComponent<UITexture> ();
		tex.mainTexture = picture;
		Globe.SetUITexureStretchWithoutSize (tex);
		return obj;
	}

	private GameObject CreateAudio (AudioClip clip)
	{
		GameObject obj = new GameObject ("Audio");
		obj.AddComponent<AudioSource> ().clip = clip;

		//sound wave animation while playing, with the length under it
		GameObject tip = new GameObject ("sequence");
		tip.transform.parent = obj.transform;
		tip.AddComponent<UISprite> ();
		tip.AddComponent<SequenceFrame> ();
		GameObject time = new GameObject ("time");
		time.transform.parent = tip.transform;
		time.AddComponent<UILabel> ();
		return obj;
	}

	private GameObject CreateVideo (string path)
	{
		GameObject obj = new GameObject ("Video");
		GameObject video = new GameObject ("videomanger");
		video.transform.parent = obj.transform;
		video.AddComponent<MeshRenderer> ();
		video.AddComponent<MediaPlayerCtrl> ().Load ("file:///" + path);
		GameObject playBtn = new GameObject ("playbtn");
		playBtn.transform.parent = obj.transform;
		return obj;
	}

	private GameObject CreateCarveImage (DownloaderInfo info)
	{
		GameObject obj = new GameObject ("CarveImage");
		GameObject video = new GameObject ("videomanger");
		video.transform.parent = obj.transform;
		video.AddComponent<AudioSource> ().clip = info.Audio;
		Material m = Object.Instantiate (Resources.Load ("Materials/MovieSplitAlphaQueue")) as Material;
		video.AddComponent<MeshRenderer> ().material = m;
		MMT.MobileMovieTexture texture = video.AddComponent<MMT.MobileMovieTexture> ();
		texture.MovieMaterial = new Material[] { m };
		texture.Path = info.Video;
		GameObject playBtn = new GameObject ("playbtn");
		playBtn.transform.parent = obj.transform;
		return obj;
	}
}
