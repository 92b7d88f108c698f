/*
 * One row of the contacts page, used in one of two modes. SetInfo only shows a name and number.
 * SetBtnFunc shows a registered user, picks the follow sprite from isFollow and binds the follow
 * button. It also registers the row through CreateUserInfoItem, whose FinishedCall adds the click
 * that opens that user's page.
 */
using UnityEngine;
using System.Collections.Generic;
using Framework;
using BestHTTP;
using MiniJSON;
using static MMUtils;
public class MobileContactItem : MonoBehaviour
{
    public UITexture _head;
    public UILabel _name;
    public UILabel _number;
    public UIButton _BtnFuc;
    public UserData _ThisData;
    public void SetInfo(string name, string mobile)
    {
        _name.text = name;
        _number.text = mobile;
    }
    public void SetBtnFunc(Dictionary<string, object> dict)
    {
        // Any isFollow value other than "0" shows the already-followed sprite.
        if (dict["isFollow"].ToString() == "0")
            _BtnFuc.normalSprite = "Attention";
        else
            _BtnFuc.normalSprite = "AttentionIn";
        _name.text = dict["nickname"].ToString();
        _number.text = dict["username"].ToString();
        // Set replaces existing listeners, so calling this again leaves a single follow handler.
        EventDelegate.Set(_BtnFuc.onClick, OnFollowBtnClicked);

        /*****************************************************
         * 此块用于全局化管理用户，将所有代办放于CUserParameter中进行管理
         *****************************************************/
        CUserParameter CUP = new CUserParameter();
        CUP.containertype = UserContainerType.MobileContact;
        CUP.type = UserType.Friends;
        CUP.userDict = dict;
        CUP.itemObj = gameObject;
        CUP.UserHeadPortrait = _head;
        CUP.UserNameLab = _name;
        CUP.FinishedCall = () =>
        {
            EventDelegate.Add(GetComponent<UIButton>().onClick, OnShowUserInfo);
            _ThisData = GetComponent<UserInfoItem>()._ThisData;

        };
        User._User.CreateUserInfoItem(CUP);
    }
    //打开联系人显示界面
    void OnShowUserInfo()
    {
        Dictionary<string, string> _Parameter = new Dictionary<string, string>();
        _Parameter.Add("id", _ThisData.ID);

        MainManagerController.Page.NewPage(PageTable.OtherPeople.ToString(), _name.text, _Parameter);
    }
    private void OnFollowBtnClicked()
    {
        // The GameObject name serves as the user ID; MobileContactsManager names these rows from
        // the dictionary's "id". Disabling the button stops a second press.
        AppController.App.SendFloowPush(this.name, true,_ThisData.Remarks);
        _BtnFuc.normalSprite = "AttentionIn";
        _BtnFuc.enabled = false;    //跟踪之后将不再跟踪
    }
}
