using UnityEngine;
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
#region 用戶
/// <summary>
/// A single scene instance, reached through the static _User set in Awake, keeps a static cache of
/// UserData records and a list of UserContainer components that hold on-screen UserInfoItem rows.
/// Data comes in as server or DB dictionaries, is cached through AddUserData, reaches items through
/// SetInfo with its cache index, and refreshes fan out through each container's AddUpdate.
/// </summary>
public class User : MonoBehaviour
{
    /// <summary>
    /// Appended to HeadUrl when loading the regular head image; GetUserOriginalHead uses HeadUrl
    /// without any suffix.
    /// </summary>
    public const string UserHeadZoomStr = "?imageView2/2/w/96";
    /// <summary>
    /// Appended to HeadUrl for the small icon copy saved under LocalUserIconPath.
    /// </summary>
    public const string UserIconHeadZoomStr = "?imageView2/2/w/32";
    
    /// <summary>
    /// Static, so the cache outlives this component. Indexes into it are handed to
    /// UserInfoItem.SetInfo and come back in OnRefreshUser, so entries are replaced in place rather
    /// than reordered.
    /// </summary>
    public static List<UserData> _UserData = new List<UserData>();
    /// <summary>
    /// TranUserContainer keeps one entry per UserContainerType. The list is emptied on disable, and
    /// a container removes itself when destroyed.
    /// </summary>
    public List<UserContainer> _UserContainer = new List<UserContainer>();
    public static User _User;
    /// <summary>
    /// Loop bound shared by several methods; it holds the count captured just before each loop.
    /// </summary>
    int forcount;
    void Awake()
    {
        _User = this;
    }
    public void ClearUser()
    {
        _UserData.Clear();
        _UserContainer.Clear();
    }
    void OnDisable()
    {
        // Only the container list is dropped; the static _UserData cache survives a disable.
        _UserContainer.Clear();
    }
    public void OnRemoveContainer(UserContainer container)
    {
        _UserContainer.Remove(container);
    }
    /// <summary>
    /// Stays null until SetMe runs, and stays null if the dictionary has no "username" key.
    /// </summary>
    private UserData MeData;
    public UserData Me
    {
        get
        {
            return MeData;
        }
        set
        {
            MeData = value;           
        }
    }
    public void SetMe(Dictionary<string, object> dataDict, bool fromDB = false)
    {
        // AddUserData also appends this record to _UserData. Because Me is still null on the first
        // call, the friendship DB write in AddUserData is skipped for the user's own record.
        Me = AddUserData(dataDict, fromDB);
    }
    public bool IsUserLogined()
    {
        // Login state lives only in the "MimiUser" preference; a key holding an empty string
        // counts as logged out.
        return PlayerPrefs.HasKey("MimiUser") && !string.IsNullOrEmpty(PlayerPrefs.GetString("MimiUser"));
    }
    public void LogoutUser()
    {
        // LBSPlugin, the caches, Mimi if present, the integral data and analytics are cleared
        // before the "MimiUser" key is deleted. Token and LoginName are left in PlayerPrefs.
        LBSPlugin.ClearUser();
        ClearUser();
        if (Mimi._Mimi)
        {
            Mimi._Mimi.ClearMimi();
        }
        IntegralSupervise.GetInstance().Clear();
        MimiAnalytics.ProfileSignOff();
        PlayerPrefs.DeleteKey("MimiUser");
    }
    public void LoginUser(string userid, string username, string pwd)
    {
        // Only the id and the login name are stored; pwd is not used.
        PlayerPrefs.SetString("MimiUser", userid);
        PlayerPrefs.SetString("LoginName", username);
    }
	/// <summary>
	/// Every access reads or writes PlayerPrefs directly, so the value persists across sessions.
	/// </summary>
	public string Token
	{
		get{ return PlayerPrefs.GetString("UserToken"); }
		set {PlayerPrefs.SetString("UserToken",value);}
	}

