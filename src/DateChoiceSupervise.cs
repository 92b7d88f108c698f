/*
 * A three-wheel date picker: when the object wakes it builds a list of forty years, counting back
 * from the current one. When a wheel finishes centering, its callback records the centered value
 * and builds or refreshes the next wheel, so year leads to month and month leads to day. Each
 * grid's items are named by their value, and their order matches the Year, Month and Day lists,
 * which lets the callbacks match them. The finish button returns a "year-month-day" string only
 * once all three values are set.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;

public class DateChoiceSupervise : MonoBehaviour
{
    public Transform _Tran_Year;
    public Transform _Tran_Month;
    public Transform _Tran_Day;
    Transform Tran_YParent;
    Transform Tran_MParent;
    Transform Tran_DParent;

    List<int> Year = new List<int>();
    List<int> Month = new List<int>();
    List<int> Day = new List<int>();

    UIPanel _Panel_Year;
    UICenterOnChild UICOC_Year, UICOC_Month, UICOC_Day;
    /// <summary>
    /// Zero means "not chosen yet". Every value in the lists is at least 1, so the finish button
    /// can use zero as its not-ready test.
    /// </summary>
    int CurrentYear = 0, CurrentMonth = 0, CurrentDay = 0;
    GameObject PrefabObj;
    Action<string> OnFinished;
    XmlNodeList provinceList;

    void Awake()
    {
        Init();
    }
    void Init()
    {
        // Each wheel's first child is the grid that holds its items and carries the
        // UICenterOnChild whose finish callback drives selection.
        Tran_YParent = _Tran_Year.GetChild(0);
        Tran_MParent = _Tran_Month.GetChild(0);
        Tran_DParent = _Tran_Day.GetChild(0);
        UICOC_Year = Tran_YParent.GetComponent<UICenterOnChild>();
        UICOC_Year.onFinished = OnYearSelectFinished;
        UICOC_Month = Tran_MParent.GetComponent<UICenterOnChild>();
        UICOC_Month.onFinished = OnMonthSelectFinished;
        UICOC_Day = Tran_DParent.GetComponent<UICenterOnChild>();
        UICOC_Day.onFinished = OnDaySelectFinished;
        // Every item comes from this prefab, which must carry the UILabel that CreateItem writes
        // into.
        PrefabObj = Resources.Load("Prefabs/RegionalItem") as GameObject;
        ObjectPoolSupervise.CreatePool(PrefabObj, 1);
        GetYearList();
    }
    /// <summary>
    /// The callback is replaced on every call, so only the latest caller is notified.
    /// </summary>
    public void Show(bool reset, Action<string> onFinished)
    {
        if (reset)
        {
            UICOC_Year.CenterOn(Tran_YParent.GetChild(0));
        }
        OnFinished = onFinished;
    }
    XmlDocument xmlDoc = new XmlDocument();
    void GetYearList()
    {
        DateTime dateTemp = DateTime.Now;
        int YearTemp = dateTemp.Year;
        // CreateItem runs before Year.Add, so Year.Count still equals the new item's index when
        // CreateItem looks for a child to reuse.
        for (int i = 0; i < 40; i++)
        {
            CreateItem(0, (YearTemp - i).ToString(), (YearTemp - i).ToString());
            Year.Add(YearTemp - i);
        }
        // The collider spans the list below the grid origin, with 50 units of slack. For example,
        // 40 items with a cell height of 60 make the list 2400 high, so the center sits at y -1200
        // and the height is 2450.
        float CellHeight = Tran_YParent.GetComponent<UIGrid>().cellHeight;
        float ListHeight = Year.Count * CellHeight;
        Tran_YParent.GetComponent<BoxCollider>().center = new Vector3(0, -ListHeight * 0.5f, 0);
        Tran_YParent.GetComponent<BoxCollider>().size = new Vector3(360f, ListHeight + 50);
        Tran_YParent.GetComponent<UIGrid>().Reposition();
        UICOC_Year.CenterOn(Tran_YParent.GetChild(0));
    }
    void GetMonthList()
    {
        // Months never change, so after the first build only the wheel is recentered, on month 1.
        if (IsGetedMonth)
        {
            UICOC_Month.CenterOn(Tran_MParent.GetChild(0));
            return;
        }
        for (int i = 0; i < 12; i++)
        {
            CreateItem(1, (i + 1).ToString(), (i + 1).ToString());
            Month.Add(i + 1);
        }
        float CellHeight = Tran_MParent.GetComponent<UIGrid>().cellHeight;
        float ListHeight = Month.Count * CellHeight;
        Tran_MParent.GetComponent<BoxCollider>().center = new Vector3(0, -ListHeight * 0.5f, 0);
        Tran_MParent.GetComponent<BoxCollider>().size = new Vector3(360f, ListHeight + 50);
        Tran_MParent.GetComponent<UIGrid>().Reposition();
        UICOC_Month.CenterOn(Tran_MParent.GetChild(0));
        IsGetedMonth = true;
    }

    private bool IsGetedMonth = false;
    private bool IsGetedDay = false;

    void GetDayList(int month)
    {
        //只显示所选年月的天数
        int days = DateTime.DaysInMonth(CurrentYear, month);
        // Hides each existing day item past the month's length. For example, February 2024 has 29
        // days, so the items for 30 and 31 are disabled. The loop acts only on items already
        // created.
        for (int i = 0; i < Tran_DParent.childCount; i++)
        {
            Tran_DParent.GetChild(i).gameObject.SetActive(i < days);
        }
        if (IsGetedDay)
        {
            UICOC_Day.CenterOn(Tran_DParent.GetChild(0));
            return;
        }
        for (int i = 0; i < 31; i++)
        {
            CreateItem(2, (i + 1).ToString(), (i + 1).ToString());
            Day.Add(i + 1);
        }
        float CellHeight = Tran_DParent.GetComponent<UIGrid>().cellHeight;
        float ListHeight = Day.Count * CellHeight;
        Tran_DParent.GetComponent<BoxCollider>().center = new Vector3(0, -ListHeight * 0.5f, 0);
        Tran_DParent.GetComponent<BoxCollider>().size = new Vector3(360f, ListHeight + 50);
        Tran_DParent.GetComponent<UIGrid>().Reposition();
        UICOC_Day.CenterOn(Tran_DParent.GetChild(0));
        IsGetedDay = true;
    }
    void CreateItem(int aindex, string name, string content)
    {
        GameObject obj = null;
        int ListCount = 0;
        Transform Grid = null;
        if (aindex == 0)
        {
            ListCount = Year.Count;
            Grid = Tran_YParent;
        }
        else if (aindex == 1)
        {
            ListCount = Month.Count;
            Grid = Tran_MParent;
        }
        else
        {
            ListCount = Day.Count;
            Grid = Tran_DParent;
        }
        // A positive temp means the grid has children beyond those recorded in the list, so the
        // child at the list's current length is reused.
        int temp = Grid.childCount - ListCount;
        temp = temp < 0 ? 0 : temp;
        if (temp > 0)
        {
            obj = Grid.GetChild(ListCount).gameObject;
        }
        else
        {
            obj = GameObject.Instantiate(PrefabObj);
        }
        obj.name = name;
        // The reset leaves final placement to the UIGrid.Reposition that follows in each Get*List
        // method.
        obj.transform.parent = Grid;
        obj.transform.localPosition = Vector3.zero;
        obj.transform.localRotation = Quaternion.Euler(Vector3.zero);
        obj.transform.localScale = Vector3.one;
        obj.GetComponent<UILabel>().text = content;
    }


    private void OnYearSelectFinished()
    {
        GameObject centerObject = UICOC_Year.centeredObject;
        if (centerObject.name.Equals(CurrentYear.ToString()))
        {
            return;
        }
        // Find returns 0 when no value's text matches the centered name, which keeps the finish
        // button blocked.
        CurrentYear = Year.Find(o => o.ToString().Equals(centerObject.name));
        // Clearing the month lets the next month callback pass its same-value check even if it
        // lands on the previous month, so the days are rebuilt for the new year.
        CurrentMonth = 0;
        GetMonthList();
    }

    private void OnMonthSelectFinished()
    {
        GameObject centerObject = UICOC_Month.centeredObject;
        if (centerObject.name.Equals(CurrentMonth.ToString()))
        {
            return;
        }
        CurrentMonth = Month.Find(o => o.ToString().Equals(centerObject.name));
        CurrentDay = 0;
        GetDayList(CurrentMonth);
    }

    private void OnDaySelectFinished()
    {
        GameObject centerObject = UICOC_Day.centeredObject;
        if (centerObject.name.Equals(CurrentDay.ToString()))
        {
            return;
        }
        CurrentDay = Day.Find(o => o.ToString().Equals(centerObject.name));
    }

    public void On_BtnCancel_Clicked()
    {
        ShowSupervise._Instance.CloseDateChoice();
    }

    public void On_BtnFinished_Clicked()
    {
        // An unset part blocks both the callback and closing.
        if (CurrentYear == 0 || CurrentMonth == 0 || CurrentDay == 0)
        {
            return;
        }
        if (OnFinished != null)
        {
            // The parts are not zero-padded, so 7 March 2024 gives "2024-3-7".
            OnFinished(CurrentYear + "-" + CurrentMonth + "-" + CurrentDay);
        }
        ShowSupervise._Instance.CloseDateChoice();
    }
}
