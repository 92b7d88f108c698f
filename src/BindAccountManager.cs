/*
 * Fetches which third-party platforms the signed-in user has linked and sets up one bind/unbind
 * button per platform. OnEnable disables every button and posts queryAllAuthorization. The
 * callback marks each platform in MMUtils._TPSup.Platform_List as bound when the response holds an
 * entry with the same "type", then Set_BindAccount swaps that button's sprites and click handler
 * and enables it again. Both click handlers parse the clicked button's name as a UMPlatform.
 * Unbinding asks for confirmation and posts delAuthorization, while binding hands off to
 * Authorize_BindAccount and marks the platform bound in its callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;//WWWForm还不支持HTTPForm.Fields类型。需要设置不用byte[]而是string。
using BestHTTP;

/// <summary>
/// 绑定账号页面
/// </summary>
public class BindAccountManager : MonoBehaviour {
	/// <summary>
	/// Set only after a successful query, so a failed query runs again the next time the page is
	/// enabled.
	/// </summary>
	private bool isGetedData=false;

	public UIButton[] Btn_BindAccount;
	#region 事件
	void OnEnable() {
		if (isGetedData) {
			return;
		}

		// Buttons stay disabled until Set_BindAccount enables each one, so none can be clicked
		// before its bind state is known.
		foreach (UIButton b in Btn_BindAccount) {
			b.enabled = false;
		}

		HTTPRequest m_request = new HTTPRequest(new Uri(MMUtils._MPath.UserInfoPath + "queryAllAuthorization"), HTTPMethods.Post, QueryBindAccount_Finished);
		m_request.AddField("userId", User._User.Me.ID);
		m_request.AddField ("tokenId", User._User.Me.ID);
		m_request.AddField ("token", User._User.Token);
		m_request.Send();
	}
	#endregion

	#region 内部方法
	private void Set_BindAccount(MThirdPartyPlatform msplatform,bool isBind){
		// The platform's Type string is parsed as an index into Btn_BindAccount; for example Type
		// "2" selects the third button, so Type must be numeric and in range.
		UIButton btn_bind = Btn_BindAccount [int.Parse (msplatform.Type)];
		msplatform.IsBinded = isBind;

		if (isBind) {
			btn_bind.normalSprite=btn_bind.hoverSprite=btn_bind.pressedSprite=btn_bind.disabledSprite="btn_jiebang_normal";
			// EventDelegate.Set replaces the existing onClick handlers, so toggling between bind
			// and unbind leaves exactly one handler.
			EventDelegate.Set (btn_bind.onClick, On_UnBindAccount);
		} else {
			btn_bind.normalSprite=btn_bind.hoverSprite=btn_bind.pressedSprite=btn_bind.disabledSprite="btn_bangding_normal";
			EventDelegate.Set (btn_bind.onClick, On_BindAccount);
		}

		btn_bind.enabled = true;
	}
	#endregion

	#region 接口
	/// <summary>
	/// 获取用户绑定的账号类型
	/// </summary>
	/// <param name="req">Req.</param>
	/// <param name="rep">Rep.</param>
	private void QueryBindAccount_Finished(HTTPRequest req, HTTPResponse rep){
		bool retValue = false;
		if (req.State == HTTPRequestStates.Finished){
			if (rep.IsSuccess){				
				retValue = true;
			}else{
			}
		}
		
		if (retValue) {
			isGetedData=true;
			List<object> userList = Json.Deserialize (rep.DataAsText) as List<object>;
			foreach (MThirdPartyPlatform msplatform in MMUtils._TPSup.Platform_List) {
				// Find returns null when no entry carries this platform's type, which gives false.
				msplatform.IsBinded=userList.Find(o=>(o as Dictionary<string,object>)["type"].ToString()==msplatform.Type)!=null;
				Set_BindAccount(msplatform,msplatform.IsBinded);
			}
		} else {
			// On failure the buttons stay disabled and isGetedData stays false.
			ShowSupervise._Instance.ShowTip(4);
		}
	}
	/// <summary>
	/// 解除绑定账号
	/// </summary>
	public void On_UnBindAccount() {
		// The clicked button's GameObject name must match a UMPlatform member name, or Enum.Parse
		// throws.
		UMPlatform plt =(UMPlatform)Enum.Parse(typeof(UMPlatform),UIButton.current.name);
		MThirdPartyPlatform mplatform=MMUtils._TPSup.Platform_Get (plt);

		ShowSupervise._Instance.ShowDialogBox(60, ()=>{
			ShowSupervise._Instance.ShowCircleLoding(-1,Vector3.zero);
			HTTPRequest m_request = new HTTPRequest(new Uri(MMUtils._MPath.UserInfoPath + "delAuthorization"), HTTPMethods.Post, (HTTPRequest req,HTTPResponse rep)=>{
				ShowSupervise._Instance.CloseCircleLoding();
				
				bool retValue=false;
				if (req.State == HTTPRequestStates.Finished){
					if (rep.IsSuccess){				
						retValue = true;
					}else{
					}
				}
				
				if (retValue) {					
					Debug.Log(rep.DataAsText);

					ShowSupervise._Instance.ShowTip(62);
					// The button switches back to bind mode only after the server reports success.
					Set_BindAccount(mplatform,false);
				} else {
					ShowSupervise._Instance.ShowTip(61);
				}
			});
			m_request.AddField("userId", User._User.Me.ID);
			m_request.AddField("tokenId", User._User.Me.ID);
			m_request.AddField("token", User._User.Token);
			m_request.AddField("type", mplatform.Type);
			m_request.Send();
		}, null);
		//不需要监听用户信息的获取。onRefreshUser,这里与数据保持统一，只是个人信息不需要获取
	}

	/// <summary>
	/// 绑定账号
	/// </summary>
	public void On_BindAccount() {
		UMPlatform plt =(UMPlatform)Enum.Parse(typeof(UMPlatform),UIButton.current.name);
		MThirdPartyPlatform mplatform=MMUtils._TPSup.Platform_Get (plt);

		MMUtils._TPSup.Authorize_BindAccount (plt,()=>{
			Set_BindAccount(mplatform,true);
		});		
	}

	#endregion
}
