// Stand-in for Unity's Android bridge (AndroidJavaObject, AndroidJavaClass): calls reach the Java side of AndroidJavaSide.cs
using System;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		internal readonly string className;

		internal AndroidJavaObject (string className)
		{
			this.className = className;
		}

		public void Call (string methodName, params object[] args)
		{
			AndroidJavaSide.Invoke (className, methodName, args);
		}

		/// <summary>
		/// Releases nothing here, unlike Unity, whose Dispose frees the reference to the Java
		/// object.
		/// </summary>
		public void Dispose ()
		{
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass (string className) : base (className)
		{
		}

		public void CallStatic (string methodName, params object[] args)
		{
			AndroidJavaSide.Invoke (className, methodName, args);
		}

		public T CallStatic<T> (string methodName, params object[] args)
		{
			object result = AndroidJavaSide.Invoke (className, methodName, args);
			return result is T ? (T)result : default (T);
		}
	}
}
