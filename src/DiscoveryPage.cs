/*
 * Fills the discovery page with recommendations and activities. Each fresh OnEnable posts a
 * request for recommended companies and one for special events, and the events callback chains a
 * second request for Missasia activities. Company and user rows come from the JSON response, or
 * from the DBHelper cache when a request fails, and SetDataList binds them onto the existing
 * children of a parent transform. fromPageName records that a sub-page was opened, so the OnEnable
 * that runs on return skips one reload. Special-event items are pooled: existing children are
 * reused in order, and the prefab is instantiated only when the pool runs out.
 */
using UnityEngine;
using System.Collections.Generic;
using BestHTTP;
using MiniJSON;
using System;
using System.IO;

public class DiscoveryPage : Page
{
    public UIButton BtnEnterprise;
    public UIButton BtnUser;
    public UIButton BtnRadar;
    public UIButton BtnActivity;
    public Transform userlistParent;
    public Transform companylistParent;
    /// <summary>
    /// Hold the last loaded recommendation rows. SetDataList replaces them through its ref
    /// parameter, and the company rows are handed to the promotion page the first time it opens.
    /// </summary>
    List<object> refuserlist = new List<object>();
    List<object> refcompanylist = new List<object>();

    /// <summary>
    /// Reset on each full reload in OnEnable, so the company rows are pushed into the promotion
    /// page once per reload.
    /// </summary>
    bool isEnteredCompany = false;
    bool isEnteredUser = false;
    
    /// <summary>
    /// A non-empty value means a sub-page was opened from here; OnEnable then clears it and returns
    /// without reloading.
    /// </summary>
    public string fromPageName = string.Empty;

    /// <summary>
    /// True when the last SetDataList call read from the database rather than a response. It is
    /// passed along with the company rows so the receiving page knows their source.
    /// </summary>
    bool FromDB = false;

    //----special events
    public UIScrollView _Scrollview_SpecialEvent;
    public Transform _SpecialEventsParent;
    /// <summary>
    /// Pooled items in display order; each item's list index times _SpecialEventsItemHeight gives
    /// its vertical offset.
    /// </summary>
    private List<SpecialEventsItem> _SpecialEventsList = new List<SpecialEventsItem>();
    //----item height
    private float _SpecialEventsItemHeight = 560;

    void Awake()
    {
        EventDelegate.Add(BtnEnterprise.onClick, EnterprisePromotion);
        EventDelegate.Add(BtnUser.onClick, OnUserRecommendClikced);
        EventDelegate.Add(BtnRadar.onClick, On_RadarBtn_Clicked);
        EventDelegate.Add(BtnActivity.onClick, On_ActivityBtn_Clicked);
    }

    //企业推荐
    void EnterprisePromotion()
    {
        // Set before opening the sub-page so that the OnEnable following the return skips the
        // reload.
        fromPageName = "Company";
        MainManagerController.Page.NewPage(PageTable.EnterprisePromotion.ToString());
        if (!isEnteredCompany)
        {
            // After NewPage the top of the page stack is the newly opened promotion page, whose
            // RecommendUser component receives the company rows.
            Transform currentPager = MainManagerController.Page.GetStackTransformPage;
            if (currentPager)
                currentPager.GetComponent<RecommendUser>().FillingData(refcompanylist, FromDB);
            isEnteredCompany = true;
        }
    }

    void OnUserRecommendClikced()
    {
        // With location permission already recorded, the page opens at once. Otherwise dialog 42
        // is shown, and only confirming records the permission and opens the page; declining does
        // nothing.
        if (MMUtils._MApp._Jurisdiction_GPSLocation)
        {
            UserRecommendation();
            return;
        }
        ShowSupervise._Instance.ShowDialogBox(42, () =>
        { 
            MMUtils._MApp._Jurisdiction_GPSLocation = true;
            UserRecommendation();
        }, null);
    }

    //用户推荐
    void UserRecommendation()
    {
        fromPageName = "User";
        MainManagerController.Page.NewPage(PageTable.UserRecommendation.ToString());
        Transform currentPager = MainManagerController.Page.GetStackTransformPage;
        // Called without arguments, so the user page gets none of refuserlist.
        if (currentPager)
            currentPager.GetComponent<RecommendUser>().FillingData();
        isEnteredUser = true;

    }

    void OnEnable()
    {
        base.OnEnable();
        if (!string.IsNullOrEmpty(fromPageName))
        {
            fromPageName = string.Empty;
            return;
        }
        // A full reload: company list, entry flags and special events.
        SendCompany();
        isEnteredCompany = false;
        isEnteredUser = false;
        /****** SpecialEvents ***********/
        Get_SpecialEvents();
    }

