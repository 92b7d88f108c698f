/*
 * Drives the phone-based password reset form, which holds the phone number, verification code, new
 * password and area prefix. Whenever the object is enabled, OnInitForgetPwd finds the controls
 * under _PwdUIObj, clears them and rewires their handlers. Each input handler rechecks its own
 * field and recomputes IsCorrect from all three flags, and IsCorrect gates the submit button.
 * Requesting a code stamps getCodeTime and starts a 60-second countdown that ticks every 0.5
 * seconds. Submitting is refused 600 seconds after that stamp; otherwise the form is posted, and
 * the server's result code picks the message shown.
 */
using UnityEngine;

using System.Text.RegularExpressions;

using BestHTTP;
using MiniJSON;
using System.Collections.Generic;

using Umeng;

using System;

public class ForgetPwd : MonoBehaviour
{

		public GameObject _PwdUIObj;

		private bool IsCorrect = false;

		private UIInput PhoneInput;
		private UIInput CodeInput;
		private UIInput PasswordInput;



		private UIButton CodeBtn;
		private UIButton AreaBtn;
		private UIButton SubmitBtn;

		private UILabel AreaTipLab;
		private UILabel PhonePrefixLab;
		private UILabel CodeTimeLab;

		private UILabel PhoneErrorTip;
		private UILabel CodeErrorTip;
		private UILabel PasswordErrorTip;

		private UITexture PhoneCorrectTex;
		private UITexture CodeCorrectTex;
		private UITexture PasswordCorrectTex;

		private bool PhoneCorrect = false;
		private bool CodeCorrect = false;
		private bool PwdCorrect = false;
	

		/// <summary>
		/// Because this starts in year 1, elapsed time is huge before any code request, so a valid
		/// form submitted without one is reported as expired.
		/// </summary>
		private DateTime getCodeTime = new DateTime (1, 1, 1);
		/// <summary>
		/// The get-code button returns after this many seconds, while CodePeriodTime is how many
		/// seconds a code is accepted at submit.
		/// </summary>
		private double CodeOverdueTime = 60;
		private double CodePeriodTime = 600;

		private string code = string.Empty;

		void OnEnable ()
		{
				OnInitForgetPwd ();
		}

