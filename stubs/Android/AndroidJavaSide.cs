// Stand-in for the phone's Java side: the Java classes the app reaches through AndroidJavaClass answer as the phone would
using System.IO;

namespace UnityEngine
{
	internal static class AndroidJavaSide
	{
		const string WeChat = "com.gartalio.mimiwechat.MMActivity";
		const string PicCut = "com.gartalio.PhotoController.GetPicCut";
		const string ARTracking = "org.qualeza.markerless.unity.ARMarkerlessTracking";

		// The receiver that InitWachat named: GameObject name and method.
		static string wechatObject, wechatMethod;

		// The receiver and folder that GetPicCut.getInstance named.
		static string picObject, picMethod, picFolder;

		// Unknown classes and methods answer null (the caller's default).
		public static object Invoke (string className, string method, object[] args)
		{
			switch (className + "." + method) {
			case WeChat + ".InitWachat":
				wechatObject = (string)args[1];
				wechatMethod = (string)args[2];
				return null;
			case WeChat + ".Authorize":
				// The user agrees in WeChat: "1" (auth), ERR_OK, the OAuth code of the signed-in account.
				SendLater (wechatObject, wechatMethod, "1,ERR_OK," + WeChatCode ());
				return null;
			case WeChat + ".ShareURL":
				// "2" (share), ERR_OK: the page was shared.
				SendLater (wechatObject, wechatMethod, "2,ERR_OK");
				return null;
			case PicCut + ".getInstance":
				picObject = (string)args[0];
				picMethod = (string)args[1];
				picFolder = (string)args[2];
				return new AndroidJavaObject (PicCut);
			case PicCut + ".startPicCut":
				// The user picks a picture from the album and crops it: the plugin saves it and answers its path.
				string path = Path.Combine (picFolder, "PicCut.png");
				byte[] png = new Texture2D (PicCutSize, PicCutSize).EncodeToPNG ();
				File.WriteAllBytes (path, png);
				SendLater (picObject, picMethod, path);
				return null;
			case ARTracking + ".openCamera":
				// The camera opens at the tracker's frame size.
				return new int[] { 640, 480 };
			default:
				return null;
			}
		}

		// Side of the square picture the album crop gives.
		const int PicCutSize = 640;

		// The code WeChat hands back after sign-in: made from the signed-in account (MIMI_SOCIAL_USER).
		static string WeChatCode ()
		{
			return "wxcode-" + global::Social.SocialUser;
		}

		// UnitySendMessage: delivered on the frame loop to the named object, if there is one.
		static void SendLater (string objectName, string method, string arg)
		{
			EngineLoop.Post (() => {
				GameObject go = GameObject.Find (objectName);
				if (go != null) {
					go.SendMessage (method, arg);
				}
			});
		}
	}
}