    void OnDisable()
    {
        base.OnDisable();
    }

    public void SendCompany()
    {
        // Posts to getBusiness asking for 50 entries; the user ID is sent both as userId and as
        // tokenId, with the session token.
        HTTPRequest request = new HTTPRequest(new Uri(MMUtils._MPath.UserInfoPath + "getBusiness"), HTTPMethods.Post, OnCompanyFinishedCallback);

        request.AddField("userId", User._User.Me.ID);
        request.AddField("tokenId", User._User.Me.ID);

        request.AddField("token", User._User.Token);
        request.AddField("number", "50");

        request.Send();
    }

    void OnCompanyFinishedCallback(HTTPRequest request, HTTPResponse response)
    {

        bool isSuccess = false;
        // Success needs both a finished request state and a success status; any other outcome
        // falls back to the cached rows.
        if (request.State == HTTPRequestStates.Finished && response.IsSuccess)
        {
            isSuccess = true;
        }

        if (isSuccess)
        {
            // The cached company entries are emptied first so that SetDataList can write back the
            // ids from this response.
            DBHelper.Instance.ClearRecomend("company");
            SetDataList(response.DataAsText, companylistParent, ref refcompanylist, "company");
        }
        else
        {
            SetDataList(DBHelper.Instance.GetRecomend("company"), companylistParent, ref refcompanylist, "company");
        }

    }

    /// <summary>
    /// Parses a JSON array and binds each entry to the child at the same index, stopping at the
    /// first entry with no child left. Because the loop breaks there, reflist can hold more rows
    /// than are shown. Example: 7 entries and 5 children bind 5 and leave i at 5; 3 entries and 5
    /// children bind 3 and leave i at 3.
    /// </summary>
    void SetDataList(string data, Transform parent, ref List<object> reflist, string type)
    {
        FromDB = false;
        reflist = Json.Deserialize(data) as List<object>;

        Dictionary<string, object> tDict = null;

        int count = parent.childCount;

        int i = 0;
        for (i = 0; i < reflist.Count; i++)
        {
            tDict = reflist[i] as Dictionary<string, object>;
            if (i < count)
            {
                Transform trans = parent.GetChild(i);
                trans.name = tDict["id"].ToString();
                CUserParameter up;
                up = new CUserParameter();
                up.containertype = UserContainerType.Search;
                up.type = UserType.Search;
                up.userDict = tDict;
                up.itemObj = trans.gameObject;
                up.UserHeadPortrait = trans.GetComponent<UITexture>();
                User._User.CreateUserInfoItem(up);

                // Records only the id under this type, with an empty third argument.
                DBHelper.Instance.SetRecomend(tDict["id"].ToString(), type, string.Empty);

            }
            else
            {
                break;
            }
        }

        // i equals the number of bound children here, so those are activated and the rest hidden;
        // in the 3-of-5 case children 3 and 4 are hidden.
        for (int j = 0; j < count; j++)
        {
            parent.GetChild(j).gameObject.SetActive(j < i);

        }
    }

    /// <summary>
    /// Rebuilds reflist from the cached table and marks each bound item as coming from the
    /// database. Unlike the JSON overload it keeps looping past the child count, so reflist
    /// receives every row while only the first childCount rows are bound.
    /// </summary>
    void SetDataList(DataTable data, Transform parent, ref List<object> reflist, string type)
    {
        FromDB = true;
        reflist = new List<object>();
        Dictionary<string, object> tDict = null;

        int count = parent.childCount;

        int i = 0;
        for (i = 0; i < data.Rows.Count; i++)
        {
            tDict = data[i];
            if (i < count)
            {
                Transform trans = parent.GetChild(i);
                trans.name = tDict["id"].ToString();
                CUserParameter up;
                up = new CUserParameter();
                up.containertype = UserContainerType.Search;
                up.type = UserType.Search;
                up.userDict = tDict;
                up.itemObj = trans.gameObject;
                up.UserHeadPortrait = trans.GetComponent<UITexture>();
                up.FromDBData = true;
                User._User.CreateUserInfoItem(up);

            }
            reflist.Add(tDict);
        }

        // Starts at i, the row count, so only surplus children are hidden; children below i keep
        // whatever active state they already had.
        for (int j = i; j < count; j++)
        {
            parent.GetChild(j).gameObject.SetActive(false);
        }
    }

    public void SendUser()
    {
        // Uses the same fields as SendCompany; its callback refreshes the user list through the
        // same success-or-cache path with type "user".
        HTTPRequest request = new HTTPRequest(new Uri(MMUtils._MPath.UserInfoPath + Globe.RecommendUserInterface), HTTPMethods.Post, OnUserFinishedCallback);

        request.AddField("userId", User._User.Me.ID);
        request.AddField("tokenId", User._User.Me.ID);

        request.AddField("token", User._User.Token);
        request.AddField("number", "50");

        request.Send();
    }

