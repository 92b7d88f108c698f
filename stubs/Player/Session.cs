// Replacement for Unity's player and the phone's touch screen: starts the server replacement and the first scene, runs frames, presses buttons, types text and reads the screen
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using MimiServer;
using UnityEngine;

namespace MimiPlayer
{
	public class Session : IDisposable
	{
		/// Seconds of real time that wait waits at most for requests in flight once its game time has passed.
		const double RequestCap = 30;

		const BindingFlags AnyMember = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

		Backend backend;

		/// The server replacement this session started; null when http_proxy named one already.
		public Backend Server {
			get { return backend; }
		}

		/// Starts the server replacement (unless http_proxy is set; its data kept in MIMI_DATA/server.json), then the first scene, Init.
		public void Start ()
		{
			if (string.IsNullOrEmpty (Environment.GetEnvironmentVariable ("http_proxy"))) {
				// the server keeps its data in the data folder, so that a later run knows the accounts and tokens of this one
				backend = Backend.Start (0, null, System.IO.Path.Combine (Application.persistentDataPath, "server.json"));
				Environment.SetEnvironmentVariable ("http_proxy", backend.ProxyUrl);
			}
			EngineLoop.SceneBuilder = Scenes.Build;
			EngineLoop.PrefabScript = Scenes.PrefabScript;
			EngineLoop.PrefabBuilder = Scenes.BuildPrefab;
			Application.LoadLevel ("Init");
			// the scene loads at the end of the first frame; its scripts start in the second
			EngineLoop.Frame ();
			EngineLoop.Frame ();
		}

		/// A finger drags the scroll view at path by dy (up when positive) and lets go: its content moves as NGUI moves it (the view by dy, its panel's clip by -dy); a disabled view does not move.
		public string Drag (string path, float dy)
		{
			GameObject go = Find (path);
			if (go == null) {
				return "No object " + path;
			}
			UIScrollView view = go.GetComponent<UIScrollView> ();
			if (!view.enabled) {
				return path + " is disabled";
			}
			view.onDragStarted?.Invoke ();
			// Like NGUI's UIScrollView.MoveRelative, the view moves by dy and its panel's clip by
			// -dy, so the visible window stays put while the content slides. Unlike NGUI, no
			// momentum, spring-back or bounds restriction follows the release.
			view.transform.localPosition += new Vector3 (0f, dy, 0f);
			view.panel.clipOffset -= new Vector2 (0f, dy);
			view.OnScrolling?.Invoke ();
			view.onDragFinished?.Invoke ();
			return "";
		}

		/// Presses the button at path: its onClick delegates and the OnClick message, with UIButton.current set.
		public string Tap (string path)
		{
			GameObject go = Find (path);
			if (go == null) {
				return "No object " + path;
			}
			UIButton button = go.GetComponents<UIButton> ().FirstOrDefault ();
			if (button != null && !button.enabled) {
				return path + " is disabled";
			}
			UIButton.current = button;
			try {
				if (button != null) {
					EventDelegate.Execute (button.onClick);
				}
				// Unity's SendMessage with no options logs an error when no script has the method,
				// while NGUI sends a touch's OnClick with DontRequireReceiver. This check keeps an
				// object with no receiver silent, as on the phone.
				if (Receives (go, "OnClick")) {
					go.SendMessage ("OnClick", null);
				}
			} finally {
				UIButton.current = null;
			}
			return "";
		}

		/// Whether a script of the object has a method of that name (the touch's message needs no receiver).
		static bool Receives (GameObject go, string message)
		{
			foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour> ()) {
				for (Type t = mb.GetType (); t != typeof (MonoBehaviour); t = t.BaseType) {
					if (t.GetMethods (AnyMember | BindingFlags.DeclaredOnly).Any (m => m.Name == message)) {
						return true;
					}
				}
			}
			return false;
		}

		/// Types text into the input at path (its onChange runs).
		public string Type (string path, string text)
		{
			GameObject go = Find (path);
			if (go == null) {
				return "No object " + path;
			}
			UIInput input = go.GetComponents<UIInput> ().FirstOrDefault ();
			if (input == null) {
				return path + " has no input";
			}
			input.value = text;
			return "";
		}

