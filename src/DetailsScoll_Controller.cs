/*
 * Shows push messages of _listType from the local database as a scrolling list, keeping the top
 * item at index 0. Awake loads the first rows while the panel is hidden. Awake runs before the
 * first OnEnable, so Intied is already true there. When a drag ends, newer rows are fetched above
 * list[0] at one edge, and older rows are fetched from offset totalCount at the other. While
 * dragging, only the items near the scroll position stay active.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using UnityEngine.UI;
using MiniJSON;
using BestHTTP;
using com.velsaNo.CPlayerPrefs;
public class ListMessage : MonoBehaviour
{
    public UIScrollView _UISV;
    public Transform _parent;
    public MimiMessageType _listType = MimiMessageType.At;
    /// <summary>
    /// Divides the scroll position in OnScroollUpDraging; DownPull and UpPull space items by a
    /// literal 180, so the two match only while this stays 180.
    /// </summary>
    public int itemHeight = 180;
    private int currentIndex = 0;
    private int itemCount = 10;
    private List<ReviewItem> list = new List<ReviewItem>();
    private GameObject listitem;
    private GameObject DownPullTips;
    /// <summary>
    /// Count of rows loaded so far, rows from UpPull included; it is the offset for the next
    /// DownPull.
    /// </summary>
    private int totalCount = 0;
    private int topIndex = 0;
    private bool Intied = false;


    void OnEnable()
    {
        _UISV.onDragStarted += OnScrollDragStarted;
        _UISV.onDragFinished += OnScrollDragFinished;
        if (Intied)
        {
            if (list.Count > 0)
            {
                UpPull(list[0].Id);
            }
            else
            {
                DownPull(0);
            }
        }
        else
        {
            DownPull(0);
        }
    }

    /// <summary>
    /// If the y offset for bounds.min is at most 1, newer rows are fetched above list[0], or the
    /// first page is fetched when the list is empty. Otherwise, if the y offset for bounds.max is
    /// at least -1, older rows are fetched. The repeating call started on drag start runs until
    /// OnDisable cancels it.
    /// </summary>
    private void OnScrollDragFinished()
    {
        _UISV.UpdateScrollbars(true);
        Vector3 contraintOffset = _UISV.panel.CalculateConstrainOffset(_UISV.bounds.min, _UISV.bounds.min);

        if (contraintOffset.y <= 1)
        {
            if (list.Count > 0)
            {
                UpPull(list[0].Id);
            }
            else
            {
                DownPull(0);
            }
        }
        else
        {
            Vector3 up_contraintOffset = _UISV.panel.CalculateConstrainOffset(_UISV.bounds.max, _UISV.bounds.max);
            if (up_contraintOffset.y >= -1)
            {
                if (!DownPullTips)
                {
                    // A bottom loading tip is created only if none exists, and
                    // DisableLoadingTipObj destroys it one second later.
                    DownPullTips = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/BottomLoadingObj"));
                    DownPullTips.transform.parent = _UISV.transform.parent;
                    DownPullTips.transform.localPosition = Vector3.zero;
                    DownPullTips.transform.localScale = Vector3.one;
                    this.Invoke("DisableLoadingTipObj", 1);
                }
                DownPull(totalCount);
            }
        }
    }

    private void OnScrollDragStarted()
    {
        InvokeRepeating("OnScroollUpDraging", 0, 0.03f);
    }

    private void OnScroollUpDraging()
    {
        ReSetScollList((int)_UISV.transform.localPosition.y / itemHeight);
    }

    /// <summary>
    /// Recomputes visibility only after moving at least 3 items (0.3 × 10) and only when more than
    /// 10 items exist. For index 5, items with -3 &lt; i &lt; 13 stay active, so items 0 to 12.
    /// </summary>
    private void ReSetScollList(int index)
    {
        if (Mathf.Abs(index - currentIndex) >= itemCount * 0.3f && list.Count > itemCount)
        {
            currentIndex = index;
            for (int i = 0; i < list.Count; i++)
            {
                list[i].gameObject.SetActive(i < index + itemCount * 0.8f && i > index - itemCount * 0.8f);
            }
        }
    }
    private void DisableLoadingTipObj()
    {
        if (DownPullTips)
        {
            Destroy(DownPullTips);
        }
    }

    void OnDisable()
    {
        // Restores alpha in case the page closes before DisCenterLoadingObj has run.
        _UISV.GetComponent<UIPanel>().alpha = 1;
        CancelInvoke("OnScroollUpDraging");
        _UISV.onDragStarted -= OnScrollDragStarted;
        _UISV.onDragFinished -= OnScrollDragFinished;
    }
    void Awake()
    {
        Init();
        Intied = true;
    }
    private void Init()
    {
        _UISV.GetComponent<UIPanel>().alpha = 0;
        ShowSupervise._Instance.ShowCenterLoading(MainManagerController.Page.GetPageParent);
        DownPull(0);
        this.Invoke("DisCenterLoadingObj", 1.2f);
    }

    private void DisCenterLoadingObj()
    {
        _UISV.GetComponent<UIPanel>().alpha = 1;
        ShowSupervise._Instance.CloseCenterLoading();
    }
    /// <summary>
    /// Appends each row 180 below the current last item, with the first item ever at zero. Parse
    /// failures throw, and the (int) unboxing needs the Type column to hold a boxed int.
    /// </summary>
    void DownPull(int from)
    {
        DataTable res = DBHelper.Instance.GetPushMessage(_listType, from);
        if (res != null)
        {
            if (res.Rows.Count > 0)
            {
                for (int i = 0, count = res.Rows.Count; i < count; i++)
                {
                    ItemData item = new ItemData
                    {
                        ID = int.Parse(res.Rows[i]["Id"].ToString()),
                        ForId = int.Parse(res.Rows[i]["ForUserID"].ToString()),
                        Time = DateTime.Parse(res.Rows[i]["PubDate"].ToString()),
                        Content = res.Rows[i]["Content"].ToString(),
                        MMType = (MimiMessageType)((int)res.Rows[i]["Type"]),
                        Remark = res.Rows[i]["Remark"].ToString()
                    };
                    if (list.Count == 0)
                    {
                        list.Add(CreateListItem(item, Vector3.zero));
                    }
                    else
                    {
                        Vector3 spawnPos = new Vector3(0, (list[list.Count - 1].transform.localPosition.y) - 180, 0);
                        list.Add(CreateListItem(item, spawnPos));
                    }
                }
            }
            totalCount += res.Rows.Count;
        }
    }

    /// <summary>
    /// Inserts each row at index 0, so the last row returned ends on top. For 3 new rows before
    /// items a and b, the list becomes r3, r2, r1, a, b at y 0, -180, ..., -720.
    /// </summary>
    void UpPull(int from)
    {
        DataTable res = DBHelper.Instance.GetPushMessageToUp(_listType, from);
        if (res != null)
        {
            if (res.Rows.Count > 0)
            {
                for (int i = 0, count = res.Rows.Count; i < count; i++)
                {
                    ItemData item = new ItemData
                    {
                        ID = int.Parse(res.Rows[i]["Id"].ToString()),
                        ForId = int.Parse(res.Rows[i]["ForUserID"].ToString()),
                        Time = DateTime.Parse(res.Rows[i]["PubDate"].ToString()),
                        Content = res.Rows[i]["Content"].ToString(),
                        MMType = (MimiMessageType)((int)res.Rows[i]["Type"]),
                        Remark = res.Rows[i]["Remark"].ToString()
                    };
                    list.Insert(0, CreateListItem(item, Vector3.zero));
                }

                for (int i = 1; i < list.Count; i++)
                {
                    list[i].transform.localPosition = new Vector3(0, -180 * i, 0);
                }
            }
            totalCount += res.Rows.Count;
        }
    }


    /// <summary>
    /// Names the object after the row ID; listitem always holds the last item created.
    /// </summary>
    ReviewItem CreateListItem(ItemData data, Vector3 pos)
    {
        listitem = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/MyReviewItem"));
        listitem.name = data.ID.ToString();
        listitem.transform.parent = _parent;
        listitem.transform.localPosition = pos;
        listitem.transform.localRotation = Quaternion.identity;
        listitem.transform.localScale = Vector3.one;

        ReviewItem reviewItem = listitem.GetComponent<ReviewItem>();
        reviewItem.FillData(data, true);
        return reviewItem;
    }

    private void OnReviewItemClicked()
    {

    }
}
public struct ItemData
{
    public int ID { get; set; }
    public int ForId { get; set; }
    public DateTime Time { get; set; }
    public string Content { get; set; }
    public string Remark { get; set; }
    public MimiMessageType MMType { get; set; }
}