    void OnUserFinishedCallback(HTTPRequest request, HTTPResponse response)
    {
        bool isSuccess = false;
        if (request.State == HTTPRequestStates.Finished && response.IsSuccess)
        {
            isSuccess = true;
        }

        if (isSuccess)
        {
            DBHelper.Instance.ClearRecomend("user");
            SetDataList(response.DataAsText, userlistParent, ref refuserlist, "user");
        }
        else
        {
            SetDataList(DBHelper.Instance.GetRecomend("user"), userlistParent, ref refuserlist, "user");
        }
    }

    /// <summary>
    /// Loads a head image into UserHeadPortrait. When no local file is named after the id, a head
    /// value of "0" selects the bundled default texture and any other value is handed to
    /// PhotoController with the local path and file name. When the file exists, it is loaded
    /// through a file URL.
    /// </summary>
    private void SetUserInfo(string id, string head, UITexture UserHeadPortrait)
    {
        if (!File.Exists(MMUtils._MPath.LocalUserPath + id + ".mimi"))
        {
            if (head.ToString() == "0")
            {
                UserHeadPortrait.mainTexture = Resources.Load("Textures/defaultTx") as
                                               Texture2D;
            }
            else
            {
                new Task(PhotoController.Instance.LoadTexture(head, MMUtils._MPath.LocalUserPath, id + ".mimi",
                                                              UserHeadPortrait), true);
            }
        }
        else
        {
            string pathfile = MMUtils._MPath.LocalUserPath + id + ".mimi";
            if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
            {
                pathfile = "file://" + pathfile;
            }
            else
            {
                pathfile = "file:///" + pathfile;
            }
            new Task(PhotoController.Instance.LoadTexture(pathfile,UserHeadPortrait), true);
        }
    }

    void On_RadarBtn_Clicked()
    {
        fromPageName = "Radar";
        // Any existing radar instance is cleared before the radar page opens.
        if (MiRadar._Instance)
            MiRadar._Instance.Clear();
        MainManagerController.Page.NewPage(PageTable.MiRadar.ToString());
        isEnteredUser = true;
    }

    void On_ActivityBtn_Clicked()
    {
        fromPageName = "Activity";
        MainManagerController.Page.NewPage(PageTable.MiActivity.ToString());
        isEnteredUser = true;

        // Relies on NewPage having pushed the activity page, so the stack top carries MiActivity.
        MainManagerController.Page.GetStackTransformPage.GetComponent<MiActivity>().Init();
    }
    /********************** SpecialEvents ************************************/
    //专题活动
    private void Get_SpecialEvents()
    {
        // Sent without form fields. Its callback chains Get_MissasiaActivity, so the two lists
        // load one after the other.
        HTTPRequest req = new HTTPRequest(new Uri(MMUtils._MPath.ActivityPath + "showBulletin"), HTTPMethods.Post, Get_SpecialEvents_Finished);
        req.Send();
    }

    void Get_SpecialEvents_Finished(HTTPRequest req, HTTPResponse resp)
    {
        bool isSuccess = false;
        if (req.State == HTTPRequestStates.Finished && resp.IsSuccess)
        {
            isSuccess = true;
        }

        if (isSuccess)
        {
            List<object> list = Json.Deserialize(resp.DataAsText) as List<object>;

            // Old items are hidden and the list emptied, but their objects stay under the parent
            // so SpecialEvents_CreateItem can reuse them.
            foreach (SpecialEventsItem item in _SpecialEventsList)
            {
                item.gameObject.SetActive(false);
            }

            _SpecialEventsList.Clear();

            SpecialEvents_EventTran(list);

        }
        else
        {
            // On failure tip 4 is shown, the old items stay visible and the Missasia request is
            // still sent.
            ShowSupervise._Instance.ShowTip(4);
        }

        // Scrolling is enabled only when more than one item exists.
        _Scrollview_SpecialEvent.enabled = _SpecialEventsList.Count > 1;

        Get_MissasiaActivity();
    }

    /// <summary>
    /// Each entry needs id, icon, title and image keys; a missing key makes the dictionary indexer
    /// throw.
    /// </summary>
    private void SpecialEvents_EventTran(List<object> list)
    {
        for (int i = 0; i < list.Count; i++)
        {
            Dictionary<string, object> dictitem = list[i] as Dictionary<string, object>;
            SpecialEventsInfo seinfo = new SpecialEventsInfo();
            seinfo.ID = dictitem["id"].ToString();
            seinfo.Icon = dictitem["icon"].ToString();
            seinfo.Name = dictitem["title"].ToString();
            seinfo.Cover = dictitem["image"].ToString();
            seinfo.Category = "SpecialEvent";
            SpecialEvents_CreateItem(seinfo);
        }
    }

