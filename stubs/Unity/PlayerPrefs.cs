// Stand-in for Unity (UnityEngine): PlayerPrefs, kept as JSON in <persistentDataPath>/PlayerPrefs.json (written on every change)
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, JsonElement> values;
		static string loadedFrom;

		static string FilePath {
			get { return Path.Combine (Application.persistentDataPath, "PlayerPrefs.json"); }
		}

		/// The values of the current data folder (read again when the folder changes).
		static Dictionary<string, JsonElement> Values {
			get {
				string path = FilePath;
				if (values == null || path != loadedFrom) {
					values = File.Exists (path)
						? JsonSerializer.Deserialize<Dictionary<string, JsonElement>> (File.ReadAllText (path))
						: new Dictionary<string, JsonElement> ();
					loadedFrom = path;
				}
				return values;
			}
		}

		internal static void ClearCache ()
		{
			values = null;
			loadedFrom = null;
		}

		static void Set (string key, object value)
		{
			Values [key] = JsonSerializer.SerializeToElement (value);
			// Every setter rewrites the whole file at once here; Unity holds changes in memory
			// until Save is called or the application quits.
			Save ();
		}

		public static void Save ()
		{
			File.WriteAllText (FilePath, JsonSerializer.Serialize (Values, new JsonSerializerOptions { WriteIndented = true }));
		}

		public static bool HasKey (string key)
		{
			return Values.ContainsKey (key);
		}

		public static void DeleteKey (string key)
		{
			if (Values.Remove (key)) {
				Save ();
			}
		}

		public static void DeleteAll ()
		{
			Values.Clear ();
			Save ();
		}

		public static void SetString (string key, string value)
		{
			Set (key, value ?? "");
		}

		public static void SetInt (string key, int value)
		{
			Set (key, value);
		}

		public static void SetFloat (string key, float value)
		{
			Set (key, value);
		}

		public static string GetString (string key, string defaultValue = "")
		{
			JsonElement v;
			if (Values.TryGetValue (key, out v) && v.ValueKind == JsonValueKind.String) {
				return v.GetString ();
			}
			return defaultValue;
		}

		public static int GetInt (string key, int defaultValue = 0)
		{
			JsonElement v;
			int i;
			if (Values.TryGetValue (key, out v) && v.ValueKind == JsonValueKind.Number && v.TryGetInt32 (out i)) {
				return i;
			}
			return defaultValue;
		}

		public static float GetFloat (string key, float defaultValue = 0f)
		{
			JsonElement v;
			if (Values.TryGetValue (key, out v) && v.ValueKind == JsonValueKind.Number) {
				return v.GetSingle ();
			}
			return defaultValue;
		}
	}
}