	#region UserUI
    // 创建用户信息
    public void CreateUserInfoItem(CUserParameter cparm) 
    {
        // The container for the type is found or created first. Wiring and callbacks are set only
        // the first time an itemObj gets its UserInfoItem, so a reused itemObj keeps its original
        // container and callbacks and only its data is refreshed below.
        int containerIndex = TranUserContainer(cparm.containertype, cparm.itemObj);
        UserInfoItem items = cparm.itemObj.GetComponent<UserInfoItem>();
        if (!items)
        {
            items = cparm.itemObj.AddComponent<UserInfoItem>();
            items._Container = _UserContainer[containerIndex];

            items.UserHeadPortrait = cparm.UserHeadPortrait;
            items.UserSex = cparm.UserSex;
            items.UserNameLab = cparm.UserNameLab;
            items.RemarksLab = cparm.RemarksLab;
            items.SignatureLab = cparm.SignatureLab;
            items.FollowBtn = cparm.FollowBtn;
            items.FinishedCallBack = cparm.FinishedCall;
            items.RefreashCallBack = cparm.RefreashCall;
            items._ThisType = cparm.type;
            _UserContainer[containerIndex].UserItem.Add(items);
        }

        // A non-empty userId goes through the cache or a server query; otherwise cparm.userDict is
        // used and must hold at least "id".
        if (!string.IsNullOrEmpty(cparm.userId))
        {
            SetUserInfo(cparm.userId, items);
        }
        else
        {
            SetUserInfo(cparm.userDict, items, cparm.FromDBData);
        }
    }

    // 转换UserContainer
    public int TranUserContainer(UserContainerType type, GameObject itemobj)
    {
        // The first item of a type decides which GameObject carries that type's container
        // component.
        int result = _UserContainer.FindIndex(o => o.Type == type);
        if (result == -1)
        {
            // Items default to their parent, so list rows share their parent's container. Me and
            // BeautifulWoman attach to the item itself, as does a root item with no parent.
            Transform tf = itemobj.transform.parent;
            switch (type)
            {
                case UserContainerType.Me:
                case UserContainerType.BeautifulWoman:
                    tf = itemobj.transform;
                    break;
            }
            if (tf == null)
            {
                tf = itemobj.transform;
            }

            UserContainer container = tf.gameObject.AddComponent<UserContainer>();
            // Init sets the type and the object whose active state gates updates, and empties both
            // lists.
            container.Init(type, tf.gameObject);
            _UserContainer.Add(container);
            // The new container was just appended, so its index is Count - 1.
            result = _UserContainer.Count - 1;
        }
        return result;
    }

    // 设置用户信息
    void SetUserInfo(string id, UserInfoItem userItem)
    {       
        // On a cache hit the item is filled at once. On a miss a queryUser request is sent, and
        // its response goes to SetNetUserInfo, which appends a new cache entry.
        int userDataIndex = _UserData.FindIndex(o => o.ID == id);

        if (userDataIndex == -1)
        {
            SeverRequest sreq = new SeverRequest();
            RequestInfo info = new RequestInfo();
            info.ReqPath = new Uri(MMUtils._MPath.UserInfoPath + "queryUser");
            info.ReqType = RequestType.UserInfo;
            // Me must already be set, since the request carries the viewer's ID as well as the
            // target's.
            info.UserID = User._User.Me.ID;
            info.FriendID = id;
            info.UserInfoItem = userItem;
            info.UserInfoRespAction = SetNetUserInfo;
            sreq.Add(info);
            sreq.Request();
        }
        else
        {
            userItem.SetInfo(_UserData[userDataIndex],userDataIndex);
        }
    }
    void SetUserInfo(Dictionary<string, object> userDict, UserInfoItem userItem, bool fromDB = false)
    {
        // userDict must contain "id"; a missing key throws here.
        int userDataIndex = _UserData.FindIndex(o => o.ID == userDict["id"].ToString());
        if (userDataIndex == -1)
        {
            SetNetUserInfo(userDict, userItem, fromDB);
        }
        else
        {
            bool isFollow = false;
            // A parsable "isFollow" overrides the cached flag, e.g. "2" gives true and "0" gives
            // false. If the key is missing or not an integer, the cached flag is kept.
            try
            {
                isFollow = int.Parse(userDict["isFollow"].ToString()) > 0 ? true : false;
            }
            catch
            {
                isFollow = _UserData[userDataIndex].IsFollow;
            }
            _UserData[userDataIndex].IsFollow = isFollow;
            userItem.SetInfo(_UserData[userDataIndex],userDataIndex);
        }
    }

