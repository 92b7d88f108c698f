/*
 * Friend picker for reminding people in a post. It loads the user's follows from the
 * refreshFollows endpoint, ShowNumber at a time, lays one RemindFriendsItem row per follow under
 * Parent at ItemHeight spacing, and lets the user tick at most _RemindCount of them. OnEnable
 * resets the view and reloads the first page, pull-up loads the next page, and a keyword search
 * hides rows that don't match. The submit button hands the ticked users to the static
 * _SelectedFinished callback.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using MiniJSON;
using BestHTTP;

/// <summary>
/// 提醒
/// </summary>
public class Remind : MonoBehaviour
{
    //-----------------------------EditInspector-----------------------------
	/// <summary>
    /// 提醒人列表父级
    /// </summary>
    public Transform Parent;
    /// <summary>
    /// 搜索的框
    /// </summary>
    public UIInput FindFriendsInput;

    /// <summary>
    /// Gates OnRemindFriendsSelected: it is false while disabled, so toggles reset in OnEnable do
    /// not touch selectedFriends.
    /// </summary>
    private bool _Inited = false;
    //------------------------------Data--------------------------------
    private int _RemindCount = 5;
    private List<RemindFriendsItem> friendsList = new List<RemindFriendsItem>();
    private List<RemindFriendsItem> findList = new List<RemindFriendsItem>();
    private List<UserData> selectedFriends = new List<UserData>();
    private List<object> _Data = new List<object>();
    /// <summary>
    /// Static and invoked without a null check, so a subscriber must be set before submit; it
    /// receives the live selectedFriends list, not a copy.
    /// </summary>
    public static Action<List<UserData>> _SelectedFinished;
    private int _CurrentIndex = 0;
    private int ShowNumber = 20;//每页显示数量
    public ScrollviewSupervise _ScrollviewSuperviseCtrl;//拖动列表控制
    private bool IsFindResult = false;
    float ItemHeight = 180;
    /// <summary>
    /// Passed to each row's FillData; it records whether the last friends request failed.
    /// </summary>
    private bool FromDB = false;
    public bool IsRecordLastData = false;

    private void OnEnable()
    {
        if (!IsRecordLastData)//上次的选择没有记录，全部重置
        {
            selectedFriends.Clear();
            foreach (var item in friendsList)
            {
                item._SelectedToggle.value = false;
            }
        }
        _Inited = true;
        if (FindFriendsInput)
        {
            FindFriendsInput.value = string.Empty;
        }
        // Undoes any search layout: every row is shown again and stacked from y = 0 downward in
        // steps of ItemHeight.
        int row = 0;
        foreach (var item in friendsList)
        {
            item.gameObject.SetActive(true);
            item.transform.localPosition = new Vector3(0, -row * ItemHeight, 0);
            row++;
        }
        findList.Clear();
        IsFindResult = false;
        OnGetMyFriends(true);
    }
    private void OnDisable()
    {
        _Inited = false;
    }
    void Start()
    {
        _ScrollviewSuperviseCtrl.pullUp += PullUp;//上拉，获取新好友数据
        _ScrollviewSuperviseCtrl.pulling += ReSetScollList;//下拉，重置列表
    }
    void OnDestroy()
    {
        _ScrollviewSuperviseCtrl.pullUp -= PullUp;
        _ScrollviewSuperviseCtrl.pulling -= ReSetScollList;
    }
    private void PullUp()
    {
        if (!IsFindResult)
        {
            OnGetMyFriends(false);
        }
        // Ends the pull action even when no request is made, e.g. while a search is shown.
        _ScrollviewSuperviseCtrl.OnPullActionEnd();
    }
    /// <summary>
    /// 拖动结束(当列表很短无需滚动时调用此方法重置状态）
    /// 点赞、评论和提醒界面都用列表，只有提醒界面缺少结束拖动
    /// </summary>
    private void OnPullActionEnd()
    {
        _ScrollviewSuperviseCtrl.OnPullActionEnd();
    }

    public void ReSetScollList(int index)
    {
        // Ignores moves of fewer than 6 rows (ShowNumber * 0.3) from the last index, and lists of
        // 20 rows or fewer, which all stay active.
        if(Mathf.Abs(index - _CurrentIndex)<ShowNumber * 0.3f || friendsList.Count <=ShowNumber)//下拉距离
        {
            return;
        }
        _CurrentIndex = index;
        // Keeps a window of rows active around index: index 50 leaves rows 30 to 70 active and
        // hides the rest.
        for (int i = 0; i < friendsList.Count; i++)
        {
            if(i < index - ShowNumber || i > index + ShowNumber)
            {
                friendsList[i].gameObject.SetActive(false);
            }
            else
            {
                friendsList[i].gameObject.SetActive(true);
            }
        }
    }

    #region 我的好友
    /// <summary>
    /// 获取我的好友
    /// </summary>
    /// <param name="GNew"></param>
    void OnGetMyFriends(bool GNew)
    {
        // One request at a time; a next-page request also needs at least one row, since it sends
        // the last row's follow id.
        if (IsGettingData || (!GNew && friendsList.Count == 0))
        {
            return;
        }
        IsGettingData = true;
        GetNew = GNew;
        var request = new HTTPRequest(new Uri(MMUtils._MPath.UserInfoPath + "refreshFollows"), HTTPMethods.Post, OnGetFriendsFinshed);
        request.AddField("userId", User._User.Me.ID);
        request.AddField("uid", User._User.Me.ID);
        request.AddField("number", ShowNumber.ToString());
        if (!GNew)
        {
            //不是重新获取传关注列表最后一个id，按创建时间降序排序
            request.AddField("minId", friendsList[friendsList.Count - 1]._FollowID);
        }
        request.AddField("tokenId", User._User.Me.ID);
        request.AddField("token", User._User.Token);
        request.Send();
    }
    bool GetNew = false;
    bool IsGettingData = false;
    private void OnGetFriendsFinshed(HTTPRequest req, HTTPResponse resp)
    {
        bool IsSucceed = false;
        if (req.State == HTTPRequestStates.Finished && resp.IsSuccess)
        {
            IsSucceed = true;
        }
        FromDB = !IsSucceed;
        try
        {
            if (!IsSucceed)
            {
                ShowSupervise._Instance.ShowTip(4);
            }
            else
            {
                Dictionary<string, object> friendDict;
                var items = Json.Deserialize(resp.DataAsText) as List<object>;
                // A fresh first page reuses rows from the top. Rows past the new page's length are
                // hidden, e.g. 20 old rows and 12 new items hide rows 12 to 19. The list is then
                // cleared, so CreateFriendsItem takes Parent's children again from index 0.
                if (GetNew)
                {
                    for (int i = items.Count; i < friendsList.Count; i++)
                    {
                        friendsList[i].gameObject.SetActive(false);
                    }
                    friendsList.Clear();
                }
                for (int i = 0; i < items.Count; i++)
                {
                    friendDict = items[i] as Dictionary<string, object>;
                    // Dictionary.Add throws if the reply already has an isFollow key; the catch
                    // below then shows the failure tip.
                    friendDict.Add("isFollow", 1);
                    CreateFriendsItem(friendDict);
                }
                
            }
            _Inited = true;
        }
        catch (Exception e)
        {
            Debug.Log("加载失败：" + e.Message);
            ShowSupervise._Instance.ShowTip(4);
        }
        // Reset after both success and failure, so later requests are not blocked.
        IsGettingData = false;
    }

    /// <summary>
    /// 创建好友列表
    /// </summary>
    /// <param name="friendsObj"></param>
    void CreateFriendsItem(Dictionary<string, object> friendsObj)
    {
        GameObject friendsItem = null;
        int itemCount = friendsList.Count;
        // Parent's children beyond the count of listed rows are earlier rows that can be reused;
        // this requires Parent to hold only rows, in list order.
        int extraObj = Parent.childCount - itemCount; extraObj = extraObj < 0 ? 0 : extraObj;
        if (extraObj>0)
        {
            friendsItem = Parent.GetChild(itemCount).gameObject;
        }
        else
        {
        friendsItem = Instantiate(Resources.Load("Prefabs/RemindFriendsItem")) 
            as GameObject;
        foreach (var child in friendsItem.GetComponentsInChildren<Transform>())
        {
            child.gameObject.layer = Parent.gameObject.layer;
        }
        // Only new instances get the toggle handler; reused children keep the one set when they
        // were created.
        EventDelegate.Set(friendsItem.GetComponent<RemindFriendsItem>()._SelectedToggle.onChange,OnRemindFriendsSelected);
        }
        friendsItem.SetActive(true);
        friendsItem.transform.parent = Parent;
        friendsItem.transform.localScale = Vector3.one;
        // Rows stack downward: the row added while the list holds 3 sits at y = -540.
        friendsItem.transform.localPosition = new Vector3(0, -friendsList.Count * ItemHeight, 0);
        friendsList.Add(friendsItem.GetComponent<RemindFriendsItem>());
        friendsItem.name = friendsObj["id"].ToString();
        friendsItem.GetComponent<RemindFriendsItem>().FillData(friendsObj, FromDB);
    }

    private void OnRemindFriendsSelected()
    {
        if (!_Inited)
        {
            return;
        }
        // UIToggle.current is the toggle that fired; a tick beyond _RemindCount is undone at once
        // and not recorded.
        if (UIToggle.current.value)
        {
            if (selectedFriends.Count >= _RemindCount)
            {
                UIToggle.current.value = false;
                return;
            }
            selectedFriends.Add(UIToggle.current.GetComponentInParent<UserInfoItem>()._ThisData);
        }
        else
        {
            selectedFriends.Remove(UIToggle.current.GetComponentInParent<UserInfoItem>()._ThisData);
        }
    }
    #endregion
    #region OnBtnEvent
     /// <summary>
    /// 完成按钮
    /// </summary>
    public void OnSubmitBtnClicked()
    {
        _SelectedFinished(selectedFriends);
    }
    /// <summary>
    /// 提醒页面关键字查找
    /// </summary>
    public void OnFindFriendInputSubmit()
    {
        int row = 0;
        // Only the emptiness test trims. Matching uses the raw input with case-sensitive Contains,
        // so " ab" matches only names that contain the leading space.
        if (string.IsNullOrEmpty(FindFriendsInput.value.Trim()))
        {
            foreach (var friendItem in friendsList)
            {
                friendItem.gameObject.SetActive(true);
                friendItem.gameObject.transform.localPosition = new Vector3(0, -row * ItemHeight, 0);
                row++;
            }
            findList.Clear();
            IsFindResult = false;
        }
        else
        {
            foreach (var friendItem in friendsList)
            {
                // Matching rows are packed from the top in list order; the rest are hidden.
                if (friendItem._NickName.text.Contains(FindFriendsInput.value) || friendItem._NickName.text.Contains(FindFriendsInput.value))
                {
                    friendItem.gameObject.SetActive(true);
                    friendItem.transform.localPosition = new Vector3(0, -row * ItemHeight, 0);
                    row++;
                    findList.Add(friendItem);
                }
                else
                {
                    friendItem.gameObject.SetActive(false);
                }
            }
            IsFindResult = true;
        }
    }
    #endregion
}
