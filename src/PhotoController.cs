/*
 * Loads images from a URL or a cache file into a Texture2D, optionally onto a UITexture, and also
 * captures, crops, saves and picks photos. Every LoadTexture overload goes through Load. Load
 * reads the cache file when both saveDir and fileName are given and the file exists. Otherwise it
 * downloads with WWW and writes the bytes back only if they decode. The loaders are enumerators,
 * so nothing happens until the caller runs them as coroutines. The upload menu wraps the camera
 * and gallery pickers, cropping camera shots to a centred square on request.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 图片控制：网络/本地图片加载与缓存、截图、裁剪、保存到相册、上传图片的选择菜单
/// 协程由调用者通过 Task 或 StartCoroutine 运行
/// </summary>
public class PhotoController
{
	/// <summary>
	/// Created on first access to Instance; the class keeps no per-instance state.
	/// </summary>
	private static PhotoController _Instance;

	public static PhotoController Instance
	{
		get
		{
			if (_Instance == null) {
				_Instance = new PhotoController ();
			}
			return _Instance;
		}
	}

	#region 加载图片
	/// <summary>
	/// 加载图片到UITexture
	/// </summary>
	/// <param name="url">网络地址或 file:// 本地路径</param>
	/// <param name="tex">显示的UITexture</param>
	/// <param name="onFinished">完成回调</param>
	/// <param name="onFailed">失败回调</param>
	/// <param name="stopIfTexGone">加载完成前UITexture已被删除时放弃(不回调)</param>
	public IEnumerator LoadTexture (string url, UITexture tex, Action onFinished = null, Action onFailed = null, bool stopIfTexGone = true)
	{
		// saveDir and fileName are null, so Load skips the cache and always downloads.
		return LoadToUITexture (url, null, null, tex, onFinished, onFailed, stopIfTexGone);
	}

	/// <summary>
	/// 加载图片到UITexture，并缓存到本地文件(本地文件存在时直接读取)
	/// </summary>
	public IEnumerator LoadTexture (string url, string saveDir, string fileName, UITexture tex, Action onFinished = null, Action onFailed = null, bool stopIfTexGone = true)
	{
		// The cache path is saveDir + fileName by plain concatenation, so saveDir needs its
		// trailing separator; an empty saveDir or fileName disables caching.
		return LoadToUITexture (url, saveDir, fileName, tex, onFinished, onFailed, stopIfTexGone);
	}

	/// <summary>
	/// 只下载图片到本地文件
	/// </summary>
	public IEnumerator LoadTexture (string url, string saveDir, string fileName, Action onFinished = null, Action onFailed = null)
	{
		// Only the callbacks report the outcome; the decoded texture itself is dropped here.
		return Load (url, saveDir, fileName, (Texture2D result) => {
			if (result != null) {
				if (onFinished != null) {
					onFinished ();
				}
			} else if (onFailed != null) {
				onFailed ();
			}
		});
	}

	/// <summary>
	/// 加载图片并返回Texture2D
	/// </summary>
	public IEnumerator LoadTexture (string url, Action<Texture2D> onFinished, Action onFailed)
	{
		// No cache location is passed, so every call downloads again.
		return Load (url, null, null, (Texture2D result) => {
			if (result != null) {
				if (onFinished != null) {
					onFinished (result);
				}
			} else if (onFailed != null) {
				onFailed ();
			}
		});
	}

	/// <summary>
	/// Yielding Load's enumerator makes a Unity coroutine run it to completion first; the texture
	/// comes back through the closure.
	/// </summary>
	IEnumerator LoadToUITexture (string url, string saveDir, string fileName, UITexture tex, Action onFinished, Action onFailed, bool stopIfTexGone)
	{
		Texture2D result = null;
		yield return Load (url, saveDir, fileName, (Texture2D t) => result = t);
		// Checked after the wait: if the UITexture was destroyed meanwhile and stopIfTexGone is
		// set, neither callback fires, not even onFailed.
		if (!tex && stopIfTexGone) {
			yield break;
		}
		if (result == null) {
			if (onFailed != null) {
				onFailed ();
			}
			yield break;
		}
		// A missing tex gets this far only when stopIfTexGone is false; onFinished still fires
		// then.
		if (tex) {
			tex.mainTexture = result;
		}
		if (onFinished != null) {
			onFinished ();
		}
	}

	// 有缓存文件时读取文件，否则下载(给出缓存位置时保存)，图片无法解析时返回null
	IEnumerator Load (string url, string saveDir, string fileName, Action<Texture2D> done)
	{
		// Caching needs both parts, e.g. saveDir "/data/img/" with fileName "a.jpg" uses the file
		// "/data/img/a.jpg".
		bool cache = !string.IsNullOrEmpty (saveDir) && !string.IsNullOrEmpty (fileName);
		if (cache && File.Exists (saveDir + fileName)) {
			// If the cached file does not decode, done gets null and the URL is not tried.
			done (ToTexture (File.ReadAllBytes (saveDir + fileName)));
			yield break;
		}

		WWW www = new WWW (url);
		yield return www;
		// A non-empty error means failure; every path through Load calls done exactly once, so
		// waiting callers always resume.
		if (!string.IsNullOrEmpty (www.error)) {
			Debug.Log ("图片下载失败:" + url + " " + www.error);
			www.Dispose ();
			done (null);
			yield break;
		}

		Texture2D result = ToTexture (www.bytes);
		// Only bytes that decode are written, unchanged, so an error page or broken image is not
		// stored; CreateDirectory does nothing if the folder exists.
		if (result != null && cache) {
			Directory.CreateDirectory (saveDir);
			File.WriteAllBytes (saveDir + fileName, www.bytes);
		}
		www.Dispose ();
		done (result);
	}

	static Texture2D ToTexture (byte[] bytes)
	{
		// The 2x2 size is only a start: LoadImage resizes the texture to the decoded image.
		Texture2D tex = new Texture2D (2, 2);
		if (bytes == null || bytes.Length == 0 || !tex.LoadImage (bytes)) {
			return null;
		}
		return tex;
	}
	#endregion

	#region 截图
	/// <summary>
	/// 相机截图
	/// </summary>
	/// <param name="cam">截图的相机</param>
	/// <param name="rect">截取的屏幕区域</param>
	public static Texture2D CaptureCamera (Camera cam, Rect rect)
	{
		// ReadPixels takes rect in pixels from the bottom-left of this screen-sized target, so
		// rect must lie within Screen.width by Screen.height.
		RenderTexture rt = new RenderTexture (Screen.width, Screen.height, 24);
		cam.targetTexture = rt;
		cam.Render ();
		// ReadPixels reads from RenderTexture.active, so this must be set before the read.
		RenderTexture.active = rt;

		Texture2D shot = new Texture2D ((int)rect.width, (int)rect.height, TextureFormat.RGB24, false);
		shot.ReadPixels (rect, 0, 0);
		shot.Apply ();

		// Restores the camera and active target so later rendering goes to the screen again; the
		// caller owns the returned texture.
		cam.targetTexture = null;
		RenderTexture.active = null;
		UnityEngine.Object.Destroy (rt);
		return shot;
	}

	/// <summary>
	/// 全屏截图(在帧末尾读取屏幕)
	/// </summary>
	public static IEnumerator CaptureScreen (Rect rect, Action<Texture2D> onFinished)
	{
		// The screen buffer is complete only at the end of the frame; this must run as a coroutine
		// on a MonoBehaviour.
		yield return new WaitForEndOfFrame ();
		Texture2D shot = new Texture2D ((int)rect.width, (int)rect.height, TextureFormat.RGB24, false);
		shot.ReadPixels (rect, 0, 0);
		shot.Apply ();
		if (onFinished != null) {
			onFinished (shot);
		}
	}

	/// <summary>
	/// 截取图片中的区域
	/// </summary>
	public static Texture2D GetTextureFromTexture (Texture2D source, Rect rect)
	{
		// Coordinates are truncated to ints from the bottom-left; the region must lie inside
		// source, source must be readable, and alpha is dropped by RGB24.
		Texture2D tex = new Texture2D ((int)rect.width, (int)rect.height, TextureFormat.RGB24, false);
		tex.SetPixels (source.GetPixels ((int)rect.x, (int)rect.y, (int)rect.width, (int)rect.height));
		tex.Apply ();
		return tex;
	}
	#endregion

	#region 保存到相册
	public IEnumerator SavePictureFileToGallery (Texture2D tex, Action onFinished)
	{
		string dir = Application.persistentDataPath + "/Gallery/";
		Directory.CreateDirectory (dir);
		// The file is written before the yield; the one-frame yield only delays onFinished. Names
		// carry the time down to milliseconds.
		File.WriteAllBytes (dir + "Mimi_" + DateTime.Now.ToString ("yyyyMMddHHmmssfff") + ".png", tex.EncodeToPNG ());
		yield return null;
		if (onFinished != null) {
			onFinished ();
		}
	}
	#endregion

	#region 上传图片菜单
	/// <summary>
	/// 显示 拍照/相册 选择菜单，选取的图片显示到target
	/// </summary>
	/// <param name="target">显示图片的UITexture</param>
	/// <param name="crop">拍照的图片裁剪为居中的正方形(相册图片由系统裁剪)</param>
	/// <param name="onToCapture">打开相机时</param>
	/// <param name="onToGallery">打开相册时</param>
	/// <param name="onFinished">图片设置完成</param>
	/// <param name="onCaptureCanceled">取消拍照</param>
	/// <param name="onGalleryCanceled">取消相册选择</param>
	public void ShowUploadPicMenu (UITexture target, bool crop, Action onToCapture = null, Action onToGallery = null, Action onFinished = null, Action onCaptureCanceled = null, Action onGalleryCanceled = null)
	{
		// Cancel paths bypass this lambda, so target keeps its old texture and onFinished does not
		// fire.
		ShowUploadPicMenuMM (crop, onToCapture, onToGallery, (Texture2D tex) => {
			target.mainTexture = tex;
			if (onFinished != null) {
				onFinished ();
			}
		}, onCaptureCanceled, onGalleryCanceled);
	}

	/// <summary>
	/// 显示 拍照/相册 选择菜单，返回选取的图片
	/// </summary>
	public void ShowUploadPicMenuMM (bool crop, Action onToCapture, Action onToGallery, Action<Texture2D> onFinished, Action onCaptureCanceled = null, Action onGalleryCanceled = null)
	{
		//相册返回的消息发送到名为 TextureSupervise 的物体
		if (!TextureSupervise._Instance && !GameObject.Find ("TextureSupervise")) {
			// Made only when neither the singleton nor an object of that name exists, and kept
			// across scene loads.
			GameObject go = new GameObject ("TextureSupervise");
			go.AddComponent<TextureSupervise> ();
			UnityEngine.Object.DontDestroyOnLoad (go);
		}

		// The entries' actions run only when the user picks one; this method returns at once.
		ShowSupervise._Instance.ShowPullUpMenu (new List<Menu> () {
			new Menu ("拍照", () => {
				if (onToCapture != null) {
					onToCapture ();
				}
				CreateTexture tool = new CreateTextureFactory ().Create_Texture ();
				// onFinished is called without a null check here, so it must be non-null; crop
				// affects only camera shots.
				tool.Init (false, (Texture2D tex) => onFinished (crop ? CutSquare (tex) : tex), onCaptureCanceled);
				tool.Create_FromCapture ();
			}),
			new Menu ("从相册选择", () => {
				if (onToGallery != null) {
					onToGallery ();
				}
				TextureSupervise._Instance.GetTexture_FromGallary (false, onFinished, onGalleryCanceled);
			}),
		});
	}

	// 居中的正方形
	static Texture2D CutSquare (Texture2D tex)
	{
		// E.g. 1280x720 gives side 720 and origin (280, 0), the middle 720x720; an odd difference
		// rounds down by integer division.
		int side = Mathf.Min (tex.width, tex.height);
		return GetTextureFromTexture (tex, new Rect ((tex.width - side) / 2, (tex.height - side) / 2, side, side));
	}
	#endregion
}
