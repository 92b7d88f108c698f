using UnityEngine;
using System.Collections.Generic;
using MiniJSON;
using BestHTTP;
using System.Linq;

/// <summary>
/// Scrolling list of MimiItem objects for one MimiType. Live items are kept in itemList under
/// parent, and spare ones are parked in cacheList under cacheParent for reuse. Pages come from the
/// server and fall back to the local DB.
/// </summary>
public class MimiScrollViewManager : MonoBehaviour {

    public MimiType _Type = MimiType.MyMiMi;

    public Transform parent;
    public GameObject cacheParent;
    public float offsetY;

    /// <summary>
    /// 下拉刷新时不会显示新的美咪内容，如果是在自己的美咪页面出现最新的动态会实时显示
    /// </summary>
    private bool isFrist = true;

    /// <summary>
    /// Items currently in the list, in display order from the top.
    /// </summary>
    private  List<MimiItem> itemList = new List<MimiItem>();

    /// <summary>
    /// Detached items under cacheParent, waiting to be reused by the next page.
    /// </summary>
    private  List<MimiItem> cacheList = new List<MimiItem>();

    /// <summary>
    /// 一屏幕最大显示的数量是判断什么时候缓存的标记
    /// </summary>
    private int itemShowNum = 10;

    private UIScrollView scrollView;

    /// <summary>
    /// Running total of the heights of the placed items. The next appended item is positioned at
    /// -maxValue, so every add, delete or resize must adjust it.
    /// </summary>
    private float maxValue = 0;

    private int CurrentIndex = 0;

    /// <summary>
    /// 记录上一次美咪id
    /// </summary>
    private string CurrentID = string.Empty;

    /// <summary>
    /// These static handlers are bound by OnEnable with plain assignment, so only the most recently
    /// enabled instance receives page results.
    /// </summary>
    public static System.Action<List<object>,bool> dataHandle;

    public static System.Action<DataTable, bool> DBDataHandle;

    public static MimiScrollViewManager _SVM;

    public  GameObject PullUpLoadingObj;
    public GameObject PullDownLoadingObj;

    bool first = true;

	void Awake()
	{
        _SVM = this;

        // Registers parent as this type's container before the index of that container is looked
        // up.
        Mimi._Mimi.TranMimiContainer(_Type, parent.gameObject);

        MimiContainerIdx = Mimi._Mimi._MimiContainer.FindIndex(o => o.MimiType == _Type);

        scrollView = this.GetComponent<UIScrollView>();
        scrollView.onDragStarted += OnDragStart;
        scrollView.onDragFinished += OnDragFinished;



    
    }

