// Replacement for EasyTouch 3.x (Hedgehog Team): the gesture events and the Gesture data; the player raises the gestures of its touch screen
using System;
using System.Reflection;
using UnityEngine;

public delegate void GestureHandler (Gesture gesture);

public class EasyTouch
{
	public static event GestureHandler On_SimpleTap;
	public static event GestureHandler On_Swipe;
	public static event GestureHandler On_SwipeEnd;
	public static event GestureHandler On_TouchStart;
	public static event GestureHandler On_TouchDown;
	public static event GestureHandler On_TouchUp;
	public static event GestureHandler On_TouchStart2Fingers;
	public static event GestureHandler On_Cancel2Fingers;
	public static event GestureHandler On_Drag;
	public static event GestureHandler On_DragStart;
	public static event GestureHandler On_PinchIn;
	public static event GestureHandler On_PinchOut;
	public static event GestureHandler On_Swipe2Fingers;
	public static event GestureHandler On_Twist;

	// the camera that turns touch positions into world points
	private static Camera touchCamera;

	public static void SetCamera (Camera cam, bool guiCam)
	{
		touchCamera = cam;
	}

	internal static Camera GetCamera ()
	{
		return touchCamera != null ? touchCamera : Camera.main;
	}

	// for the player: raise the event of that name ("On_SimpleTap", ...) with the gesture
	public static void Raise (string eventName, Gesture gesture)
	{
		// A field-like event lives in a private static field of its own name, which is what
		// GetField looks up here.
		FieldInfo field = typeof (EasyTouch).GetField (eventName, BindingFlags.Static | BindingFlags.NonPublic);
		if (field == null || field.FieldType != typeof (GestureHandler)) {
			throw new ArgumentException ("EasyTouch has no event " + eventName);
		}
		var handler = (GestureHandler)field.GetValue (null);
		if (handler != null) {
			handler (gesture);
		}
	}
}

public class Gesture
{
	public Vector2 position;
	public Vector2 swipeVector;
	public float deltaPinch;
	public float twistAngle;
	public GameObject pickObject;

	// the touch position at depth z in front of the camera (worldZ: z is a world z)
	public Vector3 GetTouchToWordlPoint (float z, bool worldZ = false)
	{
		Camera cam = EasyTouch.GetCamera ();
		float depth = worldZ ? z - cam.transform.position.z : z;
		return cam.ScreenToWorldPoint (new Vector3 (position.x, position.y, depth));
	}
}

// EasyTouch 4's namespace: src/TranObjCtrl.cs names it in a using, with EasyTouch 3's global types
namespace HedgehogTeam.EasyTouch
{
}
