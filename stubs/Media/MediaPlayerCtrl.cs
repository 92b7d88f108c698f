// Stand-in for Easy Movie Texture (video on a texture): follows the player's states; nothing is decoded or drawn
using UnityEngine;

[StandIn]
public class MediaPlayerCtrl : MonoBehaviour
{
	public enum MEDIAPLAYER_STATE
	{
		NOT_READY,
		READY,
		END,
		PLAYING,
		PAUSED,
		STOPPED,
		ERROR
	}

	// Rotation of the picture, in degrees.
	public int isRotate_R;

	MEDIAPLAYER_STATE state = MEDIAPLAYER_STATE.NOT_READY;
	string fileName;

	// Size of a loaded video: a portrait phone recording.
	const int VideoWidth = 720;
	const int VideoHeight = 1280;

	// Opens the video: it is ready on the next frame and then plays by itself (EMT's auto-play).
	public void Load (string url)
	{
		fileName = url;
		state = MEDIAPLAYER_STATE.NOT_READY;
		EngineLoop.Post (() => {
			if (fileName == url && state == MEDIAPLAYER_STATE.NOT_READY) {
				state = MEDIAPLAYER_STATE.PLAYING;
			}
		});
	}

	public void UnLoad ()
	{
		fileName = null;
		state = MEDIAPLAYER_STATE.NOT_READY;
	}

	// As EMT: a video that is not ready yet starts when it is.
	public void Play ()
	{
		if (state != MEDIAPLAYER_STATE.NOT_READY) {
			state = MEDIAPLAYER_STATE.PLAYING;
		}
	}

	public void Pause ()
	{
		if (state == MEDIAPLAYER_STATE.PLAYING) {
			state = MEDIAPLAYER_STATE.PAUSED;
		}
	}

	public void Resize ()
	{
	}

	public MEDIAPLAYER_STATE GetCurrentState ()
	{
		return state;
	}

	public int GetVideoWidth ()
	{
		return state == MEDIAPLAYER_STATE.NOT_READY ? 0 : VideoWidth;
	}

	public int GetVideoHeight ()
	{
		return state == MEDIAPLAYER_STATE.NOT_READY ? 0 : VideoHeight;
	}
}
