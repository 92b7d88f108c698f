/*
 * Single-button dialog that shows a title and tip and runs the given callback once confirm is
 * pressed.
 */
using UnityEngine;

/// <summary>
/// 只有确认按钮的弹出框
/// </summary>
public class PromptBox : MonoBehaviour
{
	public UILabel _TitleText;

	public UILabel _TipText;

	public UIButton _ConfirmBtn;

	private System.Action _ConfirmCallBack;

	void Awake ()
	{
		EventDelegate.Set (_ConfirmBtn.onClick, OnConfirmBtnClicked);
	}

	public void Show (string title, string tip, System.Action confirmCallback)
	{
		_TitleText.text = title;

		_TipText.text = tip;

		_ConfirmCallBack = confirmCallback;
	}

	public void OnConfirmBtnClicked ()
	{
		// The callback is cleared before closing and running, so it fires at most once per Show.
		System.Action callback = _ConfirmCallBack;
		_ConfirmCallBack = null;

		ShowSupervise._Instance.ClosePromtBox ();

		if (callback != null) {
			callback ();
		}
	}
}
