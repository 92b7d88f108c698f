using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;

/// <summary>
/// Describes one item to fetch. It holds the source URL, the local file path and the content type.
/// After loading, the result sits in the one of Picture, Audio, Video or Model that matches the
/// type. Video holds a file path, not decoded data.
/// </summary>
public class DownloaderInfo {
	/// <summary>
	/// ID is not set here. DownloadSupervise.Add assigns it from the list position.
	/// </summary>
	public DownloaderInfo(string url, string path, MimiContentType type, bool isNeedToUpdate = false, bool autoLoading=true) {
		this.Url = url;
		this.Path = path;
		this.Type = type;
		this.IsNeedToUpdate = isNeedToUpdate;
		this.AutoLoading = autoLoading;
	}
	public string ID { get; set; }
	public string Url { get; set; }
	/// <summary>
	/// The full local file path, including the file name. Download splits it at the last '/', so it
	/// must contain one, or Substring(-1) throws.
	/// </summary>
	public string Path { get; set; }
	public MimiContentType Type { get; set; }
	/// <summary>
	/// When true, the item is fetched from Url again even if a file already exists at Path.
	/// </summary>
	public bool IsNeedToUpdate { get; set; }
	public Texture2D Picture { get; set; }
	public AudioClip Audio { get; set; }
	public string Video { get; set; }
	public AssetBundle Model { get; set; }
	/// <summary>
	/// When false, most loaders still write the file to disk but skip putting the result into
	/// Picture, Audio, Video or Model. For Model, Game, CarveImage and the AB types, an existing
	/// local file is skipped entirely.
	/// </summary>
	public bool AutoLoading{ get; set; }
}

/// <summary>
/// Works through DownloadList one item at a time. Each loader's success callback calls
/// Download(index + 1), so the next item starts only after the previous one succeeds. A failure
/// ends the chain, because Fail never advances the index.
/// </summary>
public class DownloadSupervise {
	/// <summary>
	/// A timestamp-derived number set at construction. The format yields a 14-digit value, which
	/// fits in a long.
	/// </summary>
	public long DownloadId;
	public List<DownloaderInfo> DownloadList;
	public DownloadState State;
	private Action FinishedAction;
	private Action FailedAction;
	private Action<float> ProgressAction;
	/// <summary>
	/// Downloaders started by the loaders, kept so Stop can halt them. They are added just after
	/// DownloadFile is called.
	/// </summary>
	private List<QiniuInterface> QiniuIFList = new List<QiniuInterface>();
	/// <summary>
	/// Holds only the tasks created directly in Download. Tasks started inside loaders (asset
	/// extraction, nested LoadTexture or LoadBussinessAudio) are not added here, so Stop does not
	/// reach them.
	/// </summary>
	private List<Task> TaskList = new List<Task>();

	public DownloadSupervise (Action finished, Action failed, Action<float> progress) {
		this.FinishedAction = finished;
		this.FailedAction = failed;
		this.ProgressAction = progress;
		this.DownloadId = this.GetDownloaderID ();
		this.DownloadList = new List<DownloaderInfo> ();
	}

	private long GetDownloaderID () {
		return long.Parse (DateTime.Now.ToString ("yyyyMMddhhmmss"));
	}

	public void Add(DownloaderInfo res) {
		// The ID is the list count before adding, so the first item gets "0". Contains uses
		// reference equality, so adding the same instance twice only overwrites its ID and does
		// not enqueue it again.
		res.ID = this.DownloadList.Count.ToString();
		if (!DownloadList.Contains(res))
			DownloadList.Add(res);
	}

	public void Run () {
		// With an empty list, State stays unchanged and neither the finished nor the failed
		// callback fires.
		if (this.DownloadList.Count == 0) {
			return;
		}
		this.State = DownloadState.Downloading;
		this.Download (0);
	}

