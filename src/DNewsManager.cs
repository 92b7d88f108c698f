/*
 * Shows one page of comments, likes or forwards for a single post, chosen by Type, in a scroll
 * view that loads more rows on pull-up. Init stores the post and calls On_GetData.
 * OnGetReviewFinshed handles the response and passes it to FillData, which lays out one item per
 * row and writes server rows to the local database; if the request fails, cached rows are shown
 * instead. AddItem and RemoveItem change the list live, and before Init they hold one pending
 * change that FillData applies later. ReSetScollList keeps only rows near the visible index
 * active, and ClearData resets the manager for reuse.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BestHTTP;

public class DNewsManager : MonoBehaviour {

    /// <summary>
    /// Selects the request endpoint, the type code expected in responses, the item prefab, and
    /// whether rows carry text content.
    /// </summary>
    public ReviewType Type;
    public ScrollviewSupervise _ScrollviewSuperviseCtrl;
    public Transform Parent;

    /// <summary>
    /// Set by Init and cleared by ClearData; while false, a pull-up only ends the pull action, and
    /// AddItem or RemoveItem only record a pending change.
    /// </summary>
    [HideInInspector]
    public bool IsInitedData;
    /// <summary>
    /// Records whether the last filled batch came from the local cache; SetItemData reads it to
    /// pick the id key, so AddItem follows whatever the last batch set.
    /// </summary>
    private bool FromDB;
    /// <summary>
    /// Offset below Parent's origin of the first row; Init replaces this default with dHeight plus
    /// this object's local y.
    /// </summary>
    private float startHeight = 920;
    private MimiData MMData;
    private bool IsGettingData;
    private System.Collections.Generic.List<ReviewItem> ItemList = new System.Collections.Generic.List<ReviewItem>();
    /// <summary>
    /// Whole rows covered by startHeight, subtracted from scroll indexes; with 920 and 180 it is 5.
    /// </summary>
    private int TranIndex;
    private int CurrentIndex;
    public int ItemHeight = 180;
    /// <summary>
    /// Serves as both the page size sent to the server and the half-width of the active window in
    /// ReSetScollList.
    /// </summary>
    private int Numbers = 10;
    /// <summary>
    /// Pending add or remove recorded before Init; at most one of the two is ever set, because
    /// AddItem and RemoveItem each cancel the other's pending value instead of storing their own.
    /// </summary>
    private Dictionary<string, object> AddCacheDict;
    private string RemoveCacheUid;

    private void OnEnable()
    {
        // pullUp asks for the next page; pulling reports the row index used to trim active items.
        _ScrollviewSuperviseCtrl.pullUp += PullUp;
        _ScrollviewSuperviseCtrl.pulling += ReSetScollList;
        _ScrollviewSuperviseCtrl.GoToHome(false);
    }
	
    private void OnDisable()
    {
        // Removing a handler that is not attached leaves a delegate unchanged, so unsubscribing
        // again in OnDestroy does no harm.
        _ScrollviewSuperviseCtrl.pullUp -= PullUp;
        _ScrollviewSuperviseCtrl.pulling -= ReSetScollList;
    }

    private void OnDestroy()
    {
        _ScrollviewSuperviseCtrl.pullUp -= PullUp;
        _ScrollviewSuperviseCtrl.pulling -= ReSetScollList;
    }

    private void OnPullActionEnd()
    {
        _ScrollviewSuperviseCtrl.OnPullActionEnd();
    }

    /// <summary>
    /// Fetches the next page once initialised; otherwise it ends the pull action at once, since no
    /// request will do so.
    /// </summary>
    private void PullUp()
    {
        if (IsInitedData)
            On_GetData();
        else//还未加载数据
            OnPullActionEnd();
    }

    /// <summary> 重置列表位置 </summary>
    public void ReSetScollList(int index)
    {
        // Converts the scroll index into a list index by removing the rows above the first item;
        // e.g. 20 with TranIndex 5 becomes 15.
        index = index - TranIndex;
        forcount = ItemList.Count;
        // Returns early when the index is above the list, when it moved fewer than 3 rows (Numbers
        // * 0.3) since the last change, or when the list has at most Numbers items.
        if (index < 0 || Mathf.Abs(index - CurrentIndex) < Numbers * 0.3f || forcount <= Numbers)
            return;
        CurrentIndex = index;
        for (var i = 0; i < forcount; i++)
        {
            // Keeps items from index - Numbers to index + Numbers active; for index 15 that is
            // rows 5 to 25, and every other row is hidden.
            ItemList[i].gameObject.SetActive(!(i < index - Numbers || i > index + Numbers));
        }
    }

    /// <summary>
    /// Items are deactivated rather than destroyed, so they stay children of Parent and SetItem and
    /// AddItem reuse them by child index.
    /// </summary>
    public void ClearData()
    {
        forcount = ItemList.Count;
        for (var i = 0; i < forcount; i++)
        {
            ItemList[i].gameObject.SetActive(false);
        }
        ItemList.Clear();
        IsInitedData = false;
        MMData = null;
        AddCacheDict = null;
        RemoveCacheUid = null;
        // Springs the scroll panel back to its start position when a SpringPanel is attached.
        if (_ScrollviewSuperviseCtrl.GetComponent<SpringPanel>())
        {
            _ScrollviewSuperviseCtrl.GetComponent<SpringPanel>().target = new Vector3(0, 825);
            _ScrollviewSuperviseCtrl.GetComponent<SpringPanel>().enabled = true;
        }
    }

    public void Init(MimiData mmData, float dHeight)
    {
        IsInitedData = true;
        MMData = mmData;
        // Rows start this far below Parent, so the list appears under the header area measured by
        // dHeight.
        startHeight = dHeight + transform.localPosition.y;
        On_GetData();
    }

    private void On_GetData()
    {
        // Only one request runs at a time; a pull-up during a request is ignored here.
        if (IsGettingData)
            return;

        IsGettingData = true;
        string url = string.Empty;
        switch (Type)
        {
            case ReviewType.Review:
                url = MMUtils._MPath.InteractivePath + "refreshComment";
                break;
            case ReviewType.Praise:
                url = MMUtils._MPath.InteractivePath + "refreshLike";
                break;
            case ReviewType.Forward:
                url = MMUtils._MPath.InteractivePath + "refreshForward";
                break;
        }
        HTTPRequest post = new HTTPRequest(new Uri(url), HTTPMethods.Post, OnGetReviewFinshed);
        post.AddField("dynamicId", MMData.ID);
        post.AddField("number", Numbers.ToString());
        // After the first page, the last row's ReviewID is sent as minId to continue from it; the
        // first request omits it.
        if (ItemList.Count > 0)
            post.AddField("minId", ItemList[ItemList.Count - 1].redata.ReviewID);
        post.Send();
    }

    private void OnGetReviewFinshed(HTTPRequest req, HTTPResponse resp)
    {
        bool isSuccess = false;
        if (req.State == HTTPRequestStates.Finished && resp.IsSuccess)
            isSuccess = true;
        // Cleared before parsing, so a failed or rejected response still allows the next pull-up
        // to send a request.
        IsGettingData = false;
        ShowSupervise._Instance.CloseCenterLoading();
        List<object> list = new List<object>();
        bool fromDB = false;
        try
        {
            if (!isSuccess)
            {
                ShowSupervise._Instance.ShowTip(4);
                // If the request fails, the cached rows for this type, owner and post stand in for
                // the server page.
                DataTable dt = DBHelper.Instance.GetNews(Type.ToString(), MMData.UserID, MMData.ID, "0");
                int jCount = ItemList.Count > 0 ? 0 : dt.Rows.Count;//缓存不分页，上拉时不再重复加入
                for (int j = 0; j < jCount; j++)
                    list.Add(dt[j]);
                fromDB = true;
            }
            else
            {
                list = MiniJSON.Json.Deserialize(resp.DataAsText) as List<object>;
            }
            // Only the first row's type is checked. Cached rows store the enum name, and server
            // rows a code of 2, 1 or 3 for Review, Praise and Forward; on a mismatch the whole
            // response is dropped and FillData is not called.
            if (list.Count > 0)
            {
                Dictionary<string, object> firstItem = list[0] as Dictionary<string, object>;
                if (fromDB)
                {
                    if (firstItem["type"].ToString() != Type.ToString())
                    {
                        return;
                    }
                }
                else
                {
                    switch (Type)
                    {
                        case ReviewType.Review:
                            if (firstItem["type"].ToString() != "2")
                            {
                                return;
                            }
                            break;
                        case ReviewType.Praise:
                            if (firstItem["type"].ToString() != "1")
                            {
                                return;
                            }
                            break;
                        case ReviewType.Forward:
                            if (firstItem["type"].ToString() != "3")
                            {
                                return;
                            }
                            break;
                    }
                }
            }
            // Also runs for an empty list, so a pending add or remove can still be applied.
            FillData(list, fromDB);
        }
        catch (Exception e)
        {
            // A parse or key error logs the message and shows a tip, then falls through to end the
            // pull action.
            Debug.Log("加载失败：" + e.Message);
            ShowSupervise._Instance.ShowTip(6);
        }
        OnPullActionEnd();
    }

    /// <summary>
    /// Shared by ReSetScollList, ClearData, AddItem and RemoveItem to hold ItemList.Count for their
    /// loops.
    /// </summary>
    int forcount;
    private void FillData(List<object> list, bool fromDB)
    {
        TranIndex = (int)(startHeight / ItemHeight);
        FromDB = fromDB;
        Dictionary<string, object> reviewObj, sendData;
        List<object> sendDataList = new List<object>();
        for (int i = 0; i < list.Count; i++)
        {
            reviewObj = list[i] as Dictionary<string, object>;
            // Likes have no text; cached text was encoded when stored, so it is decoded here,
            // while server text is used as received.
            string content = Type == ReviewType.Praise ? string.Empty : FromDB ? Globe.strUnEncode(reviewObj["content"].ToString()) : reviewObj["content"].ToString();
            SetItem(reviewObj, content);
            if (FromDB)
                continue;
            // Builds the cache row in the shape read back on failure: the comment id is stored
            // under "id", which SetItemData reads for cached rows, and the content is stored
            // encoded.
            sendData = new Dictionary<string, object>();
            sendData.Add("id", reviewObj["commentId"]);
            sendData.Add("userId", reviewObj["userId"]);
            sendData.Add("dynamicId", MMData.ID);
            sendData.Add("discernImg", MMData.MarkerUrl[0]);
            sendData.Add("createtime", MMUtils._MTime.Convert_DateToStamp(DateTime.Parse(reviewObj["createtime"].ToString())));
            sendData.Add("content", string.IsNullOrEmpty(content) ? string.Empty : Globe.str_Encode(content));
            sendData.Add("type", Type.ToString());
            sendData.Add("Belong", MMData.UserID);
            sendDataList.Add(sendData);
        }
        // A pending add is applied only when the loaded rows have no row from the current user;
        // otherwise it stays pending.
        if (AddCacheDict != null)
        {
            if (ItemList.Find(o => o.redata.UserID == User._User.Me.ID) == null)
            {
                AddItem(AddCacheDict);
                AddCacheDict = null;
            }
        }
        else if (!string.IsNullOrEmpty(RemoveCacheUid))
        {
            if (ItemList.Find(o => o.redata.UserID == RemoveCacheUid) != null)
            {
                RemoveItem(RemoveCacheUid);
                RemoveCacheUid = null;
            }
        }
        // Only server rows are written to the cache, so cached rows are never stored twice.
        if (!FromDB && sendDataList.Count > 0)
            DBHelper.Instance.AddNews(sendDataList);
    }

    /// <summary>
    /// Inserts a new row at the top, for example the current user's own new comment, and pushes
    /// every existing row down by a fixed 180.
    /// </summary>
    public void AddItem(Dictionary<string, object> dict)
    {
        if (!IsInitedData)//还未加载数据
        {
            if (!string.IsNullOrEmpty(RemoveCacheUid))
                RemoveCacheUid = null;
            else
                AddCacheDict = dict;
            return;
        }
        forcount = ItemList.Count;
        for (var i = 0; i < forcount; i++)
        {
            ItemList[i].transform.localPosition -= new Vector3(0, 180f, 0);
        }
        int curStart = forcount;
        // Reuses the inactive child at index Count left by ClearData or earlier pages; with no
        // such child, a new prefab instance is created.
        int leftChild = Parent.childCount - curStart;
        leftChild = leftChild < 0 ? 0 : leftChild;
        GameObject obj = null;
        if (leftChild > 0)
        {
            obj = Parent.GetChild(curStart).gameObject;
            obj.SetActive(true);
        }
        else
            obj = CreateNewItem();

        obj.transform.parent = Parent;
        obj.transform.localScale = Vector3.one;
        // The new row takes the first row's position, which the shift above has just cleared.
        obj.transform.localPosition = new Vector3(0, -startHeight);
        ItemList.Insert(0, obj.GetComponent<ReviewItem>());

        // Text from a live add is used as passed, without the decoding applied to cached rows.
        string content = Type == ReviewType.Praise ? string.Empty : dict["content"].ToString();
        SetItemData(obj.GetComponent<ReviewItem>(), dict, content);
    }

    public void RemoveItem(string userid)
    {
        if (!IsInitedData)//还未加载数据
        {
            if (AddCacheDict != null)
                AddCacheDict = null;
            else
                RemoveCacheUid = userid;
            return;
        }
        // Only the first row from that user is removed.
        int curIndex = ItemList.FindIndex(o => o.redata.UserID == userid);
        if (curIndex < 0)//列表中没有此用户(未加载到)
            return;

        forcount = ItemList.Count;
        // Moves the removed row and every row below it up by 180, which closes the gap; the
        // removed row is then destroyed.
        for (var i = curIndex; i < forcount; i++)
        {
            ItemList[i].transform.localPosition += new Vector3(0, 180f, 0);
        }
        // Destroyed rather than deactivated, so Parent's child count drops and later reuse by
        // child index still lines up with ItemList.
        Destroy(ItemList[curIndex].gameObject);
        ItemList.RemoveAt(curIndex);
    }

    public void SetItem(Dictionary<string, object> dataDict, string content)
    {
        GameObject obj = null;
        int curStart = ItemList.Count;
        int leftChild = Parent.childCount - curStart;
        leftChild = leftChild < 0 ? 0 : leftChild;
        // Each row sits 5 units below the bottom of the previous one; e.g. a last row at -920 with
        // height 180 puts the next at -1105. The first row goes at -startHeight.
        float height = ItemList.Count > 0 ? ItemList[ItemList.Count - 1].transform.localPosition.y - ItemList[ItemList.Count - 1]._ItemHeight - 5 : -startHeight;
        if (leftChild > 0)
        {
            obj = Parent.GetChild(curStart).gameObject;
            obj.SetActive(true);
        }
        else
            obj = CreateNewItem();

        obj.transform.parent = Parent;
        obj.transform.localScale = Vector3.one;
        obj.transform.localPosition = new Vector3(0, height);
        ItemList.Add(obj.GetComponent<ReviewItem>());

        SetItemData(obj.GetComponent<ReviewItem>(), dataDict, content);
    }

    /// <summary>
    /// Comments and forwards share the ReviewItem prefab, and likes use PraiseItem; any other type
    /// returns null.
    /// </summary>
    private GameObject CreateNewItem()
    {
        GameObject obj = null;
        switch (Type)
        {
            case ReviewType.Review:
                obj = Instantiate(Resources.Load("Prefabs/ReviewItem")) as GameObject;
                break;
            case ReviewType.Praise:
                obj = Instantiate(Resources.Load("Prefabs/PraiseItem")) as GameObject;
                break;
            case ReviewType.Forward:
                obj = Instantiate(Resources.Load("Prefabs/ReviewItem")) as GameObject;
                break;
        }
        return obj;
    }

    private int SetItemData(ReviewItem ritem, Dictionary<string, object> reviewObj, string content)
    {
        List<RemindUserData> remindUsers = new List<RemindUserData>();
        // Cached rows keep the comment id under "id", while server rows use "commentId".
        string id = FromDB ? reviewObj["id"].ToString() : reviewObj["commentId"].ToString();
        // The id fills both id parameters of ReviewData, and the mention list is left empty.
        ReviewData data = new ReviewData(ritem.gameObject, reviewObj["sex"].ToString(), id, id, reviewObj["userId"].ToString(), reviewObj["nickname"].ToString(), reviewObj["head"].ToString(), content, remindUsers, reviewObj["createtime"].ToString());
        data.FromDBData = FromDB;
        // Names the GameObject after the review id, so each row can be found by name.
        ritem.name = data.ReviewID;
        return ritem.FillData(data, reviewObj["userId"].ToString(), false, null);
    }

    private void On_Item_Clicked()
    {
    }
}
