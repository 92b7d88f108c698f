/*
 * Binds one UserData to whichever widgets were assigned, skipping missing ones; SetInfo and
 * RefreshData both redraw and then fire their callback, and the follow button toggles the follow
 * state, sends it through AppController and refreshes the shared User._UserData entry.
 */
using UnityEngine;
using System;

/// <summary>
/// 用户信息控件：显示一个用户(头像、性别、昵称、备注、签名、关注按钮)，由 User.CreateUserInfoItem 创建
/// 控件由 CUserParameter 传入，没有传入的不显示
/// </summary>
public class UserInfoItem : MonoBehaviour
{
	public UserContainer _Container { get; set; }
	public UITexture UserHeadPortrait { get; set; }
	public UISprite UserSex { get; set; }
	public UILabel UserNameLab { get; set; }
	public UILabel RemarksLab { get; set; }
	public UILabel SignatureLab { get; set; }
	public UIButton FollowBtn { get; set; }
	public Action FinishedCallBack { get; set; }
	public Action RefreashCallBack { get; set; }

	public UserType _ThisType;
	public UserData _ThisData;
	public int _UserDataIndex;

	/// <summary>
	/// Remembers which button got the click handler so it is added once per button.
	/// </summary>
	private UIButton followBound;

	/// <summary>
	/// 设置用户信息
	/// </summary>
	/// <param name="data">用户数据</param>
	/// <param name="index">在 User._UserData 中的索引</param>
	public void SetInfo (UserData data, int index)
	{
		_ThisData = data;
		_UserDataIndex = index;
		TranInfo ();
		if (FinishedCallBack != null) {
			FinishedCallBack ();
		}
	}

	/// <summary>
	/// 刷新用户信息
	/// </summary>
	public void RefreshData (UserData data)
	{
		_ThisData = data;
		TranInfo ();
		if (RefreashCallBack != null) {
			RefreashCallBack ();
		}
	}

	// 把用户数据显示到控件上
	void TranInfo ()
	{
		if (UserHeadPortrait) {
			User._User.GetUserHead (_ThisData.ID, UserHeadPortrait);
		}
		if (UserSex) {
			// Sex 1 shows the man icon and 2 the woman icon; any other value hides it.
			UserSex.gameObject.SetActive (_ThisData.Sex == "1" || _ThisData.Sex == "2");
			UserSex.spriteName = _ThisData.Sex == "1" ? "icon_man" : "icon_woman";
		}
		if (UserNameLab) {
			//没有备注控件时，有备注就显示备注
			UserNameLab.text = !RemarksLab && !string.IsNullOrEmpty (_ThisData.Remarks) ? _ThisData.Remarks : _ThisData.NickName;
		}
		if (RemarksLab) {
			RemarksLab.text = _ThisData.Remarks;
		}
		if (SignatureLab) {
			SignatureLab.text = _ThisData.Signature;
		}
		if (FollowBtn) {
			FollowBtn.normalSprite = _ThisData.IsFollow ? "btn_guanzhu_pressed" : "btn_guanzhu_normal";
			if (followBound != FollowBtn) {
				followBound = FollowBtn;
				EventDelegate.Add (FollowBtn.onClick, UserItem_Follow);
			}
		}
	}

	/// <summary>
	/// 关注/取消关注
	/// </summary>
	public void UserItem_Follow ()
	{
		// Flips locally before sending, so the push carries the new state.
		_ThisData.IsFollow = !_ThisData.IsFollow;
		AppController.App.SendFloowPush (_ThisData.ID, _ThisData.IsFollow, _ThisData.Remarks);

		// The index is looked up again by id; if the user is not in the list, no refresh happens.
		int userDataIndex = User._UserData.FindIndex (o => o.ID == _ThisData.ID);
		if (userDataIndex != -1) {
			_UserDataIndex = userDataIndex;
			User._User.OnRefreshUserInfo (_ThisData, userDataIndex);
		}
	}
}
