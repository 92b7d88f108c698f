/*
 * Fills the home list with items from the server, spliced with unsent items kept in the local
 * database and ordered newest first by creation time. Start registers the static instance, binds
 * the MiMi container and wires the scroll view: pulling down sends downPull with the newest
 * server-backed id, pulling up sends upPull with the oldest, and scrolling calls ReSetScollList to
 * keep only nearby items active. Responses go through TranDataList into CreateItemToList, which
 * places each item by time, shifts the ones below it and inserts matching pending uploads via
 * CreateUploadItemToList. When a request fails, rows are read from the local database instead.
 * _IsGetingData blocks a second request until a response handler clears it.
 */
using UnityEngine;
using System;
using BestHTTP;
using System.Collections.Generic;
using MiniJSON;


public class HomeMimiController : MonoBehaviour
{
    public GameObject _ScrollListObj;
    /// <summary>
    /// Page size sent as number, also the cap when TranDataList trims the list and the window unit
    /// for ReSetScollList.
    /// </summary>
    public int _ItemNumCount = 20;
    int _CurrentIndex = 0;
    bool _IsGetingData = false;

    Transform _ScrollviewSupervise;
    ScrollviewSupervise _ScrollviewSuperviseCtrl;
    /// <summary>
    /// Position of the MiMi container in Mimi._Mimi._MimiContainer, found once in Start.
    /// </summary>
    int containerIdx = 0;
    public GameObject _BtnGoToGetMimi;//获取更多M秘按钮
    public static HomeMimiController _HomeMimiController;
    /// <summary>
    /// When true, the next OnEnable clears the list and reloads through OnCheckResetMimi.
    /// </summary>
    public bool _IsNeedToReset = false;

    public GameObject WarningTranObj;
    /// <summary>
    /// Ids of the newest and oldest server-backed items, found by GetDynamic and used as request
    /// cursors and for the offline database query.
    /// </summary>
    int CurrentMimiMaxid = 0;
    int CurrentMimiMinid = 0;

    /// <summary>
    /// Rows of uploads that finished while their item was not in the list; merged into the next
    /// response by TranDataList.
    /// </summary>
    private DataTable UploadSuccessCacheData = new DataTable();

    void Start()
    {
		NoviceGuide._NG.ShowGuide(RStep.step0.ToString());
        EventDelegate.Set(_BtnGoToGetMimi.GetComponent<UIButton>().onClick, OnGoToGetMimi);
        EventDelegate.Add(WarningTranObj.GetComponentInChildren<UIButton>().onClick, OnGotoFailMimiBtnClicked);
        _HomeMimiController = this;
          Mimi._Mimi.TranMimiContainer(MimiType.MiMi, _ScrollListObj.transform.FindChild(MimiType.MiMi.ToString()).gameObject);
        containerIdx = Mimi._Mimi._MimiContainer.FindIndex(o => o.MimiType == MimiType.MiMi);
        // The scroll view controller sits two levels above the list object.
        _ScrollviewSupervise = _ScrollListObj.transform.parent.parent;
        _ScrollviewSuperviseCtrl = _ScrollviewSupervise.GetComponent<ScrollviewSupervise>();
        GetDynamic(true);
        _ScrollviewSuperviseCtrl.pullDown += PullDown;
        _ScrollviewSuperviseCtrl.pullUp += PullUp;
        _ScrollviewSuperviseCtrl.pulling += ReSetScollList;
        MainManagerController.Page.SetOriginalTitle(PageTable.Home.ToString(), User._User.Me.MiMi);
       BasicPager.masterPage._Title.text = User._User.Me.MiMi;
    }
    /// <summary>
    /// OnEnable runs before Start on the first activation, when the static instance is still null,
    /// so the checks only run on later re-activations.
    /// </summary>
    void OnEnable()
    {
        if (_HomeMimiController)
        {
            _HomeMimiController.OnCheckResetMimi();
            _HomeMimiController.OnCheckUploadFailMimi();
        }
    }

    void OnDestroy()
    {
        // A missing controller means Start never wired the handlers, so there is nothing to
        // remove.
        if (!_ScrollviewSuperviseCtrl) return;
        _ScrollviewSuperviseCtrl.pullDown -= PullDown;
        _ScrollviewSuperviseCtrl.pullUp -= PullUp;
        _ScrollviewSuperviseCtrl.pulling -= ReSetScollList;
    }