    // 设置新的用户信息
    void SetNetUserInfo(Dictionary<string, object> itemDict, UserInfoItem userItem, bool fromDB = false)
    {
        // The index is Count - 1 because AddUserData appends its record at the end of the list.
        userItem.SetInfo(AddUserData(itemDict, fromDB), _UserData.Count - 1);
    }
    /// <summary>
    /// Returns null without caching when "username" is absent. The keys id, nickname, age, sex,
    /// head, profiles, email and business are required, and a missing one throws. isFollow, phone
    /// and friendRemark are optional. It does not look for an existing entry with the same id, so
    /// it appends anyway.
    /// </summary>
    public UserData AddUserData(Dictionary<string, object> itemDict, bool fromDB = false)
    {
        if (!itemDict.ContainsKey("username"))
        {
            return null;
        }

        bool isFollow = false;
        try
        {
            // Any integer above zero gives true. Zero, negative, non-numeric or missing values
            // give false.
            isFollow = int.Parse(itemDict["isFollow"].ToString()) > 0 ? true : false;
        }
        catch
        {
            isFollow = false;
        }

        string phoneStr = string.Empty;
        try
        {
            phoneStr = itemDict["phone"].ToString();
        }
        catch { }

        string remarkStr = string.Empty;
        try
        {
            remarkStr = itemDict["friendRemark"].ToString();
        }
        catch { }

        // With fromDB, nickname, profiles and remark go through Globe.strUnEncode; network values
        // are used as they are. "business" becomes EnterpriseGrade and throws if it is not an
        // integer.
        UserData udata = new UserData(itemDict["id"].ToString(), itemDict["username"].ToString(), fromDB ? Globe.strUnEncode(itemDict["nickname"].ToString()) : itemDict["nickname"].ToString(), itemDict["age"].ToString(), itemDict["sex"].ToString(), itemDict["head"].ToString(), phoneStr, fromDB ? Globe.strUnEncode(itemDict["profiles"].ToString()) : itemDict["profiles"].ToString(), itemDict["email"].ToString(), isFollow, fromDB ? Globe.strUnEncode(remarkStr) : remarkStr, int.Parse(itemDict["business"].ToString()));
        _UserData.Add(udata);
        // Only network data is written to the DB, so records loaded from it are not written back.
        // The friendship row is skipped for Me's own record and while Me is unset.
        if (!fromDB)
        {
            DBHelper.Instance.UpdateDetailUserToDB(itemDict);
            if (_User.Me != null && _User.Me.ID != udata.ID)
                DBHelper.Instance.SetUserFriendShip(_User.Me.ID, udata.ID, isFollow ? "1" : "0", udata.Remarks);
        }
        return udata;
    }