	public void Stop () {
		// After Finish, Stop does nothing. Otherwise it sets State to Stop first, so later Fail
		// calls from stopped downloads are ignored and LoadAsset discards its bundle.
		if (this.State == DownloadState.Finished) {
			return;
		}
		this.State = DownloadState.Stop;
		foreach (var Qiniu in QiniuIFList) {
			Qiniu.Stop ();
		}
		QiniuIFList.Clear ();

		foreach (var task in TaskList) {
			task.Stop ();
		}
		TaskList.Clear ();
	}

	/// <summary>
	/// Drops references to loaded results and unloads model bundles together with their loaded
	/// objects (Unload(true)). It sets State to Stop but does not stop downloads already running.
	/// </summary>
	public void Clear () {
		State = DownloadState.Stop;
		foreach (var item in DownloadList) {
			switch (item.Type) {
			case MimiContentType.Picture:
			case MimiContentType.ABPicture:
				item.Picture = null;
				break;
			case MimiContentType.Audio:
			case MimiContentType.ABAudio:
			case MimiContentType.Mp3Audio:
				item.Audio = null;
				break;
			case MimiContentType.Video:
			case MimiContentType.ABVideo:
				item.Video = null;
				break;
			case MimiContentType.Model:
				if (item.Model != null)
					item.Model.Unload (true);
				item.Model = null;
				break;
			case MimiContentType.CarveImage:
			case MimiContentType.Game:
				item.Audio = null;
				item.Video = null;
				item.Picture = null;
				// Uses UnityEngine.Object's bool conversion, which is false for null or destroyed
				// bundles. Unlike the Model case, the reference is not cleared afterwards.
				if (item.Model)
					item.Model.Unload (true);
				break;
			}
		}
		// Lets Unity free textures, clips and other assets that are no longer referenced after the
		// fields above were nulled.
		Resources.UnloadUnusedAssets();
	}

	void Finish () {
		this.State = DownloadState.Finished;
		if (this.FinishedAction != null)
			this.FinishedAction ();
	}

	/// <summary>
	/// Suppressed once Stop has been called, so cancelled downloads do not report failure.
	/// </summary>
	void Fail () {
		if (this.State == DownloadState.Stop) {
			return;
		}
		this.State = DownloadState.Failed;
		if (this.FailedAction != null)
			this.FailedAction ();
	}

	/// <summary>
	/// Maps one item's progress to the whole list. Example: with 4 items, index 1 at 0.5 gives (1 +
	/// 0.5) / 4 = 0.375.
	/// </summary>
	void Progress (int index, float progressV) {
		if (this.ProgressAction != null)
			this.ProgressAction ((index + progressV) / DownloadList.Count);
	}

