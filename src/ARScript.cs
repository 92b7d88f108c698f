/*
 * Wraps a native markerless AR tracking plugin and an Android Java helper class for a Unity scene.
 * It opens the device camera, shares a background video texture with the plugin, renders each
 * frame and reads back the matrices of tracked markers, which callers use to place models. The
 * calls fit the order initCamera, initAR, startAR, then processAR or renderBackground every frame.
 * initCamera must come first because it creates the frame buffer, texture and screenshot slots
 * that later calls use. The mvm array, refilled by every native render call, is the state read by
 * isTrackingMarker and transformModel. On Android, marker files are unpacked from the app package
 * into the persistent data path according to a version.xml listing, and screenshots are polled
 * until their files appear so the Java side can be told.
 */
using UnityEngine;
using System.Runtime.InteropServices;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

public class ARScript
{

	private const float CAMERA_FOV_X = 60.0f; // camera field of view angle

	private const int MAX_CONCURRENT_MARKERS = 6;

	/// <summary>
	/// Sequential layout with 4-byte packing keeps the fields in declaration order; in this class
	/// the struct is filled by initCamera and getCameraFrame.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 4)]

	public struct CameraFrame
	{
		public int width;
		public int height;

		public enum ColorFormat
		{
			GREYSCALE,
		};

		public ColorFormat colorFormat;
		/// <summary>
		/// One byte per pixel in the greyscale format, so initCamera sizes it to width times
		/// height: 640 x 480 = 307200 bytes at the default size.
		/// </summary>
		public byte[] data;
	};

	/// <summary>
	/// Results come back through caller-allocated arrays marked In, Out, so each managed array must
	/// already be large enough for what the plugin writes into it.
	/// </summary>
	[DllImport("armarkerless")]
	private static extern void AR_Init (int frameWidth, int frameHeight, int concurrentCount);

	[DllImport("armarkerless")]
	private static extern void AR_InitExternalTexture (int frameWidth, int frameHeight, int photoWidth, int photoHeight, [In, Out] IntPtr[] texIds);

	[DllImport("armarkerless")]
	private static extern int AR_LoadMarkerFile (string imageFile);

	[DllImport("armarkerless")]
	private static extern int AR_LoadFrameMarker (int markerId);

	[DllImport("armarkerless")]
	private static extern void AR_UnloadMarker (int markerId);

	[DllImport("armarkerless")]
	private static extern void AR_RenderFrame (bool hires, [In, Out] float[] resultArray);

	[DllImport("armarkerless")]
	private static extern void AR_RenderBackgroundFrame (bool hires);
	
	[DllImport("armarkerless")]
	private static extern void AR_Process ();

	[DllImport("armarkerless")]
	private static extern void AR_PauseProcessing ();

	[DllImport("armarkerless")]
	private static extern void AR_StopProcessing ();

	[DllImport("armarkerless")]
	private static extern int AR_GetMatrixArray ([In, Out] float[] resultArray);
	
	[DllImport("armarkerless")]
	private static extern void AR_GetMessage (StringBuilder dest);

	[DllImport("armarkerless")]
	private static extern bool AR_ToggleLockedScene ();

	[DllImport("armarkerless")]
	private static extern int AR_LoadPreprocessedImage (string dataFile);

	[DllImport("armarkerless")]
	private static extern void AR_CopyCameraImage ([In, Out] byte[] imageBuffer);

	[DllImport("armarkerless")]
	private static extern int AR_QualifyImageFile(string imageFile);

	[DllImport("armarkerless")]
	private static extern void AR_InitQualifying(int frameWidth, int frameHeight);

	[DllImport("armarkerless")]
	private static extern void AR_SetQualifyArea(float left, float right, float top, float bottom);


	/* ---------- The AR script ---------- */
	private PhotoScript photoScript = null;  /* Script to handle the screenshot to photo album */

	private PhotoSize photoSize = new PhotoSize();
	private string[] targetFilenames = null; // the stored placeholder for screenshots to be written
	public bool backCamera = true;   /* The camera option value */
	private bool isHiresBg = false;  /* Flag whether background is high res (used when taking screenshot) */
	/// <summary>
	/// Render result buffer: element 0 holds the tracked count, then up to 6 blocks of 17 floats,
	/// each 16 matrix values followed by the marker id; the second marker's id sits at index 1 + 17
	/// + 16 = 34.
	/// </summary>
	private float[] mvm = new float[1 + 17 * 6];
	/// <summary>
	/// Holds one 17-float block copied out of mvm, which transformModel hands to ModelTransformer.
	/// </summary>
	private float[] singleMvm = new float[1 + 16];

