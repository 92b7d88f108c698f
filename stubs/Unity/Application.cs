// Stand-in for Unity (UnityEngine): Application, the player's settings and scene loading (the phone is an Android device; the data folder is a setting)
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13
	}

	public enum NetworkReachability
	{
		NotReachable,
		ReachableViaCarrierDataNetwork,
		ReachableViaLocalAreaNetwork
	}

	public static class Application
	{
		/// The scenes of the build, in build order (Application.loadedLevel is an index here).
		static readonly string[] levels = { "Init", "Guide", "Login", "Main", "Release" };

		/// The last URL passed to OpenURL (the player prints it).
		public static string LastOpenedURL;
		public static string loadedLevelName = "";
		/// The data folder: env MIMI_DATA, default the folder mimi-data under the current directory (made when missing).
		public static string persistentDataPath {
			get {
				string setting = Environment.GetEnvironmentVariable ("MIMI_DATA");
				if (setting != dataSetting || dataFolder == null) {
					dataFolder = Path.GetFullPath (string.IsNullOrEmpty (setting) ? "mimi-data" : setting);
					dataSetting = setting;
				}
				Directory.CreateDirectory (dataFolder);
				return dataFolder;
			}
		}

		static string dataSetting, dataFolder;

		public static string streamingAssetsPath {
			get { return Path.Combine (AppContext.BaseDirectory, "StreamingAssets"); }
		}

		public static string dataPath {
			get { return AppContext.BaseDirectory.TrimEnd ('/', '\\'); }
		}

		public static RuntimePlatform platform {
			get { return RuntimePlatform.Android; }
		}

		public static NetworkReachability internetReachability {
			get { return NetworkReachability.ReachableViaLocalAreaNetwork; }
		}

		public static int levelCount {
			get { return levels.Length; }
		}

		public static int loadedLevel {
			get { return Array.IndexOf (levels, loadedLevelName); }
		}

		/// Loads the scene at the end of the current frame: every object not kept by DontDestroyOnLoad ends, then EngineLoop.SceneBuilder builds the scene.
		public static void LoadLevel (string name)
		{
			EngineLoop.pendingLevel = name;
		}

		public static void LoadLevel (int index)
		{
			LoadLevel (levels [index]);
		}

		public static void Quit ()
		{
			EngineLoop.QuitRequested = true;
		}

		public static void OpenURL (string url)
		{
			LastOpenedURL = url;
		}

		/// Writes the screen (nothing is drawn: a blank picture of the screen's size) to the file, relative to the data folder.
		public static void CaptureScreenshot (string filename)
		{
			string path = Path.IsPathRooted (filename) ? filename : Path.Combine (persistentDataPath, filename);
			File.WriteAllBytes (path, new Texture2D (Screen.width, Screen.height).EncodeToPNG ());
		}
	}

	public static class Debug
	{
		static bool Verbose {
			get { return !string.IsNullOrEmpty (Environment.GetEnvironmentVariable ("MIMI_LOG")); }
		}

		static string Line (object message)
		{
			return (message == null ? "Null" : message.ToString ()).Replace ("\r", "").Replace ("\n", " | ");
		}

		public static void Log (object message)
		{
			if (Verbose) {
				Console.Error.WriteLine (Line (message));
			}
		}

		public static void LogWarning (object message)
		{
			if (Verbose) {
				Console.Error.WriteLine ("Warning: " + Line (message));
			}
		}

		public static void LogError (object message)
		{
			Console.Error.WriteLine ("Error: " + Line (message));
		}

		public static void LogException (Exception e)
		{
			Console.Error.WriteLine ("Exception: " + Line (e));
		}
	}

	public static class Time
	{
		public static float time {
			get { return (float)EngineLoop.time; }
		}

		public static float deltaTime {
			get { return EngineLoop.Step; }
		}

		public static float realtimeSinceStartup {
			get { return (float)EngineLoop.time; }
		}

		public static int frameCount {
			get { return EngineLoop.frameCount; }
		}
	}

	public enum ScreenOrientation
	{
		Unknown,
		Portrait,
		PortraitUpsideDown,
		LandscapeLeft,
		LandscapeRight,
		AutoRotation
	}

	public static class Screen
	{
		public static int width = 720;
		public static int height = 1280;
		public static ScreenOrientation orientation = ScreenOrientation.Portrait;
	}

	public static class SystemInfo
	{
		public static string deviceModel {
			get { return "Mimi Player"; }
		}
	}

	public static class GL
	{
		public static void InvalidateState ()
		{
		}
	}
}
