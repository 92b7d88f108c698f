/*
 * Runs one AR session as a chain of callbacks. The constructor starts verification through
 * ARInit_Sup, and a result of 1 calls Run, which builds the ARObj prefab and starts
 * ARProgramInit_Sup. When that succeeds, the shared track-data list is added to the parameter
 * dictionary and handed to ARUI_Sup, and when the UI succeeds ARProgram_Sup is added, whose result
 * goes to ARPage. Any failure calls ARPage._AR.OnARFail, with code 6 for UI or program failures.
 * Stop tears everything down and closes the camera, Return calls Run again, and CreateObj builds
 * content objects and records them in a marker's ARTrackObjData.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// AR会话：验证米米 → 打开AR相机并解析资源包 → AR界面 → 加载识别图和内容
/// </summary>
public class ARSupervise
{
	/// <summary>
	/// Set by every constructor call, so the most recently created session is the one reachable
	/// here; Stop does not clear it.
	/// </summary>
	public static ARSupervise			_Instance;
	public ARMParameter					_ARMParameter;				//AR参数
	public List<ARTrackObjData>			_ARTrackObjData = new List<ARTrackObjData> ();	//每张识别图的追踪数据
	/// <summary>
	/// Reset to Common by Run, Stop and CloseVideo.
	/// </summary>
	public TrackingState				TrackState { get; set; }	//Full：全屏视频播放时只追踪一张识别图

	private ARInit_Sup					_ARInit;
	private ARProgramInit_Sup			_ARProgramInit;
	private ARUI_Sup					_ARUI;
	private ARProgram_Sup				_ARProgram;
	private GameObject					_ARObj;						//AR物体的父物体

	/// <summary>
	/// 新建AR会话
	/// </summary>
	/// <param name="parm">AR参数</param>
	/// <param name="start">是否立即开始</param>
	public ARSupervise (ARMParameter parm, bool start)
	{
		_Instance = this;
		_ARMParameter = parm;
		if (start) {
			// When start is false nothing runs until Return is called, which goes straight to Run
			// and skips verification.
			_ARInit = new ARInit_Sup (parm, On_ARInit_Finished);
		}
	}

	/// <summary>
	/// 验证完成：1 通过（AR页面已打开），0 米米已不存在或网络失败（已提示并返回页面），-1 未进入导航
	/// </summary>
	private void On_ARInit_Finished (int result)
	{
		// Only result 1 continues the chain; 0 and -1 end it here without further action.
		if (result == 1) {
			Run ();
		}
	}

	/// <summary>
	/// 从打开AR相机开始运行（验证已通过）
	/// </summary>
	private void Run ()
	{
		TrackState = TrackingState.Common;
		// Replaced on each run, so Stop only reaches the downloaders recorded by the current run.
		_ARTrackObjData = new List<ARTrackObjData> ();
		_ARObj = Object.Instantiate (Resources.Load ("Prefabs/ARObj")) as GameObject;
		_ARObj.name = "ARObj";
		_ARObj.SetActive (true);
		new ARProgramInit_Sup (_ARMParameter, _ARObj.transform, On_ARProgramInit_Finished);
		// Stop uses this reference; it is null if the prefab has no ARProgramInit_Sup in its
		// hierarchy, and Stop then skips it.
		_ARProgramInit = _ARObj.GetComponentInChildren<ARProgramInit_Sup> ();
	}

	private void On_ARProgramInit_Finished (int result, Dictionary<string, object> parmDict, int errorID)
	{
		// Any result other than 1 passes the sub-manager's own errorID to the page.
		if (result != 1) {
			ARPage._AR.OnARFail (errorID);
			return;
		}
		// The same list object is shared with the UI and program stages, so what they record is
		// what Stop and CreateObj later see; Dictionary.Add throws if parmDict already holds a
		// TrackData key.
		parmDict.Add ("TrackData", _ARTrackObjData);

		//AR界面生成每张识别图的追踪数据，然后加载识别图
		_ARUI = _ARObj.GetComponentInChildren<ARUI_Sup> ();
		_ARUI.Initialize (_ARMParameter, parmDict, (uiResult) => {
			if (uiResult != 1) {
				ARPage._AR.OnARFail (6);
				return;
			}
			// ARProgram_Sup is only added after the UI succeeds, so Stop may find _ARProgram null
			// at earlier stages and skip it.
			_ARProgram = _ARObj.AddComponent<ARProgram_Sup> ();
			_ARProgram.Initialize (_ARObj.transform, _ARMParameter, parmDict, On_ARProgram_Finished);
		});
	}

	private void On_ARProgram_Finished (int result)
	{
		// Success is reported only once the whole chain has finished; program failure uses code 6,
		// the same as UI failure.
		if (result == 1) {
			ARPage._AR.OnARInitFinished ();
		} else {
			ARPage._AR.OnARFail (6);
		}
	}

	/// <summary>
	/// 返回AR页面时重新运行（离开页面时会话已停止）
	/// </summary>
	public void Return ()
	{
		Run ();
	}

	/// <summary>
	/// 停止：停止各子管理器和下载，关闭相机，销毁AR物体
	/// </summary>
	public void Stop ()
	{
		// Every step is guarded, so Stop can be called at any stage of the chain or more than
		// once.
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
		// Per-marker downloads are stopped before ARObj is destroyed; the list itself is kept
		// until the next Run replaces it.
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
		// The camera is closed last through the MimiCamera singleton, which creates a MimiCamera
		// object if none exists yet.
		MimiCamera.mimiCamera.closeCamera ();
	}

	/// <summary>
	/// 关闭全屏视频，重新追踪所有识别图
	/// </summary>
	public void CloseVideo ()
	{
		// Precondition: the program stage has started and Stop has not run, since _ARProgram is
		// used without a check.
		_ARProgram.Close_Video ();
		TrackState = TrackingState.Common;
	}

	/// <summary>
	/// 根据下载内容生成物体，放到对应识别图上并交给TrackDataController
	/// </summary>
	/// <returns>生成的内容物体</returns>
	public GameObject CreateObj (ARObjParm parm, ARTrackObjData trackData)
	{
		DownloaderInfo info = parm.Info;
		GameObject obj;
		MimiContentType type;
		string key;
		// Maps each downloaded kind to the kind given to TrackDataController and the DataObj key:
		// Video and ABVideo become ARVideo under "video", the three audio kinds share "audio" with
		// Mp3Audio kept distinct, and any other kind, Picture included, becomes an ARPicture under
		// "picture".
		switch (info.Type) {
			case MimiContentType.Model:
				// ModelName must name an asset inside the bundle held by info.Model.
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
		// An empty ObjName falls back to the key, so audio content without a name is called
		// "audio".
		obj.name = string.IsNullOrEmpty (parm.ObjName) ? key : parm.ObjName;
		obj.SetActive (true);
		// Parent is set before the local values so position, scale and rotation are relative to
		// the marker object.
		obj.transform.parent = parm.Parent;
		obj.transform.localPosition = parm.Position;
		obj.transform.localScale = parm.Scale;
		obj.transform.localRotation = Quaternion.Euler (parm.Rotation);
		// Indexer assignment replaces an earlier object of the same kind on this marker instead of
		// throwing; DataObj must already be non-null.
		trackData.DataObj[key] = obj;

		TrackDataController controller = obj.AddComponent<TrackDataController> ();
		controller._DataObj = obj;
		// LBS and camera-type mimis expect an LBSTrackableScript on Parent; all other types expect
		// a TrackableScript there.
		if (MMTypeSupervise.IsLBS (_ARMParameter.MMType) || MMTypeSupervise.IsMMCamera (_ARMParameter.MMType)) {
			controller.InitTrackData (parm.Index, parm.Parent.GetComponent<LBSTrackableScript> (), type);
		} else {
			controller.InitTrackData (parm.Index, parm.Parent.GetComponent<TrackableScript> (), type);
		}
		return obj;
	}

	/// <summary>
	/// 相机在指定距离处的视野高度（用于全屏视频的缩放）
	/// </summary>
	public float GetCameraFieldSize (float zDistance)
	{
		Camera cam = MimiCamera.mimiCamera.cam;
		// Frustum height at distance d is 2·d·tan(fov/2) with Unity's vertical field of view; at
		// 60° and d = 10 this is 2·10·0.577 ≈ 11.55 units.
		return 2f * zDistance * Mathf.Tan (cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
	}

	private GameObject CreatePicture (Texture2D picture)
	{
		GameObject obj = new GameObject ("Picture");
		UITexture tex = obj.AddComponent<UITexture> ();
		tex.mainTexture = picture;
		// The widget takes the texture's native pixel size; on-marker size then comes from
		// parm.Scale.
		Globe.SetUITexureStretchWithoutSize (tex);
		return obj;
	}

	private GameObject CreateAudio (AudioClip clip)
	{
		GameObject obj = new GameObject ("Audio");
		obj.AddComponent<AudioSource> ().clip = clip;

		//播放时的声波动画，下方显示时长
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
		// Instantiate gives each carve image its own material copy, and that same copy is handed
		// to MobileMovieTexture, so objects do not share movie frames.
		Material m = Object.Instantiate (Resources.Load ("Materials/MovieSplitAlphaQueue")) as Material;
		video.AddComponent<MeshRenderer> ().material = m;
		MMT.MobileMovieTexture texture = video.AddComponent<MMT.MobileMovieTexture> ();
		texture.MovieMaterial = new Material[] { m };
		// info.Video holds a file path here, as in CreateVideo.
		texture.Path = info.Video;
		GameObject playBtn = new GameObject ("playbtn");
		playBtn.transform.parent = obj.transform;
		return obj;
	}
}