	private AudioSource shutter; /* For the camera shutter sound */
	/// <summary>
	/// Marker count from the last render call; it bounds how many mvm blocks the lookup methods
	/// read and stays unchanged until the next render.
	/// </summary>
	private int trackedCount = 0; 
	
	private ModelTransformer modelTransformer = new ModelTransformer();
	private GameObject backgroundPlane = null;

	/// <summary>
	/// Defaults that initCamera uses to size the frame buffer and textures; enableCamera overwrites
	/// both with the size the Java side reports from openCamera.
	/// </summary>
	private int cameraWidth = 640;
	private int cameraHeight = 480;

	private bool arEnabled = false;
	private bool cameraEnabled = false;
	/// <summary>
	/// Mirrors the native lock state as last returned by AR_ToggleLockedScene.
	/// </summary>
	private bool sceneLocked = false;

	/// <summary>
	/// Native id of the camera texture returned by AR_InitExternalTexture; the shared Unity texture
	/// is rebound to it.
	/// </summary>
	private IntPtr curTex;

	private CameraFrame cameraFrame;

    public ARScript()
    {

    }

	/*
	 * Create the camera, setup the camera rendering with the background texture.
	 */
	static Texture2D tex = null;
	/// <summary>
	/// The static tex field is shared by all instances and created only once by the background
	/// renderer setup. initCamera must run before processAR, takePhoto or getCameraFrame, because
	/// it creates the screenshot slots and frame buffer those methods use.
	/// </summary>
	public void initCamera (PhotoScript pScript, GameObject bgPlane, AudioSource shutterSound)
	{
		Debug.Log("initCamera begin");

		photoScript = pScript;

		// The Java helper is initialised with the stored camera size, which at this point is still
		// the default.
		using (AndroidJavaClass obj = new AndroidJavaClass("org.qualeza.markerless.unity.ARMarkerlessTracking"))

        {
		  obj.CallStatic("initialize", cameraWidth, cameraHeight);
		}

		if (photoScript != null)
		{
			photoScript.setAndroidPhotoSize ();
		}

		cameraFrame = new CameraFrame ();
		cameraFrame.width = cameraWidth;
		cameraFrame.height = cameraHeight;
		cameraFrame.data = new byte[cameraWidth * cameraHeight];

		// Ten slots for screenshot paths waiting for their files; an empty string marks a free
		// slot, and every slot must be non-null because writeScreenshot reads Length on each.
		targetFilenames = new string[10];
		for (int i=0; i<targetFilenames.Length; i++)
		{
			targetFilenames[i] = "";
		}

		backgroundPlane = bgPlane;
		shutter = shutterSound;

		// create the video texture and share it with the native plugin
		CreateBackgroundTextureAndPassToPlugin ();
	}
	
	/// <summary>
	/// Loads the Java library and initialises the native tracker for up to concurrentCount
	/// simultaneous markers. Any exception, including one thrown while preloading markers, makes it
	/// return false. A preload that merely returns false is only logged and still yields true.
	/// </summary>
	public bool initAR (int concurrentCount)
	{
		try {
			using (AndroidJavaClass obj = new AndroidJavaClass("org.qualeza.markerless.unity.ARMarkerlessTracking"))

			{
				obj.CallStatic("initLib");
			}
			
			AR_Init (cameraWidth, cameraHeight, concurrentCount);

			// Marker preloading reads from the Android app package, so it runs only on that
			// platform.
			if (Application.platform == RuntimePlatform.Android && !preLoadMarkers())
			{
				Debug.LogError("Fail to preload markers");
			}

			return true;
		} catch {
			return false;
		}
	}

	/// <summary>
	/// Setup for the image-quality mode: loads the Java library and initialises the native quality
	/// checker with the current camera size instead of the tracker.
	/// </summary>
	public void initQualifying()
	{
		using (AndroidJavaClass obj = new AndroidJavaClass("org.qualeza.markerless.unity.ARMarkerlessTracking"))
        {
			obj.CallStatic("initLib");
		}

		AR_InitQualifying(cameraWidth, cameraHeight);
	}

