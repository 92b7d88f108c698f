/*
 * Lists the goods of one points area vertically and runs exchange requests for them. AreaPage
 * either fetches the area's goods from the server by area ID or takes a list that was already
 * fetched. It turns each JSON object into an AreaUnit, binds it to a reused or newly created
 * AreaUnitItem, and hides any leftover children. Exchange posts one exchange for an AreaUnit and
 * reports the outcome through a callback that carries a generated GUID.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using BestHTTP;

public class AreaPage : MonoBehaviour
{
    #region Vlaues

    /// <summary>
    /// 当前积分
    /// </summary>
    public UILabel _Lab_Score;

    /// <summary>
    /// 容器节点
    /// </summary>
    public Transform _Tran_Parent;

    /// <summary>
    /// 显示区域面板
    /// </summary>
    public UIPanel _Panel_AreaItem;

    private UIScrollView SView_AreaItem;

    #endregion

    private AreaInfo AInfo;

    /// <summary>
    /// 初始节点位置
    /// </summary>
    private Vector3 InitAreaPanelPos;
    /// <summary>
    /// 区域信息
    /// </summary>
    private List<AreaUnit> AreaUnitData = new List<AreaUnit>();

    /// <summary>
    /// Item高度
    /// </summary>
    private float AreaItemHeight = 300;

    /// <summary>
    /// 显示区域高度
    /// </summary>
    public float AreaViewHeight = 1400;



    private void Awake()
    {
        // Captures the panel's starting position so that ClearData can scroll back to the top on
        // every refill.
        SView_AreaItem = _Panel_AreaItem.GetComponent<UIScrollView>();
        InitAreaPanelPos = _Panel_AreaItem.transform.localPosition;

        // The score label is optional. When present it is registered under key 3, and it is
        // unregistered again in OnDestroy.
        if (_Lab_Score)
        {
            IntegralSupervise.GetInstance().SetIntegralUI(3, _Lab_Score);
        }
    }

    private void OnDestroy()
    {
        if (_Lab_Score)
        {
            IntegralSupervise.GetInstance().RemoveIntegralUI(3);
        }
    }

    /// <summary>
    /// 积分区每类的详细内容
    /// </summary>
    /// <param name="ainfo">区域信息</param>
    public void SetData(AreaInfo ainfo)
    {
        AInfo = ainfo;
        On_GetAreaDetails();
    }

    /// <summary>
    /// Used when the caller already holds the goods list, so no request is sent.
    /// </summary>
    public void SetData(AreaInfo ainfo, List<object> data)
    {
        AInfo = ainfo;
        Set_AreaData(data);
    }

    /// <summary>
    /// 清除数据
    /// </summary>
    private void ClearData()
    {
        _Panel_AreaItem.transform.localPosition = InitAreaPanelPos;
        // Centres the clip region on half the view height; for example, an AreaViewHeight of 1400
        // gives an offset of -700. A caller that changes AreaViewHeight must do so before this
        // runs.
        _Panel_AreaItem.clipOffset = new Vector2(0, -AreaViewHeight * 0.5f);
        AreaUnitData.Clear();
    }

    /// <summary>
    /// 获取具体积分区域
    /// </summary>
    private void On_GetAreaDetails()
    {
        BestHTTP.HTTPRequest request = new BestHTTP.HTTPRequest(new Uri(MMUtils._MPath.Integral + "/getGoodsOfGoodsAreaByGoodsAreaId"), HTTPMethods.Post, On_GetAreaDetails_Finshed);
        request.AddField("goodsAreaId", AInfo.ID);
        request.Send();

    }

    private void On_GetAreaDetails_Finshed(HTTPRequest req, HTTPResponse resp)
    {
        bool Success = false;
        // Any transport failure or non-success status shows tip 4 and leaves the list untouched.
        if (req.State == HTTPRequestStates.Finished && resp.IsSuccess)
        {
            Success = true;
        }

        if (Success)
        {
            List<object> datas = MiniJSON.Json.Deserialize(resp.DataAsText) as List<object>;
            Set_AreaData(datas);
        }
        else
        {
            ShowSupervise._Instance.ShowTip(4);
        }
    }

    private void Set_AreaData(List<object> data)
    {
        ClearData();
        foreach (object o in data)
        {
            Dictionary<string, object> info = o as Dictionary<string, object>;
            // Each goods object must contain all of these keys. IsEntity is true only for the
            // exact string "1", and AreaID comes from the page's area rather than from the JSON.
            AreaUnit ainfo = new AreaUnit()
            {
                ID = info["gid"].ToString(),
                Title = info["gname"].ToString(),
                Content = info["gdescribe"].ToString(),
                Introduce = info["gintroduce"].ToString(),
                Icon = info["gicon"].ToString(),
                CreateTime = info["gdate"].ToString(),
                Score = info["gscore"].ToString(),
                StartTime = info["goodsBeginTime"].ToString(),
                EndTime = info["goodsEndTime"].ToString(),
                IsEntity = info["goodsIsEntity"].ToString().Equals("1"),
                AreaID = AInfo.ID
            };
            // Create_Item must run before Add, because it uses AreaUnitData.Count as the new
            // item's index and vertical slot.
            Create_Item(ainfo);
            AreaUnitData.Add(ainfo);
        }
        // Scrolling is enabled only when the items overflow the view. At 300 per item and 1400
        // visible, four items (1200) stay fixed and five (1500) scroll.
        SView_AreaItem.enabled = AreaUnitData.Count * AreaItemHeight > AreaViewHeight;
        // Children beyond the new count are hidden rather than destroyed, so later refills can
        // reuse them.
        for (int i = AreaUnitData.Count; i < _Tran_Parent.childCount; i++)
        {
            _Tran_Parent.GetChild(i).gameObject.SetActive(false);
        }
    }

    private void Create_Item(AreaUnit ainfo)
    {
        GameObject go = null;
        int info_index = AreaUnitData.Count;
        int child_count = _Tran_Parent.childCount;
        // This is the number of existing children not yet used, clamped at zero. A positive value
        // means the child at this index can be reused instead of instantiating the prefab.
        child_count = child_count - info_index;
        child_count = child_count < 0 ? 0 : child_count;
        if (child_count > 0)  //加载现有节点
        {
            go = _Tran_Parent.GetChild(info_index).gameObject;
        }
        else  //生成新节点
        {
            go = Instantiate(Resources.Load("Prefabs/AreaUnitItem")) as GameObject;
        }
        go.SetActive(true);
        go.transform.parent = _Tran_Parent;
        go.transform.localScale = Vector3.one;
        // Items stack downward 300 units apart, so index 2 sits at y = -600.
        go.transform.localPosition = new Vector3(0, -AreaUnitData.Count * AreaItemHeight);
        go.name = ainfo.ID;
        go.GetComponent<AreaUnitItem>().SetData(ainfo);
    }
}

/// <summary>
/// Holds one exchange request. Its ID is a fresh GUID string passed back as the first callback
/// argument, so a caller running several exchanges can tell their results apart.
/// </summary>
public class Exchange
{
    /// <summary>
    /// 会话ID
    /// </summary>
    public string ID { get; private set; }
    /// <summary>
    /// 区域信息
    /// </summary>
    public AreaUnit AUnit { get; private set; }

    private Action<string, int, Dictionary<string, object>> Finished;

    private Order OrderData;

    public Exchange(AreaUnit aUnit, Action<string, int, Dictionary<string, object>> finished)
    {
        AUnit = aUnit;
        ID = GetGuid();
        Finished = finished;
    }

    /// <summary>
    /// Only this constructor sets OrderData, which Run reads for entity goods.
    /// </summary>
    public Exchange(AreaUnit aUnit,Order order, Action<string,int,Dictionary<string, object>> finished)
    {
        AUnit = aUnit;
        OrderData = order;
        ID = GetGuid();
        Finished = finished;
    }

    private string GetGuid()
    {
        Guid guid = new Guid();
        guid = Guid.NewGuid();
        return guid.ToString();
    }

    public void Run()
    {
        HTTPRequest request = new HTTPRequest(new Uri(MMUtils._MPath.Integral + "/doExchange"), HTTPMethods.Post, On_Exchange_Finshed);
        request.AddField("goodsIsEntity", AUnit.IsEntity ? "1" : "0");
        request.AddField("userId", User._User.Me.ID);
        request.AddField("score", AUnit.Score);
        request.AddField("srTaskId", AUnit.ID);
        request.AddField("tokenId", User._User.Me.ID);
        request.AddField("token", User._User.Token);
        // Entity goods also send the recipient name, phone, postcode, city and detailed address
        // taken from the order.
        if (AUnit.IsEntity)
        {
            Debug.Log("实体订单");
            request.AddField("ousername", OrderData.Name);
            request.AddField("ophone", OrderData.Phone);
            request.AddField("ocode", OrderData.Postcode);
            request.AddField("ocity", OrderData.Address);
            request.AddField("oaddress", OrderData.DetailsAddress);
        }
        request.Send();
    }

    private void On_Exchange_Finshed(HTTPRequest req, HTTPResponse resp)
    {
        bool Success = false;
        if (req.State == HTTPRequestStates.Finished && resp.IsSuccess)
        {
            Success = true;
        }

        if (Success)
        {
            Dictionary<string, object> data = MiniJSON.Json.Deserialize(resp.DataAsText) as Dictionary<string, object>;
            // The callback status is 1 with resultObj when resultCode is "0", 0 with the whole
            // response for any other code, and 0 with null after a transport failure.
            if (data["resultCode"].ToString().Equals("0"))
            {
                if (Finished != null)
                {
                    Finished(ID, 1, data["resultObj"] as Dictionary<string, object>);
                }
            }
            else
            {
                if (Finished != null)
                {
                    Finished(ID, 0, data);
                }
            }
        }
        else
        {
            ShowSupervise._Instance.ShowTip(4);
            if (Finished != null)
            {
                Finished(ID, 0, null);
            }
        }
    }

}
