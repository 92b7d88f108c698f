/*
 * Cycles a UISprite through numbered frames such as voice1 to voice3 at a set interval, and on
 * stop rests on the last frame.
 */
using UnityEngine;

/// <summary>
/// 序列帧动画：播放时精灵每隔一段时间切换一帧（前缀 + 从1开始的序号）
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
	/// 开始播放
	/// </summary>
	public void Play ()
	{
		_FrameIndex = 0;
		CancelInvoke ("NextFrame");
		// Zero delay shows frame 1 at once.
		InvokeRepeating ("NextFrame", 0, _Interval);
	}

	/// <summary>
	/// 停止播放并停在最后一帧
	/// </summary>
	public void Stop ()
	{
		CancelInvoke ("NextFrame");
		_Sprite.spriteName = _FramePrefix + _FrameCount;
	}

	private void NextFrame ()
	{
		// With 3 frames the index runs 1, 2, 3, 1.
		_FrameIndex = _FrameIndex % _FrameCount + 1;
		_Sprite.spriteName = _FramePrefix + _FrameIndex;
	}
}