	void OnEnable () {
        dataHandle = new System.Action<List<object>,bool>(ItemDataCallback);
        DBDataHandle = new System.Action<DataTable, bool>(ItemDBDataCallback);

        _SVM = this;

        switch (_Type)
        {
            case MimiType.SomeOne:
                // The list is rebuilt only when the id argument changes; re-enabling for the same
                // id keeps the items already loaded.
                if (CurrentID != MainManagerController.Page.GetArg("id") )
                {
                    CurrentID = MainManagerController.Page.GetArg("id");
                    foreach (var item in itemList)
                    {
                        Destroy(item.gameObject);
                    }
                    foreach (var item in cacheList)
                    {
                        Destroy(item.gameObject);
                    }
                    Mimi._Mimi.ClearItemFromContainer(_Type);

                    itemList.Clear();
                    cacheList.Clear();
                    maxValue = 0;
                    CurrentIndex = 0;
                    // Resets the panel position and clip offset together so the new list starts at
                    // the top.
                    scrollView.transform.localPosition = Vector3.zero;
                    scrollView.GetComponent<UIPanel>().clipOffset = Vector2.zero;
                    // SomeOne pages come through OtherManager; MissAsia, MyMissAsia and Marbury
                    // use this class's own request.
                    GetComponentInParent<OtherManager>().GetDownPullByUser("10", "0", CurrentID);
                }
                break;

            case MimiType.MyMiMi:
                break;

            case MimiType.MyCollection:
                // Asks for entries newer than the top item, or from "0" when the list is empty.
                string maxid = itemList.Count > 0 ? itemList[0].gameObject.name : "0";
                MePage.GetMePage.GetDownPullByCollectionUser("10", maxid, User._User.Me.ID);
                break;

            case MimiType.MissAsia:
            case MimiType.MyMissAsia:
                if (CurrentID != MainManagerController.Page.GetArg("id"))
                {
                    CurrentID = MainManagerController.Page.GetArg("id");
                    foreach (var item in itemList)
                    {
                        Destroy(item.gameObject);
                    }
                    foreach (var item in cacheList)
                    {
                        Destroy(item.gameObject);
                    }
                    Mimi._Mimi.ClearItemFromContainer(_Type);

                    itemList.Clear();
                    cacheList.Clear();
                    maxValue = 0;
                    CurrentIndex = 0;
                    GetDownPullByUser("10", "0", CurrentID);
                }
                break;

            // Marbury is cleared and reloaded on every enable with a fixed id.
            case MimiType.Marbury:
                    CurrentID = "199";
                    foreach (var item in itemList)
                    {
                        Destroy(item.gameObject);
                    }
                    foreach (var item in cacheList)
                    {
                        Destroy(item.gameObject);
                    }
                    Mimi._Mimi.ClearItemFromContainer(_Type);

                    itemList.Clear();
                    cacheList.Clear();
                    maxValue = 0;
                    CurrentIndex = 0;
                    GetDownPullByUser("10", "0", CurrentID);
                break;
        } 

	}