	/// <summary>
	/// Called first from Run with 0, then from each item's success callback. Reaching index ==
	/// Count means every item succeeded, so Finish runs.
	/// </summary>
	void Download (int index) {
		if (index == this.DownloadList.Count) {
			this.Finish ();
			return;
		}
		string fielPath = DownloadList [index].Path;
		string url = DownloadList [index].Url;
		// The local branch loads what is already on disk. The else branch fetches from Url, which
		// also happens whenever IsNeedToUpdate is set.
		if (File.Exists (fielPath) && !DownloadList [index].IsNeedToUpdate) {
			Debug.Log ("本地存在");
			switch (DownloadList [index].Type) {
			case MimiContentType.Picture:
				// savePath and saveFileName are null, so LoadTexture reads the local file without
				// writing it back.
				Task t = new Task (this.LoadTexture (index, fielPath,
					null,
					null, () => {
						Download (index + 1);
					}, Fail), true);
				this.TaskList.Add (t);
				break;
			case MimiContentType.Mp3Audio:
				Task t1 = new Task (this.LoadBussinessAudio (index, "file:///" + fielPath,
					null,
					null, () => {
						Download (index + 1);
					}, Fail), true);
				this.TaskList.Add (t1);
				break;
			case MimiContentType.Audio:
				Task t2 = new Task (this.LoadAudio (index, fielPath,
					null,
					null, () => {
						Download (index + 1);
					}, Fail), true);
				this.TaskList.Add (t2);
				break;
			case MimiContentType.Video:
				// Video needs no decoding. The path itself is the result, so progress jumps to 1
				// and the next item starts synchronously in the same call.
				DownloadList [index].Video = fielPath;
				this.Progress (index, 1);
				Download (index + 1);
				break;
			case MimiContentType.Model:
			case MimiContentType.Game:
				if (DownloadList [index].AutoLoading) {
					fielPath = "file:///" + fielPath;
					Task t4 = new Task (this.LoadAsset (index, fielPath, () => {
						Download (index + 1);
					}, Fail), true);
					this.TaskList.Add (t4);
				} else {
					Download (index + 1);
				}
				break;
				case MimiContentType.CarveImage:
				if (DownloadList [index].AutoLoading) {
					Task t4 = new Task (this.LoadCarveImageAsset (index, fielPath, () => {
						Download (index + 1);
					}, Fail), true);
					this.TaskList.Add (t4);
				} else {
					Download (index + 1);
				}
				break;
			case MimiContentType.ABAudio:
				if (DownloadList [index].AutoLoading) {
					Task t5 = new Task (this.LoadABAudioAsset (index, fielPath, () => {
						Download (index + 1);
					}, Fail), true);
					this.TaskList.Add (t5);
				} else {
					Download (index + 1);
				}
				break;
				case MimiContentType.ABPicture:
				if (DownloadList [index].AutoLoading) {
					Task t5 = new Task (this.LoadABPictureAsset (index, fielPath, () => {
						Download (index + 1);
					}, Fail), true);
					this.TaskList.Add (t5);
				} else {
					Download (index + 1);
				}
				break;
				case MimiContentType.ABVideo:
				if (DownloadList [index].AutoLoading) {
					Task t5 = new Task (this.LoadABVideoAsset(index, fielPath, () => {
						Download (index + 1);
					}, Fail), true);
					this.TaskList.Add (t5);
				} else {
					Download (index + 1);
				}
				break;
			}
		} else {
			Debug.Log ("本地不存在:"+fielPath+"||"+ url);
			// A missing local file with no URL cannot be resolved, so the whole chain fails at
			// this item.
			if (string.IsNullOrEmpty (url)) {
				Fail ();
				return;
			}
			// Example: "/a/b/c.png" gives i = 4, fileName "/c.png" and savePath "/a/b". The
			// loaders rebuild the path as savePath + fileName because fileName keeps the leading
			// '/'.
			int i = fielPath.LastIndexOf ('/');
			string fileName = fielPath.Substring (i);
			string savePath = fielPath.Remove (i);

			switch (DownloadList [index].Type) {
			case MimiContentType.Picture:
				Task t = new Task (this.LoadTexture (index, url,
					savePath,
					fileName, () => {
						Download (index + 1);
					}, Fail), true);
				this.TaskList.Add (t);
				break;
			case MimiContentType.Mp3Audio:
				Task t1 = new Task (this.LoadBussinessAudio (index, url,
					savePath,
					fileName, () => {
						Download (index + 1);
					}, Fail), true);
				this.TaskList.Add (t1);
				break;
			case MimiContentType.Audio:
				Task t2 = new Task (this.LoadAudio (index, url,
					savePath,
					fileName, () => {
						Download (index + 1);
					}, Fail), true);
				this.TaskList.Add (t2);
				break;
			case MimiContentType.Video:
				Task t3 = new Task (this.LoadVideo (index, url,
					savePath,
					fileName, () => {
						Download (index + 1);
					}, Fail), true);
				this.TaskList.Add (t3);
				break;
			case MimiContentType.Model:
			case MimiContentType.Game:
				Task t4 = new Task (this.LoadModel (index, url,
					savePath,
					fileName, () => {
						Download (index + 1);
					}, Fail), true);
				this.TaskList.Add (t4);
				break;
			case MimiContentType.CarveImage:
				Task t5 = new Task (this.LoadCarveImage (index, url,
					savePath,
					fileName, () => {
						Download (index + 1);
					}, Fail), true);
				this.TaskList.Add (t5);
				break;
			case MimiContentType.ABAudio:
				Task t6 = new Task(this.LoadABAudio(index, url,
					savePath,
					fileName, () => {
						Download (index + 1);
					}, Fail), true);
				this.TaskList.Add(t6);
				break;
			case MimiContentType.ABPicture:
				Task t7 = new Task (this.LoadABPicture (index, url,
					savePath,
					fileName, () => {
						Download (index + 1);
					}, Fail), true);
				this.TaskList.Add (t7);
				break;
			case MimiContentType.ABVideo:
				Task t8 = new Task (this.LoadABVideo (index, url,
					savePath,
					fileName, () => {
						Download (index + 1);
					}, Fail), true);
				this.TaskList.Add (t8);
				break;
			}
		}
	}

