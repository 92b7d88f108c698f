/*
 * Collects an account and password to bind to a third-party authorization, then logs in with them.
 * Init must run first, because it stores the AuthorizeParm, clears the form and attaches the
 * submit handler.
 */
using UnityEngine;
using MiniJSON;

using System;

using BestHTTP;

using Umeng;

public class BindAccount : MonoBehaviour
{

	public UIInput MimiInput;
	public UIInput PasswordInput;
	public UILabel ErrorTipText;

	public UIButton Btn_Submit;
	
	AuthorizeParm AuthParm;
	public static BindAccount _BA;

	void Awake ()
	{
		_BA=this;
	}

	public void Init (AuthorizeParm authParm)
	{
		AuthParm = authParm;
		ErrorTipText.text = string.Empty;
		MimiInput.value = PasswordInput.value = string.Empty;
		Btn_Submit.enabled = true;
		EventDelegate.Set (Btn_Submit.onClick, On_BtnSubmit_Clicked);
	}

	private void On_BtnSubmit_Clicked ()
	{
		ErrorTipText.text = string.Empty;
		if (!string.IsNullOrEmpty (MimiInput.value.Trim ()) && !string.IsNullOrEmpty (PasswordInput.value.Trim ())) {
			// Both fields must be non-empty after trimming, but the untrimmed values are sent.
			// Login runs only from the bind callback.
			MMUtils._TPSup.BindAccount (AuthParm, MimiInput.value, PasswordInput.value, () => {
				Login._Login.ToLogin (MimiInput.value, PasswordInput.value);
			});
		} else {
			ErrorTipText.text = "账号或者密码不能为空！";
		}
	}

	#region 左上角返回按钮
	public void OnReturnBtnClicked ()
	{
		LoginController._LoginController.OnReturn ();
	}
	#endregion

}