		public void OnInitForgetPwd ()
		{		
				IsCorrect = false;
				// Every control is found by child path, so renaming a child in the prefab makes
				// these lookups fail with a null reference.
				Transform _CenterPanel = _PwdUIObj.transform.FindChild ("CenterAnchor/InputPanel");

				PhoneInput = _CenterPanel.FindChild ("PhoneInput").GetComponent<UIInput> ();
				PhoneInput.value = string.Empty;
				PhoneErrorTip = PhoneInput.transform.FindChild ("error").GetComponent<UILabel> ();
				PhoneErrorTip.text = string.Empty;

				CodeInput = _CenterPanel.FindChild ("CodeInput").GetComponent<UIInput> ();
				CodeInput.value = string.Empty;
				CodeErrorTip = CodeInput.transform.FindChild ("error").GetComponent<UILabel> ();
				CodeErrorTip.text = string.Empty;
		
				CodeBtn = _CenterPanel.FindChild ("btn_GetCode").GetComponent<UIButton> ();
				CodeBtn.normalSprite = "btn_yanzma_normal";
				CodeBtn.hoverSprite = "btn_yanzma_pressed";
				CodeBtn.pressedSprite = "btn_yanzma_pressed";
				CodeBtn.disabledSprite = "btn_yanzma_normal";
				CodeBtn.gameObject.SetActive (true);
				CodeTimeLab = _CenterPanel.FindChild ("CodeTimeTip").GetComponent<UILabel> ();
				CodeTimeLab.text = string.Empty;


				AreaBtn = _CenterPanel.FindChild ("btn_GetArea").GetComponent<UIButton> ();
				AreaTipLab = AreaBtn.transform.FindChild ("Label").GetComponent<UILabel> ();
				AreaTipLab.text = "中国";

				PhonePrefixLab = PhoneInput.transform.FindChild ("Prefix").GetComponent<UILabel> ();
				PhonePrefixLab.text = "86";

				PasswordInput = _CenterPanel.FindChild ("PwdInput").GetComponent<UIInput> ();
				PasswordInput.value = string.Empty;
				PasswordCorrectTex = PasswordInput.transform.FindChild ("correct").GetComponent<UITexture> ();
				PasswordCorrectTex.enabled = false;
				PasswordErrorTip = PasswordInput.transform.FindChild ("error").GetComponent<UILabel> ();
				PasswordErrorTip.text = string.Empty;
		
				PhoneCorrectTex = PhoneInput.transform.FindChild ("correct").GetComponent<UITexture> ();
				CodeCorrectTex = CodeInput.transform.FindChild ("correct").GetComponent<UITexture> ();
				PasswordCorrectTex = PasswordInput.transform.FindChild ("correct").GetComponent<UITexture> ();
		
				// All three validity flags start false, so submit stays disabled until every field
				// has passed its check at least once.
				PhoneCorrectTex.enabled = CodeCorrectTex.enabled = PasswordCorrectTex.enabled = 
						PhoneCorrect = CodeCorrect = PwdCorrect = false;
		
				getCodeTime = new DateTime (1, 1, 1);
		
				// This stops any countdown left over from a previous visit, so it cannot reset the
				// fresh button later.
				CancelInvoke ("OnCodeTimeDown");
		
				code = string.Empty;


				SubmitBtn = _PwdUIObj.transform.FindChild ("TopRightAnchor/Panel/btn_submit").GetComponent<UIButton> ();
				SubmitBtn.enabled = false;
				SubmitBtn.defaultColor = Globe.AppTipColor;
		
				// EventDelegate.Set replaces any earlier handler, so enabling the object again
				// does not stack duplicate callbacks.
				EventDelegate.Set (PhoneInput.onChange, OnInputPhone);
				EventDelegate.Set (CodeInput.onChange, OnInputCode);
				EventDelegate.Set (PasswordInput.onChange, OnInputPassword);
		
				EventDelegate.Set (CodeBtn.onClick, OnCodeBtnClicked);
				EventDelegate.Set (AreaBtn.onClick, OnAreaBtnClicked);
				EventDelegate.Set (SubmitBtn.onClick, OnSubmitBtnClicked);
		}



		#region 方法
		private bool IsMatchValue (Regex regex, string value)
		{
				return regex.IsMatch (value);
		}
		#endregion

		#region 监控输入

		/// <summary>
		/// The phone and password fields are tested with regexes from MMUtils._MRegex, and the code
		/// field only for being non-empty. The texture named correct is enabled while its field
		/// fails, and any edit clears that field's error text.
		/// </summary>
		public void OnInputPhone ()
		{
				PhoneCorrect = IsMatchValue (MMUtils._MRegex.phoneNum, PhoneInput.value.Trim ());
				PhoneCorrectTex.enabled = !PhoneCorrect;
		
				IsCorrect = PhoneCorrect && CodeCorrect && PwdCorrect;
		
				PhoneErrorTip.text = string.Empty;
		
		
				SubmitBtn.enabled = IsCorrect;
				SubmitBtn.defaultColor = IsCorrect ? Globe.AppNGrayColor : Globe.AppTipColor;
		}
	
		public void OnInputCode ()
		{
				CodeCorrect = !string.IsNullOrEmpty (CodeInput.value.Trim ());
				CodeCorrectTex.enabled = !CodeCorrect;
		
				IsCorrect = PhoneCorrect && CodeCorrect && PwdCorrect;
		
				CodeErrorTip.text = string.Empty;
		
		
				SubmitBtn.enabled = IsCorrect;
				SubmitBtn.defaultColor = IsCorrect ? Globe.AppNGrayColor : Globe.AppTipColor;
		}
	
