/*
 * Each Show moves the tip and restarts a one-second timer, so repeated calls keep it open until
 * one second after the last.
 */
using UnityEngine;

/// <summary>
/// 聚焦提示：在指定位置显示一下后自动关闭
/// </summary>
public class FocusTip : MonoBehaviour
{
	public void Show (Vector2 pos)
	{
		transform.localPosition = new Vector3 (pos.x, pos.y, 0);
		CancelInvoke ("Hide");
		Invoke ("Hide", 1f);
	}

	void Hide ()
	{
		ShowSupervise._Instance.CloseFocusTip ();
	}
}
