/*
 * Fills one user row by passing its widgets and the user dictionary to
 * User._User.CreateUserInfoItem as a CUserParameter. Only when that call runs FinishedCall does
 * the row get its click handler and its _ThisData, taken from the UserInfoItem on the same object.
 * A click then opens the OtherPeople page for that user's ID.
 */
using UnityEngine;
using System.Collections.Generic;
using static MMUtils;
using BestHTTP;

public class FriendsItem : MonoBehaviour
{
    public UITexture _Icon;
    public UILabel _NickName;
    public UIButton _FollowBtn;

	public UserData _ThisData;
	public UserInfoItem _ThisInfoItem;
    public string _FollowID;

    public void FillData(Dictionary<string, object> userDict, UserContainerType containertype, int isFriends, bool FromDB = false)
    {
        // followId is read only for nonzero isFriends, so callers passing 0 need not supply it.
        if (isFriends != 0)
            _FollowID = userDict["followId"].ToString();
        
        CUserParameter CUP = new CUserParameter();
        CUP.containertype = containertype;
        CUP.type = UserType.Friends;
        CUP.userDict = userDict;
        CUP.itemObj = gameObject;
        CUP.UserHeadPortrait = _Icon;
        CUP.UserNameLab = _NickName;
        CUP.FollowBtn = _FollowBtn;
        CUP.FinishedCall = () =>
        {
            EventDelegate.Add(GetComponent<UIButton>().onClick, OnShowUserInfo);
			_ThisInfoItem = GetComponent<UserInfoItem> ();
			_ThisData=_ThisInfoItem._ThisData;
        };
        CUP.FromDBData = FromDB;
        User._User.CreateUserInfoItem(CUP);
    }
	void OnShowUserInfo()
	{
		Dictionary<string, string> _Parameter = new Dictionary<string, string>();
		_Parameter.Add("id", _ThisData.ID);
		MainManagerController.Page.NewPage(PageTable.OtherPeople.ToString(),_NickName.text, _Parameter);
	}

    private void OnFollowBtnClicked()
    {
		// Relies on _ThisData, which is set only once FinishedCall has run.
		AppController.App.SendFloowPush(_ThisData.ID, true, _ThisData.Remarks);
        _FollowBtn.normalSprite = "btn_guanzhu_pressed";
        _FollowBtn.enabled = false;
    }
}
