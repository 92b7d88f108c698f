// Stand-in for Unity (UnityEngine): Input (no touches; the player presses keys through Input.PressedKey)
namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0,
		Escape = 27
	}

	public static class Input
	{
		/// A key pressed for one frame (the player's Android back key is KeyCode.Escape): GetKeyDown and GetKeyUp answer it during the next frame.
		public static KeyCode? PressedKey;

		public static Vector3 mousePosition = Vector3.zero;

		public static int touchCount {
			get { return 0; }
		}

		public static bool GetKeyDown (KeyCode key)
		{
			return PressedKey == key;
		}

		public static bool GetKeyUp (KeyCode key)
		{
			return PressedKey == key;
		}
	}
}