    void OnDisable()
    {
        // Removing a delegate that belongs to this instance leaves a handler bound by another,
        // later-enabled instance untouched.
        dataHandle-= ItemDataCallback;
        DBDataHandle -= ItemDBDataCallback;


    }

  
    /// <summary>
    /// 数据返回
    /// </summary>
    /// <param name="data"></param>
    public void ItemDataCallback(List<object> data,bool downPull)
    {
        // A response can arrive after the page is hidden; rows are not built into an inactive
        // hierarchy.
        if (!this.gameObject.activeInHierarchy)
            return;
        Dictionary<string, object> dict = null;


        int leng = data.Count;

        GameObject newObj = null;
        MimiItem backItem = null;

        int startIndex = 0;
        if (leng > 0)
        {
            switch (_Type)
            {
                case MimiType.SomeOne:
                case MimiType.MissAsia:
                case MimiType.MyMissAsia:
                case MimiType.Marbury:
                     
                     int numAll = this.itemList.Count;
                     int remainIndex = 0;
                     int numIndex = 0;
                     if (itemList.Count == 0)
                     {
                         remainIndex = 0;
                         numIndex = 0;
                     }
                     else
                     {
                         // With remainIndex at 0, every row of the new page is appended after the
                         // items already shown.
                         remainIndex = 0;//新的一页接在后面，不覆盖已显示的
                         // Counts whole pages of 10, the page size passed in every request.
                         numIndex = numAll / 10;
                     }

                    for (startIndex = 0; startIndex < leng; startIndex++)
                    {
                        dict = data[startIndex] as Dictionary<string, object>;

                        // Stops the whole page at the first ID already shown, rather than skipping
                        // just that row. Pages are treated as ordered, so everything after a known
                        // ID is treated as known too.
                        int forIndex = itemList.FindIndex(o => o.gameObject.name == dict["ID"].ToString());
                        if (forIndex != -1) //已经存在
                        {
                            break;
                        }

                        newObj = null;
                        backItem = null;
                        try
                        {
                            int dataIndex = Mimi._Mimi.AddData(dict["ID"].ToString(), "-1", dict, false);

                            int height = 0;

                            if (startIndex < remainIndex)
                            {
                                newObj = itemList[startIndex + (numIndex * 10)].gameObject;
                                backItem = itemList[startIndex + (numIndex * 10)];
                            }
                            else
                            {
                                // Reuses an item parked in cacheList before instantiating a new
                                // one. The reused item is moved back under parent and from
                                // cacheList into itemList, so it is never in both lists.
                                if (cacheList.Count > 0)
                                {
                                    newObj = cacheList[0].gameObject;
                                    backItem = cacheList[0];
                                    height = backItem.SetContent(dataIndex, _Type);
                                    newObj.transform.parent = this.parent;
                                    cacheList.RemoveAt(0);
                                    itemList.Add(backItem);
                                }
                                else
                                {
                                    CMimiParameter param = new CMimiParameter();

                                    param.mimiItemIndex = startIndex;
                                    param.mimiIndex = dataIndex;
                                    param.mimiType = _Type;
                                    param.ReFreshPosHandle = this.OnRefreshScollListPos;

                                    backItem = Mimi._Mimi.CreatMimiToObj(param, out height);
                                   
                                    newObj = backItem.gameObject;
                                    if (backItem)
                                        itemList.Add(backItem);
                                }
                            }

                            if (newObj)
                            {
                                newObj.name = dict["ID"].ToString();
                                if (backItem)
                                {
                                    // Items are stacked downward by their running heights. With
                                    // heights 300 then 250, they sit at y=0 and y=-300, and
                                    // maxValue ends at 550, where the next item goes.
                                    newObj.transform.localPosition = new Vector3(0, -maxValue, 0);
                                    maxValue += height;

                                    backItem.SetData();

                                }
                                else
                                {
                                    newObj.transform.localPosition = new Vector3(0, offsetY * startIndex, 0);

                                }
                                newObj.transform.localScale = Vector3.one;
                            }


                        }
                        catch
                        {
                            // A row that throws is skipped. Any object already made for it is
                            // destroyed and removed from itemList so the list holds only finished
                            // items.
                            Debug.Log("数据有问题，跳过");
                            if (newObj)
                            {
                                Destroy(newObj);
                            }
                            if (backItem)
                            {
                                Destroy(backItem);
                                itemList.Remove(backItem);
                            }
                        }
                    }

                    for (; startIndex < remainIndex;startIndex++)
                    {
                        int itemIndex = itemList.Count - 1;
                        itemList[itemIndex].transform.parent = cacheParent.transform;
                        cacheList.Add(itemList[itemIndex]);
                        itemList.RemoveAt(itemIndex );
                    }
                    break;

                    


                case MimiType.MyMiMi:
                    for (int a = 0; a < leng; a++)
                    {
                        dict = data[a] as Dictionary<string, object>;

                        int forIndex = itemList.FindIndex(o => o.gameObject.name == dict["ID"].ToString());
                        if (forIndex != -1) //已经存在
                        {
                            break;
                        }

                        newObj = null;
                        backItem = null;
                        try
                        {
                            int dataIndex = Mimi._Mimi.AddData(dict["ID"].ToString(), "-1", dict, false);

                            int height = 0;
                            CMimiParameter param = new CMimiParameter();

                            param.mimiItemIndex = itemList.Count;
                            param.mimiIndex = dataIndex;
                            param.mimiType = _Type;
                            param.deleteHandle = dynamicCtrl_DeleteHandle;
                            param.ReFreshPosHandle = this.OnRefreshScollListPos;
                            backItem = Mimi._Mimi.CreatMimiToObj(param, out height);
                            newObj = backItem.gameObject;
                            if (newObj)
                            {
                                if (backItem)
                                {
                                    newObj.transform.localPosition = new Vector3(0, -maxValue, 0);
                                    itemList.Insert(itemList.Count, backItem);
                                    maxValue += height;

                                    backItem.SetData();

                                }
                                else
                                {
                                    newObj.transform.localPosition = new Vector3(0, offsetY * a, 0);
                                }
                                newObj.transform.localScale = Vector3.one;
                            }


                        }
                        catch
                        {
                            Debug.Log("数据有问题，跳过");
                            if (newObj)
                            {
                                Destroy(newObj);
                            }
                            if (backItem)
                            {
                                Destroy(backItem);
                                itemList.Remove(backItem);
                            }
                            continue;
                        }


                        // Runs once, on the first row that succeeds. The clip offset and the panel
                        // position move by offsetY in opposite directions, and they must change
                        // together or the visible area and the content drift apart.
                        if (isFrist)
                        {
                            this.GetComponent<UIPanel>().clipOffset = new Vector2(
                            0, -offsetY);
                            this.transform.localPosition = new Vector3(
                                   0, offsetY , 0);
                            this.isFrist = false;
                        }

                    }
                    break;

                case MimiType.MyCollection:

                    for (int a = 0; a < leng; a++)
                    {
                        dict = data[a] as Dictionary<string, object>;

                        // Collection items are named by favoriteId rather than ID, so duplicate
                        // detection and the ordering in AddNewObjToList both use favoriteId.
                        int forIndex = itemList.FindIndex(o => o.gameObject.name == dict["favoriteId"].ToString());
                        if (forIndex != -1) //已经存在
                        {
                            break;
                        }


                        int dataIndex = Mimi._Mimi.AddData(dict["ID"].ToString(), "-1", dict, false);

                        int height = 0;

                        CMimiParameter param = new CMimiParameter();

                        param.mimiItemIndex = a;
                        param.mimiIndex = dataIndex;
                        param.mimiType = _Type;
                        param.deleteHandle = dynamicCtrl_DeleteHandle;
                        param.ReFreshPosHandle = this.OnRefreshScollListPos;

                        backItem = Mimi._Mimi.CreatMimiToObj(param, out height);

                        newObj = backItem.gameObject;
                        newObj.name = dict["favoriteId"].ToString();
                        if (newObj)
                        {
                            if (backItem)
                            {
                                AddNewObjToList(int.Parse(dict["favoriteId"].ToString()), backItem, height);
                                backItem.SetData();
                            }
                            else
                            {
                                newObj.transform.localPosition = new Vector3(0, offsetY * a, 0);
                            }
                            newObj.transform.localScale = Vector3.one;
                        }


                        // Mirrors each collection row into the local DB, which the offline path in
                        // ItemDBDataCallback reads from.
                        DBHelper.Instance.AddCollection(dict["favoriteId"].ToString(), User._User.Me.ID, dict["ID"].ToString());



                        if (isFrist)
                        {
                                this.GetComponent<UIPanel>().clipOffset = new Vector2(
                                0, -offsetY);
                                this.transform.localPosition = new Vector3(
                                       0, offsetY, 0);
                                this.isFrist = false;
                            
                        }
                    }

                    this.first = false;

                    break;
            }
        }

        if (PullUpLoadingObj) 
            PullUpLoadingObj.SetActive(false);
        if (PullDownLoadingObj)
            PullDownLoadingObj.SetActive(false);

    }

