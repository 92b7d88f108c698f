// Replacement for vp_Timer (UFPS): calls a method after a delay, once or a number of times, on the frame loop
using System.Collections;
using UnityEngine;

public static class vp_Timer
{
	public delegate void Callback ();

	public static void In (float delayTime, Callback callback)
	{
		In (delayTime, callback, 1);
	}

	// repeats every delayTime, as vp_Timer does when no interval is given
	public static void In (float delayTime, Callback callback, int iterations)
	{
		TaskManager.Instance.StartCoroutine (Run (delayTime, callback, iterations));
	}

	private static IEnumerator Run (float delayTime, Callback callback, int iterations)
	{
		for (int i = 0; i < iterations; i++) {
			yield return new WaitForSeconds (delayTime);
			callback ();
		}
	}
}