    void deleteFinished(string mimiID, string uid)
    {
        // Passed to every item as its delete callback: shows the discovery button only when the
        // list has become empty.
        _BtnGoToGetMimi.SetActive(Mimi._Mimi._MimiContainer[containerIdx].MimiItem.Count == 0);
        OnCheckUploadFailMimi();
    }

    /// <summary>
    /// 根据传入的数据，创建Item
    /// </summary>
    /// <param name="itemDict"></param>
    /// <param name="fromDB"></param>
    void CreateItemToList(Dictionary<string, object> itemDict, bool fromDB = false)
    {
        int contentHeight = 0;
        MimiItem _item = null;
        try
        {
            // Top is the newest item and tail the oldest; an empty list uses 1970-01-01 for both,
            // so any new item lands at index 0.
            DateTime _newTopCreateTime = Mimi._Mimi._MimiContainer[containerIdx].MimiItem.Count > 0 ? Mimi._Mimi._MimiContainer[containerIdx].MimiItem[0]._thisData.CreateTime : new DateTime(1970, 1, 1);
            DateTime _newTailCreateTime = Mimi._Mimi._MimiContainer[containerIdx].MimiItem.Count > 0 ? Mimi._Mimi._MimiContainer[containerIdx].MimiItem[Mimi._Mimi._MimiContainer[containerIdx].MimiItem.Count - 1]._thisData.CreateTime : new DateTime(1970, 1, 1);
            DateTime _newCreateTime = DateTime.Now;
            try
            {
                // createtime may be a date string or a timestamp; a parse failure falls back to
                // the timestamp conversion.
                _newCreateTime = DateTime.Parse(itemDict["createtime"].ToString());
            }
            catch
            {
                _newCreateTime = MMUtils._MTime.Convert_StampToDate(itemDict["createtime"].ToString());
            }

            int mimiItemIndex = 0;

            int itemCount = 0;
            // Slot choice, e.g. with times 10:00, 9:00, 8:00: 11:00 goes to 0, 9:30 to 1 (the
            // first item it is newer than), 7:00 to 3.
            if (_newCreateTime > _newTopCreateTime)
            {
                //晚于目前所有数据中的创建时间，默认放在第一条;
            }
            else if (_newCreateTime > _newTailCreateTime)
            {
                //介于当前数据的创建时间之间，进行判断时间放置位置#;
                itemCount = Mimi._Mimi._MimiContainer[containerIdx].MimiItem.Count;
                for (int i = 0; i < itemCount; i++)
                {
                    if (_newCreateTime > Mimi._Mimi._MimiContainer[containerIdx].MimiItem[i]._thisData.CreateTime)
                    {
                        mimiItemIndex = i;
                        break;
                    }
                }
            }
            else
            {
                //早于目前所有数据中的创建时间,默认放在最后;
                mimiItemIndex = Mimi._Mimi._MimiContainer[containerIdx].MimiItem.Count;
            }

            if (!fromDB)
            {
                // Server items carry the user under userId, so it is copied to id before
                // AddUserData; database rows skip this.
                itemDict.Add("id", itemDict["userId"]);
            }
            // A fromDB key, added by TranDataList to cached rows, treats the row as database data
            // even when called with fromDB false.
            User._User.AddUserData(itemDict, itemDict.ContainsKey("fromDB") ? true : fromDB);
            // Server items are added with their ID and UID -1; GetDynamic relies on that UID to
            // tell them from pending uploads.
            int mimiIndex = Mimi._Mimi.AddData(itemDict["ID"].ToString(), "-1", itemDict, itemDict.ContainsKey("fromDB") ? true : fromDB);

            CMimiParameter param = new CMimiParameter();
            param.mimiItemIndex = mimiItemIndex;
            param.mimiIndex = mimiIndex;
            param.mimiType = MimiType.MiMi;
            param.deleteHandle = deleteFinished;
            param.ReFreshPosHandle = OnRefreshScollListPos;

            _item = Mimi._Mimi.CreatMimiToObj(param, out contentHeight);

            Vector3 itemPosition = Vector3.zero;
            // Positions are read from the container after CreatMimiToObj, with mimiItemIndex as
            // the new slot and mimiItemIndex + 1 as the item it pushed down. A bottom item goes 20
            // units below the previous one: previous at y = -300 with height 200 puts it at -520.
            if (mimiItemIndex == 0)//晚于目前所有数据中的创建时间，默认放在第一条;
            {
                itemPosition = Vector3.zero;
            }
            else if (mimiItemIndex == Mimi._Mimi._MimiContainer[containerIdx].MimiItem.Count - 1)//早于目前所有数据中的创建时间,默认放在最后;
            {
                itemPosition = Mimi._Mimi._MimiContainer[containerIdx].MimiItem[mimiItemIndex - 1].MMTransform.localPosition - new Vector3(0, Mimi._Mimi._MimiContainer[containerIdx].MimiItem[mimiItemIndex - 1].MMUT.height + 20, 0);
            }
            else
            {//介于当前数据的创建时间之间，进行判断时间放置位置#;
                itemPosition = Mimi._Mimi._MimiContainer[containerIdx].MimiItem[mimiItemIndex + 1].MMTransform.localPosition;
            }
            _item.MMTransform.localPosition = itemPosition;

            itemCount = Mimi._Mimi._MimiContainer[containerIdx].MimiItem.Count;
            // Every item after the new one moves down by its content height; for a bottom item the
            // loop does nothing.
            for (int i = mimiItemIndex + 1; i < itemCount; i++)
            {
                Mimi._Mimi._MimiContainer[containerIdx].MimiItem[i].MMTransform.localPosition -= new Vector3(0, contentHeight, 0);
            }
            _item.SetData();
            //查看数据库中是否存在有待发表的未删除任务
            DataTable dTable = DBHelper.Instance.GetUploadMimi(_newCreateTime, Mimi._Mimi._MimiContainer[containerIdx].MimiItem[mimiItemIndex > 0 ? mimiItemIndex - 1 : 0]._thisData.CreateTime);
            int uploadMimiCount = dTable.Rows.Count;
            if (uploadMimiCount == 0)
            {
                // CreateUploadItemToList refreshes the warning itself, so it is only called here
                // when nothing was inserted.
                OnCheckUploadFailMimi();
            }
            else
            {
                for (int i = 0; i < uploadMimiCount; i++)
                {
                    CreateUploadItemToList(dTable[i], mimiItemIndex);
                }
            }
        }
        catch (Exception e)
        {
            // Any failure logs the item ID and removes the half-built object so it does not stay
            // in the scene.
            Debug.Log("创建mimi：" + itemDict["ID"].ToString() + "失败||" + e.Message);
            if (_item != null)
            {
                Destroy(_item.gameObject);
            }
        }
    }

