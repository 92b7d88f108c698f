/*
 * Fills a scrolling list of users (friends, follows or fans of one user) from a paged server
 * endpoint that Awake picks by Type. Loading starts only after both Init, which sets the user ID,
 * and Start have run, in either order. Pull-down reloads the first page; pull-up appends the next
 * page keyed by the last entry's _FollowID. Entries sit in fixed 180-unit rows and reuse existing
 * children of Parent before the prefab is instantiated. A local search hides entries that don't
 * match and pauses paging and the scroll-based hiding until it is cleared. IsGettingData allows
 * only one request at a time.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using BestHTTP;

public class FriendSupervise : MonoBehaviour
{
    public FreindType Type;
    private List<FriendsItem> friendsList = new List<FriendsItem>();
    /// <summary>
    /// Stays true until the first load finishes without throwing, and while true OnEnable leaves
    /// the list alone. Clear sets it back to true.
    /// </summary>
    bool first = true;

    public Transform Parent;


    public UIInput FindFriendsInput;
    List<FriendsItem> findList = new List<FriendsItem>();
    private int _CurrentIndex;
    private bool IsFindResult;
    private bool FromdDB;
    public ScrollviewSupervise _ScrollviewSuperviseCtrl;
    /// <summary>
    /// Entries within this many positions of the scroll index stay active; ReSetScollList hides the
    /// rest.
    /// </summary>
    int ShowNumber = 10;
    public int EnableScrollMinItemNums = 9;
    float ItemHeight = 180f;
    public bool IsEnableToHome;
    public UserContainerType ContainerType = UserContainerType.Friends;
    string UrlInterface = string.Empty;
    public bool IsMe = true;
    private string FriendID = string.Empty;

    private bool IsGettingData;

    /// <summary>
    /// Page size sent with each request.
    /// </summary>
    private int Numbers = 20;


    /// <summary>
    /// Both flags must be true before InitFinished starts the first load.
    /// </summary>
    private bool Started;
    private bool Inited;

    public GameObject _Obj_NonoTip;

    bool GetNew;

    /// <summary>
    /// Sets the endpoint name added to UserInfoPath; any other Type leaves it empty.
    /// </summary>
    void Awake()
    {
        switch (Type)
        {
            case FreindType.Friends:
                UrlInterface = "getFriends";
                break;
            case FreindType.Follows:
                UrlInterface = "refreshFollows";
                break;
            case FreindType.Fans:
                UrlInterface = "refreshFans";
                break;
        }
    }

    public void Init(string friendid)
    {
        FriendID = friendid;
        Inited = true;

        InitFinished();
    }

    // Use this for initialization
    void Start()
    {
        // For the user's own list the current user's ID is used; otherwise Init must be called
        // with the other user's ID.
        if (IsMe)
        {
            Init(User._User.Me.ID);
        }

        if (FindFriendsInput)
        {
            EventDelegate.Add(FindFriendsInput.onSubmit, OnFindBtnClicked);
        }

        _ScrollviewSuperviseCtrl.pullUp += PullUp;
        _ScrollviewSuperviseCtrl.pullDown += PullDown;
        _ScrollviewSuperviseCtrl.pulling += ReSetScollList;

        Started = true;

        InitFinished();
    }

    private void InitFinished() //读取数据
    {
        if (Started && Inited)
        {
            OnGetFriends(true);
        }
    }

    void OnDestroy()
    {
        _ScrollviewSuperviseCtrl.pullUp -= PullUp;
        _ScrollviewSuperviseCtrl.pullDown -= PullDown;
        _ScrollviewSuperviseCtrl.pulling -= ReSetScollList;
    }

    /// <summary>
    /// Does nothing before an ID is set or before the first load. After that, reopening can scroll
    /// home and always clears a search, restacking all entries from the top.
    /// </summary>
    void OnEnable()
    {
        if (string.IsNullOrEmpty(FriendID))
        {
            return;
        }
        if (first)
        {
            return;
        }
        if (IsEnableToHome)
        {
            GoToHome();
        }
        if (FindFriendsInput)
        {
            FindFriendsInput.value = string.Empty;
            int i = 0;
            foreach (var item in friendsList)
            {
                item.gameObject.SetActive(true);
                item.gameObject.transform.localPosition = new Vector3(0, -i * ItemHeight, 0);
                i++;
            }
            findList.Clear();
            IsFindResult = false;
        }
    }
    void OnDisable()
    {
        ShowSupervise._Instance.CloseCenterLoading();
    }

    /// <summary>
    /// Entries are hidden rather than destroyed, so their objects stay under Parent for
    /// CreateFriendsItem to reuse.
    /// </summary>
    public void Clear()
    {
        int Count = friendsList.Count;

        for (int i = 0; i < Count; i++)
        {
            friendsList[i].gameObject.SetActive(false);
        }
        friendsList.Clear();
        first = true;
        GoToHome();
    }

    private void PullDown()
    {
        OnGetFriends(true);
    }

    /// <summary>
    /// During a search no page is requested and the pull action just ends.
    /// </summary>
    private void PullUp()
    {
        if (!IsFindResult)
        {
            OnGetFriends(false);
        }
        else
        {
            OnPullActionEnd();
        }
    }

    void OnPullActionEnd()
    {
        _ScrollviewSuperviseCtrl.OnPullActionEnd();

    }
    #region 加载
    /// <summary>
    /// Example: with ShowNumber 10 and index 25, entries 15 to 35 stay active. The refresh is
    /// skipped while searching, when the index moved fewer than 3 places since the last refresh, or
    /// when the list has 10 or fewer entries.
    /// </summary>
    public void ReSetScollList(int index)
    {
        if (IsFindResult || Mathf.Abs(index - _CurrentIndex) < ShowNumber * 0.3f || friendsList.Count <= ShowNumber)
        {
            return;
        }

        _CurrentIndex = index;

        int Count = friendsList.Count;
        for (int i = 0; i < Count; i++)
        {
            bool Act = !(i < index - ShowNumber || i > index + ShowNumber);
            friendsList[i].gameObject.SetActive(Act);
        }
    }

    void GoToHome()
    {
        _ScrollviewSuperviseCtrl.GoToHome(false);
    }

    /// <summary>
    /// 请求好友～～
    /// </summary>
    /// <param name="GNew"></param>
    void OnGetFriends(bool GNew)
    {
        // Loading more needs the last entry's _FollowID, so it is skipped while the list is empty.
        if (!GNew && friendsList.Count == 0)
        {
            return;
        }
        if (IsGettingData) return;

        IsGettingData = true;

        // Saved so the callback knows whether to replace the list or append to it.
        GetNew = GNew;

        HTTPRequest request = new HTTPRequest(new Uri(MMUtils._MPath.UserInfoPath + UrlInterface), HTTPMethods.Post, OnGetFriendsFinshed);

        request.AddField("userId", FriendID);
        request.AddField("uid", User._User.Me.ID);
        request.AddField("number", Numbers.ToString());
        if (!GNew)
        {
            // The last entry's _FollowID is sent as minId to ask for the next page.
            request.AddField("minId", friendsList[friendsList.Count - 1]._FollowID);
        }
        request.AddField("tokenId", User._User.Me.ID);
        request.AddField("token", User._User.Token);

        request.Send();
    }

    /// <summary>
    /// 加载好友成功
    /// </summary>
    /// <param name="req"></param>
    /// <param name="resp"></param>
    void OnGetFriendsFinshed(HTTPRequest req, HTTPResponse resp)
    {
        bool IsSuccess = false;
        if (req.State == HTTPRequestStates.Finished && resp.IsSuccess)
        {
            IsSuccess = true;
        }
        FromdDB = !IsSuccess;
        try
        {
            if (!IsSuccess)
            {
                ShowSupervise._Instance.ShowTip(4);
                OnPullActionEnd();
            }
            else
            {
                List<object> _List = MiniJSON.Json.Deserialize(resp.DataAsText) as List<object>;

                // A fresh load hides old entries beyond the new count and empties the list, and
                // the first children are then refilled in order. Example: 30 shown and 20 returned
                // hides entries 20 to 29 and refills children 0 to 19.
                if (GetNew)
                {
                    for (int i = _List.Count; i < friendsList.Count; i++)
                    {
                        friendsList[i].gameObject.SetActive(false);
                    }
                    friendsList.Clear();
                }
                TranData(_List);
            } first = false;
        }
        catch (Exception ex)
        {
            // Any exception while parsing or building entries shows tip 6 and ends the pull
            // action; IsGettingData is still reset below.
            Debug.Log("加载失败：" + ex.Message);
            ShowSupervise._Instance.ShowTip(6);
            OnPullActionEnd();
        }
        IsGettingData = false;
    }

    /// <summary>
    /// 处理请求到的好友
    /// </summary>
    /// <param name="data"></param>
    void TranData(List<object> data)
    {
        for (int i = 0; i < data.Count; i++)
        {
            Dictionary<string, object> _Dict = data[i] as Dictionary<string, object>;

            switch (Type)
            {
                case FreindType.Friends:
                case FreindType.Follows:
                    // The response's isFriend value is copied under isFollow. The relationship is
                    // stored locally only for the user's own list: friends and follows as me to
                    // them, fans as them to me.
                    _Dict.Add("isFollow", _Dict["isFriend"]);
                    if (IsMe)
                    {
                        DBHelper.Instance.SetUserFriendShip(User._User.Me.ID, _Dict["id"].ToString(), "1", _Dict["friendRemark"].ToString());
                    }
                    break;
                case FreindType.Fans:
                    _Dict.Add("isFollow", _Dict["isFriend"]);
                    if (IsMe)
                    {
                        DBHelper.Instance.SetUserFriendShip(_Dict["id"].ToString(), User._User.Me.ID, "1", _Dict["friendRemark"].ToString());
                    }
                    break;
            }
            CreateFriendsItem(_Dict);
        }
        // The empty-list tip shows only when no entries exist after the page is added.
        if (_Obj_NonoTip)
        {
            _Obj_NonoTip.SetActive(friendsList.Count == 0);
        }
        OnPullActionEnd();

    }

    void CreateFriendsItem(Dictionary<string, object> friendsObj)
    {
        GameObject _ItemObj;
        int ListNum = friendsList.Count;
        // If Parent has more children than listed entries, the child at the next list index is
        // reused; otherwise the prefab is instantiated. Example: 3 entries and 5 children reuse
        // child 3 and place it at y -540.
        int UnusedNum = Parent.childCount - ListNum; //剩余未使用的预制
        UnusedNum = UnusedNum < 0 ? 0 : UnusedNum;
        if (UnusedNum > 0)
        {
            _ItemObj = Parent.GetChild(ListNum).gameObject;
        }
        else
        {
            _ItemObj = Instantiate(Resources.Load("Prefabs/FriendsItem")) as GameObject;
        }
        _ItemObj.SetActive(true);
        _ItemObj.transform.parent = Parent;
        _ItemObj.transform.localScale = Vector3.one;
        _ItemObj.transform.localPosition = new Vector3(0, -friendsList.Count * ItemHeight, 0);
        friendsList.Add(_ItemObj.GetComponent<FriendsItem>());
        _ItemObj.name = friendsObj["id"].ToString();
        _ItemObj.GetComponent<FriendsItem>().FillData(friendsObj, ContainerType, 1, FromdDB);
    }

    /// <summary>
    /// Entries from the removed one to the end move up one row before the removed object is
    /// destroyed, so the list keeps no gap.
    /// </summary>
    public void OnRemoveItem(string id)
    {
        int _Index = friendsList.FindIndex(o => o._ThisData.ID == id);
        if (_Index < 0)
        {
            return;
        }
        for (int i = friendsList.Count, j = _Index; j < i; j++)
        {
            friendsList[j].transform.localPosition += new Vector3(0, ItemHeight, 0);
        }

        if (friendsList[_Index].gameObject)
        {
            Destroy(friendsList[_Index].gameObject);
        }

        friendsList.RemoveAt(_Index);
        if (_Obj_NonoTip)
        {
            _Obj_NonoTip.SetActive(friendsList.Count == 0);
        }
    }
    #endregion
    #region 搜索

    void OnFindBtnClicked()
    {
        int i = 0;
        // Blank or whitespace input restores every entry in list order and ends the search.
        if (string.IsNullOrEmpty(FindFriendsInput.value.Trim()))
        {

            foreach (var item in friendsList)
            {
                item.gameObject.SetActive(true);
                item.gameObject.transform.localPosition = new Vector3(0, -i * ItemHeight, 0);
                i++;
            }

            findList.Clear();
            IsFindResult = false;
        }
        else
        {


            foreach (var item in friendsList)
            {

                // Matching is a case-sensitive substring test on MiMi or NickName using the
                // untrimmed input. Matches are restacked from the top with no gaps.
                if (item._ThisData.MiMi.Contains(FindFriendsInput.value) || item._ThisData.NickName.Contains(FindFriendsInput.value))
                {
                    item.gameObject.SetActive(true);
                    item.gameObject.transform.localPosition = new Vector3(0, -i * ItemHeight, 0);

                    i++;

                    findList.Add(item);
                }
                else
                {
                    item.gameObject.SetActive(false);
                }
            }
            IsFindResult = true;
        }
    }

    #endregion

    /// <summary>
    /// Opens the add-friend page and calls Init(true) on its manager.
    /// </summary>
    public void ToAddNewFriend()
    {
        MainManagerController.Page.NewPage(PageTable.AddNewFriend.ToString());
        MainManagerController.Page.GetStackTransformPage.GetComponent<AddFriendsManager>().Init(true);
    }

}
