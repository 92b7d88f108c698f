// Stand-in for the armarkerless AR SDK: helpers for the camera background (nothing is drawn)
using UnityEngine;

public static class ARUtils
{
	// Sizes the camera background plane to the frame's aspect, turned upright on a portrait screen.
	public static void setVideoPlaneTransform (GameObject plane, int cameraWidth, int cameraHeight, bool backCamera)
	{
		plane.transform.localScale = new Vector3 ((float)cameraWidth / cameraHeight, 1f, 1f);
		bool portrait = Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown;
		plane.transform.localRotation = Quaternion.Euler (0f, 0f, portrait ? 90f : 0f);
	}
}

public static class DraggableScript
{
	// The area of the camera frame, in pixels, where a marker's quality is judged: the whole frame.
	public static int getPanelWidth ()
	{
		return 640;
	}

	public static int getPanelHeight ()
	{
		return 480;
	}
}

public static class CommonVideoTexture
{
	public static void StopPlayback ()
	{
	}
}