    public void GetUserHead(string id, UITexture uitex)
    {
        // The id is expected to be cached already. A cached HeadTex is reused. HeadUrl "0" selects
        // the bundled default texture, which is then cached as HeadTex.
        int userDataIndex = _UserData.FindIndex(o => o.ID == id);
        if (_UserData[userDataIndex].HeadTex != null)
        {
            uitex.mainTexture = _UserData[userDataIndex].HeadTex;
        }
        else if (_UserData[userDataIndex].HeadUrl == "0")
        {
            uitex.mainTexture = Resources.Load("Textures/defaultTx") as Texture2D;
            _UserData[userDataIndex].HeadTex = uitex.mainTexture as Texture2D;
        }
        else
        {
            StringBuilder sbder = new StringBuilder();
            sbder.Append(MMUtils._MPath.LocalUserPath);
            sbder.Append(_UserData[userDataIndex].ID);
            sbder.Append(".mimi");
            // The local copy is the ID plus ".mimi" under LocalUserPath. If that file is missing,
            // the suffixed URL is downloaded and saved there.
            if (!File.Exists(sbder.ToString()))
            {
                // Strips the directory so only the file name is passed; the folder is given as a
                // separate argument.
                sbder.Remove(0, MMUtils._MPath.LocalUserPath.Length);
                new Task(PhotoController.Instance.LoadTexture(_UserData[userDataIndex].HeadUrl + UserHeadZoomStr, MMUtils._MPath.LocalUserPath, sbder.ToString(), uitex, () =>
                {
                    // Caches the loaded texture so later calls take the HeadTex branch. The lambda
                    // captures the index, not the record.
                    _UserData[userDataIndex].HeadTex = (uitex.mainTexture) as Texture2D;
                }), true);
            }
            else
            {
                if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
                {
                    sbder.Insert(0, "file://");
                }
                else
                {
                    sbder.Insert(0, "file:///");
                }
                new Task(PhotoController.Instance.LoadTexture(sbder.ToString(), uitex, () =>
                {
                    _UserData[userDataIndex].HeadTex = (uitex.mainTexture) as Texture2D;
                }), true);
            }
        }
        // Runs at once, without waiting for the load. uitex needs a child named "GLevel", which is
        // shown only when EnterpriseGrade is non-zero.
        uitex.transform.FindChild("GLevel").gameObject.SetActive(!(_UserData[userDataIndex].EnterpriseGrade == 0));
    }
    /// <summary>
    /// Works for ids that are not cached, with a URL from the caller. There is no "0" default case,
    /// and the loaded texture is not stored in UserData.
    /// </summary>
    public void GetUserHead(string id, string url, UITexture uitex)
    {
        int userDataIndex = _UserData.FindIndex(o => o.ID == id);
        if (userDataIndex != -1 && _UserData[userDataIndex].HeadTex != null)
        {
            uitex.mainTexture = _UserData[userDataIndex].HeadTex;
        }
        else
        {
            StringBuilder sbder = new StringBuilder();
            sbder.Append(MMUtils._MPath.LocalUserPath);
            sbder.Append(id);
            sbder.Append(".mimi");
            if (!File.Exists(sbder.ToString()))
            {
                sbder.Remove(0, MMUtils._MPath.LocalUserPath.Length);
                new Task(PhotoController.Instance.LoadTexture(url + UserHeadZoomStr, MMUtils._MPath.LocalUserPath, sbder.ToString(), uitex, null, null), true);
            }
            else
            {
                if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
                {
                    sbder.Insert(0, "file://");
                }
                else
                {
                    sbder.Insert(0, "file:///");
                }
                new Task(PhotoController.Instance.LoadTexture(sbder.ToString(), uitex), true);
            }
        }
    }
    public string GetUserHead(string id)
    {
        int userDataIndex = _UserData.FindIndex(o => o.ID == id);
        return _UserData[userDataIndex].HeadUrl;
    }
    /// <summary>
    /// Loads the full HeadUrl without a suffix and saves it as ID plus "O.mimi"; there is no
    /// File.Exists check here. FinishedCall is optional and gets 1 on success or a cache hit, and 0
    /// when the load fails.
    /// </summary>
    public void GetUserOriginalHead(string id, UITexture uitex, Action<int> FinishedCall)
    {
        int userDataIndex = _UserData.FindIndex(o => o.ID == id);
        if (_UserData[userDataIndex].HeadOriginalTex != null)
        {
            uitex.mainTexture = _UserData[userDataIndex].HeadOriginalTex;
            if (FinishedCall != null)
            {
                FinishedCall(1);
            }
        }
        else if (_UserData[userDataIndex].HeadUrl == "0")
        {
            uitex.mainTexture = Resources.Load("Textures/defaultTx") as Texture2D;
            _UserData[userDataIndex].HeadOriginalTex = uitex.mainTexture as Texture2D;
            if (FinishedCall != null)
            {
                FinishedCall(1);
            }
        }
        else
        {
            StringBuilder sbder = new StringBuilder();
            sbder.Append(_UserData[userDataIndex].ID);
            sbder.Append("O.mimi");

            new Task(PhotoController.Instance.LoadTexture(_UserData[userDataIndex].HeadUrl, MMUtils._MPath.LocalUserPath, sbder.ToString(), uitex, () =>
            {
                _UserData[userDataIndex].HeadOriginalTex = uitex.mainTexture as Texture2D;
                if (FinishedCall != null)
                {
                    FinishedCall(1);
                }
            }, () =>
            {
                if (FinishedCall != null)
                {
                    FinishedCall(0);
                }
            }), true);
        }
    }
    /// <summary>
    /// Always sends a fresh queryUser, even for a cached user. The response goes to ResetUserInfo,
    /// not SetNetUserInfo.
    /// </summary>
    public void ResetUser(UserInfoItem userItem)
    {
        SeverRequest sreq = new SeverRequest();
        RequestInfo info = new RequestInfo();
        info.ReqPath = new Uri(MMUtils._MPath.UserInfoPath + "queryUser");
        info.ReqType = RequestType.UserInfo;
        info.UserID = User._User.Me.ID;
        info.FriendID = userItem._ThisData.ID;
        info.UserInfoItem = userItem;
        info.UserInfoRespAction = ResetUserInfo;
        sreq.Add(info);
        sreq.Request();
    }
    void ResetUserInfo(Dictionary<string, object> itemDict, UserInfoItem userItem, bool fromDB = false)
    {
        // The item's record must still be cached. The entry is replaced by a new UserData built as
        // in AddUserData, so HeadTex and HeadOriginalTex are null until the load below finishes.
        int userDataIndex = _UserData.FindIndex(o => o.ID == userItem._ThisData.ID);
        bool isFollow = false;
        try
        {
            isFollow = int.Parse(itemDict["isFollow"].ToString()) > 0 ? true : false;
        }
        catch
        {
            isFollow = false;
        }

        string phoneStr = string.Empty;
        try
        {
            phoneStr = itemDict["phone"].ToString();
        }
        catch { }

        string remarkStr = string.Empty;
        try
        {
            remarkStr = itemDict["friendRemark"].ToString();
        }
        catch { }

        _UserData[userDataIndex] = new UserData(itemDict["id"].ToString(), itemDict["username"].ToString(), fromDB ? Globe.strUnEncode(itemDict["nickname"].ToString()) : itemDict["nickname"].ToString(), itemDict["age"].ToString(), itemDict["sex"].ToString(), itemDict["head"].ToString(), phoneStr, fromDB ? Globe.strUnEncode(itemDict["profiles"].ToString()) : itemDict["profiles"].ToString(), itemDict["email"].ToString(), isFollow, fromDB ? Globe.strUnEncode(remarkStr) : remarkStr, int.Parse(itemDict["business"].ToString()));

        // In the default-head case only the portrait is set. No refresh is broadcast, and HeadTex
        // stays null.
        if (_UserData[userDataIndex].HeadUrl == "0")
        {
            userItem.UserHeadPortrait.mainTexture = Resources.Load("Textures/defaultTx") as Texture2D;
        }
        else
        {
            StringBuilder sbder = new StringBuilder();
            sbder.Append(_UserData[userDataIndex].ID);
            sbder.Append(".mimi");

            // Downloads again into ID.mimi. On completion it also refetches the icon copy, caches
            // HeadTex, and broadcasts through OnRefreshUserInfo, which also writes the friendship
            // row.
            new Task(PhotoController.Instance.LoadTexture(_UserData[userDataIndex].HeadUrl + UserHeadZoomStr, MMUtils._MPath.LocalUserPath, sbder.ToString(), userItem.UserHeadPortrait, () =>
            {
                ResetUserIconHead(_UserData[userDataIndex].HeadUrl, sbder.ToString());
                _UserData[userDataIndex].HeadTex = (userItem.UserHeadPortrait.mainTexture) as Texture2D;
                OnRefreshUserInfo(_UserData[userDataIndex], userDataIndex);
            }), true);
        }
    }
    /// <summary>
    /// On entry saveder holds the full icon path. If the file is missing, it is trimmed to the file
    /// name for the download, and the prefix is restored on success so the caller's builder holds
    /// the full path again. On failure it stays trimmed. FinishedCall must be non-null, and id is
    /// not used.
    /// </summary>
    public void GetUserIconHead(string id, string url, StringBuilder saveder, Action<int> FinishedCall)
    {
        if (!File.Exists(saveder.ToString()))
        {
            saveder.Remove(0, MMUtils._MPath.LocalUserIconPath.Length);
            new Task(PhotoController.Instance.LoadTexture(url+UserIconHeadZoomStr,
                MMUtils._MPath.LocalUserIconPath, saveder.ToString(), () =>
                {
                    saveder.Insert(0,MMUtils._MPath.LocalUserIconPath);
                    FinishedCall(1); 
                }, () => { FinishedCall(0); }), true);
        }
        else
        {
            FinishedCall(1);
        }
    }
    /// <summary>
    /// Overwrites the icon file with no texture target or callback.
    /// </summary>
    public void ResetUserIconHead(string url, string saveName)
    {
        new Task(PhotoController.Instance.LoadTexture(url + UserIconHeadZoomStr,
            MMUtils._MPath.LocalUserIconPath, saveName), true);
    }
    /// <summary>
    /// Clearing HeadOriginalTex makes the next GetUserOriginalHead reload. Nothing happens if the
    /// id is not cached.
    /// </summary>
    public void ResetUserHead(string id, string url, Texture2D tex)
    {
        int userDataIndex = _UserData.FindIndex(o => o.ID == id);
        if (userDataIndex != -1)
        {
            _UserData[userDataIndex].HeadTex = tex;
            _UserData[userDataIndex].HeadOriginalTex = null;
            _UserData[userDataIndex].HeadUrl = url;
            OnRefreshUserInfo(_UserData[userDataIndex], userDataIndex);
        }
    }
    /// <summary>
    /// The old HeadTex is saved, the record is swapped, containers are notified, and then HeadTex
    /// is put back on the new record. Active containers refresh before the texture is restored,
    /// while queued ones see it, because they hold the same object.
    /// </summary>
    public void OnRefreshUser(UserData reFreshData, int userIndex)
    {
        Texture2D headTx = _UserData[userIndex].HeadTex;
        _UserData[userIndex] = reFreshData;
        forcount = _UserContainer.Count;
        for (int i = 0; i < forcount; i++)
        {
            _UserContainer[i].AddUpdate(reFreshData);
        }
        _UserData[userIndex].HeadTex = headTx;
        DBHelper.Instance.SetUserFriendShip(User._User.Me.ID, reFreshData.ID, reFreshData.IsFollow ? "1" : "0",reFreshData.Remarks);
    }
    public void OnRefreshUser(UserData reFreshData)
    {
        // Same flow as the indexed overload, but the index comes from the ID, which must be
        // cached.
        int userIndex = _UserData.FindIndex(o => o.ID == reFreshData.ID);
        Texture2D headTx = _UserData[userIndex].HeadTex;
        _UserData[userIndex] = reFreshData;
        forcount = _UserContainer.Count;
        for (int i = 0; i < forcount; i++)
        {
            _UserContainer[i].AddUpdate(reFreshData);
        }
        _UserData[userIndex].HeadTex = headTx;
        DBHelper.Instance.SetUserFriendShip(User._User.Me.ID, reFreshData.ID, reFreshData.IsFollow ? "1" : "0",reFreshData.Remarks);
    }
    public void OnRefreshUserInfo(UserData reFreshData, int userIndex)
    {
        // Unlike OnRefreshUser, the record is stored as given, including its own HeadTex.
        _UserData[userIndex] = reFreshData;
        forcount = _UserContainer.Count;
        for (int i = 0; i < forcount; i++)
        {
            _UserContainer[i].AddUpdate(reFreshData);
        }
        DBHelper.Instance.SetUserFriendShip(User._User.Me.ID, reFreshData.ID, reFreshData.IsFollow ? "1" : "0",reFreshData.Remarks);

    }
    public void DeleteItemFromContainer(UserInfoItem userItem, UserContainer userContainer)
    {
        // Rows below the removed item move up by a fixed 180 units in local y, so rows must be 180
        // units apart, top-down. Removing index 1 of 4 moves rows 2 and 3. For an item not in the
        // list, FindIndex gives -1 and every row moves.
        int itemHeight = 180;
        int userItemIndex = userContainer.UserItem.FindIndex(o => o == userItem);
        forcount = userContainer.UserItem.Count;
        for (int i = userItemIndex + 1; i < forcount; i++)
        {
            userContainer.UserItem[i].transform.localPosition += new Vector3(0, itemHeight, 0);
        }
        userContainer.UserItem.Remove(userItem);
        Destroy(userItem.gameObject);
    }
    public void RemoveItemFromContainer(UserInfoItem userItem, UserContainer userContainer)
    {
        // Only unlinks the item; its GameObject stays and no rows move.
        userContainer.UserItem.Remove(userItem);
    }
    public void ClearItemFromContainer(UserContainerType userType)
    {
        // A container of this type must exist. Clear(false) empties its lists but keeps the item
        // objects.
        _UserContainer.Find(o => o.Type == userType).Clear(false);
    }
	#endregion
}
#endregion
#region 數據類
/// <summary>
/// HeadTex and HeadOriginalTex are runtime texture caches filled by User; only the second
/// constructor sets one.
/// </summary>
public class UserData
{
    /// <summary>
    /// AddUserData passes "username" as mimi, "profiles" as signature and "business" as
    /// enterpriseGrade.
    /// </summary>
    public UserData(string id, string mimi, string nickname, string age, string sex, string headUrl, string phone, string signature, string email, bool isFollow, string remarks, int enterpriseGrade)
    {
        ID = id;
        MiMi = mimi;
        NickName = nickname;
        Age = age;
        Sex = sex;
        HeadUrl = headUrl;
        Phone = phone;
        Signature = signature;
        Email = email;
        IsFollow = isFollow;
        Remarks = remarks;
        EnterpriseGrade = enterpriseGrade;
    }
    public UserData(Texture2D headTex, string id, string mimi, string nickname, string age, string sex, string headUrl, string phone, string signature, string email, bool isFollow, string remarks, int enterpriseGrade)
        : this(id, mimi, nickname, age, sex, headUrl, phone, signature, email, isFollow, remarks, enterpriseGrade)
    {
        HeadTex = headTex;
    }
    public string ID { get; set; }
    public string MiMi { get; set; }
    public string NickName { get; set; }
    public string Age { get; set; }
    public string Sex { get; set; }
    public string HeadUrl { get; set; }
    public string Phone { get; set; }
    public string Signature { get; set; }
    public string Email { get; set; }
    public bool IsFollow { get; set; }
    public string Remarks { get; set; }
    public int EnterpriseGrade { get; set; }
    public Texture2D HeadTex { get; set; }
    public Texture2D HeadOriginalTex { get; set; }
}
public class RemindUserData
{
    public RemindUserData(string id,string nickname)
    {
        ID = id;
        NickName = nickname;
    }
    public string ID { get; set; }
    public string NickName { get; set; }
}
#endregion
#region 容器
/// <summary>
/// Queues record updates while its object is inactive and applies them when it is enabled again.
/// </summary>
public class UserContainer : MonoBehaviour
{
    /// <summary>
    /// Its activeInHierarchy decides whether AddUpdate applies at once. Init sets it, so Init must
    /// run before any AddUpdate.
    /// </summary>
    private GameObject Container;
    public UserContainerType Type = UserContainerType.MiMi;
    public List<UserInfoItem> UserItem = new List<UserInfoItem>();
    public Queue<UserData> UpdateQueue = new Queue<UserData>();
    /// <summary>
    /// Skips the OnEnable that Unity runs inside AddComponent on an active object, which happens
    /// before Init.
    /// </summary>
    bool first = true;
    public void Init(UserContainerType type, GameObject container)
    {
        Type = type;
        Container = container;
        UserItem.Clear();
        UpdateQueue.Clear();
    }