	/// <summary>
	/// Fetches the file with QiniuInterface and reports percent progress scaled to 0..1. On
	/// completion it stores the texture only if AutoLoading is set. It writes the raw bytes to disk
	/// only when savePath is given, and then calls SuccessAct.
	/// </summary>
	public IEnumerator LoadTexture(int index, string url, string savePath,
		string saveFileName,
		Action SuccessAct,
		Action FailAct) {

		// Defers the request to the end of the frame in which the task started.
		yield return new WaitForEndOfFrame ();


		QiniuInterface Qiniu = new QiniuInterface();
		Qiniu.DownloadFinished += ((sender, e) => {
			if (DownloadList[index].AutoLoading) {
				DownloadList[index].Picture = e.texture;
			}

			if (!string.IsNullOrEmpty (savePath)) {
				Directory.CreateDirectory (savePath);
				File.WriteAllBytes (savePath + saveFileName, e.rawBytes);
			}
			if (SuccessAct != null)
				SuccessAct ();
		});
		Qiniu.DownloadProgress += ((sender, e) => {
			this.Progress(index, e.progressPercent * 0.01f);
		});
		Qiniu.DownloadFailure += ((sender, e) => {
			Debug.Log("下载图片失败" + e.StatusCode + ":" + e.Error + "<<" + url);
			if (FailAct != null)
				FailAct ();
		});
		Qiniu.DownloadFile(new Uri(url));
		QiniuIFList.Add(Qiniu);
	}

	/// <summary>
	/// Downloads the bundle file and always saves it. With AutoLoading, it then hands the saved
	/// path to LoadABPictureAsset, which decides when SuccessAct fires.
	/// </summary>
	IEnumerator LoadABPicture(int index, string url, string savePath,
		string saveFileName,
		Action SuccessAct,
		Action FailAct) {

		yield return new WaitForEndOfFrame ();


		QiniuInterface Qiniu = new QiniuInterface();
		Qiniu.DownloadFinished += ((sender, e) => {
			if (!string.IsNullOrEmpty (savePath)) {
				Directory.CreateDirectory (savePath);
				File.WriteAllBytes (savePath + saveFileName, e.rawBytes);
			}
			if(DownloadList[index].AutoLoading)
				new Task (this.LoadABPictureAsset (index, savePath + saveFileName, SuccessAct, FailAct), true);
			else
			if (SuccessAct != null)
				SuccessAct ();
		});
		Qiniu.DownloadFailure += ((sender, e) => {
			Debug.Log("下载模型失败" + e.StatusCode + ":" + e.Error);
			if (FailAct != null)
				FailAct ();
		});
		Qiniu.DownloadProgress += ((sender, e) => {
			this.Progress(index, e.progressPercent * 0.01f);
		});
		Qiniu.DownloadFile(new Uri(url));
		QiniuIFList.Add(Qiniu);
	}

