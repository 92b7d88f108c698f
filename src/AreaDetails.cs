/*
 * Shows the detail view for one redeemable area item and runs its exchange flow. Awake caches the
 * child labels and textures and wires the exchange button. SetData then fills the labels, stacks
 * the sections vertically, sizes the scroll area, loads the icon from a local cache or the
 * network, and asks the server how many exchanges remain. The button stays hidden until that reply
 * arrives. After that, Set_BtnExchange keeps the button in step with AUnit.ExchangeTimes, which
 * the state reply, the exchange callback and On_OrderSubmit_Finished all update.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using MiniJSON;
using BestHTTP;

public class AreaDetails : MonoBehaviour
{
    /// <summary>
    /// Query suffix added to the remote icon URL when the icon is downloaded; the cached local file
    /// is read without it.
    /// </summary>
    private const string IconZoomStr = "?imageView2/2/w/256";

    /// <summary>
    /// Set in Init, so the most recently initialised instance replaces any earlier one.
    /// </summary>
    public static AreaDetails _Instance;

    public Transform _Tran_Info;
    public Transform _Tran_Name;
    public Transform _Tran_Introduce;
    public Transform _Tran_Date;
    public Transform _Tran_Details;

    public UIButton _Btn_Exchange;


    private UITexture _Tex_ScrollTrigger;
    private UIPanel Panel_Details;

    UITexture Tex_Icon;
    UILabel Lab_Name;
    UILabel Lab_Score;
    UILabel Lab_Name_Content;
    UILabel Lab_Introduce_Content;
    UILabel Lab_Date_Content;

    private AreaUnit AUnit;

    private float ContentHeight;
    /// <summary>
    /// Visible height of the details panel. The scroll trigger is never shorter than this, and
    /// SetData uses half of it to reset the scroll position.
    /// </summary>
    private float ViewHeight = 1790f;

    private void Awake()
    {
        Init();
    }

    private void Init()
    {
        _Instance = this;
        Tex_Icon = _Tran_Info.FindChild("Icon").GetComponent<UITexture>();
        Lab_Name = _Tran_Info.FindChild("Name").GetComponent<UILabel>();
        Lab_Score = _Tran_Info.FindChild("Score").GetComponent<UILabel>();
        Lab_Name_Content = _Tran_Name.FindChild("Content").GetComponent<UILabel>();
        Lab_Introduce_Content = _Tran_Introduce.FindChild("Content").GetComponent<UILabel>();
        Lab_Date_Content = _Tran_Date.FindChild("Content").GetComponent<UILabel>();
        Panel_Details = _Tran_Details.GetComponent<UIPanel>();

        _Tex_ScrollTrigger = _Tran_Details.GetChild(0).GetComponent<UITexture>();
        EventDelegate.Set(_Btn_Exchange.onClick, On_BtnExchange_Clicked);
    }

    /// <summary>
    /// Must run after Init. Layout example: with the name section at y 0 and a name label 50 high,
    /// the introduction goes to 0 - 125 - 50 - 75 = -250. An introduction 400 high puts the date at
    /// -250 - 600 = -850. A date 40 high leaves ContentHeight at -850 - 340 = -1190, so the trigger
    /// height is max(1190, 1790) = 1790.
    /// </summary>
    public void SetData(AreaUnit aunit)
    {
        AUnit = aunit;
        // Hidden until the state request succeeds, so no exchange can start before the remaining
        // count is known.
        _Btn_Exchange.gameObject.SetActive(false);
        // Moving the panel up by half the view height and shifting its clip offset down by the
        // same amount returns the view to its starting scroll position for each new item.
        _Tran_Details.localPosition = new Vector3(0, ViewHeight * 0.5f, 0);
        Panel_Details.clipOffset = new Vector2(0, -ViewHeight * 0.5f);
        ContentHeight = 0;
        Lab_Name.text = AUnit.Title;
        // Minus signs are stripped before the fixed suffix is added, so a score of "-200" shows as
        // 200.
        Lab_Score.text = AUnit.Score.Replace("-", string.Empty) + "积分";
        Lab_Name_Content.text = AUnit.Title;
        ContentHeight = _Tran_Name.localPosition.y - 125 - Lab_Name_Content.height;
        ContentHeight -= 75;
        _Tran_Introduce.transform.localPosition =  new Vector3(0, ContentHeight, 0);
        Lab_Introduce_Content.text = AUnit.Introduce;
        ContentHeight -= (200 + Lab_Introduce_Content.height);
        _Tran_Date.transform.localPosition= new Vector3(0, ContentHeight,0);
        Lab_Date_Content.text = MMUtils._MTime.Get_TimeToArea(AUnit.StartTime, AUnit.EndTime);
        ContentHeight -= (Lab_Date_Content.height + 300f);

        LoadIcon();

        // The trigger spans the laid-out content or the view height, whichever is larger.
        _Tex_ScrollTrigger.height =(int)(-ContentHeight > ViewHeight ? -ContentHeight : ViewHeight);

        // The reply goes to On_GetAreaUnitState_Finshed, which reveals the button on success.
        HTTPRequest _Request = new HTTPRequest(new Uri(MMUtils._MPath.Integral + "/getGoodsStateByGidAndUid"), HTTPMethods.Post, On_GetAreaUnitState_Finshed);
        _Request.AddField("goodsId", AUnit.ID);
        _Request.AddField("userId", User._User.Me.ID);
        _Request.AddField("tokenId", User._User.Me.ID);
        _Request.AddField("token", User._User.Token);
        _Request.Send();
    }

    private void On_GetAreaUnitState_Finshed(HTTPRequest req, HTTPResponse resp)
    {
        bool success = false;
        // The request state is checked first, so resp is read only once the request has finished.
        // A body of the literal text null also counts as failure.
        if (req.State == HTTPRequestStates.Finished && resp.IsSuccess && resp.DataAsText != "null")
        {
            success = true;
        }
        if (success)
        {
            Dictionary<string, object> _AreaDict = Json.Deserialize(resp.DataAsText) as Dictionary<string, object>;
            AUnit.ExchangeTimes = int.Parse(_AreaDict["goodsConvertibilityTimes"].ToString());

            _Btn_Exchange.gameObject.SetActive(true);
            Set_BtnExchange();
        }
        else
        {
            // On failure the button stays hidden, so the item cannot be exchanged from this view.
            ShowSupervise._Instance.ShowTip(4);
            return;
        }
    }

    /// <summary>
    /// Any count above zero gives an enabled blue button; zero or less disables it and turns it
    /// gray.
    /// </summary>
    private void Set_BtnExchange()
    {
        if (AUnit.ExchangeTimes > 0)
        {
            _Btn_Exchange.enabled = true;
            _Btn_Exchange.defaultColor = MMUtils._MColor.NBlue;
            _Btn_Exchange.GetComponentInChildren<UILabel>().text = "立即兑换";
        }
        else
        {
            _Btn_Exchange.enabled = false;
            _Btn_Exchange.defaultColor = MMUtils._MColor.NGray;
            _Btn_Exchange.GetComponentInChildren<UILabel>().text = "已兑换";
        }
    }

    private void LoadIcon()
    {
        // An icon value of "0" skips loading, and Tex_Icon keeps whatever texture it had.
        if (AUnit.Icon == "0")
        {
            return;
        }
        // The cache path is LocalArea + AreaID + "/" + ID + ".mimi"; the same parts are passed
        // separately to the download below.
        StringBuilder _SB = new StringBuilder(MMUtils._MPath.LocalArea);
        _SB.Append(AUnit.AreaID);
        _SB.Append("/");
        _SB.Append(AUnit.ID);
        _SB.Append(".mimi");


        DataRow _Row;

        bool IsNew = false;
        _Row = DBHelper.Instance.GetAreaItem(AUnit.ID, AUnit.AreaID);

        // The cached copy counts as stale when the database has no row for the item or when its
        // stored createTime differs from the item's.
        if (_Row.Count > 0)
        {
            if (_Row["createTime"].ToString() != AUnit.CreateTime)
            {
                IsNew = true;
            }
        }
        else
        {
            IsNew = true;
        }

        if (IsNew)
        {
            // The new createTime is recorded before the download starts.
            DBHelper.Instance.SetAreaItem(AUnit.ID, AUnit.AreaID, AUnit.CreateTime);
        }

        // Downloads when the copy is stale or the cache file is missing, and only while a network
        // is reachable; otherwise the cached file is read.
        if (IsNew || (!File.Exists(_SB.ToString())))
        {
            if (Application.internetReachability != NetworkReachability.NotReachable)
            {
                Task IconTask = new Task(PhotoController.Instance.LoadTexture(AUnit.Icon + IconZoomStr, MMUtils._MPath.LocalArea + AUnit.AreaID + "/", AUnit.ID + ".mimi", Tex_Icon, () =>
                {
                    Globe.SetUITexureStretch(Tex_Icon, new Vector2(256, 256));
                }), true);
            }
        }
        else
        {
            if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
            {
                _SB.Insert(0, "file://");    //iphone
            }
            else
            {
                _SB.Insert(0, "file:///");
            }
            Task IconTask = new Task(PhotoController.Instance.LoadTexture(_SB.ToString(), Tex_Icon, () =>
            {
                Globe.SetUITexureStretch(Tex_Icon, new Vector2(256, 256));
            }), true);
        }

    }

    private void On_BtnExchange_Clicked()
    {
        // Entity items go to the order page, which receives AUnit. Other items ask for
        // confirmation with dialog 68 and then call On_Exchange.
        if (AUnit.IsEntity)
        {
            MainManagerController.Page.NewPage(PageTable.Order.ToString());
            MainManagerController.Page.GetStackTransformPage.GetComponent<OrderPage>().SetData(AUnit);
        }
        else
        {
            ShowSupervise._Instance.ShowDialogBox(68, On_Exchange);
        }
    }

    private void On_Exchange()
    {
        // Stays disabled until On_Exchange_Finshed calls Set_BtnExchange, which blocks repeat
        // exchanges while the request is pending.
        _Btn_Exchange.enabled = false;

        IntegralSupervise.GetInstance().On_AreaUnitExchange(AUnit, On_Exchange_Finshed);

    }

    private void On_Exchange_Finshed(string id, int result, Dictionary<string, object> data)
    {
        // Results for a different item are ignored, because SetData may have switched AUnit in the
        // meantime.
        if(id != AUnit.ID)
        {
            return;
        }

        // A result of 1 is success and takes the new remaining count from the reply; any other
        // result shows the reply's resultMsg as the tip.
        if (result == 1)
        {
            ShowSupervise._Instance.ShowTip(65);
            AUnit.ExchangeTimes = int.Parse(data["goodsConvertibilityTimes"].ToString());
        }
        else
        {
            ShowSupervise._Instance.ShowTip(data["resultMsg"].ToString());
        }

        Set_BtnExchange();
    }

    /// <summary>
    /// Public entry that sets the remaining count from outside and refreshes the button.
    /// </summary>
    public void On_OrderSubmit_Finished(int exchangeTime)
    {
        AUnit.ExchangeTimes = exchangeTime;

        Set_BtnExchange();
    }
}