    /// <summary>
    /// Takes the child at index equal to the current list count while the parent has more children
    /// than listed items, and otherwise instantiates the prefab. Example: with 3 children and 1
    /// listed item, delta is 2 and child 1 is reused, placed at y = -560.
    /// </summary>
    private void SpecialEvents_CreateItem(SpecialEventsInfo seinfo)
    {
        GameObject item = null;
        int currentcount = _SpecialEventsList.Count;
        int delta = _SpecialEventsParent.childCount - currentcount;
        // Clamped at zero so that a parent with fewer children than listed items falls through to
        // instantiating.
        delta = delta < 0 ? 0 : delta;
        if (delta > 0)
        {
            item = _SpecialEventsParent.GetChild(currentcount).gameObject;
        }
        else
        {
            item = Instantiate(Resources.Load("Prefabs/SpecialEventsItem")) as GameObject;
        }

        item.SetActive(true);
        item.transform.parent = _SpecialEventsParent;
        item.transform.localScale = Vector3.one;
        // Computed before the Add below, so the count equals this item's own index.
        item.transform.localPosition = new Vector3(0, -_SpecialEventsList.Count * _SpecialEventsItemHeight, 0);
        item.name = seinfo.ID;

        item.GetComponent<SpecialEventsItem>().SetData(seinfo);

        _SpecialEventsList.Add(item.GetComponent<SpecialEventsItem>());
    }

    //秀米女郎
    private void Get_MissasiaActivity()
    {
        HTTPRequest req = new HTTPRequest(new Uri(MMUtils._MPath.Missasia + "getMissasiaActivity"), HTTPMethods.Post, Get_MissasiaActivity_Finished);
        // Sends the current user's ID in the mimilId field.
        req.AddField("mimilId", User._User.Me.ID);
        req.Send();
    }

    void Get_MissasiaActivity_Finished(HTTPRequest req, HTTPResponse resp)
    {
        bool isSuccess = false;
        if (req.State == HTTPRequestStates.Finished && resp.IsSuccess)
        {
            isSuccess = true;
        }

        if (isSuccess)
        {
            // The response is an object holding missasiaActivitys, enrollInfo and ballotSum. These
            // items are appended after the special events because the pool list is not cleared
            // here.
            Dictionary<string, object> dict = Json.Deserialize(resp.DataAsText) as Dictionary<string, object>;
            List<object> list = dict["missasiaActivitys"] as List<object>;
            MissasiaActivity_EventTran(list);
            // Recomputed because this call added items after the special-events callback set it.
            _Scrollview_SpecialEvent.enabled = _SpecialEventsList.Count > 1;

            Dictionary<string, object> dict_reginfo = dict["enrollInfo"] as Dictionary<string, object>;
            // Sign-up state means a resultCode of "1". ballotSum is parsed with int.Parse, which
            // throws if the value is not numeric.
            MissAsiaSupervise.GetInstance()._IsSignUp = dict_reginfo["resultCode"].ToString().Equals("1");
            MissAsiaSupervise.GetInstance()._VotesNums = int.Parse(dict["ballotSum"].ToString());

            // Only a signed-up user's resultObj is passed on.
            if (MissAsiaSupervise.GetInstance()._IsSignUp)
            {
                Dictionary<string, object> dict_missasiainfo = dict_reginfo["resultObj"] as Dictionary<string, object>;
                MissAsiaSupervise.GetInstance().On_SetMyMissAsiaInfo(dict_missasiainfo);
            }
        }
        else
        {
            ShowSupervise._Instance.ShowTip(4);
        }
    }

    private void MissasiaActivity_EventTran(List<object> list)
    {
        // Same mapping as the special events, except that the cover comes from coverPic and
        // updateTime is also kept.
        for (int i = 0; i < list.Count; i++)
        {
            Dictionary<string, object> dictitem = list[i] as Dictionary<string, object>;
            SpecialEventsInfo seinfo = new SpecialEventsInfo();
            seinfo.ID = dictitem["id"].ToString();
            seinfo.Icon = dictitem["icon"].ToString();
            seinfo.Name = dictitem["title"].ToString();
            seinfo.UpdateTime = dictitem["updateTime"].ToString();
            seinfo.Cover = dictitem["coverPic"].ToString();
            seinfo.Category = "Missasia";
            SpecialEvents_CreateItem(seinfo);
        }
    }
}