	/// <summary>
	/// Uses an extracted copy named path + "picture" when present. Otherwise it opens the bundle
	/// from disk, copies its "picture.bytes" TextAsset out to that file, and loads it through
	/// LoadTexture. A missing asset throws inside the try and reaches FailAct.
	/// </summary>
	IEnumerator LoadABPictureAsset(int index,string path,Action SuccessAct,Action FailAct) {
		if (File.Exists (path + "picture")) {
			new Task (this.LoadTexture (index, path + "picture", 
				null,
				null, SuccessAct, FailAct), true);
		} else {
			string bundleurl = "file:///" + path;
			WWW asset = new WWW(bundleurl);
			yield return asset;

			int spindex = path.LastIndexOf ('/');
			string savename = path.Substring (spindex);
			string savepath = path.Remove (spindex);
			try {
				Directory.CreateDirectory (savepath);
				TextAsset ptxt = asset.assetBundle.LoadAsset ("picture.bytes") as TextAsset;
				byte[] picturebytes = ptxt.bytes;
				// savepath + savename rejoins to path. Example: "/d/x.ab" becomes
				// "/d/x.abpicture", the same file checked on the first line.
				File.WriteAllBytes (savepath + savename + "picture", picturebytes);
				new Task (this.LoadTexture (index, path + "picture", 
					null,
					null, SuccessAct, FailAct), true);
				// Unload(false) releases the bundle but keeps objects already loaded from it. The
				// bytes are already on disk by this point.
				asset.assetBundle.Unload (false);
			} catch {
				if (FailAct != null)
					FailAct ();
			}
		}
	}

	/// <summary>
	/// Like LoadTexture, but the raw bytes become an AudioClip through
	/// MicroPhoneInput.getInstance().GetClipFromByte when AutoLoading is set.
	/// </summary>
	IEnumerator LoadAudio(int index, string url, string savePath,
		string saveFileName,
		Action SuccessAct,
		Action FailAct) {

		yield return new WaitForEndOfFrame ();


		QiniuInterface Qiniu = new QiniuInterface();
		Qiniu.DownloadFinished += ((sender, e) => {
			if (DownloadList[index].AutoLoading) {
				DownloadList[index].Audio = MicroPhoneInput.getInstance().GetClipFromByte(e.rawBytes);
			}

			if (!string.IsNullOrEmpty (savePath)) {
				Directory.CreateDirectory (savePath);
				File.WriteAllBytes (savePath + saveFileName, e.rawBytes);
			}
			if (SuccessAct != null)
				SuccessAct ();
		});
		Qiniu.DownloadProgress += ((sender, e) => {
			this.Progress(index, e.progressPercent * 0.01f);
		});
		Qiniu.DownloadFailure += ((sender, e) => {
			Debug.Log("下载图片失败" + e.StatusCode + ":" + e.Error + "<<" + url);
			if (FailAct != null)
				FailAct ();
		});
		Qiniu.DownloadFile(new Uri(url));
		QiniuIFList.Add(Qiniu);
	}

	IEnumerator LoadBussinessAudio (int index, string url, string savePath,
		string saveFileName,
		Action SuccessAct,
		Action FailAct) {
		WWW wwwAudio = new WWW(url);
		while (!wwwAudio.isDone){
			this.Progress(index, wwwAudio.progress * 0.01f);
			yield return null;
		}
		yield return wwwAudio;
		if (string.IsNullOrEmpty (wwwAudio.error)) {
			Progress (index, 1f);
			if (DownloadList [index].AutoLoading) {
				DownloadList [index].Audio = wwwAudio.audioClip;
				if (DownloadList [index].Audio == null)
					DownloadList [index].Audio = wwwAudio.GetAudioClip (false, true, AudioType.MPEG);
				DownloadList[index].Audio.name = "newAudio";
			}

			if (!string.IsNullOrEmpty (savePath)) {
				Directory.CreateDirectory (savePath);
				File.WriteAllBytes (savePath + saveFileName, wwwAudio.bytes);
			}
			if (SuccessAct != null)
				SuccessAct ();
		} else {
			Debug.Log ("下载图片失败" + wwwAudio.error + "<<" + url);
			if (FailAct != null)
				FailAct ();
		}
	}