    /// <summary>
    /// 数据返回
    /// </summary>
    /// <param name="data"></param>
    public void ItemDBDataCallback(DataTable data,bool downPull)
    {
        if (!this.gameObject.activeInHierarchy)
            return;
        Dictionary<string, object> dict = null;


        int leng = data.Rows.Count;

        GameObject newObj = null;
        MimiItem backItem = null;

        if (leng > 0)
        {
            switch (_Type)
            {
                case MimiType.SomeOne:
                case MimiType.MissAsia:
                case MimiType.MyMissAsia:
                     
                     int numAll = this.itemList.Count;
                     int remainIndex = 0;
                     int numIndex = 0;
                     if (itemList.Count == 0)
                     {
                         remainIndex = 0;
                         numIndex = 0;
                     }
                     else
                     {
                         // leng is above zero here because of the check at 465, so the modulo
                         // cannot divide by zero.
                         remainIndex = numAll % leng;
                         numIndex = numAll / 10;
                     }

                    for (int a = 0; a < leng; a++)
                    {
                        dict = data[a];

                        int forIndex = itemList.FindIndex(o => o.gameObject.name == dict["ID"].ToString());
                        if (forIndex != -1) //已经存在
                        {
                            break;
                        }

                        newObj = null;
                        backItem = null;
                        try
                        {
                            // true marks rows that came from the local DB; the server paths pass
                            // false.
                            int dataIndex = Mimi._Mimi.AddData(dict["ID"].ToString(), "-1", dict, true);

                            int height = 0;
                            CMimiParameter param = new CMimiParameter();

                            param.mimiItemIndex = a;
                            param.mimiIndex = dataIndex;
                            param.mimiType = _Type;
                            param.ReFreshPosHandle = this.OnRefreshScollListPos;

                            backItem = Mimi._Mimi.CreatMimiToObj(param, out height);
                            newObj = backItem.gameObject;
                            if (backItem)
                                itemList.Add(backItem);

                            if (newObj)
                            {
                                newObj.name = dict["ID"].ToString();
                                if (backItem)
                                {
                                    newObj.transform.localPosition = new Vector3(0, -maxValue, 0);
                                    maxValue += height;

                                    backItem.SetData();

                                }
                                else
                                {
                                    newObj.transform.localPosition = new Vector3(0, offsetY * a, 0);
                                }
                                newObj.transform.localScale = Vector3.one;
                            }


                        }
                        catch
                        {
                            Debug.Log("数据有问题，跳过");
                            if (newObj)
                            {
                                Destroy(newObj);
                            }
                            if (backItem)
                            {
                                Destroy(backItem);
                                itemList.Remove(backItem);
                            }
                        }
                    }

                    break;




                case MimiType.MyMiMi:
                    // On the DB path the one-time panel offset is applied before any row is read,
                    // even if every row later fails.
                    if (isFrist)
                    {
                        this.GetComponent<UIPanel>().clipOffset = new Vector2(
                        0, -offsetY);
                        this.transform.localPosition = new Vector3(
                               0, offsetY, 0);
                        this.isFrist = false;
                    }

                    for (int a = 0; a < leng; a++)
                    {
                        dict = data[a];

                        int forIndex = itemList.FindIndex(o => o.gameObject.name == dict["ID"].ToString());
                        if (forIndex != -1) //已经存在
                        {
                            break;
                        }

                        newObj = null;
                        backItem = null;
                        try
                        {
                            int dataIndex = Mimi._Mimi.AddData(dict["ID"].ToString(), "-1", dict, true);

                            int height = 0;
                            CMimiParameter param = new CMimiParameter();

                            param.mimiItemIndex = itemList.Count;
                            param.mimiIndex = dataIndex;
                            param.mimiType = _Type;
                            param.deleteHandle = dynamicCtrl_DeleteHandle;
                            param.ReFreshPosHandle = this.OnRefreshScollListPos;
                            backItem = Mimi._Mimi.CreatMimiToObj(param, out height);
                            newObj = backItem.gameObject;
                            if (newObj)
                            {
                                if (backItem)
                                {
                                    newObj.transform.localPosition = new Vector3(0, -maxValue, 0);
                                    itemList.Insert(itemList.Count, backItem);
                                    maxValue += height;

                                    backItem.SetData();

                                }
                                else
                                {
                                    newObj.transform.localPosition = new Vector3(0, offsetY * a, 0);
                                }
                                newObj.transform.localScale = Vector3.one;
                            }


                        }
                        catch
                        {
                            Debug.Log("数据有问题，跳过");
                            if (newObj)
                            {
                                Destroy(newObj);
                            }
                            if (backItem)
                            {
                                Destroy(backItem);
                                itemList.Remove(backItem);
                            }
                        }
                    }
                    break;

                case MimiType.MyCollection:

                    if (isFrist)
                    {
                        this.GetComponent<UIPanel>().clipOffset = new Vector2(
                        0, -offsetY);
                        this.transform.localPosition = new Vector3(
                               0, offsetY, 0);
                        this.isFrist = false;
                    }

                    for (int a = 0; a < leng; a++)
                    {
                        dict = data[a];

                        int forIndex = itemList.FindIndex(o => o.gameObject.name == dict["favoriteId"].ToString());
                        if (forIndex != -1) //已经存在
                        {
                            break;
                        }
                        newObj = null;
                        backItem = null;
                        try
                        {
                            int dataIndex = Mimi._Mimi.AddData(dict["ID"].ToString(), "-1", dict, true);

                            int height = 0;

                            CMimiParameter param = new CMimiParameter();

                            param.mimiItemIndex = a;
                            param.mimiIndex = dataIndex;
                            param.mimiType = _Type;
                            param.deleteHandle = dynamicCtrl_DeleteHandle;
                            param.ReFreshPosHandle = this.OnRefreshScollListPos;

                            backItem = Mimi._Mimi.CreatMimiToObj(param, out height);



                            newObj = backItem.gameObject;
                            newObj.name = dict["favoriteId"].ToString();
                            if (newObj)
                            {
                                if (backItem)
                                {
                                    AddNewObjToList(int.Parse(dict["favoriteId"].ToString()), backItem, height);
                                    backItem.SetData();
                                }
                                else
                                {
                                    newObj.transform.localPosition = new Vector3(0, offsetY * a, 0);
                                }
                                newObj.transform.localScale = Vector3.one;
                            }

                        }
                        catch
                        {
                            Debug.Log("数据有问题，跳过");
                            if (newObj)
                            {
                                Destroy(newObj);
                            }
                            if (backItem)
                            {
                                Destroy(backItem);
                                itemList.Remove(backItem);
                            }

                        }
                    }
                    this.first = false;

                    break;


            }



             
        }
        if (PullUpLoadingObj)
            PullUpLoadingObj.SetActive(false);
        if (PullDownLoadingObj)
            PullDownLoadingObj.SetActive(false);
    }

