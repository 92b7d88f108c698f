/*
 * Builds three linked, centering scroll lists (province, city and area) from the Xml/Province
 * resource. Awake loads the XML and fills the province list. After that, each list's
 * UICenterOnChild.onFinished drives the next: centering on a province rebuilds the city list, and
 * centering on a city rebuilds the area list. Each item GameObject is named by its index, and the
 * handlers match that name against the ID of the current selection. The XmlNodeList of a
 * province's cities or a city's areas is cached on the data object the first time it is read. Show
 * sets the layout, optional reset and callback; Finished passes the joined names on.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;


/***************省市区三级联动选择器****************/
public class RegionalChoiceSupervise : MonoBehaviour
{
    public Transform _Tran_Province;
    public Transform _Tran_City;
    public Transform _Tran_Area;
    private Transform Tran_PParent;
    private Transform Tran_CParent;
    private Transform Tran_AParent;
    private UIPanel _Panel_Province;
    private UICenterOnChild UICOC_Province;
    private UICenterOnChild UICOC_City;
    private UICenterOnChild UICOC_Area;
    private GameObject PrefabObj;
    private Action<string> OnFinished;

    private List<RegionalProvince> Province = new List<RegionalProvince>();
    /// <summary>
    /// The current selections start with ID -1, so the first centered item (named "0") never
    /// matches and always triggers a load.
    /// </summary>
    private RegionalProvince CurrentProvince = new RegionalProvince();
    private RegionalCity CurrentCity = new RegionalCity();
    private RegionalArea CurrentArea = new RegionalArea();
    private XmlDocument xmlDoc = new XmlDocument();
    /// <summary>
    /// When true, the layout uses two columns and GetAreaList returns at once, so cities picked
    /// meanwhile keep empty Area lists.
    /// </summary>
    private bool DisalbeArea;

    private XmlNodeList provinceList;

    void Awake()
    {
        Init();
    }

    private void Init()
    {
        Tran_PParent = _Tran_Province.GetChild(0);
        Tran_CParent = _Tran_City.GetChild(0);
        Tran_AParent = _Tran_Area.GetChild(0);
        UICOC_Province = Tran_PParent.GetComponent<UICenterOnChild>();
        UICOC_Province.onFinished = OnProvinceSelectFinished;
        UICOC_City = Tran_CParent.GetComponent<UICenterOnChild>();
        UICOC_City.onFinished = OnCitySelectFinished;
        UICOC_Area = Tran_AParent.GetComponent<UICenterOnChild>();
        UICOC_Area.onFinished = OnAreaSelectFinished;

        PrefabObj = Resources.Load("Prefabs/RegionalItem") as GameObject;

        xmlDoc = new XmlDocument();
        // Resources.Load returns a TextAsset, whose ToString gives the file text. The document
        // must have a <root> whose children are provinces, whose children are cities, whose
        // children are areas, each with a name attribute.
        xmlDoc.LoadXml(Resources.Load("Xml/Province").ToString());
        XmlNode node = xmlDoc.SelectSingleNode("/root");
        provinceList = node.ChildNodes;

        GetProvinceList();
    }