	/// <summary>
	/// Same pattern as LoadABPicture, with the saved bundle passed to LoadABAudioAsset.
	/// </summary>
	IEnumerator LoadABAudio(int index, string url, string savePath,
		string saveFileName,
		Action SuccessAct,
		Action FailAct) {

		yield return new WaitForEndOfFrame ();


		QiniuInterface Qiniu = new QiniuInterface();
		Qiniu.DownloadFinished += ((sender, e) => {
			if (!string.IsNullOrEmpty (savePath)) {
				Directory.CreateDirectory (savePath);
				File.WriteAllBytes (savePath + saveFileName, e.rawBytes);
			}
			if (DownloadList[index].AutoLoading)
				new Task (this.LoadABAudioAsset (index, savePath + saveFileName, SuccessAct, FailAct), true);
			else
				if (SuccessAct != null)
					SuccessAct ();
		});
		Qiniu.DownloadFailure += ((sender, e) => {
			Debug.Log("下载模型失败" + e.StatusCode + ":" + e.Error);
			if (FailAct != null)
				FailAct ();
		});
		Qiniu.DownloadProgress += ((sender, e) => {
			this.Progress(index, e.progressPercent * 0.01f);
		});
		Qiniu.DownloadFile(new Uri(url));
		QiniuIFList.Add(Qiniu);
	}

	/// <summary>
	/// Caches the extracted clip as path + "audio.mp3" beside the bundle. Later runs skip reopening
	/// the bundle and play the file through LoadBussinessAudio.
	/// </summary>
	IEnumerator LoadABAudioAsset(int index,string path,Action SuccessAct,Action FailAct) {
		if (File.Exists (path + "audio.mp3")) {
			Debug.Log ("音频已存在");
			new Task (this.LoadBussinessAudio (index, "file:///" + path + "audio.mp3", 
				null,
				null, SuccessAct, FailAct), true);
		} else {
			Debug.Log ("音频不存在");
			string bundleurl = "file:///" + path;
			WWW asset = new WWW(bundleurl);
			yield return asset;

			int spindex = path.LastIndexOf ('/');
			string savename = path.Substring (spindex);
			string savepath = path.Remove (spindex);
			try {
				Directory.CreateDirectory (savepath);
				TextAsset atxt = asset.assetBundle.LoadAsset ("audio.bytes") as TextAsset;
				byte[] audiobytes = atxt.bytes;
				File.WriteAllBytes (savepath + savename + "audio.mp3", audiobytes);
				new Task (this.LoadBussinessAudio (index, "file:///" + path + "audio.mp3",
					null,
					null, SuccessAct, FailAct), true);
				asset.assetBundle.Unload (false);
			} catch {
				if (FailAct != null)
					FailAct ();
			}
		}
	}

	/// <summary>
	/// Writes the file before recording its path, so Video only ever points at a file that has been
	/// written. The path is recorded only when AutoLoading is set.
	/// </summary>
	IEnumerator LoadVideo(int index, string url, string savePath,
		string saveFileName,
		Action SuccessAct,
		Action FailAct) {

		yield return new WaitForEndOfFrame ();


		QiniuInterface Qiniu = new QiniuInterface();
		Qiniu.DownloadFinished += ((sender, e) => {

			if (!string.IsNullOrEmpty (savePath)) {
				Directory.CreateDirectory (savePath);
				File.WriteAllBytes (savePath + saveFileName, e.rawBytes);
			}
			if (DownloadList[index].AutoLoading) {
				DownloadList[index].Video = savePath + saveFileName;
			}

			if (SuccessAct != null)
				SuccessAct ();
		});
		Qiniu.DownloadProgress += ((sender, e) => {
			this.Progress(index, e.progressPercent * 0.01f);
		});
		Qiniu.DownloadFailure += ((sender, e) => {
			Debug.Log("下载图片失败" + e.StatusCode + ":" + e.Error + "<<" + url);
			if (FailAct != null)
				FailAct ();
		});
		Qiniu.DownloadFile(new Uri(url));
		QiniuIFList.Add(Qiniu);
	}

