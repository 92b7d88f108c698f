// Stand-in for the armarkerless AR SDK: the screenshot-to-album helper; a photo passes through its states over two frames
using System;
using UnityEngine;

[StandIn]
public class PhotoScript : MonoBehaviour
{
	public enum PhotoState
	{
		IDLE,
		WAIT_SCREENSHOT,
		TAKE_SCREENSHOT
	}

	PhotoState state = PhotoState.IDLE;
	int photoWidth = 640;
	int photoHeight = 480;

	// The photo size of the phone's camera: here the tracker's frame size.
	public void setAndroidPhotoSize ()
	{
		photoWidth = 640;
		photoHeight = 480;
	}

	public int getPhotoWidth ()
	{
		return photoWidth;
	}

	public int getPhotoHeight ()
	{
		return photoHeight;
	}

	public void setTexture (IntPtr texId)
	{
	}

	public PhotoState getState ()
	{
		return state;
	}

	public void takePhoto ()
	{
		state = PhotoState.WAIT_SCREENSHOT;
	}

	// Waits one frame for the high-resolution background, then takes the shot, then is idle again.
	void Update ()
	{
		if (state == PhotoState.WAIT_SCREENSHOT) {
			state = PhotoState.TAKE_SCREENSHOT;
		} else if (state == PhotoState.TAKE_SCREENSHOT) {
			state = PhotoState.IDLE;
		}
	}
}

public class PhotoSize
{
}