    public void Show(bool reset, Action<string> onFinished, bool disableArea)
    {
        DisalbeArea = disableArea;
        if (DisalbeArea)
        {
            // Two columns sit at x = -250 and x = 250; the three-column layout below uses -360, 0
            // and the Area column's own position.
            _Tran_Province.localPosition = new Vector3(-250f, _Tran_Province.localPosition.y, 0f);
            _Tran_City.localPosition = new Vector3(250f, _Tran_City.localPosition.y, 0f);
            _Tran_Area.gameObject.SetActive(false);
        }
        else
        {
            _Tran_Province.localPosition = new Vector3(-360f, _Tran_Province.localPosition.y, 0f);
            _Tran_City.localPosition = new Vector3(0f, _Tran_City.localPosition.y, 0f);
            _Tran_Area.gameObject.SetActive(true);
            //停用地区时选的城市还没有地区列表
            if (CurrentCity.Area.Count == 0)
            {
                CurrentArea = new RegionalArea();
                GetAreaList(CurrentCity.ID);
            }
        }

        if (reset)
        {
            // A reset re-centers the province list on its first item; any further loading runs
            // through the centering callbacks.
            UICOC_Province.CenterOn(Tran_PParent.GetChild(0));
        }

        OnFinished = onFinished;
    }
    /// <summary>
    /// 加载省份列表数据
    /// </summary>
    private void GetProvinceList()
    {
        for (int i = 0; i < provinceList.Count; i++)
        {
            RegionalProvince data = new RegionalProvince();
            data.ID = i;
            data.Name = provinceList[i].Attributes["name"].InnerText;
            // CreateItem reads Province.Count before the Add, so the slot it fills equals i.
            CreateItem(0, i.ToString(), data.Name);
            Province.Add(data);
        }
        // Sizes the list's collider to all items: for example, 34 items with a cellHeight of 60
        // give a span of 2040, a center at y = -1020 and a height of 2090 after the 50 margin. The
        // width is fixed at 360.
        float ysize = provinceList.Count * Tran_PParent.GetComponent<UIGrid>().cellHeight;
        Tran_PParent.GetComponent<BoxCollider>().center = new Vector3(0f, -ysize * 0.5f, 0f);
        Tran_PParent.GetComponent<BoxCollider>().size = new Vector3(360f, ysize + 50f);
        Tran_PParent.GetComponent<UIGrid>().Reposition();

        UICOC_Province.CenterOn(Tran_PParent.GetChild(0));
    }
    /// <summary>
    /// 加载城市列表数据
    /// </summary>
    /// <param name="ProvinceID"></param>
    private void GetCityList(int ProvinceID)
    {
        RegionalProvince province = Province[ProvinceID];
        XmlNodeList nodelist = province.CityList;
        if (nodelist == null)
        {
            XmlNode node = provinceList[ProvinceID];
            nodelist = node.ChildNodes;
            province.CityList = nodelist;
        }
        // The rebuild reuses existing children through CreateItem, whose slot index is
        // CurrentProvince.City.Count. This works because the only caller passes
        // CurrentProvince.ID.
        province.City.Clear();
        for (int i = 0; i < nodelist.Count; i++)
        {
            RegionalCity city = new RegionalCity();
            city.ID = i;
            city.Name = nodelist[i].Attributes["name"].InnerText;
            CreateItem(1, i.ToString(), city.Name);
            province.City.Add(city);
        }
        float ysize = province.City.Count * Tran_CParent.GetComponent<UIGrid>().cellHeight;
        Tran_CParent.GetComponent<BoxCollider>().center = new Vector3(0f, -ysize * 0.5f, 0f);
        Tran_CParent.GetComponent<BoxCollider>().size = new Vector3(360f, ysize + 50f);
        Tran_CParent.GetComponent<UIGrid>().Reposition();

        UICOC_City.CenterOn(Tran_CParent.GetChild(0));

        // Destroys leftover children from the last one down. For example, 20 children and 12
        // cities destroy the children at indexes 19 through 12.
        for (int i = Tran_CParent.childCount; i > province.City.Count; i--)
        {
            Destroy(Tran_CParent.GetChild(i - 1).gameObject);
        }
    }
    /// <summary>
    /// 加载地区列表数据
    /// </summary>
    /// <param name="CityID"></param>
    private void GetAreaList(int CityID)
    {
        // Skipped entirely while the area column is disabled.
        if (DisalbeArea) return;

        RegionalCity city = CurrentProvince.City[CityID];
        XmlNodeList nodelist = city.AreaList;
        if (nodelist == null)
        {
            XmlNode node = CurrentProvince.CityList[CityID];
            nodelist = node.ChildNodes;
            city.AreaList = nodelist;
        }
        city.Area.Clear();
        for (int i = 0; i < nodelist.Count; i++)
        {
            RegionalArea area = new RegionalArea();
            area.ID = i;
            area.Name = nodelist[i].Attributes["name"].InnerText;
            CreateItem(2, i.ToString(), area.Name);
            city.Area.Add(area);
        }
        float ysize = city.Area.Count * Tran_AParent.GetComponent<UIGrid>().cellHeight;
        Tran_AParent.GetComponent<BoxCollider>().center = new Vector3(0f, -ysize * 0.5f, 0f);
        Tran_AParent.GetComponent<BoxCollider>().size = new Vector3(360f, ysize + 50f);
        Tran_AParent.GetComponent<UIGrid>().Reposition();

        UICOC_Area.CenterOn(Tran_AParent.GetChild(0));

        for (int i = Tran_AParent.childCount; i > city.Area.Count; i--)
        {
            Destroy(Tran_AParent.GetChild(i - 1).gameObject);
        }
    }