	/// <summary>
	/// Returns true only on Android and only when the marker already exists under
	/// persistentDataPath/sceneName. It copies nothing itself and depends on preLoadMarkers having
	/// unpacked the file; on other platforms it always returns false.
	/// </summary>
	private bool UnpackMarkerImage (string markerFile, string persistentDataPath, string sceneName)
	{
		if (Application.platform == RuntimePlatform.Android)
		{
			
			Debug.Log("Check if file exist: " + Application.persistentDataPath + "/" + sceneName + "/" + markerFile);

			if ( File.Exists( Application.persistentDataPath + "/" + sceneName + "/" + markerFile ) )
			{
				Debug.Log("file already exist.");
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Resolves the marker path by source type and loads it natively, returning the plugin's marker
	/// id, or -1 when the source type is unknown or an asset marker is absent. For asset marker
	/// "logo.png" in scene "Main", the path becomes persistentDataPath/Main/logo.png.
	/// </summary>
	public int loadImageMarker (string markerFile, 
					SourceType sourceType)
	{
		string markerPath = string.Empty;
		if (sourceType == SourceType.FILE_MARKER)
		{
			markerPath = markerFile;
		}
		else if (sourceType == SourceType.ASSEST_MARKER)
		{
			string sceneName = Application.loadedLevelName;
			string persistentDataPath = Application.persistentDataPath;
			persistentDataPath = Application.persistentDataPath + "/" + sceneName;
			
			markerPath = persistentDataPath + "/" + markerFile;
			Debug.Log("Unpack asset marker: " + markerFile);
			if ( !UnpackMarkerImage(markerFile, persistentDataPath, sceneName) )
			{
				Debug.LogError("Error loading marker: " + markerFile);
				return -1;
			}
		}
		else if (sourceType == SourceType.DOWNLOAD_MARKER)
		{
			markerPath = markerFile;
		}
		else {
			return -1;
		}

		// The choice goes by the file name, not the resolved path: a name ending in ".dat" is
		// loaded as preprocessed data, and anything else as an image.
		if (markerFile.EndsWith(".dat"))
		{
			Debug.Log("Pass marker Url into native site");
			return AR_LoadPreprocessedImage (markerPath);
		}
		else
		{
			return AR_LoadMarkerFile (markerPath);
		}
	}

	/// <summary>
	/// Accepts ids 0 through 512 inclusive. "42" loads marker 42; "600" and "-1" fail the range
	/// check; "abc" hits the format handler; "99999999999" hits the overflow handler. Each
	/// rejection returns -1, and a null string converts to 0.
	/// </summary>
	public int loadFrameMarker (string markerStr)
	{
		int markerId = -1;
		try
		{
			markerId = Convert.ToInt32(markerStr);
		}
		catch (System.OverflowException)
		{
			Debug.Log(String.Format(@"{0} is outside the range of the Int32 type.", markerStr));
			return -1;
		}
		catch (System.FormatException)
		{
			Debug.Log(String.Format(@"The {0} value '{1}' is not in a recognizable format.", markerStr.GetType().Name, markerStr));
			return -1;
		}

		if ((markerId < 0) || (markerId > 512))
		{
			Debug.Log(String.Format(@"{0} is outside the valid frame marker ids.", markerId));
			return -1;
		}

		return AR_LoadFrameMarker (markerId);
	}

	public void unloadMarker (int markerId)
	{
		Debug.Log( "Unloading marker: " + markerId );
		AR_UnloadMarker (markerId);
	}

	/*
	 * On start, enable the AR.  
	 */
	public void startAR ()
	{
		// Processing is resumed before the camera is opened; opening the camera also refreshes
		// cameraWidth and cameraHeight.
		Debug.Log ("starting AR");
		arEnabled = true;
		enableProcessing(true);
		enableCamera (true);
		cameraEnabled = true;
		Debug.Log ("AR processing started");
	}

	/// <summary>
	/// Creates the shared external texture once, as RGB565 with two bytes per pixel, so a 640 x 480
	/// frame needs a 614400-byte zero buffer. The YUVMaterial shader then receives the image size
	/// and this texture.
	/// </summary>
	void setYUVBackgroundRenderer(GameObject previewPlane)
	{
		if (tex == null)
		{
			tex = Texture2D.CreateExternalTexture(cameraWidth, cameraHeight, TextureFormat.RGB565, false, false, IntPtr.Zero);
			tex.filterMode = FilterMode.Point;
			byte[] data = new byte[cameraWidth*cameraHeight*2];
			for (int i=0; i<cameraWidth*cameraHeight*2; i++)
				data[i] = 0;
			tex.LoadRawTextureData(data);
			tex.Apply();
		}

		Debug.Log("renderer size: "+cameraWidth.ToString()+", "+cameraHeight.ToString());

        previewPlane.GetComponent<Renderer>().material = Resources.Load("YUVMaterial") as Material;
		previewPlane.GetComponent<Renderer>().material.SetFloat("_ImageWidth", cameraWidth);
		previewPlane.GetComponent<Renderer>().material.SetFloat("_ImageHeight", cameraHeight);
		previewPlane.GetComponent<Renderer>().material.SetTexture("_InputTexture", tex);
	}

	/// <summary>
	/// RGBA variant: creates the shared texture with trilinear filtering if none exists and sets it
	/// as the main texture of the VideoTexture material. Because tex is static and made once,
	/// whichever setup runs first fixes its format.
	/// </summary>
	void setRGBBackgroundRenderer(GameObject previewPlane)
	{
		if (tex == null)
		{
			tex = Texture2D.CreateExternalTexture(cameraWidth, cameraHeight, TextureFormat.RGBA32, false, false, IntPtr.Zero);
			tex.filterMode = FilterMode.Trilinear;
			tex.Apply();
		}

		previewPlane.GetComponent<Renderer>().material = Resources.Load("VideoTexture") as Material;
		previewPlane.GetComponent<Renderer>().material.mainTexture = tex;
	}

	/// <summary>
	/// Gives the plugin the camera and photo sizes and gets back two native texture ids. Index 0 is
	/// the camera preview, which the shared Unity texture is rebound to; index 1 is the photo
	/// texture, passed to the photo script. Without a photo script, the photo size falls back to
	/// the camera size.
	/// </summary>
	private void CreateBackgroundTextureAndPassToPlugin ()
	{
		setYUVBackgroundRenderer(backgroundPlane);

		int photoW = cameraWidth, photoH = cameraHeight;
		if (photoScript!=null)
		{
			photoW = photoScript.getPhotoWidth (); photoH = photoScript.getPhotoHeight ();
		}
		IntPtr[] texIds = new IntPtr[2];


		AR_InitExternalTexture (cameraWidth, cameraHeight, photoW, photoH, texIds);

		curTex = texIds [0];
		IntPtr photoTexId = texIds [1];

		Debug.Log ("curTex: " + curTex);
		tex.UpdateExternalTexture (curTex);

		if (photoScript!=null)
		{
			photoScript.setTexture (photoTexId);
		}
	}

	/// <summary>
	/// Per-frame update: renders at high resolution while a screenshot is pending or being taken,
	/// and stores the tracked count from mvm[0]. It writes the screenshot when the state asks for
	/// one, then polls for finished screenshot files.
	/// </summary>
	public void processAR ()
	{
		if (photoScript!=null)
		{
			PhotoScript.PhotoState photoState = photoScript.getState ();

			if (photoState == PhotoScript.PhotoState.WAIT_SCREENSHOT ||
				photoState == PhotoScript.PhotoState.TAKE_SCREENSHOT) {
				Debug.Log ("rendering hires");
				isHiresBg = true;
			} else {
				isHiresBg = false;
			}
		
			AR_RenderFrame (isHiresBg, mvm);
			trackedCount = (int)mvm [0];

			if (photoState == PhotoScript.PhotoState.TAKE_SCREENSHOT)
			{
				Debug.Log ("take screenshot");
				writeScreenshot ();
			}
		
			checkScreenshotTarget ();
		}
		else {
			isHiresBg = false;
			AR_RenderFrame (isHiresBg, mvm);
			trackedCount = (int)mvm [0];
		}


		// The native render changes GL state outside Unity, so Unity's cached state is reset
		// before Unity draws anything else.
		GL.InvalidateState();
	}

	/// <summary>
	/// Sets the quality area from the draggable panel size, renders once and returns the count the
	/// plugin writes into mvm[0].
	/// </summary>
	public int processQuality()
	{
		Debug.Log("set quality area");
		setQualifyArea(DraggableScript.getPanelWidth(), DraggableScript.getPanelHeight());
		Debug.Log("rendering");
		AR_RenderFrame (isHiresBg, mvm);
		int trackedNum = (int)mvm[0];
		GL.InvalidateState();
		return trackedNum;
	}

	public int processQuality(int width, int height)
	{
		setQualifyArea(width, height);
		AR_RenderFrame(isHiresBg, mvm);
		int trackedNum = (int)mvm[0];
		return trackedNum;
	}

	/// <summary>
	/// Toggles between landscape-left and portrait; any other current orientation, such as
	/// landscape-right, switches to landscape-left.
	/// </summary>
	public void changeOrientation()
	{
		if (Screen.orientation==ScreenOrientation.LandscapeLeft)
		{
			Screen.orientation = ScreenOrientation.Portrait;
		}
		else
		{
			Screen.orientation = ScreenOrientation.LandscapeLeft;
		}
	}

	public void setBackgroundPlaneTransform()
	{
		if (backgroundPlane == null) {
			return;
		}

		// compute the camera view angle using the screen size and camera distance
		ScreenOrientation orientation = Screen.orientation;
		// In landscape, the 60 degree horizontal angle becomes the vertical angle Unity uses: 2
		// atan(H tan 30° / W). For a 1920 x 1080 screen that is 2 atan(0.325), about 36 degrees.
		// Portrait uses 60 directly.
		if (orientation == ScreenOrientation.LandscapeRight || orientation == ScreenOrientation.LandscapeLeft) {
			Camera.main.fieldOfView = 360.0f * Mathf.Atan (Screen.height * Mathf.Tan (CAMERA_FOV_X * Mathf.Deg2Rad * 0.5f) / Screen.width) / Mathf.PI;
		} else {
			Camera.main.fieldOfView = CAMERA_FOV_X;
		}
		
		ARUtils.setVideoPlaneTransform (backgroundPlane, cameraWidth, cameraHeight, backCamera);

		// mirror the background plane if front camera
		if (Application.platform == RuntimePlatform.Android && !backCamera) {
			Vector3 backScale = backgroundPlane.transform.localScale;
			backScale.x *= -1;
			backgroundPlane.transform.localScale = backScale;
		}
	}

	/// <summary>
	/// Stops video playback and closes the camera before the native tracker is stopped; arEnabled
	/// keeps its value.
	/// </summary>
	public void stopProcessing ()
	{
		CommonVideoTexture.StopPlayback();
		enableCamera (false);
		cameraEnabled = false;
		AR_StopProcessing ();
	}

	/* --------------------------------------
	 * Functions for changing level/scene
	 * -------------------------------------- */
	public void changeScene ()
	{
		if (Application.levelCount == 1) {
			Debug.Log ("Only one scene available");
			return;
		}
		stopProcessing ();
		// Wraps to the first scene after the last: with 3 levels and level 2 loaded, (2 + 1) % 3
		// loads level 0.
		int nextSceneId = (Application.loadedLevel + 1) % Application.levelCount;
		Application.LoadLevel (nextSceneId);
	}

	/*
	 * Capture screenshot 
	 */
	public void takePhoto()
	{
		// With the back camera and a photo script, the photo pipeline does the capture; otherwise
		// the screen is captured directly.
		if (backCamera && photoScript != null)
		{
			photoScript.takePhoto();
		}
		else
		{
			writeScreenshot();
		}
	}

	/*
	 * Render background and toggle high res flag usingHiresBackground()
	 */	
	public void renderBackground()
	{
		// Without a photo script the state counts as idle, so only the high resolution flag is
		// cleared. Both screenshot states render the background at high resolution, but only
		// TAKE_SCREENSHOT also writes the file.
		PhotoScript.PhotoState photoState = photoScript != null ? photoScript.getState () : PhotoScript.PhotoState.IDLE;
		if (photoState == PhotoScript.PhotoState.WAIT_SCREENSHOT) {
			isHiresBg = true;
			AR_RenderBackgroundFrame (true);
		} else if (photoState == PhotoScript.PhotoState.TAKE_SCREENSHOT) {
			isHiresBg = true;
			AR_RenderBackgroundFrame (true);
			Debug.Log ("take screenshot");
			writeScreenshot ();
		} else {
			isHiresBg = false;
		}
	}

	/*
	 * Query flag showing whether rendered with high res background
	 */
	public bool usingHiresBackground()
	{
		return isHiresBg;
	}

	/*
	 * Check and process the screenshot target.
	 */
	private void checkScreenshotTarget()
	{
		// Screen captures land on disk later, so each pending path is polled every frame. Once its
		// file exists, the Java side is told to save it and the slot is freed for reuse.
		for (int i=0; i<targetFilenames.Length; i++)
		{
			var filepath = targetFilenames[i];
			if ( filepath!=null && filepath.Length>0  )
			{
				Debug.Log ("checking file existence  >> " + filepath);
				if ( File.Exists(filepath) )
				{
					Debug.Log ("The target file came out now!!! call back to native");
					using (AndroidJavaClass obj = new AndroidJavaClass("org.qualeza.markerless.unity.ARMarkerlessTracking"))
					{					
						obj.CallStatic("saveScreenshot", filepath);
					}
					targetFilenames[i] = "";
					filepath = "";
				}
			}
		}
	}

	/// <summary>
	/// The name joins a second-resolution timestamp with a random fraction and ends in ".png"; only
	/// the bare name is passed to the capture call.
	/// </summary>
	private void writeScreenshot ()
	{
		// Write screenshot (with camera frame) to file
		DateTime now = DateTime.Now;
		System.Random rand = new System.Random ();
		string name = ""+now.ToString("yyyyMMdd-HHmmss")  +"" + rand.NextDouble() + ".png";
		Debug.Log ("passing filename only " + name);
		Application.CaptureScreenshot(name);

		
		shutter.Play();

		// The full path is where the capture is expected to appear. It goes into the first empty
		// slot, and if all ten slots are taken it is not tracked.
		string target = Application.persistentDataPath +"/"+ name;

		string filepath = target;

		for (int i=0; i<targetFilenames.Length; i++)
		{
			if (targetFilenames[i].Length==0)
			{
				targetFilenames[i] = filepath;
				break;
			}
		}
	}

	/* Methods regarding the marker tracking */

	public bool isTrackingMarker (int markerId)
	{
		// Steps through mvm in 17-float blocks; with trackedCount 2 it compares the ids at indices
		// 17 and 34 with markerId.
		for (int i=0; i<trackedCount*17; i+=17)
		{
			if (mvm[1+i+16]==markerId)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Finds the first tracked block whose id equals markerId, copies its 17 floats into singleMvm
	/// and lets ModelTransformer place the model, passing the camera side. Returns false, leaving
	/// the model untouched, when the marker was not tracked in the last frame.
	/// </summary>
	public bool transformModel (Transform model, int markerId)
	{
		for (int i=0; i<trackedCount; i++)
		{
			int pos = i*17 + 1;
			if (mvm[pos+16] == markerId)
			{
				Array.Copy(mvm, pos, singleMvm, 0, 17);
				modelTransformer.transformModel(model, singleMvm, backCamera);
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Pauses or resumes the camera and processing only if each is enabled. The flags themselves
	/// are not changed, so resuming restores exactly what was running.
	/// </summary>
	public void applicationPause (bool pauseStatus)
	{
		if (cameraEnabled)
		{
			Debug.Log ("enable camera : " + pauseStatus);
			enableCamera (!pauseStatus);
		}
		
		if (arEnabled)
		{
			Debug.Log ("enable processing : " + pauseStatus);
			enableProcessing (!pauseStatus);
		}
	}

	/// <summary>
	/// Calls the plugin only when the state changes, so repeated calls with the same value do
	/// nothing natively.
	/// </summary>
	public void setAREnabled (bool enable)
	{
		if (!enable && arEnabled)
		{
			enableProcessing (false);
		}
		else if (enable && !arEnabled)
		{
			enableProcessing (true);
		}
		arEnabled = enable;
	}	

	/// <summary>
	/// Same transition rule as setAREnabled, applied to the camera.
	/// </summary>
	public void setCameraEnabled (bool enable)
	{
		if (!enable && cameraEnabled)
		{
			enableCamera (false);
		}
		else if (enable && !cameraEnabled)
		{
			enableCamera (true);
		}
		cameraEnabled = enable;
	}

	public void enableProcessing (bool enable)
	{
		if (enable)
		{
			AR_Process ();
		}
		else
		{
			AR_PauseProcessing ();
		}
	}

	/// <summary>
	/// Opening returns the actual preview size as a two-element array, width then height. It
	/// replaces the stored camera size used later by quality areas and the background plane
	/// transform.
	/// </summary>
	private void enableCamera (bool enable)
	{
		if (enable)
		{
			using (AndroidJavaClass obj = new AndroidJavaClass("org.qualeza.markerless.unity.ARMarkerlessTracking")) 
			{
				int[] obtainedSize = obj.CallStatic<int[]>("openCamera", backCamera);
				cameraWidth = obtainedSize[0];
				cameraHeight = obtainedSize[1];
				Debug.Log("Opened camera size: "+cameraWidth.ToString()+", "+cameraHeight.ToString());
			}
		}
		else
		{
			using (AndroidJavaClass obj = new AndroidJavaClass("org.qualeza.markerless.unity.ARMarkerlessTracking")) 
			{
				obj.CallStatic("closeCamera");
			}
		}
	}

	/* Call this method when the UI is pressed */
	public void switchCamera ()
	{
		// Unlock the scene as AR_Load functions would be called 
		// when the marker comes into view.
		if (sceneLocked) {
			toggleLockedScene();
		}
		// Processing is paused around the switch and resumed after it. The background plane's x
		// scale is negated on every switch, so the preview is mirrored for one camera and not the
		// other. backgroundPlane must be set, since it is used without a check.
		enableProcessing(false);
		backCamera = !backCamera;

		Vector3 backScale = backgroundPlane.transform.localScale;
		using (AndroidJavaClass obj = new AndroidJavaClass("org.qualeza.markerless.unity.ARMarkerlessTracking")) 
		{
			obj.CallStatic("switchCamera");
			backScale.x = -backScale.x; // for android

		}
		backgroundPlane.transform.localScale = backScale;
		enableProcessing(true);
	}

	public bool toggleLockedScene ()
	{
		sceneLocked = AR_ToggleLockedScene ();
		return sceneLocked;
	}

	public bool isSceneLocked () {
		return sceneLocked;
	}

	/// <summary>
	/// Builds a quad centred on the origin at z = 0.01 from triangles (0,1,2) and (0,2,3). The
	/// lower vertices take v = 1 and the upper ones v = 0, so the texture is flipped vertically.
	/// </summary>
	private Mesh createPlaneMesh (float width, float height)
	{
		float halfWidth = width * 0.5f;
		float halfHeight = height * 0.5f;
		Mesh mesh = new Mesh ();
		mesh.name = "ScriptedMesh";
		mesh.vertices = new Vector3[] {
			new Vector3 (-halfWidth, -halfHeight, 0.01f),
			new Vector3 (-halfWidth, halfHeight, 0.01f),
			new Vector3 (halfWidth, halfHeight, 0.01f),
			new Vector3 (halfWidth, -halfHeight, 0.01f)
		};
		
		mesh.uv = new Vector2[] {
			new Vector2 (0, 1),
			new Vector2 (0, 0),
			new Vector2 (1, 0),
			new Vector2 (1, 1),
		};
		mesh.triangles = new int[] { 0, 1, 2,
			0, 2, 3
		};
		mesh.RecalculateNormals ();
		return mesh;
	}

	/// <summary>
	/// Gives the plane a 16 by 9 unit quad, adding a MeshFilter to previewPlane when
	/// backgroundPlane has none.
	/// </summary>
	public void initPlaneMesh (GameObject previewPlane)
	{
		MeshFilter meshFilter = (MeshFilter)backgroundPlane.GetComponent(typeof(MeshFilter));
		if (!meshFilter) {
			meshFilter = (MeshFilter)previewPlane.AddComponent (typeof(MeshFilter));
		}
		meshFilter.mesh = createPlaneMesh (16.0f, 9.0f);
	}

	/* Get the current camera frame */
	public CameraFrame getCameraFrame ()
	{
		// The plugin overwrites the same buffer on every call, and the returned struct copy refers
		// to that same array, so frames already returned to callers change too.
		AR_CopyCameraImage (cameraFrame.data);
		cameraFrame.colorFormat = CameraFrame.ColorFormat.GREYSCALE;
		return cameraFrame;
	}

	/* Load all the markers preloaded in app and to persistent data path */
	public bool preLoadMarkers()
	{
		// Order matters: the packaged listing is first copied to tmpVersion.xml. Markers are then
		// compared against the old version.xml, or all copied when there is none, and only after
		// that is tmpVersion.xml promoted to version.xml. Individual copy failures are only
		// logged, so the new listing is saved even if some markers failed.
		if (!copyXml())
		{
			Debug.LogError ("Fail to load version file from streaming asset.");
			return false;
		}

		if ( File.Exists( Application.persistentDataPath + "/version.xml" ) )
		{
			compareXmlAndCopy();
		}
		else
		{
			copyAllMarkers();
		}

		File.Copy(Application.persistentDataPath + "/tmpVersion.xml", Application.persistentDataPath + "/version.xml", true);
		File.Delete(Application.persistentDataPath + "/tmpVersion.xml");

		return true;
	}

	public bool copyXml()
	{
		// Reads version.xml from inside the app package through a jar:file URL, blocking until the
		// request finishes, and stores the bytes as tmpVersion.xml.
		WWW www = new WWW( "jar:file://" + Application.dataPath + "!/assets/" + "version.xml");
		while (!www.isDone) {}
		
		if( !string.IsNullOrEmpty(www.error) ) 
		{
			Debug.Log("Error unpacking 'jar:file://!/assets/version.xml");
			return false;
		}

		File.WriteAllBytes( Application.persistentDataPath + "/tmpVersion.xml", www.bytes);
		return true;
	}

	/// <summary>
	/// For each child of every markers element in the new listing, looks for the old entry with the
	/// same name and scene. A different ModifyDate recopies the marker, and no match copies it as
	/// new; entries only in the old listing are left alone. Each child must be an element carrying
	/// scene, name and ModifyDate, or a NullReferenceException reaches initAR.
	/// </summary>
	public void compareXmlAndCopy()
	{
		XmlDocument newXmlData = new XmlDocument();
		XmlDocument oldXmlData = new XmlDocument();
		// A null resolver means no external entities or DTDs are fetched while loading.
		newXmlData.XmlResolver = null;
		oldXmlData.XmlResolver = null;

		newXmlData.Load( Application.persistentDataPath + "/tmpVersion.xml" );
		oldXmlData.Load( Application.persistentDataPath + "/version.xml" );

		XmlNodeList newNodeList = newXmlData.GetElementsByTagName("markers");
		XmlNodeList oldNodeList = oldXmlData.GetElementsByTagName("markers");

		foreach (XmlNode node in newNodeList)
		{
			XmlNodeList nodeList = node.ChildNodes;
			foreach (XmlNode subnode in nodeList)
			{
				string diretory = subnode.Attributes.GetNamedItem("scene").Value;
				string name = subnode.Attributes.GetNamedItem("name").Value;
				string date = subnode.Attributes.GetNamedItem("ModifyDate").Value;
				
				Debug.Log("get string from xml " + name + " " + date);
				
				bool notExist = true;
				foreach (XmlNode node2 in oldNodeList)
				{
					XmlNodeList nodeList2 = node2.ChildNodes;
					foreach (XmlNode subnode2 in nodeList2)
					{
						if (name == subnode2.Attributes.GetNamedItem("name").Value 
						    && diretory == subnode2.Attributes.GetNamedItem("scene").Value)
						{
							notExist = false;
							string date2 = subnode2.Attributes.GetNamedItem("ModifyDate").Value;
							if (date != date2)
							{
								if ( !copyMarker(name, diretory) )
								{
									Debug.LogError("Fail to replace marker " + name);
								}     
							}
						}
					}
				}
				if (notExist)
				{
					if ( !copyMarker(name, diretory) )
					{
						Debug.LogError("Fail to copy new marker " + name);
					}     
				}
			}
		}
	}

	/// <summary>
	/// Used when no version.xml exists yet: copies every listed marker and needs only the scene and
	/// name attributes.
	/// </summary>
	public void copyAllMarkers()
	{
		XmlDocument newXmlData = new XmlDocument();
		newXmlData.XmlResolver = null;
		newXmlData.Load( Application.persistentDataPath + "/tmpVersion.xml" );
		
		XmlNodeList newNodeList = newXmlData.GetElementsByTagName("markers");
		
		foreach (XmlNode node in newNodeList)
		{
			XmlNodeList nodeList = node.ChildNodes;
			foreach (XmlNode subnode in nodeList)
			{
				string diretory = subnode.Attributes.GetNamedItem("scene").Value;
				string name = subnode.Attributes.GetNamedItem("name").Value;
				
				if ( !copyMarker(name, diretory) )
				{
					Debug.LogError("Fail to copy marker " + name);
				}     
			}
		}
	}

	/// <summary>
	/// Reads assets/sceneName/markerName from the app package, creates persistentDataPath/sceneName
	/// if needed and writes the bytes there. Returns false if the read reported an error or the
	/// file is missing after the write.
	/// </summary>
	public bool copyMarker(string markerName, string sceneName)
	{
		WWW www = new WWW( "jar:file://" + Application.dataPath + "!/assets/" + sceneName + "/" + markerName);
		while (!www.isDone) {}
		
		if( !string.IsNullOrEmpty(www.error) ) 
		{
			Debug.Log("Error unpacking 'jar:file://!/assets" + markerName);
			return false;   
		}
		
		if (!System.IO.Directory.Exists(Application.persistentDataPath + "/" + sceneName))
		{
			System.IO.Directory.CreateDirectory(Application.persistentDataPath + "/" + sceneName);
		}
		Debug.Log("now is copying the marker "+ markerName);
		File.WriteAllBytes( Application.persistentDataPath + "/" + sceneName + "/"+ markerName, www.bytes);
		
		if( File.Exists(Application.persistentDataPath + "/" + sceneName + "/" + markerName) )
		{
			return true;
		}   
		else
		{
			return false;
		}
	}


	/* Methods regarding marker quality judgement */
	public int qualifyImageFile(string fileName)
	{
		// Returns the native result unchanged.
		return AR_QualifyImageFile(fileName);
	}

	/// <summary>
	/// Centres a w by h pixel area in the camera frame and converts it to fractions clamped to
	/// 0..1. For 640 x 480 with w 320 and h 240, that gives left 0.25, right 0.75, top 0.25 and
	/// bottom 0.75. An area larger than the frame clamps to the full range.
	/// </summary>
	public void setQualifyArea(int w, int h)
	{
		if ( Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown)
		{
			float top = Mathf.Min(1f, Mathf.Max(0f, (float) (cameraHeight - h) * 0.5f / cameraHeight));
			float bottom = Mathf.Min(1f, Mathf.Max(0f, top + (float) h / cameraHeight));
			float left = Mathf.Min(1f, Mathf.Max(0f, (float) (cameraWidth - w) * 0.5f / cameraWidth));
			float right = Mathf.Min(1f, Mathf.Max(0f, left + (float) w / cameraWidth));
			AR_SetQualifyArea(left, right, top, bottom);
		}
		else
		{
			float left = Mathf.Min(1f, Mathf.Max(0f, (float) (cameraWidth - w) * 0.5f / cameraWidth));
			float right = Mathf.Min(1f, Mathf.Max(0f, left + (float) w / cameraWidth));
			float top = Mathf.Min(1f, Mathf.Max(0f, (float) (cameraHeight - h) * 0.5f / cameraHeight));
			float bottom = Mathf.Min(1f, Mathf.Max(0f, top + (float) h / cameraHeight));
			// In landscape, the vertical bounds go in the first two parameters and the horizontal
			// bounds in the last two, the reverse of the portrait call.
			AR_SetQualifyArea(top, bottom, left, right);
		}
	}
}
