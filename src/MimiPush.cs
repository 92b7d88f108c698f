/*
 * Lazily created component that survives scene loads, fetches the push client id once and caches
 * it in Cid for later requests.
 */
using UnityEngine;
using System;

/// <summary>
/// 推送：获取推送客户端ID(登录、绑定账号时发送给服务器)
/// </summary>
public class MimiPush : MonoBehaviour
{
	private static MimiPush _MimiPush;

	// 场景中名为 MimiPush 的物体，没有时创建
	public static MimiPush _Instance
	{
		get
		{
			// AddComponent runs Awake at once, which stores the instance the getter returns.
			if (!_MimiPush) {
				new GameObject ("MimiPush").AddComponent<MimiPush> ();
			}
			return _MimiPush;
		}
	}

	/// <summary>
	/// 推送客户端ID
	/// </summary>
	public string Cid;

	void Awake ()
	{
		_MimiPush = this;
		DontDestroyOnLoad (gameObject);
	}

	/// <summary>
	/// 获取推送ID
	/// </summary>
	/// <param name="onFailed">获取失败</param>
	/// <param name="onSuccess">获取成功，Cid 已赋值</param>
	public void GetMMPushID (Action onFailed, Action onSuccess)
	{
		if (!string.IsNullOrEmpty (Cid)) {
			onSuccess ();
			return;
		}
		PushClient.GetClientId ((string cid) => {
			// Cid is stored even when empty, so a failed lookup is tried again on the next call.
			Cid = cid;
			if (string.IsNullOrEmpty (cid)) {
				if (onFailed != null) {
					onFailed ();
				}
			} else {
				onSuccess ();
			}
		});
	}
}