    /// <summary>
    /// aindex selects the list: 0 for province, 1 for city, and otherwise area. all is the number
    /// of items already added in this rebuild, which is the next slot. If the list has more
    /// children than that, the child at that slot is reused; otherwise the prefab is instantiated.
    /// For example, 5 children with 3 added reuses child 3, while 3 children with 3 added creates a
    /// new one.
    /// </summary>
    private void CreateItem(int aindex, string name, string content)
    {
        GameObject go = null;
        int all = 0;
        Transform parent = null;
        if (aindex == 0)
        {
            all = Province.Count;
            parent = Tran_PParent;
        }
        else if (aindex == 1)
        {
            all = CurrentProvince.City.Count;
            parent = Tran_CParent;
        }
        else
        {
            all = CurrentCity.Area.Count;
            parent = Tran_AParent;
        }

        int count = parent.childCount - all;
        count = count < 0 ? 0 : count;
        if (count > 0)
        {
            go = parent.GetChild(all).gameObject;
        }
        else
        {
            go = GameObject.Instantiate(PrefabObj);
        }
        go.name = name;
        // Puts the item under the list at the local origin with unit scale; the caller's
        // UIGrid.Reposition lays the items out afterwards.
        go.transform.parent = parent;
        go.transform.localPosition = Vector3.zero;
        go.transform.localRotation = Quaternion.Euler(Vector3.zero);
        go.transform.localScale = Vector3.one;

        go.GetComponent<UILabel>().text = content;
    }

    /// <summary>
    /// 省份选择结束
    /// </summary>
    private void OnProvinceSelectFinished()
    {
        GameObject go = UICOC_Province.centeredObject;
        // Re-centering on the already selected province returns early, so its city list is not
        // rebuilt.
        if (go.name.Equals(CurrentProvince.ID.ToString())) return;

        CurrentProvince = Province.Find(o => o.ID.ToString().Equals(go.name));
        // Resetting the city to ID -1 makes the first city centered in the rebuilt list load its
        // areas.
        CurrentCity = new RegionalCity();
        GetCityList(CurrentProvince.ID);
    }
    /// <summary>
    /// 城市选择结束
    /// </summary>
    private void OnCitySelectFinished()
    {
        GameObject go = UICOC_City.centeredObject;
        if (go.name.Equals(CurrentCity.ID.ToString())) return;

        CurrentCity = CurrentProvince.City.Find(o => o.ID.ToString().Equals(go.name));

        // Resetting the area to ID -1 means OnAreaSelectFinished always accepts the first area
        // centered after a city change.
        CurrentArea = new RegionalArea();
        GetAreaList(CurrentCity.ID);
    }

    /// <summary>
    /// 地区选择结束
    /// </summary>
    private void OnAreaSelectFinished()
    {
        GameObject go = UICOC_Area.centeredObject;
        if (go.name.Equals(CurrentArea.ID.ToString())) return;

        CurrentArea = CurrentCity.Area.Find(o => o.ID.ToString().Equals(go.name));
    }

    public void On_BtnCancel_Clicked()
    {
        ShowSupervise._Instance.CloseRegionalChoice();
    }

    public void On_BtnFinished_Clicked()
    {
        if (OnFinished != null)
        {
            if (DisalbeArea)
            {
                // The names are joined with no separator, so province "P", city "C" and area "A"
                // give "PCA". Any selection still at its default has a null Name, which adds
                // nothing to the string.
                OnFinished(CurrentProvince.Name + CurrentCity.Name);
            }
            else
            {
                OnFinished(CurrentProvince.Name + CurrentCity.Name + CurrentArea.Name);
            }
        }
        ShowSupervise._Instance.CloseRegionalChoice();
    }
}

/// <summary>
/// ID is the item's index within its parent list, and -1 means nothing is chosen. The City and Area
/// lists are rebuilt on every load.
/// </summary>
public class RegionalProvince
{
    public int ID = -1;
    public string Name;
    public XmlNodeList CityList;
    public List<RegionalCity> City = new List<RegionalCity>();
}

public class RegionalCity
{
    public int ID = -1;
    public string Name;
    public XmlNodeList AreaList;
    public List<RegionalArea> Area = new List<RegionalArea>();
}

public class RegionalArea
{
    public int ID = -1;
    public string Name;
}
