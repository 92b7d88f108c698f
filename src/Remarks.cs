/*
 * Edits a friend's remark name. Init must run first: it stores the friend, fills the input with
 * the current remark and hooks the save and change handlers. Each edit checks the text against
 * MMUtils._MRegex.nickName, and save is enabled only while the text differs from the original.
 * Saving posts updateFriendRemark. On success it updates Friend.Remarks, refreshes the user
 * through User._User.OnRefreshUser and pops the page.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using BestHTTP;
using MiniJSON;//WWWForm还不支持HTTPForm.Fields类型。需要设置不用byte[]而是string。

/// <summary>
/// 功能： 修改备注名页面
/// </summary>
public class Remarks : MonoBehaviour
{
	public UIInput RContent;//备注名
	public UIButton RSaveBtn;//保存按钮

	private UILabel inputErrorTip;

	private bool inputCorrect=false;//记录输入内容是否正确
	private string OContent=string.Empty;//用于记录原始用户名。当用户内容改变时候才允许保存

	private UserData Friend;//User自身
	/// <summary>
	/// Read once when the component is created; if it is null, edits never change inputCorrect.
	/// </summary>
	private Regex URegex=MMUtils._MRegex.nickName;

	public void Init(UserData friend){
		Friend = friend;

		RContent.value = Friend.Remarks;
		OContent = Friend.Remarks;

		// The existing remark counts as valid without a regex check.
		inputCorrect = true;

		inputErrorTip=RContent.transform.FindChild("error").GetComponent<UILabel>();
		inputErrorTip.text=string.Empty;

		RContent.isSelected = true;

		EventDelegate.Set (RSaveBtn.onClick,OnSaveBtnClicked);
		EventDelegate.Set (RContent.onChange,OnContentInput);

		OnTranSaveBtn ();
	}
	/// <summary>
	/// 点击保存按钮
	/// </summary>
	private void OnSaveBtnClicked(){
		if (!inputCorrect) {
			inputErrorTip.text="昵称长度必须为0-12位";
			return;
		}

		ShowSupervise._Instance.ShowCircleLoding (-1, Vector3.zero);

		HTTPRequest m_request = new HTTPRequest (new Uri(MMUtils._MPath.UserInfoPath + "/updateFriendRemark"),HTTPMethods.Post, OnSubmitInfoFinised);
		m_request.AddField ("userId", User._User.Me.ID);
		m_request.AddField ("tokenId", User._User.Me.ID);
		m_request.AddField ("token", User._User.Token);
		m_request.AddField ("friendId", Friend.ID);
		m_request.AddField ("friendRemark",RContent.value);
		m_request.Send ();
	}

	private bool IsMatchValue(Regex regex,string value){
		return regex.IsMatch (value);
	}


	private void OnTranSaveBtn(){
		// Unchanged text leaves the button grey and disabled, so an unchanged remark cannot be
		// saved.
		RSaveBtn.defaultColor = RContent.value==OContent?Globe.AppNGrayColor:Globe.AppGreenColor;
		RSaveBtn.enabled=RContent.value!=OContent;
	}
	#region 按钮与输入事件
	/// <summary>
	/// 输入昵称验证
	/// </summary>
	public void OnContentInput(){
		if (URegex != null) {
			inputCorrect = IsMatchValue (URegex, RContent.value);
		}

		inputErrorTip.text = string.Empty;

		OnTranSaveBtn ();
	}
	#endregion
	/// <summary>
	/// 提交信息请求回调
	/// </summary>
	/// <param name="req">Req.</param>
	/// <param name="resp">Resp.</param>
	private void OnSubmitInfoFinised(HTTPRequest req, HTTPResponse resp) {
		bool retValue = false;		//网络请求成功
		if (req.State == HTTPRequestStates.Finished){
			if (resp.IsSuccess){
				retValue = true;
			}else{
			}
		}
		
		ShowSupervise._Instance.CloseCircleLoding ();
		
		if (!retValue) {
			ShowSupervise._Instance.ShowTip(20);
		}else{
			// The local friend is updated only after server success; on failure the old remark
			// stays and the page stays open.
			Friend.Remarks=RContent.value;
			User._User.OnRefreshUser(Friend);

			MainManagerController.Page.RemovePageFromStack();
		}
	}		
}
