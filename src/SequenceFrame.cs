using UnityEngine;

/// <summary>
/// Frame animation: while playing, the sprite steps through its frames (prefix + number from 1) each interval
/// </summary>
public class SequenceFrame : MonoBehaviour
{
	public string _FramePrefix = "voice";
	public int _FrameCount = 3;
	public float _Interval = 0.3f;

	private UISprite _Sprite;
	private int _FrameIndex = 0;

	void Awake ()
	{
		_Sprite = GetComponent<UISprite> ();
	}

	/// <summary>
	/// Starts playing
	/// </summary>
	public void Play ()
	{
		_FrameIndex = 0;
		CancelInvoke ("NextFrame");
		InvokeRepeating ("NextFrame", 0, _Interval);
	}

	/// <summary>
	/// Stops on the last frame
	/// </summary>
	public void Stop ()
	{
		CancelInvoke ("NextFrame");
		_Sprite.spriteName = _FramePrefix + _FrameCount;
	}

	private void NextFrame ()
	{
		_FrameIndex = _FrameIndex % _FrameCount + 1;
		_Sprite.spriteName = _FramePrefix + _FrameIndex;
	}
}