	IEnumerator LoadABVideo(int index, string url, string savePath,
		string saveFileName,
		Action SuccessAct,
		Action FailAct) {

		yield return new WaitForEndOfFrame ();


		QiniuInterface Qiniu = new QiniuInterface();
		Qiniu.DownloadFinished += ((sender, e) => {
			if (!string.IsNullOrEmpty (savePath)) {
				Directory.CreateDirectory (savePath);
				File.WriteAllBytes (savePath + saveFileName, e.rawBytes);
			}
			if (DownloadList[index].AutoLoading)
				new Task (this.LoadABVideoAsset (index, savePath + saveFileName, SuccessAct, FailAct), true);
			else
			if (SuccessAct != null)
				SuccessAct ();
		});
		Qiniu.DownloadFailure += ((sender, e) => {
			Debug.Log("下载模型失败" + e.StatusCode + ":" + e.Error);
			if (FailAct != null)
				FailAct ();
		});
		Qiniu.DownloadProgress += ((sender, e) => {
			this.Progress(index, e.progressPercent * 0.01f);
		});
		Qiniu.DownloadFile(new Uri(url));
		QiniuIFList.Add(Qiniu);
	}

	/// <summary>
	/// Caches the extracted clip as path + "video.mp4". Video receives only that path; nothing is
	/// decoded here.
	/// </summary>
	IEnumerator LoadABVideoAsset(int index,string path,Action SuccessAct,Action FailAct) {
		if (File.Exists (path + "video.mp4")) {
			Debug.Log ("视频已存在");
			if (DownloadList[index].AutoLoading) {
				DownloadList[index].Video = path + "video.mp4";
			}
			if (SuccessAct != null)
				SuccessAct ();
		} else {
			Debug.Log ("视频不存在");
			string bundleurl = "file:///" + path;
			WWW asset = new WWW(bundleurl);
			yield return asset;

			int spindex = path.LastIndexOf ('/');
			string savename = path.Substring (spindex);
			string savepath = path.Remove (spindex);
			try {
				Directory.CreateDirectory (savepath);
				TextAsset vtxt = asset.assetBundle.LoadAsset ("video.bytes") as TextAsset;
				byte[] videobytes = vtxt.bytes;
				File.WriteAllBytes (savepath + savename + "video.mp4", videobytes);
				if (DownloadList[index].AutoLoading) {
					DownloadList[index].Video = path + "video.mp4";
				}
				// SuccessAct can start the next item before this bundle is unloaded on the
				// following line.
				if (SuccessAct != null)
					SuccessAct ();
				asset.assetBundle.Unload (false);
			} catch {
				if (FailAct != null)
					FailAct ();
			}
		}
	}

	/// <summary>
	/// Saves the downloaded bundle, then loads it from disk through LoadAsset when AutoLoading is
	/// set. LoadAsset alone decides success in that case.
	/// </summary>
	IEnumerator LoadModel(int index, string url, string savePath,
		string saveFileName,
		Action SuccessAct,
		Action FailAct) {
		yield return new WaitForEndOfFrame ();

		QiniuInterface Qiniu = new QiniuInterface();
		Qiniu.DownloadFinished += ((sender, e) => {

			if (!string.IsNullOrEmpty (savePath)) {
				Directory.CreateDirectory (savePath);
				File.WriteAllBytes (savePath + saveFileName, e.rawBytes);
			}

			if (DownloadList[index].AutoLoading)
				new Task (this.LoadAsset (index, "file:///" + savePath + saveFileName, SuccessAct, FailAct), true);
			else
				if (SuccessAct != null)
					SuccessAct ();
		});
		Qiniu.DownloadFailure += ((sender, e) => {
			Debug.Log("下载模型失败" + e.StatusCode + ":" + e.Error);
			if (FailAct != null)
				FailAct ();
		});
		Qiniu.DownloadProgress += ((sender, e) => {
			this.Progress(index, e.progressPercent * 0.01f);
		});
		Qiniu.DownloadFile(new Uri(url));
		QiniuIFList.Add(Qiniu);
	}

