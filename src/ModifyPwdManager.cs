/*
 * Drives a change-password form with old, new and confirm inputs. Init runs on every enable. It
 * clears the inputs and error labels, finds the "correct" texture and "error" label under each
 * input, resets the three validity flags and hooks the onChange handlers. Each handler revalidates
 * its own field, recomputes IsCorrect as the AND of the three flags, and enables or greys out the
 * submit button. A valid submit posts the encoded username, old password and new password. A
 * "result" of "1" logs out and loads the Login scene, while "0" flags the old password as wrong.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using MiniJSON;//WWWForm还不支持HTTPForm.Fields类型。需要设置不用byte[]而是string。
using BestHTTP;

/// <summary>
/// 功能： 修改密码界面
/// </summary>
public class ModifyPwdManager : MonoBehaviour {
	#region input默认值
	public UIInput _OPwdInput;
	public UIInput _NPwdInput;
	public UIInput _CPwdInput;
	#endregion

	#region ui组件
	public UIButton submitBtn;
	
	private UITexture OPasswordCorrectTex;
	private UITexture NPasswordCorrectTex;
	private UITexture CPasswordCorrectTex;
	
	private UILabel OPasswordErrorTip;
	private UILabel NPasswordErrorTip;
	private UILabel CPasswordErrorTip;
	#endregion
	
	/// <summary>
	/// 密码与上一次输入的密码进行验证
	/// opwdCorrect 记录旧密码是否正确  npwdCorrect 记录新密码是否正确  cpwdCorrect 记录确认密码是否正确  IsCorrect 确认相关内容是否通过验证可以提示请求
	/// </summary>
	private bool opwdCorrect;		//记录旧密码是否正确
	private bool npwdCorrect;		//记录新密码旧密码是否正确
	private bool cpwdCorrect;		//记录确认密码是否正确
	/// <summary>
	/// Recomputed only inside the three input handlers; OnSubmitBtnClicked relies on this cached
	/// value instead of checking again.
	/// </summary>
	private bool IsCorrect=false;	//确认相关内容是否通过验证可以提示请求
	
	private static Dictionary<string,int> YearData;
	
	private static Action refreshListFun;
	#region 接口
	#region 框架接口
	void OnEnable() {
		Init();
	}
	#endregion
	#region 常规接口
	/// <summary>
	/// 初始化 状态
	/// </summary>
	private void Init(){
		IsCorrect=false;
		
		_CPwdInput.value=_NPwdInput.value =_OPwdInput.value =string.Empty;

		// Each input needs children named "correct" and "error", or these lookups fail with a null
		// reference.
		OPasswordCorrectTex=_OPwdInput.transform.FindChild ("correct").GetComponent<UITexture>();
		NPasswordCorrectTex=_NPwdInput.transform.FindChild ("correct").GetComponent<UITexture>();
		CPasswordCorrectTex=_CPwdInput.transform.FindChild ("correct").GetComponent<UITexture>();
		
		OPasswordErrorTip=_OPwdInput.transform.FindChild ("error").GetComponent<UILabel>();
		NPasswordErrorTip=_NPwdInput.transform.FindChild ("error").GetComponent<UILabel>();
		CPasswordErrorTip=_CPwdInput.transform.FindChild ("error").GetComponent<UILabel>();

		OPasswordErrorTip.text=CPasswordErrorTip.text=NPasswordErrorTip.text=string.Empty;
		
		opwdCorrect=npwdCorrect=cpwdCorrect=false;
				
		// Submit starts disabled because all three flags start false.
		submitBtn.enabled = false;
		submitBtn.defaultColor = Globe.AppTipColor;

		EventDelegate.Set (_OPwdInput.onChange, OnInputOPassword);
		EventDelegate.Set (_NPwdInput.onChange, OnInputNPassword);
		EventDelegate.Set (_CPwdInput.onChange, OnInputCPassword);
	}
	#endregion


	#region 按钮与输入事件

	#region 提交
	public void OnSubmitBtnClicked() {
		//验证错误
		if (!(IsCorrect)) {
			// Only the first failing field gets a message, checked in the order old, new, confirm.
			if(!opwdCorrect){
				OPasswordErrorTip.text="请输入6-20位英文或数字";
			}else if(!npwdCorrect){
				NPasswordErrorTip.text="请输入6-20位英文或数字";
			}else if (!cpwdCorrect){
				CPasswordErrorTip.text="与新密码不一致";				
			}

			return;
		}

		ShowSupervise._Instance.ShowCircleLoding (-1, Vector3.zero);
		// Disabled while the request is in flight so it cannot be sent twice; the callback enables
		// it again.
		submitBtn.enabled = false;
		submitBtn.defaultColor = Globe.AppTipColor;

		HTTPRequest m_request = new HTTPRequest (new Uri(MMUtils._MPath.UserInfoPath + "/changePwd"),HTTPMethods.Post, OnSubmitInfoFinised);
		m_request.AddField ("username", Globe.strEncode(User._User.Me.MiMi));
		// The trimmed values are sent, matching the trimmed values the input handlers validated.
		m_request.AddField ("password", Globe.strEncode(_OPwdInput.value.Trim()));
		m_request.AddField ("newPassword",Globe.strEncode(_NPwdInput.value.Trim()));
		m_request.Send ();
	}
	#region 提交回调
	private void OnSubmitInfoFinised(HTTPRequest req, HTTPResponse resp) {
		bool retValue = false;		//网络请求成功
		switch (req.State) {
		case HTTPRequestStates.Finished: // The request finished without any problem.
			if (resp.IsSuccess){
				retValue = true;
			}else{
				// Something went wrong, check resp.StatusCode and resp.Message
			}
			break;
		case HTTPRequestStates.Error: // The request finished with an unexpected error. The request's Exception property may contain more info about the error.
			break;	
		case HTTPRequestStates.Aborted: // The request aborted, initiated by the user.
			break;
		case HTTPRequestStates.ConnectionTimedOut: // Connecting to the server is timed out.
			break;
		case HTTPRequestStates.TimedOut: // The request didn't finished in the given time.
			break;
		}
		
		ShowSupervise._Instance.CloseCircleLoding ();
		
		if (!retValue) {
			ShowSupervise._Instance.ShowTip(20);
		}else{
			try {
				Debug.Log ("forgetPwdfinished::" + resp.DataAsText);
				Dictionary<string,object> dict=Json.Deserialize(resp.DataAsText) as Dictionary<string,object>;

				// A missing "result" key or a response that is not a JSON object throws here and
				// ends in the catch, which shows tip 4.
				switch(dict["result"].ToString()){
				case "1":
					Debug.Log("提交成功");
					ShowSupervise._Instance.ShowPromptBox(35, 36, ()=>{
						User._User.LogoutUser();//退出登陆界面
						Application.LoadLevel ("Login");
					});
					break;
					
				case "0":
					OPasswordErrorTip.text="密码错误，请重新输入";					
					break;
					
				default:
					Debug.Log("修改信息失败");
					ShowSupervise._Instance.ShowTip(4);
					break;
				};

			}catch(Exception e){
				Debug.Log("加载失败："+e.Message);
				ShowSupervise._Instance.ShowTip(4);
			}

		}

		// Runs on every outcome, so the button is enabled again even if the request failed.
		submitBtn.enabled = true;
		submitBtn.defaultColor = Globe.AppNGrayColor;
	}
	#endregion
	#endregion

	private bool IsMatchValue(Regex regex,string value){
		return regex.IsMatch (value);
	}

	#region 输入判断
	public void OnInputOPassword(){
		opwdCorrect = IsMatchValue (MMUtils._MRegex.pwd, _OPwdInput.value.Trim());
		// The "correct" texture is enabled when the value fails the pattern, since it is set to
		// the negation of the flag.
		OPasswordCorrectTex.enabled = !opwdCorrect;
		
		IsCorrect = opwdCorrect&&npwdCorrect&&cpwdCorrect;

		OPasswordErrorTip.text = string.Empty;
		
		submitBtn.enabled = IsCorrect;
		submitBtn.defaultColor =IsCorrect?Globe.AppNGrayColor:Globe.AppTipColor;
	}
	public void OnInputNPassword(){
		npwdCorrect = IsMatchValue (MMUtils._MRegex.pwd, _NPwdInput.value.Trim());
		NPasswordCorrectTex.enabled = !npwdCorrect;
		
		IsCorrect = opwdCorrect&&npwdCorrect&&cpwdCorrect;

		NPasswordErrorTip.text = string.Empty;
		
		// A change to the new password re-runs the confirm comparison; for example, confirm
		// "abc123" matches new "abc123", but after new becomes "abc1234" cpwdCorrect turns false.
		OnInputCPassword ();//关联确认密码的判断

		submitBtn.enabled = IsCorrect;
		submitBtn.defaultColor =IsCorrect?Globe.AppNGrayColor:Globe.AppTipColor;
	}
	public void OnInputCPassword(){
		// The confirm field is only compared with the new password and not checked against the
		// regex; two empty fields count as equal.
		cpwdCorrect = _CPwdInput.value.Trim() == _NPwdInput.value.Trim();
		CPasswordCorrectTex.enabled = !cpwdCorrect;

		IsCorrect = opwdCorrect&&npwdCorrect&&cpwdCorrect;
		CPasswordErrorTip.text = string.Empty;
		
		submitBtn.enabled = IsCorrect;		
		submitBtn.defaultColor =IsCorrect?Globe.AppNGrayColor:Globe.AppTipColor;
	}
	#endregion

	#endregion
	#endregion
}
