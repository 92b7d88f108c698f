// Stand-in for Unity (UnityEngine): Camera (holds its settings; nothing is drawn)
namespace UnityEngine
{
	public enum CameraClearFlags
	{
		Skybox = 1,
		SolidColor = 2,
		Depth = 3,
		Nothing = 4
	}

	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public float depth;
		public int cullingMask = -1;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public RenderTexture targetTexture;

		/// The first enabled camera tagged MainCamera; the scene would hold one, so it is made when there is none.
		public static Camera main {
			get {
				foreach (GameObject go in EngineLoop.LiveObjects ()) {
					if (go.tag != "MainCamera" || !go.activeInHierarchy) {
						continue;
					}
					Camera cam = (Camera)go.Find (typeof (Camera));
					if (cam != null && cam.enabled) {
						return cam;
					}
				}
				var made = new GameObject ("Main Camera");
				made.tag = "MainCamera";
				return made.AddComponent<Camera> ();
			}
		}

		/// Screen pixels of a world point: the world is taken as screen units around the screen's centre.
		public Vector3 WorldToScreenPoint (Vector3 p)
		{
			return new Vector3 (p.x + Screen.width / 2f, p.y + Screen.height / 2f, p.z);
		}

		public Vector3 ScreenToWorldPoint (Vector3 p)
		{
			return new Vector3 (p.x - Screen.width / 2f, p.y - Screen.height / 2f, p.z);
		}

		public void Render ()
		{
		}
	}
}