		/// Calls TYPE.METHOD on the live component of that type (or the static method) with the args converted to its parameters; an IEnumerator result runs as a coroutine.
		public string Call (string target, params string[] args)
		{
			int dot = target.LastIndexOf ('.');
			Type type = dot > 0 ? TypeNamed (target.Substring (0, dot)) : null;
			if (type == null) {
				return "No type " + (dot > 0 ? target.Substring (0, dot) : target);
			}
			string name = target.Substring (dot + 1);
			MethodInfo method = type.GetMethods (AnyMember).FirstOrDefault (m => m.Name == name && Fits (m, args.Length));
			if (method == null) {
				return "No method " + target + " taking " + args.Length + " arguments";
			}
			Component owner = null;
			if (!method.IsStatic) {
				owner = LiveComponent (type);
				if (owner == null) {
					return "No live " + type.Name;
				}
			}
			ParameterInfo[] ps = method.GetParameters ();
			var values = new object[ps.Length];
			for (int i = 0; i < ps.Length; i++) {
				values [i] = i < args.Length ? Convert (args [i], ps [i].ParameterType) : ps [i].DefaultValue;
			}
			object result;
			try {
				result = method.Invoke (owner, values);
			} catch (TargetInvocationException e) {
				throw e.InnerException ?? e;
			}
			if (result is IEnumerator) {
				((MonoBehaviour)owner).StartCoroutine ((IEnumerator)result);
				return "";
			}
			return method.ReturnType == typeof (void) ? "" : (result == null ? "null" : result.ToString ());
		}

		static bool Fits (MethodInfo m, int count)
		{
			ParameterInfo[] ps = m.GetParameters ();
			return count <= ps.Length && ps.Skip (count).All (p => p.IsOptional);
		}

