/*
 * Row for one followed user in the remind picker: FillData keeps the follow id and passes the
 * row's icon, name label and data to User._User.CreateUserInfoItem, which fills them.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 提醒的好友预制。
/// 默认关注，默认显示。
/// </summary>
public class RemindFriendsItem : MonoBehaviour
{
	#region editor
    public UITexture _Icon;
    public UILabel _NickName;
    public UIToggle _SelectedToggle;
    #endregion
    public string _FollowID;

    /// <summary>
    /// 填充数据
    /// </summary>
    /// <param name="userDict"></param>
    public void FillData(Dictionary<string, object> userDict,bool fromDB)
    {
        // Remind sends the last row's value as minId to request the next page.
        _FollowID = userDict["followId"].ToString();
        var user = new CUserParameter();
        user.containertype = UserContainerType.RemindFriends;
        user.type = UserType.Friends;
        user.userDict = userDict;
        user.itemObj = gameObject;
        user.UserHeadPortrait = _Icon;
        user.UserNameLab = _NickName;
        user.FromDBData = fromDB;
        User._User.CreateUserInfoItem(user);
    }
}
