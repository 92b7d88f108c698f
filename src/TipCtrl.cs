/*
 * Shows a tip text and asks ShowSupervise to close it after two seconds; each Show restarts that
 * timer.
 */
using UnityEngine;

/// <summary>
/// 提示条：显示两秒后自动关闭
/// </summary>
public class TipCtrl : MonoBehaviour
{
	public UILabel _TipText;

	public void Show (string text)
	{
		_TipText.text = text;
		CancelInvoke ("Hide");
		Invoke ("Hide", 2f);
	}

	void Hide ()
	{
		ShowSupervise._Instance.CloseTip ();
	}
}
