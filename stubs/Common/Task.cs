// Replacement for TaskManager (Ken Rockot's coroutine tasks): a coroutine that can be stopped, run by a hidden object that outlives scene loads
using System.Collections;
using UnityEngine;

public class Task
{
	private readonly IEnumerator coroutine;
	private bool running;

	public bool Running
	{
		get { return running; }
	}

	public Task (IEnumerator c) : this (c, true)
	{
	}

	public Task (IEnumerator c, bool autoStart)
	{
		coroutine = c;
		if (autoStart) {
			Start ();
		}
	}

	public void Start ()
	{
		running = true;
		TaskManager.Instance.StartCoroutine (CallWrapper ());
	}

	public void Stop ()
	{
		running = false;
	}

	// as TaskManager: starts on the next frame, and checks the stop flag before every step
	private IEnumerator CallWrapper ()
	{
		yield return null;
		while (running) {
			if (coroutine != null && coroutine.MoveNext ()) {
				yield return coroutine.Current;
			} else {
				running = false;
			}
		}
	}
}

[StandIn]
public class TaskManager : MonoBehaviour
{
	private static TaskManager instance;

	public static TaskManager Instance
	{
		get {
			if (instance == null) {
				var go = new GameObject ("TaskManager");
				DontDestroyOnLoad (go);
				instance = go.AddComponent<TaskManager> ();
			}
			return instance;
		}
	}
}
