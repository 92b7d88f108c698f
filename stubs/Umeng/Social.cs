// Stand-in for Umeng Social (share and sign-in SDK): sign-in answers the account named by MIMI_SOCIAL_USER, shares succeed
using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public static class Social
{
	public delegate void AuthDelegate (UMPlatform platform, int stCode, string usid, string token);

	public delegate void ShareDelegate (UMPlatform platform, int stCode, string errorMsg);

	// Umeng's success code.
	const int Success = 200;

	// The third-party account signed in on the phone.
	internal static string SocialUser {
		get {
			string user = Environment.GetEnvironmentVariable ("MIMI_SOCIAL_USER");
			return string.IsNullOrEmpty (user) ? "tester" : user;
		}
	}

	public static void SetAppKey (string appKey)
	{
	}

	public static void SetQQAppIdAndAppKey (string appId, string appKey)
	{
	}

	public static void SetPlatformShareContent (UMPlatform platform, string text, string imagePath, string title, string targetUrl)
	{
	}

	// The user signs in to the platform: its account id and an access token, on the frame loop.
	public static void Authorize (UMPlatform platform, AuthDelegate callback)
	{
		string usid = platform + "-" + SocialUser;
		string token = Token (platform, SocialUser);
		EngineLoop.Post (() => callback (platform, Success, usid, token));
	}

	// The share is sent: success, on the frame loop.
	public static void DirectShare (UMPlatform platform, string text, string imagePath, ShareDelegate callback)
	{
		EngineLoop.Post (() => {
			if (callback != null) {
				callback (platform, Success, string.Empty);
			}
		});
	}

	static string Token (UMPlatform platform, string user)
	{
		byte[] hash = SHA256.HashData (Encoding.UTF8.GetBytes (platform + ":" + user));
		return Convert.ToHexString (hash, 0, 16).ToLowerInvariant ();
	}
}

public enum UMPlatform
{
	SINA,
	WEIXIN,
	QQ,
	QZONE,
	Wechat,
	WechatCircle
}

// Scene values of the WeChat SDK: 0 = a friend, 1 = Moments.
public static class WXSceneType
{
	public const int kWXSceneSession = 0;
	public const int kWXSceneTimeline = 1;
}
