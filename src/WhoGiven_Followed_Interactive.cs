/*
 * Holds one user row, with a plain Message data holder. Clicking the row opens the OtherPeople
 * page with its GameObject name as "id". Both SettingData overloads put the row's widgets into a
 * CUserParameter and hand it to User._User.CreateUserInfoItem, either with a data dictionary or
 * with only a user ID. FromDB marks local-database data.
 */
using UnityEngine;
using System.Collections.Generic;
using BestHTTP;
using MiniJSON;
using com.velsaNo.CPlayerPrefs;

public class UserItem : MonoBehaviour
{
    public UITexture head;
    public UILabel username;
    public UISprite sex;
    public UIButton attention;
    void Awake()
    {
        EventDelegate.Add(GetComponent<UIButton>().onClick, () =>
        {
            // The object's name is used as the user ID, so whatever fills the row must name the
            // object that way.
            var id_pair = new KeyValuePair<string, string>("id", gameObject.name);
            MainManagerController.Page.NewPage(PageTable.OtherPeople.ToString(), username.text, id_pair);
        });
    }

    public void SettingData(UserContainerType containertype, Dictionary<string, object> dataDict, bool FromDB = false)
    {
        var GetMimiUserInfoParameter = new CUserParameter();
        GetMimiUserInfoParameter.containertype = containertype;
        GetMimiUserInfoParameter.type = UserType.Friends;
        GetMimiUserInfoParameter.userDict = dataDict;

        GetMimiUserInfoParameter.itemObj = gameObject;
        GetMimiUserInfoParameter.UserHeadPortrait = head;
        GetMimiUserInfoParameter.UserSex = sex;
        GetMimiUserInfoParameter.UserNameLab = username;
        GetMimiUserInfoParameter.FollowBtn = attention;
        GetMimiUserInfoParameter.FromDBData = FromDB;

	    // Places the sex icon 35 units right of the name label's end; a label at x 20 with width
	    // 100 puts it at x 155, with y unchanged.
	    GetMimiUserInfoParameter.FinishedCall = 
            () => sex.transform.localPosition = new Vector3(username.transform.localPosition.x + username.width + 35, sex.transform.localPosition.y, 0);
		
		

        User._User.CreateUserInfoItem(GetMimiUserInfoParameter);
    }
    /// <summary>
    /// Same as above but passes only the user ID, leaving the user data to CreateUserInfoItem.
    /// </summary>
    public void SettingData(UserContainerType containertype, string userid, bool FromDB = false)
    {
        var GetMimiUserInfoParameter = new CUserParameter();
        GetMimiUserInfoParameter.containertype = containertype;
        GetMimiUserInfoParameter.type = UserType.Friends;
        GetMimiUserInfoParameter.userId = userid;
        GetMimiUserInfoParameter.itemObj = gameObject;
        GetMimiUserInfoParameter.UserHeadPortrait = head;
        GetMimiUserInfoParameter.UserSex = sex;
        GetMimiUserInfoParameter.UserNameLab = username;
        GetMimiUserInfoParameter.FollowBtn = attention;
        GetMimiUserInfoParameter.FromDBData = FromDB;
        GetMimiUserInfoParameter.FinishedCall = 
            () => sex.transform.localPosition = new Vector3(username.transform.localPosition.x + username.width + 35, sex.transform.localPosition.y, 0);

        User._User.CreateUserInfoItem(GetMimiUserInfoParameter);
    }

    


}

public class Message
{
    public string text { get; set; }
    public string imageName { get; set; }
    public System.IO.FileStream uploadTarget { get; set; }
    public int userId { get; set; }

    public float delayTime { get; set; }

    public bool privacy { get; set; }

    public void LoadContent<T>(T a)
    {

    }

}
