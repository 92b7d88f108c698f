// Stand-in for Unity (UnityEngine): EngineLoop, the player loop (frames, callbacks, coroutines, Invoke, destroys, scene loads, field filling)
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	public static class EngineLoop
	{
		/// <summary>
		/// Each frame moves the clock forward by this fixed step, and Time.deltaTime returns it
		/// while Time.time and Time.realtimeSinceStartup read the same stepped clock; Unity instead
		/// follows the real time between frames. At 0.05, a WaitForSeconds(1) yielded at time t
		/// resumes once time reaches t + 1, which is 20 Frame calls later whatever the wall clock
		/// says.
		/// </summary>
		public static float Step = 0.05f;
		/// Set by Application.Quit; the player reads it.
		public static bool QuitRequested;
		public static Action<string> SceneBuilder;
		public static Func<string, Type> PrefabScript;
		/// Gives a prefab template the inner objects its unwritten file holds (after its script is added); null for none.
		public static Action<string, GameObject> PrefabBuilder;

		static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action> ();
		static int pending;
		static HttpClient http;
		static string httpProxy;
		static readonly object httpLock = new object ();

		static readonly List<GameObject> objects = new List<GameObject> ();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour> ();
		static readonly List<Coroutine> coroutines = new List<Coroutine> ();
		static readonly List<InvokeEntry> invokes = new List<InvokeEntry> ();
		static readonly List<KeyValuePair<float, Object>> destroyTimers = new List<KeyValuePair<float, Object>> ();
		static readonly List<Object> destroyQueue = new List<Object> ();
		static bool removedSome;
		internal static string pendingLevel;
		internal static double time;
		internal static int frameCount;
		static int fillDepth;

		class InvokeEntry
		{
			public MonoBehaviour owner;
			public string name;
			public float at;
			public float rate;
			public bool done;
		}

		class Hooks
		{
			public MethodInfo Awake, Start, Update, LateUpdate, OnEnable, OnDisable, OnDestroy;
		}

		static readonly Dictionary<Type, Hooks> hooks = new Dictionary<Type, Hooks> ();
		static readonly Dictionary<Type, Dictionary<string, MethodInfo>> methods = new Dictionary<Type, Dictionary<string, MethodInfo>> ();
		static readonly Dictionary<Type, FieldInfo[]> fillable = new Dictionary<Type, FieldInfo[]> ();

		// ---- requests and posted actions

		public static void Post (Action a)
		{
			posted.Enqueue (a);
		}

		public static int Pending {
			get { return Volatile.Read (ref pending); }
		}

		public static void BeginRequest ()
		{
			Interlocked.Increment (ref pending);
		}

		public static void EndRequest ()
		{
			Interlocked.Decrement (ref pending);
		}

		/// One client for every request; it goes through the proxy named by http_proxy (read again when the value changes).
		public static HttpClient Http {
			get {
				string proxy = Environment.GetEnvironmentVariable ("http_proxy") ?? "";
				lock (httpLock) {
					if (http == null || proxy != httpProxy) {
						var handler = new HttpClientHandler { UseCookies = false };
						if (proxy.Length > 0) {
							handler.Proxy = new WebProxy (proxy.Contains ("://") ? proxy : "http://" + proxy);
							handler.UseProxy = true;
						} else {
							handler.UseProxy = false;
						}
						http = new HttpClient (handler) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
						httpProxy = proxy;
					}
					return http;
				}
			}
		}

		// ---- objects

		public static IEnumerable<GameObject> Roots {
			get {
				foreach (GameObject go in objects.ToArray ()) {
					if (!go.destroyed && go.inScene && go.transform.parentField == null) {
						yield return go;
					}
				}
			}
		}

		internal static IEnumerable<GameObject> LiveObjects ()
		{
			foreach (GameObject go in objects.ToArray ()) {
				if (!go.destroyed && go.inScene) {
					yield return go;
				}
			}
		}

		internal static void Register (GameObject go)
		{
			objects.Add (go);
		}

		internal static GameObject MakeChild (Transform parent, string name)
		{
			var go = new GameObject (name, true);
			go.transform.parentField = parent;
			parent.children.Add (go.transform);
			go.inScene = parent.gameObject.inScene;
			if (go.inScene) {
				Register (go);
			}
			return go;
		}

		/// A component was added (AddComponent, or a clone being made): fill its fields, then Awake and OnEnable when active.
		internal static void Attached (Component c, bool fill)
		{
			if (fill) {
				FillFields (c);
			}
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null || !c.gameObject.inScene || c.destroyed) {
				return;
			}
			if (!mb.registered) {
				mb.registered = true;
				behaviours.Add (mb);
			}
			if (c.gameObject.activeInHierarchy) {
				Wake (mb);
			}
		}

		static void Wake (MonoBehaviour mb)
		{
			Hooks h = HooksOf (mb.GetType ());
			if (!mb.awoken) {
				mb.awoken = true;
				Call (mb, h.Awake);
			}
			if (mb.enabledField && !mb.enableCalled && !mb.destroyed && mb.gameObject.activeInHierarchy) {
				mb.enableCalled = true;
				Call (mb, h.OnEnable);
			}
		}

		static void Unwake (MonoBehaviour mb)
		{
			if (mb.enableCalled) {
				mb.enableCalled = false;
				Call (mb, HooksOf (mb.GetType ()).OnDisable);
			}
		}

		internal static void ActiveChanged (GameObject go, bool nowActive)
		{
			if (!go.inScene) {
				return;
			}
			if (nowActive) {
				Activate (go.transform, true);
			} else {
				Deactivate (go.transform, true);
			}
		}

		static void Activate (Transform t, bool top)
		{
			GameObject go = t.gameObject;
			if (!top && !go.activeSelfField || go.destroyed) {
				return;
			}
			foreach (Component c in go.components.ToArray ()) {
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && !mb.destroyed && go.activeInHierarchy) {
					if (!mb.registered) {
						mb.registered = true;
						behaviours.Add (mb);
					}
					Wake (mb);
				}
			}
			foreach (Transform child in t.children.ToArray ()) {
				Activate (child, false);
			}
		}

		static void Deactivate (Transform t, bool top)
		{
			GameObject go = t.gameObject;
			if (!top && !go.activeSelfField || go.destroyed) {
				return;
			}
			foreach (Component c in go.components.ToArray ()) {
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null) {
					Unwake (mb);
					StopCoroutines (mb, null);
				}
			}
			foreach (Transform child in t.children.ToArray ()) {
				Deactivate (child, false);
			}
		}

		internal static void EnabledChanged (Behaviour b)
		{
			MonoBehaviour mb = b as MonoBehaviour;
			if (mb == null || b.gameObject == null || !b.gameObject.inScene || b.destroyed) {
				return;
			}
			if (b.enabledField) {
				if (b.gameObject.activeInHierarchy) {
					Wake (mb);
				}
			} else {
				Unwake (mb);
			}
		}

		// ---- destroys

		internal static void QueueDestroy (Object obj)
		{
			if (!destroyQueue.Contains (obj)) {
				destroyQueue.Add (obj);
			}
		}

		internal static void DestroyLater (Object obj, float t)
		{
			destroyTimers.Add (new KeyValuePair<float, Object> ((float)time + t, obj));
		}

		internal static void DestroyNow (Object obj)
		{
			if (obj.destroyed) {
				return;
			}
			GameObject go = obj as GameObject;
			if (go != null) {
				if (go.inScene && go.activeInHierarchy) {
					Deactivate (go.transform, true);
				}
				Transform p = go.transform.parentField;
				DestroyTree (go);
				if (p != null) {
					p.children.Remove (go.transform);
				}
				return;
			}
			Component c = obj as Component;
			if (c == null) {
				obj.destroyed = true;
				return;
			}
			if (c is Transform) {
				Debug.LogError ("Destroying the transform component is not permitted.");
				return;
			}
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null) {
				Unwake (mb);
				Ended (mb);
			}
			c.destroyed = true;
			// a script made with new (not added to an object) has no object to leave
			if (c.gameObject != null) {
				c.gameObject.components.Remove (c);
			}
			removedSome = true;
		}

		static void DestroyTree (GameObject go)
		{
			if (go.destroyed) {
				return;
			}
			foreach (Component c in go.components.ToArray ()) {
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null) {
					Ended (mb);
				}
				c.destroyed = true;
			}
			go.destroyed = true;
			removedSome = true;
			foreach (Transform child in go.transform.children.ToArray ()) {
				DestroyTree (child.gameObject);
			}
		}

		/// OnDestroy (for scripts that woke), then its coroutines and invokes end.
		static void Ended (MonoBehaviour mb)
		{
			if (mb.destroyed) {
				return;
			}
			if (mb.awoken) {
				Call (mb, HooksOf (mb.GetType ()).OnDestroy);
			}
			mb.destroyed = true;
			StopCoroutines (mb, null);
			CancelInvoke (mb, null);
		}

		// ---- the frame

		/// Runs one frame: posted actions, Start, Update, Invoke timers, coroutines, LateUpdate, end-of-frame coroutines, destroys, a scene load; then time advances by Step.
		public static void Frame ()
		{
			MonoBehaviour[] snap = behaviours.ToArray ();
			foreach (MonoBehaviour mb in snap) {
				if (!mb.started && !mb.destroyed && mb.isActiveAndEnabled) {
					StartBehaviour (mb);
				}
			}
			// finished requests call back after the Starts, as in Unity (BestHTTP delivers them in an Update)
			Action a;
			for (int n = posted.Count; n > 0 && posted.TryDequeue (out a); n--) {
				try {
					a ();
				} catch (Exception e) {
					Debug.LogException (e);
				}
			}
			foreach (MonoBehaviour mb in snap) {
				Hooks h = HooksOf (mb.GetType ());
				if (h.Update != null && mb.started && !mb.destroyed && mb.isActiveAndEnabled) {
					Call (mb, h.Update);
				}
			}
			RunInvokes ();
			foreach (Coroutine co in coroutines.ToArray ()) {
				if (!co.done && co.lastFrame != frameCount && !co.waitEndOfFrame && Ready (co)) {
					Advance (co);
				}
			}
			foreach (MonoBehaviour mb in snap) {
				Hooks h = HooksOf (mb.GetType ());
				if (h.LateUpdate != null && mb.started && !mb.destroyed && mb.isActiveAndEnabled) {
					Call (mb, h.LateUpdate);
				}
			}
			foreach (Coroutine co in coroutines.ToArray ()) {
				if (!co.done && co.waitEndOfFrame) {
					co.waitEndOfFrame = false;
					Advance (co);
				}
			}
			EndOfFrame ();
			time += Step;
			frameCount++;
			Input.PressedKey = null;
		}

		static void EndOfFrame ()
		{
			for (int i = 0; i < destroyTimers.Count; i++) {
				if (destroyTimers [i].Key <= time + 1e-4) {
					QueueDestroy (destroyTimers [i].Value);
					destroyTimers.RemoveAt (i--);
				}
			}
			while (destroyQueue.Count > 0) {
				Object obj = destroyQueue [0];
				destroyQueue.RemoveAt (0);
				DestroyNow (obj);
			}
			if (pendingLevel != null) {
				string level = pendingLevel;
				pendingLevel = null;
				foreach (GameObject root in Roots) {
					if (!root.keepOnLoad) {
						DestroyNow (root);
					}
				}
				Application.loadedLevelName = level;
				if (SceneBuilder != null) {
					try {
						SceneBuilder (level);
					} catch (Exception e) {
						Debug.LogException (e);
					}
				}
			}
			if (removedSome) {
				removedSome = false;
				objects.RemoveAll (o => o.destroyed);
				behaviours.RemoveAll (b => b.destroyed);
			}
			coroutines.RemoveAll (c => c.done);
			invokes.RemoveAll (e => e.done);
		}

		static void StartBehaviour (MonoBehaviour mb)
		{
			mb.started = true;
			object r = Call (mb, HooksOf (mb.GetType ()).Start);
			IEnumerator routine = r as IEnumerator;
			if (routine != null) {
				StartCoroutine (mb, routine);
			}
		}

		/// Tests: destroy every object at once, clear posted actions and timers, time back to 0.
		public static void Reset ()
		{
			foreach (GameObject root in Roots) {
				DestroyNow (root);
			}
			Action a;
			while (posted.TryDequeue (out a)) {
			}
			objects.Clear ();
			behaviours.Clear ();
			coroutines.Clear ();
			invokes.Clear ();
			destroyTimers.Clear ();
			destroyQueue.Clear ();
			pendingLevel = null;
			time = 0;
			frameCount = 0;
			QuitRequested = false;
			Input.PressedKey = null;
			Application.loadedLevelName = "";
			Resources.ClearCache ();
			PlayerPrefs.ClearCache ();
		}

		// ---- coroutines

		internal static Coroutine StartCoroutine (MonoBehaviour mb, IEnumerator routine)
		{
			if (routine == null || mb.destroyed) {
				return null;
			}
			if (!mb.gameObject.activeInHierarchy) {
				Debug.LogError ("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
				return null;
			}
			var co = new Coroutine ();
			co.owner = mb;
			co.stack.Add (routine);
			coroutines.Add (co);
			Advance (co);
			return co;
		}

		static bool Ready (Coroutine co)
		{
			if (co.waitUntil >= 0f && co.waitUntil > time + 1e-4) {
				return false;
			}
			if (co.waitWWW != null && !co.waitWWW.isDone) {
				return false;
			}
			if (co.waitCoroutine != null && !co.waitCoroutine.done) {
				return false;
			}
			return true;
		}

		static void Advance (Coroutine co)
		{
			co.lastFrame = frameCount;
			co.waitUntil = -1f;
			co.waitWWW = null;
			co.waitCoroutine = null;
			while (!co.done) {
				IEnumerator e = co.stack [co.stack.Count - 1];
				bool more;
				try {
					more = e.MoveNext ();
				} catch (Exception ex) {
					Debug.LogException (ex);
					co.done = true;
					return;
				}
				if (co.done) {
					return;
				}
				if (!more) {
					co.stack.RemoveAt (co.stack.Count - 1);
					if (co.stack.Count == 0) {
						co.done = true;
					}
					continue;
				}
				object y = e.Current;
				if (y is IEnumerator) {
					co.stack.Add ((IEnumerator)y);
					continue;
				}
				if (y is WaitForSeconds) {
					co.waitUntil = (float)time + ((WaitForSeconds)y).seconds;
				} else if (y is WWW) {
					co.waitWWW = (WWW)y;
				} else if (y is Coroutine) {
					co.waitCoroutine = (Coroutine)y;
				} else if (y is WaitForEndOfFrame) {
					co.waitEndOfFrame = true;
				}
				return;
			}
		}

		/// Ends the coroutines of mb that match (all when match is null).
		internal static void StopCoroutines (MonoBehaviour mb, Predicate<Coroutine> match)
		{
			foreach (Coroutine co in coroutines) {
				if (co.owner == (object)mb && !co.done && (match == null || match (co))) {
					co.done = true;
				}
			}
		}

		// ---- Invoke

		internal static void AddInvoke (MonoBehaviour mb, string name, float delay, float rate)
		{
			if (mb.destroyed) {
				return;
			}
			invokes.Add (new InvokeEntry { owner = mb, name = name, at = (float)time + delay, rate = rate });
		}

		internal static void CancelInvoke (MonoBehaviour mb, string name)
		{
			foreach (InvokeEntry e in invokes) {
				if (e.owner == (object)mb && (name == null || e.name == name)) {
					e.done = true;
				}
			}
		}

		static void RunInvokes ()
		{
			foreach (InvokeEntry e in invokes.ToArray ()) {
				if (e.done || e.at > time + 1e-4) {
					continue;
				}
				if (e.owner.destroyed) {
					e.done = true;
					continue;
				}
				if (e.rate > 0f) {
					e.at += e.rate;
				} else {
					e.done = true;
				}
				if (CallByName (e.owner, e.name, null) == Missing.Value) {
					Debug.LogError ("Trying to Invoke method: " + e.owner.GetType ().Name + "." + e.name + " couldn't be called.");
				}
			}
		}

		// ---- calls by name and reflection caches

		static Hooks HooksOf (Type t)
		{
			Hooks h;
			if (!hooks.TryGetValue (t, out h)) {
				h = new Hooks {
					Awake = Method (t, "Awake", 0),
					Start = Method (t, "Start", 0),
					Update = Method (t, "Update", 0),
					LateUpdate = Method (t, "LateUpdate", 0),
					OnEnable = Method (t, "OnEnable", 0),
					OnDisable = Method (t, "OnDisable", 0),
					OnDestroy = Method (t, "OnDestroy", 0)
				};
				hooks [t] = h;
			}
			return h;
		}

		/// An instance method by name (public or private, up the class hierarchy) with that many parameters (-1: 0 or 1).
		static MethodInfo Method (Type t, string name, int args)
		{
			for (Type k = t; k != null && k != typeof (MonoBehaviour) && k != typeof (object); k = k.BaseType) {
				foreach (MethodInfo m in k.GetMethods (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (m.Name != name || m.IsGenericMethodDefinition) {
						continue;
					}
					int n = m.GetParameters ().Length;
					if (args >= 0 ? n == args : n <= 1) {
						return m;
					}
				}
			}
			return null;
		}

		static object Call (MonoBehaviour mb, MethodInfo m, object[] args = null)
		{
			if (m == null) {
				return null;
			}
			try {
				return m.Invoke (mb, args);
			} catch (TargetInvocationException e) {
				Debug.LogException (e.InnerException ?? e);
			} catch (Exception e) {
				Debug.LogException (e);
			}
			return null;
		}

		/// Calls the method of that name on mb with value (when it takes one); Missing.Value when there is none.
		internal static object CallByName (MonoBehaviour mb, string name, object value)
		{
			Dictionary<string, MethodInfo> byName;
			Type t = mb.GetType ();
			if (!methods.TryGetValue (t, out byName)) {
				byName = new Dictionary<string, MethodInfo> ();
				methods [t] = byName;
			}
			MethodInfo m;
			if (!byName.TryGetValue (name, out m)) {
				m = Method (t, name, -1);
				byName [name] = m;
			}
			if (m == null) {
				return Missing.Value;
			}
			object[] args = m.GetParameters ().Length == 1 ? new object[] { value } : null;
			return Call (mb, m, args);
		}

		internal static void SendMessage (GameObject go, string name, object value)
		{
			bool received = false;
			foreach (Component c in go.components.ToArray ()) {
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && !mb.destroyed && CallByName (mb, name, value) != Missing.Value) {
					received = true;
				}
			}
			if (!received) {
				Debug.LogError ("SendMessage " + name + " has no receiver!");
			}
		}

		// ---- serialised fields

		/// An app script: a MonoBehaviour not written under stubs/ (no [StandIn]) and not in UnityEngine.
		internal static bool IsAppScript (Type t)
		{
			return typeof (MonoBehaviour).IsAssignableFrom (t) && t.Namespace != "UnityEngine" && !t.IsDefined (typeof (StandInAttribute), true);
		}

		/// The fields Unity would serialise, declared by app classes, typed GameObject, Transform, a Component, a List or an array.
		static FieldInfo[] Fillable (Type t)
		{
			FieldInfo[] result;
			if (fillable.TryGetValue (t, out result)) {
				return result;
			}
			var list = new List<FieldInfo> ();
			for (Type k = t; k != null && k != typeof (MonoBehaviour) && k != typeof (Component); k = k.BaseType) {
				if (k.Namespace == "UnityEngine" || k.IsDefined (typeof (StandInAttribute), false)) {
					continue;
				}
				foreach (FieldInfo f in k.GetFields (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (f.IsInitOnly || f.IsDefined (typeof (NonSerializedAttribute), false) || !f.IsPublic && !f.IsDefined (typeof (SerializeField), false)) {
						continue;
					}
					Type ft = f.FieldType;
					if (ft == typeof (GameObject) || typeof (Component).IsAssignableFrom (ft) || ft.IsArray
						|| ft.IsGenericType && ft.GetGenericTypeDefinition () == typeof (List<>)) {
						list.Add (f);
					}
				}
			}
			result = list.ToArray ();
			fillable [t] = result;
			return result;
		}

		/// Gives each null serialised field what the unwritten scene would: a child named after the field (with that component), the live scene object of an app script type, or an empty list or array.
		static void FillFields (Component c)
		{
			FieldInfo[] fields = Fillable (c.GetType ());
			if (fields.Length == 0) {
				return;
			}
			fillDepth++;
			try {
				foreach (FieldInfo f in fields) {
					if (f.GetValue (c) != null) {
						continue;
					}
					Type ft = f.FieldType;
					if (ft.IsArray) {
						f.SetValue (c, Array.CreateInstance (ft.GetElementType (), 0));
						continue;
					}
					if (ft.IsGenericType) {
						f.SetValue (c, Activator.CreateInstance (ft));
						continue;
					}
					if (fillDepth > 4) {
						continue;
					}
					if (ft == typeof (GameObject)) {
						f.SetValue (c, FieldChild (c, f.Name).gameObject);
					} else if (ft == typeof (Transform)) {
						f.SetValue (c, FieldChild (c, f.Name));
					} else if (IsAppScript (ft)) {
						MonoBehaviour live = c.gameObject.inScene ? FindLive (ft) : null;
						if (live != null) {
							f.SetValue (c, live);
						} else if (!ft.IsAssignableFrom (c.GetType ()) && GameObject.CanAdd (ft)) {
							GameObject child = FieldChild (c, f.Name).gameObject;
							f.SetValue (c, child.GetComponent (ft) ?? child.AddComponent (ft));
						}
					} else if (GameObject.CanAdd (ft)) {
						f.SetValue (c, FieldChild (c, f.Name).gameObject.GetComponent (ft));
					}
				}
			} finally {
				fillDepth--;
			}
		}

		static Transform FieldChild (Component c, string name)
		{
			Transform t = c.transform;
			return t.Child (name) ?? MakeChild (t, name).transform;
		}

		static MonoBehaviour FindLive (Type t)
		{
			foreach (MonoBehaviour mb in behaviours) {
				if (!mb.destroyed && t.IsInstanceOfType (mb)) {
					return mb;
				}
			}
			return null;
		}
	}
}