		static Type TypeNamed (string name)
		{
			Type t = typeof (InitController).Assembly.GetType (name);
			if (t != null) {
				return t;
			}
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies ()) {
				t = a.GetType (name);
				if (t != null) {
					return t;
				}
			}
			return null;
		}

		static object Convert (string s, Type t)
		{
			if (t == typeof (string)) {
				return s;
			}
			if (t.IsEnum) {
				return Enum.Parse (t, s, true);
			}
			return System.Convert.ChangeType (s, t, CultureInfo.InvariantCulture);
		}

		/// The first active and enabled component of that type in the scene, else any live one.
		static Component LiveComponent (Type type)
		{
			Component any = null;
			foreach (GameObject go in AllObjects ()) {
				foreach (Component c in go.GetComponents<Component> ()) {
					if (!type.IsInstanceOfType (c)) {
						continue;
					}
					Behaviour b = c as Behaviour;
					if (go.activeInHierarchy && (b == null || b.enabled)) {
						return c;
					}
					if (any == null) {
						any = c;
					}
				}
			}
			return any;
		}

		static IEnumerable<GameObject> AllObjects ()
		{
			var stack = new Stack<Transform> ();
			foreach (GameObject root in EngineLoop.Roots.Reverse ()) {
				stack.Push (root.transform);
			}
			while (stack.Count > 0) {
				Transform t = stack.Pop ();
				yield return t.gameObject;
				for (int i = t.childCount - 1; i >= 0; i--) {
					stack.Push (t.GetChild (i));
				}
			}
		}

		/// Runs frames until that much game time has passed and no request is in flight (at most RequestCap seconds more of real time).
		public string Wait (float seconds = 1f)
		{
			float end = Time.time + seconds - 0.0001f;
			var watch = Stopwatch.StartNew ();
			bool settled = false;
			while (!(settled && EngineLoop.Pending == 0 && Time.time >= end) && !EngineLoop.QuitRequested) {
				if (Time.time >= end && watch.Elapsed.TotalSeconds > RequestCap) {
					return EngineLoop.Pending + " requests still in flight";
				}
				// while requests are in flight, game time runs no faster than real time (as on the phone)
				var frame = Stopwatch.StartNew ();
				while (EngineLoop.Pending > 0 && frame.Elapsed.TotalSeconds < EngineLoop.Step) {
					Thread.Sleep (1);
				}
				// a request that ended before this frame has its result run in it
				settled = EngineLoop.Pending == 0;
				EngineLoop.Frame ();
			}
			return "";
		}

		/// The active objects under path (all scene roots when null), indented, with each label's text, input's value and texture's size.
		public string Show (string path = null)
		{
			var sb = new StringBuilder ();
			if (path == null) {
				foreach (GameObject root in EngineLoop.Roots) {
					Print (sb, root.transform, 0);
				}
			} else {
				GameObject go = Find (path);
				if (go == null) {
					return "No object " + path;
				}
				Print (sb, go.transform, 0);
			}
			return sb.ToString ().TrimEnd ();
		}

		static void Print (StringBuilder sb, Transform t, int depth)
		{
			GameObject go = t.gameObject;
			if (!go.activeSelf) {
				return;
			}
			sb.Append (' ', depth * 2).Append (go.name);
			foreach (UILabel label in go.GetComponents<UILabel> ()) {
				sb.Append (" \"").Append (OneLine (label.text)).Append ('"');
			}
			foreach (UIInput input in go.GetComponents<UIInput> ()) {
				sb.Append (" [").Append (OneLine (input.value)).Append (']');
			}
			foreach (UITexture tex in go.GetComponents<UITexture> ()) {
				if (tex.mainTexture != null) {
					sb.Append (" (").Append (tex.mainTexture.width).Append ('x').Append (tex.mainTexture.height).Append (')');
				}
			}
			sb.AppendLine ();
			for (int i = 0; i < t.childCount; i++) {
				Print (sb, t.GetChild (i), depth + 1);
			}
		}

		static string OneLine (string s)
		{
			return (s ?? "").Replace ("\r", "").Replace ("\n", "\\n");
		}

		public string Scene ()
		{
			return Application.loadedLevelName;
		}

		/// MainManagerController's page stack, bottom to top.
		public string Pages ()
		{
			var pager = (MainManagerController)LiveComponent (typeof (MainManagerController));
			if (pager == null) {
				return "No page stack in scene " + Scene ();
			}
			var stack = (Stack<BasePage>)typeof (MainManagerController).GetField ("PageStack", AnyMember).GetValue (pager);
			if (stack.Count == 0) {
				return "No pages";
			}
			return string.Join (" > ", stack.Reverse ().Select (p => p.Page != null ? p.Page.name : "?"));
		}

		/// The AR camera finds marker n (the n-th live trackable).
		public void Track (int n)
		{
			TrackableScript.Track (n, true);
		}

		/// The AR camera loses marker n.
		public void Lost (int n)
		{
			TrackableScript.Track (n, false);
		}

		/// The active object at a path from a scene root ("Login/_LogoObj"), or the first active object of a bare name; makes nothing.
		public static GameObject Find (string path)
		{
			string[] parts = (path ?? "").Trim ('/').Split ('/');
			if (parts [0].Length == 0) {
				return null;
			}
			if (parts.Length == 1) {
				return AllObjects ().FirstOrDefault (go => go.name == parts [0] && go.activeInHierarchy);
			}
			foreach (GameObject root in EngineLoop.Roots) {
				if (root.name != parts [0] || !root.activeSelf) {
					continue;
				}
				Transform t = root.transform;
				for (int i = 1; i < parts.Length && t != null; i++) {
					t = ActiveChild (t, parts [i]);
				}
				if (t != null) {
					return t.gameObject;
				}
			}
			return null;
		}

		static Transform ActiveChild (Transform t, string name)
		{
			for (int i = 0; i < t.childCount; i++) {
				Transform c = t.GetChild (i);
				if (c.name == name && c.gameObject.activeSelf) {
					return c;
				}
			}
			return null;
		}

		/// Stops the server it started (and forgets its http_proxy) and ends every object.
		public void Dispose ()
		{
			if (backend != null) {
				backend.Dispose ();
				backend = null;
				Environment.SetEnvironmentVariable ("http_proxy", null);
			}
			EngineLoop.Reset ();
		}
	}
}