		public void OnInputPassword ()
		{
				PwdCorrect = IsMatchValue (MMUtils._MRegex.pwd, PasswordInput.value.Trim ());
				PasswordCorrectTex.enabled = !PwdCorrect;
		
				IsCorrect = PhoneCorrect && CodeCorrect && PwdCorrect;
		
				PasswordErrorTip.text = string.Empty;
		
		
				SubmitBtn.enabled = IsCorrect;
				SubmitBtn.defaultColor = IsCorrect ? Globe.AppNGrayColor : Globe.AppTipColor;
		}
		#endregion

		#region 获取验证码
		public void OnCodeBtnClicked ()
		{

				// The timestamp is taken on every click, even when the phone is rejected. Both the
				// countdown and the expiry check at submit measure from it.
				getCodeTime = DateTime.Now;
		
				if (PhoneCorrect) {
						HTTPRequest _Request = new HTTPRequest (new Uri (MMUtils._MPath.UserInfoPath + "/getCodeChange"), HTTPMethods.Post, OnGetCodeFinised);
						_Request.AddField ("phone", PhoneInput.value.Trim ());
						_Request.AddField ("country", PhonePrefixLab.text);					
						_Request.Send ();
			
						CodeBtn.gameObject.SetActive (false);
			
						// Ticks every half second starting now, and the button stays hidden until
						// OnResetCodeBtn shows it again.
						InvokeRepeating ("OnCodeTimeDown", 0, 0.5f);
				} else {
						PhoneErrorTip.text = "请输入正确手机号码";
				}
		}

		private void OnResetCodeBtn ()
		{
			
				CodeBtn.gameObject.SetActive (true);

				CodeBtn.normalSprite = "btn_yanzma_normal";
				CodeBtn.hoverSprite = "btn_yanzma_pressed";
				CodeBtn.pressedSprite = "btn_yanzma_pressed";
				CodeBtn.disabledSprite = "btn_yanzma_normal";
				
				CodeTimeLab.text = string.Empty;
				
				CancelInvoke ("OnCodeTimeDown");
		}

		private void OnCodeTimeDown ()
		{
				if ((DateTime.Now - getCodeTime).TotalSeconds >= CodeOverdueTime) {
						OnResetCodeBtn ();
				} else {
						// Shows whole seconds left: 17.3 seconds after the click, 60 - 17.3 =
						// 42.7, which truncates to 42.
						CodeTimeLab.text = ((int)(CodeOverdueTime - (DateTime.Now - getCodeTime).TotalSeconds)).ToString () + "\"";

				}
		}
	
		private void OnGetCodeFinised (HTTPRequest req, HTTPResponse rep)
		{
				// Only a finished, successful response counts. Every other state falls through to
				// tip 4 and a reset, so the user can request a code again.
				bool _IsSuccess = false;
				switch (req.State) {
				case HTTPRequestStates.Finished:
						if (rep.IsSuccess) {
								Debug.Log (rep.DataAsText);	
								_IsSuccess = true;
					
								Dictionary<string,object> _Dict = Json.Deserialize (rep.DataAsText) as Dictionary<string, object>;	
								// Result 0 shows tip 13 and gives the button back at once, while
								// result 1 leaves the countdown running.
								switch (_Dict ["result"].ToString ()) {
								case "0":
										ShowSupervise._Instance.ShowTip (13);							
										OnResetCodeBtn ();	
										break;
								case "1":
										Debug.Log ("获取成功");
										break;
								}
								
						}
						break;
				case HTTPRequestStates.Error:
				case HTTPRequestStates.Aborted:
				case HTTPRequestStates.ConnectionTimedOut:
				case HTTPRequestStates.TimedOut:
						break;
				}
				if (!_IsSuccess) {
						ShowSupervise._Instance.ShowTip (4);
						OnResetCodeBtn ();	

				}
				
		}
		#endregion
	