    void OnEnable()
    {
        if (first)
        {
            first = false;
            return;
        }
        TranUpdate();
        TranSever();        
    }

    void OnDestroy()
    {
        // Keeps User's container list in step; User._User must exist at that point.
        User._User.OnRemoveContainer(this);
    }
    void TranUpdate()
    {
        // Drains the whole queue. Each record refreshes every item showing that ID, so repeated
        // updates for one ID apply in order and the last one wins.
        while (UpdateQueue.Count > 0)
        {
            UserData uData = UpdateQueue.Dequeue();
            foreach(UserInfoItem item in UserItem.FindAll(o => o._ThisData.ID== uData.ID))
            {
                item.RefreshData(uData); 
            }		          
        }
    }
    void TranSever()
    {
        // The Frans container reloads the "Fans" page data each time it is enabled again.
        switch (Type)
        {
            case UserContainerType.Frans:
                MePage.GetMePage.Value_LoadHandle("Fans");
                break;

        }
    }

    public void AddUpdate(UserData uData)
    {
        UpdateQueue.Enqueue(uData);
        // Applied now when visible; otherwise the update waits for OnEnable.
        if (Container.activeInHierarchy)
        {
            TranUpdate();
        }
    }

    public void Clear(bool isDestroy)
    {
        // Either way both lists are emptied, so pending updates are discarded.
        if (isDestroy)
        {
            foreach (UserInfoItem item in UserItem)
            {
                Destroy(item.gameObject);
            }
        }
        UserItem.Clear();
        UpdateQueue.Clear();
    }
}
#endregion