    /// <summary>
    /// Keeps itemList ordered by numeric item name (favoriteId), largest at the top. A new item
    /// goes to the top, before the first smaller id, or at the bottom, and every item it lands
    /// above moves down by nheight. For example, with ids 9 at y=0 and 5 at y=-300, a new fid 7 of
    /// height 200 takes y=-300 and id 5 moves to y=-500. int.Parse throws unless every item name is
    /// numeric.
    /// </summary>
    private void AddNewObjToList(int fid, MimiItem item, float nheight)
    {
        int itemCount = 0;
        if (itemList.Count == 0 || fid > int.Parse(itemList[0].name))
        {
            item.transform.localPosition = Vector3.zero;

            itemCount = itemList.Count;

            for (int i = 0; i < itemCount; i++)
            {
                itemList[i].transform.localPosition -= new Vector3(0, nheight, 0);
            }

            itemList.Insert(0, item);
        }
        else if (fid > int.Parse(itemList[itemList.Count - 1].name))
        {

            for (int i = 0; i < itemList.Count; i++)
            {
                if (fid > int.Parse(itemList[i].name))
                {
                    item.transform.localPosition = itemList[i].transform.localPosition;

                    itemCount = itemList.Count;

                    for (int j = i; j < itemCount; j++)
                    {
                        itemList[j].transform.localPosition -= new Vector3(0, nheight, 0);
                    }

                    itemList.Insert(i, item);

                    break;
                }
            }

            
        }
        else
        {
            // Appends below the last item at its texture height plus a 20 gap. This is the same
            // spacing that dynamicCtrl_DeleteHandle and DeleteItemFromList subtract.
            item.transform.localPosition = new Vector3(0, itemList[itemList.Count-1].transform.localPosition.y - itemList[itemList.Count-1].GetComponent<UITexture>().height-20,0);
            itemList.Add(item);
        }
    }