		#region 选择国籍 
		private void OnAreaBtnClicked ()
		{	
				LoginController._LoginController.OnOpenAreaPanel (OnAreaSelected);
		}
		
		/// <summary>
		/// The chosen prefix replaces the default 86 and is what both requests send as the country
		/// field.
		/// </summary>
		private void OnAreaSelected (PhonePrefixData ppdata)
		{
				AreaTipLab.text = ppdata._Area;
				PhonePrefixLab.text = ppdata._Prefix;					
		}
	
		#endregion
	
		#region 确认修改
	
		public void OnSubmitBtnClicked ()
		{	
				try {
						// When any field is invalid, each failing field gets its own error text
						// and the countdown stops, which also lets a new code be requested.
						if (!IsCorrect) {
								if (!PhoneCorrect)
										PhoneErrorTip.text = "请输入正确手机号码";
								if (!PwdCorrect)
										PasswordErrorTip.text = "请输入6-20位英文或数字";
								if (!CodeCorrect)
										CodeErrorTip.text = "验证码错误";
								OnResetCodeBtn ();
								return;
						}
						// For example, a code requested 601 seconds ago is rejected here without
						// contacting the server.
						if ((DateTime.Now - getCodeTime).TotalSeconds >= CodePeriodTime) {
								CodeErrorTip.text = "验证码已过期！";

								return;
						}
			
						HTTPRequest _Request = new HTTPRequest (new Uri (MMUtils._MPath.UserInfoPath + "changePwdByPhone"), HTTPMethods.Post, OnForgetPwdSubmitFinised);
						_Request.AddField ("phone", PhoneInput.value.Trim ());
						_Request.AddField ("country", PhonePrefixLab.text);
						_Request.AddField ("code", CodeInput.value.Trim ());
						_Request.AddField ("password", PasswordInput.value.Trim ());					
						_Request.Send ();
			
						// Stays disabled until OnForgetPwdSubmitFinised runs, which re-enables it
						// whatever the outcome.
						SubmitBtn.enabled = false;
			
				} catch (Exception _Ex) {
						Debug.Log ("提交注册失败:" + _Ex.Message);
				}	
				
		}
	
	
		private void OnForgetPwdSubmitFinised (HTTPRequest req, HTTPResponse rep)
		{
				bool _IsSuccess = false;
				switch (req.State) {
				case HTTPRequestStates.Finished:
						if (rep.IsSuccess) {
								try {
										Debug.Log ("forgetPwdfinished::" + rep.DataAsText);
										Dictionary<string,object> _Dict = Json.Deserialize (rep.DataAsText) as Dictionary<string, object>;
										// Result 2 marks the code as wrong, 1 as expired, and 0
										// opens a prompt whose confirm returns to the previous
										// screen. Any parsed result counts as success; a parse
										// failure is swallowed and leads to tip 4.
										switch (_Dict ["result"].ToString ()) {
										case "2":
												CodeErrorTip.text = "验证码错误！";												
												break;
										case "1":
												CodeErrorTip.text = "验证码已过期！";
												break;
										case "0":
												Debug.Log ("提交成功");
												ShowSupervise._Instance.ShowPromptBox (31, 32, OnReturnBtnClicked);
												break;
										}
										_IsSuccess = true;
								} catch (Exception) {
								}
						}
						break;
				case HTTPRequestStates.Error:
				case HTTPRequestStates.Aborted:
				case HTTPRequestStates.ConnectionTimedOut:
				case HTTPRequestStates.TimedOut:
						break;
				}
				if (!_IsSuccess) {			
						ShowSupervise._Instance.ShowTip (4);
		
				}
		
				SubmitBtn.enabled = true;
		}
	
		#endregion
	
		public void OnReturnBtnClicked ()
		{
				LoginController._LoginController.OnReturn ();
		}

}
