// Replacement for NGUI: the tweens (UITweener, TweenPosition, TweenScale); they move their object frame by frame and call onFinished.
using System.Collections.Generic;
using UnityEngine;

/// Runs from 0 to 1 over duration seconds while enabled (an enabled tween on an active object plays by itself),
/// samples its value each frame and, once the end is reached, disables itself and runs onFinished.
[StandIn]
public abstract class UITweener : MonoBehaviour
{
	public float duration = 1f;
	public List<EventDelegate> onFinished = new List<EventDelegate> ();

	float mFactor;
	bool mStarted;

	/// Put the value at the given point of the way (0 from, 1 to).
	protected abstract void Sample (float factor);

	protected void Update ()
	{
		// The first frame of a play only places the start
		float delta = mStarted ? Time.deltaTime : 0f;
		mStarted = true;
		mFactor += duration > 0f ? delta / duration : 1f;
		bool done = duration <= 0f || mFactor > 1f;
		mFactor = Mathf.Clamp01 (mFactor);
		Sample (mFactor);
		if (!done) return;
		enabled = false;
		EventDelegate.Execute (onFinished);
	}

	/// Play from where the tween stands (ResetToBeginning first to play it again).
	public void PlayForward ()
	{
		if (!enabled) {
			enabled = true;
			mStarted = false;
		}
		Update ();
	}

	public void ResetToBeginning ()
	{
		mStarted = false;
		mFactor = 0f;
		Sample (mFactor);
	}

	public void AddOnFinished (EventDelegate.Callback del)
	{
		EventDelegate.Add (onFinished, del);
	}
}

[StandIn]
public class TweenPosition : UITweener
{
	public Vector3 from;
	public Vector3 to;

	protected override void Sample (float factor)
	{
		transform.localPosition = from * (1f - factor) + to * factor;
	}
}

[StandIn]
public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;

	protected override void Sample (float factor)
	{
		transform.localScale = from * (1f - factor) + to * factor;
	}
}