    void OnDragStart()
    {
        OnScrollHandle();
        // Polls every 0.03 s while dragging; OnDragFinished cancels it.
        InvokeRepeating("OnScrollHandle", 0, 0.03f);
    }

    void OnScrollHandle()
    {
        // Estimates the first visible row from the scroll offset, taking offsetY + 81 as a row
        // height. With offsetY 100, y=905 gives 905 / 181 = 5.
        int index = (int)(transform.localPosition.y / (offsetY + 81));
        

        OptimizeScollView(index);
    }



    /// <summary>
    /// Parks every live item in cacheList, taking them from the end of the list so the indexes stay
    /// valid while removing.
    /// </summary>
    public  void CacheHandle()
    {
        int counts = itemList.Count;

        for (int i = counts - 1; i >= 0; i--)
        {
            itemList[i].transform.parent = cacheParent.transform;

            cacheList.Add(itemList[i]);
            itemList.RemoveAt(i);
        }
    }

    void OnDragFinished()
    {

        CancelInvoke("OnScrollHandle");

        // A y offset of 1 or less is treated as the list's bottom edge being in view, which
        // triggers loading the next page after the last item.
        Vector3 constraint = scrollView.panel.CalculateConstrainOffset(scrollView.bounds.min,scrollView.bounds.min);

        if (constraint.y <= 1)
        {
            if (PullUpLoadingObj)
                PullUpLoadingObj.SetActive(true);

            // Uses the bottom item's name as the cursor for the following page.
            string maxid = itemList.Count > 0 ? itemList[itemList.Count - 1].gameObject.name : "0";

            switch (_Type)
            {
                case MimiType.MyMiMi:
                    MePage.GetMePage.GetUpPullByUser(maxid, "10", User._User.Me.ID);
                    break;
                case MimiType.MyCollection:
                    MePage.GetMePage.GetUpPullByCollectionUser(maxid, "10", User._User.Me.ID);
                    break;
                case MimiType.SomeOne:
                    //当前的场景是否是自己本人
                    this.GetComponentInParent<OtherManager>().GetUpPullByUser(maxid, "10", CurrentID);
                    break;
                case MimiType.MissAsia:
                case MimiType.MyMissAsia:
                case MimiType.Marbury:
                    GetUpPullByUser(maxid, "10", CurrentID);
                    break;
            }

        }
        else if (scrollView.transform.localPosition.y <= 750)
        {
            if (PullDownLoadingObj)
                PullDownLoadingObj.SetActive(true);

            string maxid = itemList.Count > 0 ? itemList[0].gameObject.name : "0";
                switch (_Type)
	            {
	                case MimiType.MyMiMi:
	                    MePage.GetMePage.GetDownPullByUser("10", maxid, User._User.Me.ID);
	                    break;
                    case MimiType.MyCollection:
                    MePage.GetMePage.GetDownPullByCollectionUser("10", maxid, User._User.Me.ID);
                                    break;
                    case MimiType.SomeOne:
	                    break;
	            }
                

           
        }
    }


   
    void OptimizeScollView(int index)
    {
        // Visibility is recomputed only when the estimated row moves by at least 3 (10 * 0.3) and
        // the list holds more than one screen of 10 items.
        if (Mathf.Abs(index - CurrentIndex) < itemShowNum * 0.3f || itemList.Count <= itemShowNum)
            return;

        CurrentIndex = index;

        forcount = itemList.Count;

        for (int i = 0; i < forcount; i++)
        {
            // Only items within 8 rows of index stay active. For index 20, items 12 through 28 are
            // shown.
            itemList[i].gameObject.SetActive(i < index - itemShowNum * 0.8f || i > index + itemShowNum * 0.8f ? 
                false : true);

        }
    }