    /// <summary>
    /// 在指定位置插入一条未上传成功的M秘
    /// </summary>
    /// <param name="itemDict"></param>
    void CreateUploadItemToList(Dictionary<string, object> itemDict, int startindex)
    {
        // Each pending upload is shown once: a second lookup for the same UID returns here.
        if (Mimi._Mimi._MimiContainer[containerIdx].MimiItem.Find(o => o._thisData.UID == itemDict["ID"].ToString()))
        {
            return;
        }
        int contentHeight = 0;
        // Pending uploads have ID -1 and keep their row ID as UID, the reverse of server items.
        int mimiIndex = Mimi._Mimi.AddData("-1", itemDict["ID"].ToString(), itemDict, true);
        CMimiParameter param = new CMimiParameter();

        param.mimiItemIndex = startindex;
        param.mimiIndex = mimiIndex;
        param.mimiType = MimiType.MiMi;
        param.deleteHandle = deleteFinished;
        // Unlike OnRefreshScollListPos, this handler ignores ID and shifts everything after the
        // captured startindex.
        param.ReFreshPosHandle = (string ID, MimiType type, int moveHeight) =>
        {
            MimiContainer container = Mimi._Mimi._MimiContainer.Find(o => o.MimiType == type);
            int itemCount = container.MimiItem.Count;
            for (int i = startindex + 1; i < itemCount; i++)
            {
                container.MimiItem[i].MMTransform.localPosition += new Vector3(0, moveHeight, 0);
            }
        };

        MimiItem _item = Mimi._Mimi.CreatMimiToObj(param, out contentHeight);


        // If an item follows the slot, the new one takes its position and pushes the rest down;
        // otherwise it goes 20 units below the previous item, or at the origin in an empty list.
        if (Mimi._Mimi._MimiContainer[containerIdx].MimiItem.Count > startindex + 1)
        {
            _item.transform.localPosition = Mimi._Mimi._MimiContainer[containerIdx].MimiItem[startindex + 1].MMTransform.localPosition;
            int itemCount = Mimi._Mimi._MimiContainer[containerIdx].MimiItem.Count;
            for (int i = startindex + 1; i < itemCount; i++)
            {
                Mimi._Mimi._MimiContainer[containerIdx].MimiItem[i].MMTransform.localPosition -= new Vector3(0, contentHeight, 0);
            }
        }
        else if (startindex > 0)//放在最后
        {
            _item.MMTransform.localPosition = Mimi._Mimi._MimiContainer[containerIdx].MimiItem[startindex - 1].MMTransform.localPosition - new Vector3(0, Mimi._Mimi._MimiContainer[containerIdx].MimiItem[startindex - 1].MMUT.height + 20, 0);
        }
        else
        {
            _item.MMTransform.localPosition = Vector3.zero;
        }
        _item.SetData();

        OnCheckUploadFailMimi();
    }

