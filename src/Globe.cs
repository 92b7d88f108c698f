using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

/// <summary>
/// App-wide settings and helpers
/// </summary>
public static class Globe
{
	//Set by InitController for the app's channel
	public static string AppKey;
	public static string VersionInterface;
	public static string RecommendUserInterface;

	//Version of the model library the app can load
	public static string ModelVersion = "1";

	//Seconds a login may take
	public static int LoginOverTime = 15;

	public static Color AppColor { get { return MMUtils._MColor.App; } }
	public static string AppColorVaule { get { return MMUtils._MColor.AppVaule; } }
	public static Color AppTipColor { get { return MMUtils._MColor.Tip; } }
	public static Color AppGreenColor { get { return MMUtils._MColor.Green; } }
	public static Color AppNGrayColor { get { return MMUtils._MColor.NGray; } }

	/// <summary>
	/// Encodes a form field as the server decodes it
	/// </summary>
	public static string strEncode (string str)
	{
		return Uri.EscapeDataString(str);
	}

	/// <summary>
	/// Encodes a text (quotes, emoji) to keep it in a SQL text literal; strUnEncode reads it back
	/// </summary>
	public static string str_Encode (string str)
	{
		return Uri.EscapeDataString(str);
	}

	public static string strUnEncode (string str)
	{
		return Uri.UnescapeDataString(str);
	}

	/// <summary>
	/// URL-encodes a text
	/// </summary>
	public static string StringToUrlCode (string str)
	{
		return Uri.EscapeDataString(str);
	}

	/// <summary>
	/// Reads users from a JSON list of {id, nickname}
	/// </summary>
	public static List<RemindUserData> GetUserFromJsonList (List<object> list)
	{
		List<RemindUserData> users = new List<RemindUserData>();
		if (list == null) {
			return users;
		}
		foreach (object item in list) {
			Dictionary<string, object> dict = item as Dictionary<string, object>;
			users.Add(new RemindUserData(dict["id"].ToString(), dict["nickname"].ToString()));
		}
		return users;
	}

	/// <summary>
	/// NGUI text of "@nickname" links, one for each user
	/// </summary>
	public static string GetTextFromUserData (List<RemindUserData> users)
	{
		StringBuilder text = new StringBuilder();
		foreach (RemindUserData user in users) {
			text.Append("[url=" + user.ID + "][" + AppColorVaule + "]@" + user.NickName + "[-][/url] ");
		}
		return text.ToString();
	}

	/// <summary>
	/// Bytes of all files under a directory
	/// </summary>
	public static long GetDirectoryLength (string dir)
	{
		if (!Directory.Exists(dir)) {
			return 0;
		}
		long length = 0;
		foreach (string file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories)) {
			length += new FileInfo(file).Length;
		}
		return length;
	}

	/// <summary>
	/// Screen rect of an NGUI widget
	/// </summary>
	public static Rect NGUIObjectToRect (GameObject go)
	{
		Camera cam = NGUITools.FindCameraForLayer(go.layer);
		Vector3[] corners = go.GetComponent<UIWidget>().worldCorners;
		Vector3 min = cam.WorldToScreenPoint(corners[0]);
		Vector3 max = cam.WorldToScreenPoint(corners[2]);
		return new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
	}

	/// <summary>
	/// Fits the widget to its texture's aspect inside its present size
	/// </summary>
	public static void SetUITexureStretch (UITexture uitex)
	{
		SetUITexureStretch(uitex, new Vector2(uitex.width, uitex.height));
	}

	/// <summary>
	/// Fits the widget to its texture's aspect inside the view size
	/// </summary>
	public static void SetUITexureStretch (UITexture uitex, Vector2 viewSize)
	{
		float scale = Mathf.Min(viewSize.x / uitex.mainTexture.width, viewSize.y / uitex.mainTexture.height);
		uitex.width = (int)(uitex.mainTexture.width * scale);
		uitex.height = (int)(uitex.mainTexture.height * scale);
	}

	/// <summary>
	/// Gives the widget its texture's own size
	/// </summary>
	public static void SetUITexureStretchWithoutSize (UITexture uitex)
	{
		uitex.width = uitex.mainTexture.width;
		uitex.height = uitex.mainTexture.height;
	}
}