    private int MimiContainerIdx = 0;

    private int forcount = 0;


    /// <summary>
    /// DBDataHandle is not removed here, but OnDisable runs before OnDestroy and has already
    /// removed both handlers.
    /// </summary>
    void OnDestroy()
    {
        scrollView.onDragStarted -= OnDragStart;
        scrollView.onDragFinished -= OnDragFinished;
        dataHandle -= ItemDataCallback;
    }

    /// <summary>
    /// Called when an item's height changes by moveHeight. Every item below it moves up by
    /// moveHeight, and the running total shrinks by the same amount, so a negative value pushes
    /// them down.
    /// </summary>
    public  void OnRefreshScollListPos(string ID,MimiType type,int moveHeight)
    {
        int indexNum = itemList.FindIndex(o => o._MimiID == ID);
        if (indexNum < 0)
            return;

        maxValue -= moveHeight;

        //向上顶 向下移
        int itemCount =itemList.Count;
        for (int i = indexNum + 1; i < itemCount; i++)
        {
            itemList[i].transform.localPosition+=new Vector3(0,moveHeight,0);
        }
    }

    private void dynamicCtrl_DeleteHandle(string id,string uid)
    {
        MimiItem tmpItem = itemList.Find(o => o._thisData.ID == id);

        if (!tmpItem)
            return;


         // Removes the item's texture height plus the 20 gap from the running total.
         maxValue -= tmpItem.GetComponent<UITexture>().height + 20;
         itemList.Remove(tmpItem);
         Destroy(tmpItem.gameObject);

    }

