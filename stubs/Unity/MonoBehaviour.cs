// Stand-in for Unity (UnityEngine): MonoBehaviour (coroutines, Invoke) and the yield instructions
using System;
using System.Collections;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken;
		internal bool enableCalled;
		internal bool started;
		internal bool registered;

		public Coroutine StartCoroutine (IEnumerator routine)
		{
			return EngineLoop.StartCoroutine (this, routine);
		}

		public void Invoke (string methodName, float time)
		{
			EngineLoop.AddInvoke (this, methodName, time, -1f);
		}

		public void InvokeRepeating (string methodName, float time, float repeatRate)
		{
			EngineLoop.AddInvoke (this, methodName, time, repeatRate);
		}

		public void CancelInvoke ()
		{
			EngineLoop.CancelInvoke (this, null);
		}

		public void CancelInvoke (string methodName)
		{
			EngineLoop.CancelInvoke (this, methodName);
		}
	}

	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;

		public WaitForSeconds (float seconds)
		{
			this.seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	/// A running coroutine: a stack of enumerators, the started one first (nested IEnumerators run inside it).
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal readonly System.Collections.Generic.List<IEnumerator> stack = new System.Collections.Generic.List<IEnumerator> ();
		internal bool done;
		internal int lastFrame = -1;
		internal float waitUntil = -1f;
		internal WWW waitWWW;
		internal Coroutine waitCoroutine;
		internal bool waitEndOfFrame;

		internal IEnumerator Root {
			get { return stack.Count > 0 ? stack [0] : null; }
		}
	}

	[AttributeUsage (AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}

	[AttributeUsage (AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute
	{
	}

	/// Marks a MonoBehaviour written under stubs/ (not one of the app's scripts).
	[AttributeUsage (AttributeTargets.Class)]
	public class StandInAttribute : Attribute
	{
	}
}