    /// <summary>
    /// 移动与待上传mimi块下方的item
    /// </summary>
    /// <param name="ID"></param>
    public void OnRefreshScollListPos(string ID, MimiType type, int moveHeight)
    {
        // Moves every item below the one with this ID by moveHeight, positive values moving them
        // up; an unknown ID changes nothing.
        MimiContainer container = Mimi._Mimi._MimiContainer.Find(o => o.MimiType == type);
        int mimiItemIndex = container.MimiItem.FindIndex(o => o._MimiID == ID);
        if (mimiItemIndex < 0)
        {
            return;
        }
        int itemCount = container.MimiItem.Count;
        for (int i = mimiItemIndex + 1; i < itemCount; i++)
        {
            container.MimiItem[i].MMTransform.localPosition += new Vector3(0, moveHeight, 0);
        }
    }

    public void ReSetScollList(int index)
    {
        // Skips while loading, when the index has moved less than 30% of a page since the last run
        // (6 items at 20), or when the list fits in one page.
        if (_IsGetingData || Mathf.Abs(index - _CurrentIndex) < _ItemNumCount * 0.3f || Mimi._Mimi._MimiContainer[containerIdx].MimiItem.Count <= _ItemNumCount)
        {
            return;
        }
        _CurrentIndex = index;
        int i = 0;
        int itemCount = Mimi._Mimi._MimiContainer[containerIdx].MimiItem.Count;
        while (i < itemCount)
        {
            // Only items within 0.8 pages of index stay active: index 40 with page size 20 keeps
            // 24 to 56.
            Mimi._Mimi._MimiContainer[containerIdx].MimiItem[i].gameObject.SetActive(!(i < index - _ItemNumCount * 0.8f || i > index + _ItemNumCount * 0.8f));
            i++;
        }
    }
    void PullDown()
    {
        GetDynamic(true);
    }
    void OnPullActionEnd()
    {
        _ScrollviewSuperviseCtrl.OnPullActionEnd();
    }
    void PullUp()
    {
        GetDynamic(false);
    }
    void GetDynamic(bool DNew)
    {
        OnCheckUploadFailMimi();

        if (_IsGetingData)
        {

            return;
        }
        _IsGetingData = true;

        int i = 0;
        CurrentMimiMinid = 0;
        CurrentMimiMaxid = 0;
        //如果存在M秘,则找到前面一个已经上传成功的m秘id
        if (Mimi._Mimi._MimiContainer[containerIdx].MimiItem.Count > 0)
        {
            // Searches from the top for the first item with UID -1 and from the bottom for the
            // last, which skips pending uploads; if none exists index 0 is used. For UIDs pending,
            // -1 (id 105), -1 (id 90) this gives max 105 and min 90.
            while (Mimi._Mimi._MimiContainer[containerIdx].MimiItem[i]._thisData.UID != "-1")
            {
                i++;
                if (i >= Mimi._Mimi._MimiContainer[containerIdx].MimiItem.Count)
                {
                    i = 0;
                    break;
                }
            }
            CurrentMimiMaxid = int.Parse(Mimi._Mimi._MimiContainer[containerIdx].MimiItem[i]._MimiID);
            i = Mimi._Mimi._MimiContainer[containerIdx].MimiItem.Count - 1;
            while (Mimi._Mimi._MimiContainer[containerIdx].MimiItem[i]._thisData.UID != "-1")
            {
                i--;
                if (i < 0)
                {
                    i = 0;
                    break;
                }
            }
            CurrentMimiMinid = int.Parse(Mimi._Mimi._MimiContainer[containerIdx].MimiItem[i]._MimiID);
        }
        if (DNew)
        {
            HTTPRequest httpRequest = new HTTPRequest(new Uri(MMUtils._MPath.ServerRoot + "downPull"), HTTPMethods.Post, OnGetDynamicGNewFinished);
            httpRequest.AddField("userId", User._User.Me.ID);
            httpRequest.AddField("tokenId", User._User.Me.ID);
            httpRequest.AddField("token", User._User.Token);
            httpRequest.AddField("dynamicId", CurrentMimiMaxid.ToString());
            httpRequest.AddField("maxId", CurrentMimiMaxid.ToString());
            httpRequest.AddField("number", _ItemNumCount.ToString());
            httpRequest.Send();
        }
        else
        {
            HTTPRequest httpRequest = new HTTPRequest(new Uri(MMUtils._MPath.ServerRoot + "upPull"), HTTPMethods.Post, OnGetDynamicGOldFinished);
            httpRequest.AddField("userId", User._User.Me.ID);
            httpRequest.AddField("tokenId", User._User.Me.ID);
            httpRequest.AddField("token", User._User.Token);
            // An empty list asks for older items from 0.
            if (Mimi._Mimi._MimiContainer[containerIdx].MimiItem.Count == 0)
            {
                httpRequest.AddField("dynamicId", "0");
                httpRequest.AddField("maxId", "0");
            }
            else
            {
                httpRequest.AddField("dynamicId", CurrentMimiMinid.ToString());
                httpRequest.AddField("maxId", CurrentMimiMinid.ToString());
            }
            httpRequest.AddField("number", _ItemNumCount.ToString());
            httpRequest.Send();
        }

    }