    /// <summary>
    /// Deletes an item that is in the list and closes the gap it leaves; an item not in the list is
    /// ignored.
    /// </summary>
    public void DeleteItemFromList(MimiItem deleteItem)
    {
        int indexNum = itemList.FindIndex(o => o==deleteItem);
        if (indexNum < 0)
            return;

        //删除自己的动态，后续动态需要后移
        float forHeight = deleteItem.GetComponent<UITexture>().height + 20;

        maxValue -= forHeight;

        int itemCount = itemList.Count;
        //向前移
        for (int i = indexNum + 1; i < itemCount; i++)
        {
            // Items after the deleted one move up into the freed space.
            itemList[i].transform.localPosition += new Vector3(0, forHeight, 0);
        }

        // Destroy takes effect at the end of the frame, so removing the item from the list
        // afterwards is still safe.
        Destroy(deleteItem.gameObject);

        itemList.RemoveAt(indexNum);
    }


    /// <summary>
    /// 通过id去请求下一页
    /// </summary>
    private  void GetDownPullByUser(string num, string maxid, string userid)
    {
        ShowSupervise._Instance.ShowCenterLoading(MainManagerController.GetUICamera.transform);

        // If the request fails for any reason, the same page is read from the local DB instead.
        // Either way the center loading shown above is closed in this callback.
        HTTPRequest httpRequest = new HTTPRequest(new System.Uri(MMUtils._MPath.ServerRoot + "downPullByUser"),
            HTTPMethods.Post, (req, resp) =>
            {
                bool isSuccess = false;
                if(req.State == HTTPRequestStates.Finished && resp.IsSuccess)
                {
                    isSuccess = true;
                }

                if (isSuccess)
                {
                    List<object> dataList = Json.Deserialize(resp.DataAsText) as List<object>;

                    ItemDataCallback(dataList,true);
                }
                else
                {

                    //去取DB
                    DataTable dt = DBHelper.Instance.GetMyMimi(userid, num, maxid, true);
                    ItemDBDataCallback(dt, true);
                }
                ShowSupervise._Instance.CloseCenterLoading();
            });

        httpRequest.AddField("number", num);
        httpRequest.AddField("maxId", maxid);
        httpRequest.AddField("userId", userid);
        httpRequest.AddField("tokenId", User._User.Me.ID);
        httpRequest.AddField("token", User._User.Token);
        httpRequest.Send();
    }

    /// <summary>
    /// 通过id去请求上一页
    /// </summary>
    private  void GetUpPullByUser(string dynamicId, string num, string userid)
    {
        // Unlike the down pull, this shows no center loading. On failure it also falls back to the
        // local DB.
        HTTPRequest httpRequest = new HTTPRequest(new System.Uri(MMUtils._MPath.ServerRoot + "upPullByUser"),
            HTTPMethods.Post, (req, resp) =>
            {
                bool isSuccess = false;
                if(req.State == HTTPRequestStates.Finished && resp.IsSuccess)
                {
                    isSuccess = true;
                }

                if (resp != null)
                    Debug.Log(resp.DataAsText);

                if (isSuccess)
                {
                    List<object> dataList = Json.Deserialize(resp.DataAsText) as List<object>;

                    ItemDataCallback(dataList,false);
                }
                else
                {
                    //去取DB
                    DataTable dt = DBHelper.Instance.GetMyMimi(userid, num, dynamicId, false);
                    ItemDBDataCallback(dt, false);
                }

            });

        // The cursor is sent as dynamicId, the name of the bottom item.
        httpRequest.AddField("dynamicId", dynamicId);
        httpRequest.AddField("number", num);
        httpRequest.AddField("userId", userid);

        httpRequest.AddField("tokenId", User._User.Me.ID);
        httpRequest.AddField("token", User._User.Token);
        httpRequest.Send();
    }
}
