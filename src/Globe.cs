/*
 * Static app-wide settings plus small helpers: URL escaping for form fields and stored text,
 * conversion between JSON user lists and NGUI link text, directory size, widget screen rectangles
 * and texture sizing for UITexture. The color properties read MMUtils._MColor on every access, so
 * they follow whatever palette it currently holds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

/// <summary>
/// 全局设置与工具方法
/// </summary>
public static class Globe
{
	//由InitController根据应用渠道设置
	public static string AppKey;
	public static string VersionInterface;
	public static string RecommendUserInterface;

	//应用可加载的模型库版本
	public static string ModelVersion = "1";

	//登录超时秒数
	public static int LoginOverTime = 15;

	public static Color AppColor { get { return MMUtils._MColor.App; } }
	public static string AppColorVaule { get { return MMUtils._MColor.AppVaule; } }
	public static Color AppTipColor { get { return MMUtils._MColor.Tip; } }
	public static Color AppGreenColor { get { return MMUtils._MColor.Green; } }
	public static Color AppNGrayColor { get { return MMUtils._MColor.NGray; } }

	/// <summary>
	/// 按服务器的解码方式编码表单字段
	/// </summary>
	public static string strEncode (string str)
	{
		// The three encode helpers all use Uri.EscapeDataString and give identical output, e.g. "a
		// b@" becomes "a%20b%40"; a null string throws ArgumentNullException.
		return Uri.EscapeDataString(str);
	}

	/// <summary>
	/// 编码文本（引号、表情），以便存入SQL文本字面量；用strUnEncode还原
	/// </summary>
	public static string str_Encode (string str)
	{
		return Uri.EscapeDataString(str);
	}

	public static string strUnEncode (string str)
	{
		// Reverses str_Encode, e.g. "a%20b" back to "a b".
		return Uri.UnescapeDataString(str);
	}

	/// <summary>
	/// 对文本进行URL编码
	/// </summary>
	public static string StringToUrlCode (string str)
	{
		return Uri.EscapeDataString(str);
	}

	/// <summary>
	/// 从{id, nickname}的JSON列表中读取用户
	/// </summary>
	public static List<RemindUserData> GetUserFromJsonList (List<object> list)
	{
		List<RemindUserData> users = new List<RemindUserData>();
		// A null list yields an empty list rather than null.
		if (list == null) {
			return users;
		}
		foreach (object item in list) {
			Dictionary<string, object> dict = item as Dictionary<string, object>;
			// Each item must be a dictionary holding both id and nickname; any other item or a
			// missing key throws, and values are read through ToString.
			users.Add(new RemindUserData(dict["id"].ToString(), dict["nickname"].ToString()));
		}
		return users;
	}

	/// <summary>
	/// 生成NGUI文本：每个用户一个"@nickname"链接
	/// </summary>
	public static string GetTextFromUserData (List<RemindUserData> users)
	{
		StringBuilder text = new StringBuilder();
		foreach (RemindUserData user in users) {
			// Each user becomes [url=ID][color]@nickname[-][/url] followed by a space, so the text
			// always ends with a space when the list is non-empty.
			text.Append("[url=" + user.ID + "][" + AppColorVaule + "]@" + user.NickName + "[-][/url] ");
		}
		return text.ToString();
	}

	/// <summary>
	/// 目录下所有文件的总字节数
	/// </summary>
	public static long GetDirectoryLength (string dir)
	{
		// A missing directory counts as 0 bytes; files in all subdirectories are included.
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
	/// NGUI控件在屏幕上的矩形区域
	/// </summary>
	public static Rect NGUIObjectToRect (GameObject go)
	{
		Camera cam = NGUITools.FindCameraForLayer(go.layer);
		Vector3[] corners = go.GetComponent<UIWidget>().worldCorners;
		// NGUI worldCorners run bottom-left, top-left, top-right, bottom-right, so corners 0 and 2
		// are opposite, and screen y grows upward, giving a positive height.
		Vector3 min = cam.WorldToScreenPoint(corners[0]);
		Vector3 max = cam.WorldToScreenPoint(corners[2]);
		return new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
	}

	/// <summary>
	/// 在控件当前尺寸内按贴图宽高比适配控件
	/// </summary>
	public static void SetUITexureStretch (UITexture uitex)
	{
		SetUITexureStretch(uitex, new Vector2(uitex.width, uitex.height));
	}

	/// <summary>
	/// 在视图尺寸内按贴图宽高比适配控件
	/// </summary>
	public static void SetUITexureStretch (UITexture uitex, Vector2 viewSize)
	{
		// The smaller ratio keeps the whole texture inside viewSize: a 200x100 texture in a
		// 100x100 view scales by 0.5 to 100x50.
		float scale = Mathf.Min(viewSize.x / uitex.mainTexture.width, viewSize.y / uitex.mainTexture.height);
		// The int cast truncates, so a size can come out up to one pixel below the exact value.
		uitex.width = (int)(uitex.mainTexture.width * scale);
		uitex.height = (int)(uitex.mainTexture.height * scale);
	}

	/// <summary>
	/// 将控件设为贴图的原始尺寸
	/// </summary>
	public static void SetUITexureStretchWithoutSize (UITexture uitex)
	{
		uitex.width = uitex.mainTexture.width;
		uitex.height = uitex.mainTexture.height;
	}
}
