// Stand-in for Unity (UnityEngine): Resources, the text files of src/Resources, blank placeholder assets, and prefabs made as templates carrying their app script
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object> ();
		static readonly string[] textExtensions = { ".xml", ".json", ".txt", ".bytes" };

		public static Object Load (string path)
		{
			return Load (path, typeof (Object));
		}

		public static T Load<T> (string path) where T : Object
		{
			return Load (path, typeof (T)) as T;
		}

		public static Object Load (string path, Type type)
		{
			string key = path + "|" + type.Name;
			Object found;
			if (cache.TryGetValue (key, out found) && found) {
				return found;
			}
			found = Make (path, type);
			if (found != null) {
				cache [key] = found;
			}
			return found;
		}

		static Object Make (string path, Type type)
		{
			string file = TextFile (path);
			if (file != null && (type == typeof (Object) || type == typeof (TextAsset))) {
				return new TextAsset (File.ReadAllBytes (file)) { name = Path.GetFileNameWithoutExtension (file) };
			}
			string last = path.Substring (path.LastIndexOf ('/') + 1);
			Type script = EngineLoop.PrefabScript == null ? null : EngineLoop.PrefabScript (path);
			if (type == typeof (Object)) {
				type = AssetType (path, script) ?? typeof (GameObject);
			}
			if (type == typeof (TextAsset)) {
				return null;
			}
			if (type != typeof (GameObject)) {
				// A path naming no asset still gives a blank placeholder here, or an empty prefab
				// below, unlike Unity, whose Resources.Load returns null when no asset is at the
				// path.
				return Placeholder (type, last);
			}
			var prefab = new GameObject (last, true);
			prefab.inScene = false;
			if (script == null) {
				Type named = typeof (EngineLoop).Assembly.GetType (last);
				if (named != null && EngineLoop.IsAppScript (named) && GameObject.CanAdd (named)) {
					script = named;
				}
			}
			if (script != null && typeof (Component).IsAssignableFrom (script)) {
				prefab.AddComponent (script);
			}
			if (EngineLoop.PrefabBuilder != null) {
				EngineLoop.PrefabBuilder (path, prefab);
			}
			return prefab;
		}

		static string TextFile (string path)
		{
			string root = Path.Combine (AppContext.BaseDirectory, "Resources");
			foreach (string ext in textExtensions) {
				string file = Path.Combine (root, path + ext);
				if (File.Exists (file)) {
					return file;
				}
			}
			return null;
		}

		/// The kind of asset an untyped path holds: the player's answer when it names an asset type, else by the folders of the unwritten Resources.
		static Type AssetType (string path, Type script)
		{
			if (script != null && typeof (Object).IsAssignableFrom (script) && !typeof (Component).IsAssignableFrom (script)) {
				return script;
			}
			if (path.StartsWith ("Textures/")) {
				return typeof (Texture2D);
			}
			if (path.StartsWith ("Materials/") || path == "YUVMaterial" || path == "VideoTexture") {
				return typeof (Material);
			}
			if (path.StartsWith ("FontsAssets/")) {
				return typeof (Font);
			}
			return null;
		}

		static Object Placeholder (Type type, string name)
		{
			Object o;
			if (typeof (Texture).IsAssignableFrom (type)) {
				o = new Texture2D (2, 2);
			} else if (type == typeof (AudioClip)) {
				o = AudioClip.Create (name, 0, 1, 44100, false);
			} else if (typeof (Object).IsAssignableFrom (type) && !typeof (Component).IsAssignableFrom (type) && !type.IsAbstract) {
				o = (Object)Activator.CreateInstance (type, true);
			} else {
				return null;
			}
			o.name = name;
			return o;
		}

		public static void UnloadUnusedAssets ()
		{
		}

		internal static void ClearCache ()
		{
			cache.Clear ();
		}
	}
}
