/*
 * Lazily created root object that survives scene loads; Awake records the instance so the getter's
 * AddComponent returns it.
 */
using UnityEngine;

/// <summary>
/// 切换场景不销毁的根物体，延迟创建的单例挂在其下
/// </summary>
public class NotDestroyObj : MonoBehaviour
{
	private static NotDestroyObj _NotDestroyObj;

	public static NotDestroyObj _Instance
	{
		get
		{
			if (!_NotDestroyObj) {
				new GameObject ("NotDestroyObj").AddComponent<NotDestroyObj> ();
			}
			return _NotDestroyObj;
		}
	}

	void Awake ()
	{
		_NotDestroyObj = this;
		DontDestroyOnLoad (gameObject);
	}
}