	/// <summary>
	/// Loads the AssetBundle at bundleurl into Model. The bundle stays loaded until Clear unloads
	/// it. A null or unreadable bundle throws inside the try and reaches FailAct.
	/// </summary>
	IEnumerator LoadAsset(int index, string bundleurl, Action SuccessAct, Action FailAct) {
		WWW asset = new WWW(bundleurl);

		yield return asset;

		try {
			// If Stop ran during loading, the bundle is released and neither callback runs, which
			// ends the chain quietly.
			if (this.State == DownloadState.Stop) {
				asset.assetBundle.Unload (false);
				yield break;
			}
			DownloadList[index].Model = asset.assetBundle;
			if (SuccessAct != null)
				SuccessAct ();
		} catch {
			if (FailAct != null)
				FailAct ();
		}
	}

	/// <summary>
	/// Same pattern as LoadModel, but extraction goes through LoadCarveImageAsset.
	/// </summary>
	IEnumerator LoadCarveImage(int index, string url, string savePath,
		string saveFileName,
		Action SuccessAct,
		Action FailAct) {

		yield return new WaitForEndOfFrame ();


		QiniuInterface Qiniu = new QiniuInterface();
		Qiniu.DownloadFinished += ((sender, e) => {

			if (!string.IsNullOrEmpty (savePath)) {
				Directory.CreateDirectory (savePath);
				File.WriteAllBytes (savePath + saveFileName, e.rawBytes);
			}
			if (DownloadList[index].AutoLoading)
				new Task (this.LoadCarveImageAsset (index, savePath + saveFileName, SuccessAct, FailAct), true);
			else
			if (SuccessAct != null)
				SuccessAct ();
		});
		Qiniu.DownloadFailure += ((sender, e) => {
			Debug.Log("下载模型失败" + e.StatusCode + ":" + e.Error);
			if (FailAct != null)
				FailAct ();
		});
		Qiniu.DownloadProgress += ((sender, e) => {
			this.Progress(index, e.progressPercent * 0.01f);
		});
		Qiniu.DownloadFile(new Uri(url));
		QiniuIFList.Add(Qiniu);
	}

	/// <summary>
	/// Needs both path + "video" and path + "audio.mp3". If either is missing, both are
	/// re-extracted from the bundle. Video is set without checking AutoLoading, and SuccessAct is
	/// passed on to LoadBussinessAudio, so it fires once the audio loads.
	/// </summary>
	IEnumerator LoadCarveImageAsset(int index,string path,Action SuccessAct,Action FailAct) {
		if (File.Exists (path + "video") && File.Exists(path + "audio.mp3")) {
			Debug.Log ("音频和视频已存在");
			DownloadList [index].Video = path + "video";
			new Task (this.LoadBussinessAudio (index, "file:///" + path + "audio.mp3",
				null,
				null, SuccessAct, FailAct), true);
		} else {
			Debug.Log ("音频和视频不存在");
			string bundleurl = "file:///" + path;
			WWW asset = new WWW(bundleurl);
			yield return asset;

			int spindex = path.LastIndexOf ('/');
			string savename = path.Substring (spindex);
			string savepath = path.Remove (spindex);
			try {
				Directory.CreateDirectory (savepath);

				TextAsset vtxt = asset.assetBundle.LoadAsset ("video.bytes") as TextAsset;
				byte[] videobytes = vtxt.bytes;
				File.WriteAllBytes (savepath + savename + "video", videobytes);

				TextAsset atxt = asset.assetBundle.LoadAsset ("audio.bytes") as TextAsset;
				byte[] audiobytes = atxt.bytes;
				File.WriteAllBytes (savepath + savename + "audio.mp3", audiobytes);

				// Equals path + "video", the same file the first check looks for.
				DownloadList [index].Video = savepath + savename + "video";
				new Task (this.LoadBussinessAudio (index, "file:///" + path + "audio.mp3",
					null,
					null, SuccessAct, FailAct), true);
				asset.assetBundle.Unload (false);
			} catch {
				if (FailAct != null)
					FailAct ();
			}
		}
	}
}