    void OnGetDynamicGNewFinished(HTTPRequest req, HTTPResponse rep)
    {
        bool isSuccess = false;
        if (req.State == HTTPRequestStates.Finished && rep.IsSuccess)
        {
            isSuccess = true;
        }
        // A body of "null" counts as a failure here and falls back to the database, whereas the
        // older-items handler treats it as no data.
        if (isSuccess && rep.DataAsText != "null")
        {
            // Outside the Main scene, or with an empty body, the response is dropped and only the
            // flag and pull state are reset.
            if (Application.loadedLevelName != "Main" || string.IsNullOrEmpty(rep.DataAsText))
            {
                _IsGetingData = false;
                if (Application.loadedLevelName == "Main")//没有更新的数据
                    OnPullActionEnd();
                return;
            }
            try
            {
                List<object> retVal = Json.Deserialize(rep.DataAsText) as List<object>;

                if (retVal.Count > 0)
                {
                    TranDataList(retVal);
                }
                else
                {
                    // With no new items, pending uploads are looked up against the top item's time
                    // and inserted at index 0; an empty list passes 1970-01-02 in its place.
                    DateTime _topCreateTime = Mimi._Mimi._MimiContainer[containerIdx].MimiItem.Count > 0 ? Mimi._Mimi._MimiContainer[containerIdx].MimiItem[0]._thisData.CreateTime : new DateTime(1970, 1, 2);
                    DataTable uptable = DBHelper.Instance.GetUploadMimi(_topCreateTime, new DateTime(1970, 1, 1));
                    int index = 0;
                    int dCount = uptable.Rows.Count;
                    while (index < dCount)
                    {
                        CreateUploadItemToList(uptable[index], 0);
                        index++;
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.Log("加载失败：" + ex.Message);
            }
        }
        else
        {
            // Offline fallback: _ItemNumCount and CurrentMimiMaxid are passed to the database
            // query, and its rows are built as database items.
            ShowSupervise._Instance.ShowTip((int)tipType.NetNotWork);
            DataTable _dTable = DBHelper.Instance.GetMimi(User._User.Me.ID, _ItemNumCount, CurrentMimiMaxid, true);
            OnGetDynamicFromDBFinished(_dTable);
        }

        // Runs after every branch except the early return, which resets the same state itself.
        _IsGetingData = false;
        _ScrollviewSuperviseCtrl.OnPullActionEnd();
        _BtnGoToGetMimi.SetActive(Mimi._Mimi._MimiContainer[containerIdx].MimiItem.Count == 0);
        // The home guide appears once the list has items and the step0 guide no longer needs
        // showing.
        if (Mimi._Mimi._MimiContainer[containerIdx].MimiItem.Count > 0 && !NoviceGuide._NG.IsNeedShowGuide(GuideStep.step0.ToString()))
        {
            NoviceGuide._NG.ShowGuide(GuideStep.HomeMimi.ToString());
        }
    }


    void OnGetDynamicGOldFinished(HTTPRequest req, HTTPResponse rep)
    {
        bool isSuccess = false;
        if (req.State == HTTPRequestStates.Finished && rep.IsSuccess)
        {
            isSuccess = true;
        }
        if (isSuccess)
        {
            if (Application.loadedLevelName != "Main" || string.IsNullOrEmpty(rep.DataAsText) || rep.DataAsText == "null")
            {
                _IsGetingData = false;
                if (Application.loadedLevelName == "Main")//没有更早的数据
                    OnPullActionEnd();
                return;
            }
            try
            {
                List<object> retVal = Json.Deserialize(rep.DataAsText) as List<object>;

                if (retVal.Count > 0)
                {
                    TranDataList(retVal);
                }
                else if (Mimi._Mimi._MimiContainer[containerIdx].MimiItem.Count > 0)
                {
                    // With no older items, pending uploads are looked up against the tail's time
                    // and appended at the end of the list.
                    DateTime _tailCreateTime = Mimi._Mimi._MimiContainer[containerIdx].MimiItem[Mimi._Mimi._MimiContainer[containerIdx].MimiItem.Count - 1]._thisData.CreateTime;
                    DataTable uptable = DBHelper.Instance.GetUploadMimi(new DateTime(1970, 1, 1), _tailCreateTime);
                    int index = 0;
                    int dCount = uptable.Rows.Count;
                    while (index < dCount)
                    {
                        CreateUploadItemToList(uptable[index], Mimi._Mimi._MimiContainer[containerIdx].MimiItem.Count);
                        index++;
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.Log("加载失败：" + ex.Message);
            }
        }
        else
        {
            ShowSupervise._Instance.ShowTip((int)tipType.NetNotWork);
            DataTable _dTable = DBHelper.Instance.GetMimi(User._User.Me.ID, _ItemNumCount, CurrentMimiMinid, false);
            OnGetDynamicFromDBFinished(_dTable);
        }

        _IsGetingData = false;
        _ScrollviewSuperviseCtrl.OnPullActionEnd();
        _BtnGoToGetMimi.SetActive(Mimi._Mimi._MimiContainer[containerIdx].MimiItem.Count == 0);
        if (Mimi._Mimi._MimiContainer[containerIdx].MimiItem.Count > 0 && !NoviceGuide._NG.IsNeedShowGuide(GuideStep.step0.ToString()))
        {
            NoviceGuide._NG.ShowGuide(GuideStep.HomeMimi.ToString());
        }
    }
    /// <summary>
    /// 刷新加载使用
    /// </summary>
    /// <param name="DictList"></param>
    void TranDataList(List<object> DictList)
    {
        //合并已上传成功的缓存数据
        if (UploadSuccessCacheData.Rows.Count > 0)
        {
            // Cached rows absent from the response are appended with a fromDB key, so
            // CreateItemToList treats them as database rows.
            foreach (DataRow rowData in UploadSuccessCacheData.Rows)
            {
                int _index = DictList.FindIndex(o => (o as Dictionary<string, object>)["ID"].ToString() == rowData["ID"].ToString());
                if (_index == -1)
                {
                    rowData.Add("fromDB", true);
                    DictList.Add(rowData);
                }
            }
            UploadSuccessCacheData.Rows.Clear();
        }
        //处理数据
        Dictionary<string, object> itemDict = DictList[DictList.Count - 1] as Dictionary<string, object>;
        bool destoryOld = false;
        if (Mimi._Mimi._MimiContainer[containerIdx].MimiItem.Count > 0)
        {
            // Judged before insertion from the last element: with the oldest shown id 90, a last
            // ID of 130 is above 91, so the list is trimmed afterwards; a last ID of 91 or less
            // keeps everything.
            destoryOld = int.Parse(itemDict["ID"].ToString()) > CurrentMimiMinid + 1;
        }

        for (int i = 0; i < DictList.Count; i++)
        {
            Dictionary<string, object> _dict = DictList[i] as Dictionary<string, object>;

            // Items already shown with the same ID are skipped, so a response that overlaps the
            // current list adds no duplicates.
            if (Mimi._Mimi._MimiContainer[containerIdx].MimiItem.Find(o => o._MimiID == _dict["ID"].ToString()) != null)
            {
                continue;
            }
            CreateItemToList(_dict);
        }

        //在后面删除多余的数据
        if (destoryOld)
        {
            int itemLength = Mimi._Mimi._MimiContainer[containerIdx].MimiItem.Count;
            int Newindex = itemLength - 1;
            // Removes from the bottom until the list holds at most one page.
            while (Mimi._Mimi._MimiContainer[containerIdx].MimiItem.Count > _ItemNumCount)
            {
                Destroy(Mimi._Mimi._MimiContainer[containerIdx].MimiItem[Newindex].gameObject);
                Mimi._Mimi._MimiContainer[containerIdx].MimiItem.RemoveAt(Newindex);
                Newindex--;
            }
        }
    }
    void OnGetDynamicFromDBFinished(DataTable DTable)
    {
        // Outside the Main scene it returns without resetting the flag; the calling handler resets
        // it afterwards.
        if (Application.loadedLevelName != "Main") return;
        int i = 0;
        if (DTable.Rows.Count > 0)
        {
            Dictionary<string, object> itemDict;
            while (i < DTable.Rows.Count)
            {
                itemDict = DTable[i];
                CreateItemToList(itemDict, true);
                i++;
            }
        }
        _IsGetingData = false;
        _ScrollviewSuperviseCtrl.OnPullActionEnd();
        if (Mimi._Mimi._MimiContainer[containerIdx].MimiItem.Count > 0 && !NoviceGuide._NG.IsNeedShowGuide(GuideStep.step0.ToString()))
        {
            NoviceGuide._NG.ShowGuide(GuideStep.HomeMimi.ToString());
        }
    }

    /// <summary>
    /// 前往获取最新数据并刷新
    /// </summary>
    public void OnGoToGetMimiAndRefreash()
    {
		// Reactivates the items around the top and scrolls the view home; also called after a
		// successful forward.
		ReSetScollList (0);
		_ScrollviewSuperviseCtrl.GoToHome (true);
    }
    /// <summary>
    /// 判断是否需要刷新
    /// </summary>
    public void OnCheckResetMimi()
    {
        if (_IsNeedToReset)
        {
            // Clears all items first, then the flag, so the reset happens once per request.
            Mimi._Mimi.DeleteItemFromContainer(MimiType.MiMi);
            OnGoToGetMimiAndRefreash();
            _IsNeedToReset = false;
        }
    }

    public void OnCheckUploadFailMimi()
    {
        // The warning bar is shown only while a failed upload exists.
        WarningTranObj.SetActive(Mimi._Mimi.ExistReleaseFailMimi(MimiType.MiMi));
    }

    public void OnReleaseMimiSuccessed(string UID, string ID)
    {
        // Called when a pending upload gets its server ID: the row is read back by that ID. If no
        // shown item has the UID, the row waits in UploadSuccessCacheData; otherwise the item's
        // data, marker and object name switch to the new ID in place.
        DataTable _table = DBHelper.Instance.GetMimi(int.Parse(ID));
        int index = Mimi._Mimi._MimiContainer[0].MimiItem.FindIndex(o => o._thisData.UID == UID);
        if (index == -1)
        {
            // The early return leaves the warning bar untouched.
            UploadSuccessCacheData.Rows.Add(_table[0]);
            return;
        }
        else
        {
            int _DataIndex = Mimi._MimiData.FindIndex(o => o.UID == UID);
            Mimi._Mimi.UpDateUploadMarker(UID, ID);
            Mimi._Mimi.UpdateData(_DataIndex, _table[0]);
            MimiItem _newItem = Mimi._Mimi._MimiContainer[0].MimiItem[index];
            _newItem.gameObject.name = ID;
            _newItem.RefreshData(Mimi._MimiData[_DataIndex]);
            _newItem.SetSuccessData(Mimi._MimiData[_DataIndex]);
        }
        OnCheckUploadFailMimi();
    }


    public void OnGotoFailMimiBtnClicked()
    {
        WarningTranObj.SetActive(false);
        MainManagerController.Page.NewPage(PageTable.FailMimi.ToString());
    }

    void OnGoToGetMimi()
    {
        // Handler of the empty-list button: it leads to the discovery page.
        Main.instance.ChangeToDiscoveryPage();
    }

}
