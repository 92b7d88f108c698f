/*
 * Drives the add-friends page. The page's buttons open the search page or the phone-contacts page,
 * and Init can reload up to 50 recommended users. Recommendations come from a POST to the
 * user-info service. On success the local "user" recommendation cache is cleared and the reply
 * list is used. Otherwise the cached rows are read back and the list is flagged as coming from the
 * database. The contacts button reads the device contact list into the static ContactList, then
 * posts all phone numbers as one field, with the reply routed to the MobileContactsManager of the
 * page it just opened.
 */
using UnityEngine;
using System.Collections.Generic;
using BestHTTP;
using MiniJSON;
using System;
using Framework;
using System.Text;

public class AddFriendsManager : MonoBehaviour
{
    public UIButton SearchFriends;
    public UIButton MobileContacts;
    /// <summary>
    /// Static so MobileContactsManager can read and prune it while building its rows; filled only
    /// on this instance's first contacts-button press and emptied in OnDestroy.
    /// </summary>
    public static List<ContactObject> ContactList = new List<ContactObject>();
    private bool contactsRead = false;
	public RecommendUser _RecommendUser;
	/// <summary>
	/// True when the last recommendation list was read from the local cache rather than the server;
	/// FillingData receives it so it can treat those rows accordingly.
	/// </summary>
	bool FromDB;
	List<object> refuserlist=new List<object>();
    void Awake()
    {
        EventDelegate.Add(SearchFriends.onClick, OnSearchFriends);
        EventDelegate.Add(MobileContacts.onClick, OnMobileContacts);
    }

	public void Init(bool NeedToReGetRecommendUser)
	{
		// Passing false keeps the list already shown and sends no request.
		if (NeedToReGetRecommendUser) {
			_RecommendUser.Clear ();
			GetRecommendUser ();
		}
	}
	/// <summary>
	/// Gets the recommend user.
	/// </summary>
	public void GetRecommendUser()
	{
		ShowSupervise._Instance.ShowCenterLoading (MainManagerController.GetUICamera.transform);
		HTTPRequest r = new HTTPRequest(new Uri(MMUtils._MPath.UserInfoPath + Globe.RecommendUserInterface), HTTPMethods.Post, OnUserFinishedCallback);
		r.AddField ("userId", User._User.Me.ID);
		r.AddField ("tokenId", User._User.Me.ID);
		r.AddField ("token", User._User.Token);
		r.AddField ("number", "50");
		r.Send ();
	}
	void OnUserFinishedCallback(HTTPRequest request,HTTPResponse response)
	{
		bool IsSuccess = false;
		if (request.State == HTTPRequestStates.Finished && response.IsSuccess)
			IsSuccess = true;
		FromDB = !IsSuccess;
		if (IsSuccess) {
			DBHelper.Instance.ClearRecomend ("user");
			refuserlist = Json.Deserialize (response.DataAsText) as List<object>;
		} else {
			int i=0;
			refuserlist=new List<object>();
			DataTable temp=DBHelper.Instance.GetRecomend("user");
			for(i=0;i<temp.Rows.Count;i++){
				refuserlist.Add(temp[i]);
			}
		}
		_RecommendUser.FillingData (refuserlist,FromDB);
		ShowSupervise._Instance.CloseCenterLoading ();
	}

    #region OnSearchFriends
    private void OnSearchFriends()
    {
        MainManagerController.Page.NewPage(PageTable.SearchFriend.ToString(), string.Empty);
    }
    #endregion

    #region OnMobileContacts
    void OnMobileContacts()
    {
        MainManagerController.Page.NewPage(PageTable.MobileContacts.ToString());
        // After the first press the page still opens, but contacts are neither read again nor
        // re-sent.
        if (!contactsRead)
            contactsRead = true;
        else
            return;
        string contactsJson = ContactSDK.GetContactsList();
        List<object> list = Json.Deserialize(contactsJson) as List<object>;
        Dictionary<string, object> dict;
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < list.Count; i++)
        {
            dict = list[i] as Dictionary<string, object>;
            ContactObject co = new ContactObject();
            co.name = dict["name"].ToString();
            co.phone = dict["phone"].ToString();
            sb.Append(co.phone + ",");
            ContactList.Add(co);
        }
        // Drops the trailing comma, e.g. "111,222," becomes "111,222"; with no contacts the
        // mailList field is sent empty.
        if (sb.Length > 0)
            sb.Remove(sb.Length - 1, 1);

        // The page opened above is expected on top of the page stack; if it carries no
        // MobileContactsManager, no request is sent.
        MobileContactsManager mContactsM = MainManagerController.Page.GetStackTransformPage.GetComponent<MobileContactsManager>();
        if (mContactsM)
        {
            HTTPRequest FRequest = new HTTPRequest(new Uri(MMUtils._MPath.UserInfoPath + "queryMailList"), HTTPMethods.Post, mContactsM.OnListFinished);
            FRequest.AddField("mailList", sb.ToString());
            FRequest.AddField("userId", User._User.Me.ID);
            FRequest.AddField("token", User._User.Token);
            FRequest.AddField("tokenId", User._User.Me.ID);

            FRequest.Send();
        }
    }
    #endregion

    #region OnDestroy
    void OnDestroy()
    {
        ContactList.Clear();
    }
    #endregion
    public struct ContactObject
    {
        public string name;
        public string phone;
    }
}
