/*
 * Lists locally stored upload records from DBHelper.GetUploadMimi as FailMimiItem rows, loading
 * ItemNumCount rows per call. Every enable loads with gnew true. At the end of a drag, a y
 * constraint offset of at most 1 loads with gnew false. Otherwise the list loads with gnew true
 * when the view's y is at or below UISVInitHeight. The database cursor is the createtime kept in
 * the last or first item's GameObject name. During a drag a repeating invoke hides rows far from
 * the visible index. The static instance lets other code delete a row by object or ID, and each
 * change re-enables the UIGrid so it lays the rows out again.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using static MMUtils;
using MiniJSON;
using BestHTTP;

public class FailMimiManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Start, so it refers to the most recently started instance; the delete methods
    /// are reached through it.
    /// </summary>
    public static FailMimiManager _FailMimiManager;
    public Transform Parent;
    public UIScrollView UISV;
    /// <summary>
    /// gnew loads append at the end and other loads insert at the front, so the first and last
    /// items bound the loaded createtime range.
    /// </summary>
    private List<FailMimiItem> failMimiList = new List<FailMimiItem>();
    private int CurrentIndex;
    private int forcount;
    public float UISVInitHeight = 720f;
    public int ItemHeight = 180;
    public int ItemNumCount = 20;
    void Start()
    {
        _FailMimiManager = this;
    }
    void OnEnable()
    {
        UISV.onDragStarted += OnScrollDragStarted;
        UISV.onDragFinished += OnScrollDragFinished;
        OnGetFailMimi(true);
    }

	void OnDisable ()
    {
        UISV.onDragStarted -= OnScrollDragStarted;
        UISV.onDragFinished -= OnScrollDragFinished;
        ShowSupervise._Instance.CloseCenterLoading();
        CancelInvoke("OnScroollUpDraging");
	}

    void OnScrollDragStarted()
    {
        InvokeRepeating("OnScroollUpDraging",0,0.03f);
    }
    void OnScrollDragFinished()
    {
        CancelInvoke("OnScroollUpDraging");
        // Compares the content's lower bound with the panel; a y offset of at most 1 takes the
        // gnew false load, otherwise a view pulled to or below UISVInitHeight reloads with gnew
        // true.
        Vector3 constraintOffset = UISV.panel.CalculateConstrainOffset(UISV.bounds.min, UISV.bounds.min);
        if (constraintOffset.y <= 1)
        {
            OnGetFailMimi(false);
        }
        else if (UISV.transform.localPosition.y <= UISVInitHeight)
        {
            UnityEngine.Debug.Log("获取更新");
            OnGetFailMimi(true);
        }
    }


    void OnScroollUpDraging()
    {
        // The cast applies before integer division, e.g. y 900.7 becomes 900, and 900 / 180 gives
        // index 5.
        ReSetScollList((int)UISV.transform.localPosition.y / ItemHeight);
    }
    public void ReSetScollList(int index)
    {
        forcount = failMimiList.Count;
        // Nothing changes unless the index moved by at least 30% of ItemNumCount (6 of 20), and
        // lists of ItemNumCount rows or fewer are never culled.
        if (Mathf.Abs(index - CurrentIndex) < ItemNumCount * 0.3f || forcount <= ItemNumCount)
            return;
        CurrentIndex = index;
        for (int i = 0; i < forcount; i++)
        {
            // Rows from index - ItemNumCount to index + ItemNumCount inclusive stay active, e.g.
            // index 30 with 20 keeps rows 10 through 50.
            failMimiList[i].gameObject.SetActive(!(i < index - ItemNumCount || i > index + ItemNumCount));
        }
    }
    #region 获取失败,curTime为0初次加载
    void OnGetFailMimi(bool gnew)
    {
        ShowSupervise._Instance.ShowCenterLoading(transform);
        // With no rows the cursor is "0"; gnew takes the last row's name and otherwise the first,
        // each name holding that row's createtime.
        string maxTime = failMimiList.Count > 0
            ? (gnew ? failMimiList[failMimiList.Count - 1].name : failMimiList[0].name)
            : "0";
        DataTable dt = DBHelper.Instance.GetUploadMimi(maxTime, ItemNumCount, gnew);
        OnFailMimiFinshed(dt, gnew);
        ShowSupervise._Instance.CloseCenterLoading();
    }
    void OnFailMimiFinshed(DataTable DTable, bool gnew)
    {
        try
        {
            Dictionary<string, object> FMObj;
            int Count = DTable.Rows.Count;
            if (Count > 0)
            {
                if (gnew)
                {
                    // gnew rows are created from the last table row to the first, other loads in
                    // table order; with Add versus Insert(0) this decides the list order.
                    for (int i = Count - 1; i >= 0; i--)
                    {
                        FMObj = DTable[i];
                        CreateFailMimiItem(FMObj, gnew);
                    }
                }
                else
                {
                    for (int i = 0; i < Count; i++)
                    {
                        FMObj = DTable[i];
                        CreateFailMimiItem(FMObj, gnew);
                    }
                }
            }
			// Rows are created at local origin, so the grid must re-run to spread them out.
			Parent.GetComponent<UIGrid>().enabled=true;
        }
        catch (Exception ex)
        {
            // Any exception, such as a missing column, is logged and tip 4 is shown; rows created
            // before the failure remain.
            UnityEngine.Debug.Log("加载失败：" + ex.Message);
            ShowSupervise._Instance.ShowTip(4);
        }
    }

    void CreateFailMimiItem(Dictionary<string, object> fmObj, bool gnew)
    {
        // A row whose ID appears in Mimi._UploadMimi gets no item.
        if (Mimi._UploadMimi.Exists(o => o == fmObj["ID"].ToString()))
            return;
        GameObject Item = Instantiate(Resources.Load("Prefabs/FailMimiItem")) as GameObject;
        Item.transform.parent = Parent;
        List<object> RemindUser = Json.Deserialize(fmObj["remindUser"].ToString()) as List<object>;
        AddressData address = new AddressData();
        address.Details = Globe.strUnEncode(fmObj["address"].ToString());
        address.Longitude = fmObj["longitude"].ToString();
        address.Latitude = fmObj["latitude"].ToString();
        FailMimiData fmData = new FailMimiData(fmObj["ID"].ToString(), Globe.strUnEncode(fmObj["title"].ToString()),
                                                 fmObj["content"].ToString(), fmObj["discernImg"].ToString(), RemindUser,
                                                 address, fmObj["type"].ToString(), _MTime.Convert_StampToDate(fmObj["createtime"].ToString()));
        Item.name = fmObj["createtime"].ToString();
        // Only names shorter than four characters change, e.g. "7" becomes "0007".
        Item.name = Item.name.PadLeft(4, '0');
        Item.transform.localPosition = new Vector3(0, 0, 0);
        Item.transform.localRotation = Quaternion.Euler(Vector3.zero);
        Item.transform.localScale = Vector3.one;
        Item.GetComponent<FailMimiItem>().FillData(fmData);
        if (gnew)
            failMimiList.Add(Item.GetComponent<FailMimiItem>());
        else
            failMimiList.Insert(0, Item.GetComponent<FailMimiItem>());
    }

    public void OnDeleteItemFromList(FailMimiItem fmitem)
    {
        Destroy(fmitem.gameObject);
        failMimiList.Remove(fmitem);
		Parent.GetComponent<UIGrid>().enabled=true;
    }

	public void OnDeleteItemFromList(string id)
	{
		var rem = failMimiList.Find (o => o.FMData.ID == id);
		// Find yields null when no row has that ID, so an unknown ID does nothing.
		if (!rem)
			return;
		Destroy (rem.gameObject);
		failMimiList.Remove (rem);
		Parent.GetComponent<UIGrid>().enabled=true;
	}
    #endregion

}
