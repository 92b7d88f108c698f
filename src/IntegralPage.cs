/*
 * Runs the main points page, which shows the user's avatar, name, score and ranking, a sign-in
 * button, a horizontal row of points areas, a featured goods list and a mall entry. Start wires
 * the buttons, registers the score and ranking labels under key 1 and prepares the area panel
 * before loading data. It shows any cached score at once, then requests the fresh score and the
 * area lists. One area response fills the row, titles the featured area and hands its goods to the
 * embedded AreaPage. The mall button fetches a login URL and opens it in a web view.
 */
using UnityEngine;
using BestHTTP;
using System;
using MiniJSON;
using System.Collections.Generic;

public class IntegralPage : MonoBehaviour
{
    #region Values

    public static IntegralPage _Instance;

    /// <summary>
    /// 用户头像
    /// </summary>
    public UITexture _Tex_UserHeadPortrait;

    /// <summary>
    /// 用户姓名
    /// </summary>
    public UILabel _Lab_UserName;
    
    /// <summary>
    /// 积分数量
    /// </summary>
    public UILabel _Lab_Score;
    /// <summary>
    /// 排名
    /// </summary>
    public UILabel _Lab_Ranking;
    /// <summary>
    /// 积分详情
    /// </summary>
    public UIButton _Btn_Score;
    public Transform _Tran_ScoreTip;

    public UIPanel _Panel_Area;

    public GameObject _AreaObj;

    public GameObject _HotAreaObj;

    public GameObject _MallObj;

    /// <summary>
    /// 积分专区
    /// </summary>
    private UIScrollView _ScrollView_Area;

    public Transform _Tran_AreaParent;

    public UILabel _Lab_HotAreaTitle;

    public AreaPage _APage_Hot;

    #endregion

    /// <summary>
    /// 用户ID
    /// </summary>
    private string UserID;

    /// <summary>
    /// 区域内容初始化坐标
    /// </summary>
    private Vector3 InitAreaPanelPos;

    /// <summary>
    /// 区域信息
    /// </summary>
    private List<AreaInfo> AreaInfoData = new List<AreaInfo>();


    private AreaInfo HotAreaInfo;

    /// <summary>
    /// 区域显示宽度
    /// </summary>
    private float AreaViewWidth = 1080;

    /// <summary>
    /// Item的宽度
    /// </summary>
    private float AreaItemWidth = 320;

    /// <summary>
    /// 签到按钮
    /// </summary>
    public UIButton _Btn_Sign;

    /// <summary>
    /// 商城按钮
    /// </summary>
    public UIButton _Btn_Mall;

    // Use this for initialization
    void Start()
    {
        _Instance = this;
        CUserParameter parameter = new CUserParameter()
        {
            containertype = UserContainerType.Integral,
            type = UserType.Integral,
            userId = User._User.Me.ID,
            itemObj = gameObject,
            UserHeadPortrait = _Tex_UserHeadPortrait,
            UserNameLab = _Lab_UserName
        };
        // Hands the avatar texture and name label to User for the current user's info item.
        User._User.CreateUserInfoItem(parameter);
        EventDelegate.Set(_Btn_Score.onClick, On_BtnScore_Clicked);
        EventDelegate.Set(_Btn_Mall.onClick, On_BtnMall_Clicked);
        IntegralSupervise.GetInstance().SetIntegralUI(1, _Lab_Score, null, _Lab_Ranking, null, OnSetUIFinished);

        
        // On_AreaPanel_Set must run before SetData, because the area response relies on the scroll
        // view, view width and initial panel position stored there.
        On_AreaPanel_Set();
        SetSignBtn();
        SetData(User._User.Me.ID);
    }

    private void OnDestroy()
    {
        IntegralSupervise.GetInstance().RemoveIntegralUI(1);
    }

    private void OnSetUIFinished()
    {
        // A score text shorter than five characters shifts the score and its tip right by half of
        // 35 units per missing character; "123" gives (5 - 3) × 35 × 0.5 = 35.
        int LabLength = _Lab_Score.text.Length;
        if (LabLength >= 5)
        {
            
            _Tran_ScoreTip.localPosition = Vector3.zero;
            _Lab_Score.transform.localPosition = Vector3.zero;
        }
        else
        {
            float OffsetLength = (5 - LabLength) * Mathf.RoundToInt(700f / 20) * 0.5f;
            _Tran_ScoreTip.localPosition = new Vector3(OffsetLength,0,0);
            _Lab_Score.transform.localPosition = new Vector3(OffsetLength, 0, 0);
        }
    }

    public void SetData(string userid)
    {
        UserID = userid;
        IntegralData data = IntegralSupervise.GetInstance().GetIntegral(UserID);
        // Cached values are shown immediately when IntegralSupervise already has them. A Ranking
        // equal to the string "null" shows 未有排名 instead of a rank.
        if (data != null)
        {
            _Lab_Score.text = data.Score.ToString();
            _Lab_Ranking.text = data.Ranking.Equals("null") ? "未有排名" : "排名" + data.Ranking.ToString();
        }
        On_GetScore();
        On_GetArea();
    }

    /// <summary>
    /// 获取积分、排名与签到状态
    /// </summary>
    private void On_GetScore()
    {
        HTTPRequest request = new HTTPRequest(new Uri(MMUtils._MPath.Integral + "queryUserSumScore"), HTTPMethods.Post, On_GetScore_Finshed);
        request.AddField("userId", UserID);
        request.AddField("tokenId", User._User.Me.ID);
        request.AddField("token", User._User.Token);
        request.Send();
    }

    private void On_GetScore_Finshed(HTTPRequest req, HTTPResponse resp)
    {
        if (req.State == HTTPRequestStates.Finished && resp.IsSuccess)
        {
            Dictionary<string, object> data = MiniJSON.Json.Deserialize(resp.DataAsText) as Dictionary<string, object>;
            Dictionary<string, object> scoreInfo = data["userScore"] as Dictionary<string, object>;
            // Stores the total score, daily score and ranking, the continuous sign-in score, and
            // whether the user has signed in (isSign equal to "1").
            IntegralSupervise.GetInstance().SetIntegral(UserID, float.Parse(scoreInfo["scoreSum"].ToString()), float.Parse(scoreInfo["scoreDaySum"].ToString()), data["ranking"].ToString());
            IntegralSupervise.GetInstance().Set_ContinueSign_Score(data["continuAttendScore"].ToString());
            IntegralSupervise.GetInstance().InitSign(data["isSign"].ToString() == "1");
        }
        else
        {
            ShowSupervise._Instance.ShowTip(4);
        }
    }

    #region 签到

    private void On_BtnSign_Clicked()
    {
        IntegralSupervise.GetInstance().DoSign();
    }

    public void SetSignBtn()
    {
  
            // Nothing changes unless sign-in is enabled. A user who has signed in gets the signed
            // sprites and a disabled button component. A user who has not gets the sign sprites,
            // an enabled button and a handler that calls DoSign.
            if (IntegralSupervise.GetInstance().IsEnableSign)
            {
                if (IntegralSupervise.GetInstance().IsSign())
                {
                    _Btn_Sign.normalSprite = _Btn_Sign.hoverSprite = "btn_msigned_normal";
                    _Btn_Sign.pressedSprite = _Btn_Sign.disabledSprite = "btn_msigned_normal";
                    _Btn_Sign.enabled = false;
                }
                else
                {
                    _Btn_Sign.normalSprite = _Btn_Sign.hoverSprite = "btn_msign_normal";
                    _Btn_Sign.pressedSprite = _Btn_Sign.disabledSprite = "btn_msign_normal";
                    _Btn_Sign.enabled = true;
                    EventDelegate.Set(_Btn_Sign.onClick, On_BtnSign_Clicked);
                }
            }
    }

    #endregion

    /// <summary>
    /// 积分详情
    /// </summary>
    private void On_BtnScore_Clicked()
    {
        MainManagerController.Page.NewPage(PageTable.IntegralDetails.ToString());
        MainManagerController.Page.GetStackTransformPage.GetComponent<IntegralDetails>().SetData(User._User.Me.ID);
    }

    private void On_AreaPanel_Set()
    {
        _ScrollView_Area = _Panel_Area.GetComponent<UIScrollView>();
        // The row's clip width follows the app's view width, and its height is fixed at 300. That
        // width also decides later whether the row scrolls.
        AreaViewWidth = MMUtils._MApp._ViewSize.x;
        _Panel_Area.SetRect(0, 0, AreaViewWidth, 300);

        InitAreaPanelPos = _Panel_Area.transform.localPosition;
    }

    private void On_GetArea()
    {
        HTTPRequest request = new HTTPRequest(new Uri(MMUtils._MPath.Integral + "/getGoodsArea"), HTTPMethods.Post, On_GetArea_Finshed);
        request.Send();
    }

    private void On_GetArea_Finshed(HTTPRequest req, HTTPResponse resp)
    {
        bool Success = false;
        if (req.State == HTTPRequestStates.Finished && resp.IsSuccess)
        {
            Success = true;
        }
        if (Success)
        {
            Dictionary<string, object> data = MiniJSON.Json.Deserialize(resp.DataAsText) as Dictionary<string, object>;
            Clear_AreaData();
            List<object> gData = data["goodsArea"] as List<object>;

            // With no regular areas, the row is hidden and the featured section moves up and
            // grows. Its panel becomes 1170 tall centred at 585 (half its height), instead of 730
            // tall at 365.
            if(gData.Count==0)
            {
                _AreaObj.SetActive(false);
                _HotAreaObj.transform.localPosition = new Vector3(0, 420, 0);
                _APage_Hot.transform.localPosition = new Vector3(0, 585, 0);
                _APage_Hot.GetComponent<UIPanel>().SetRect(0, 0, 1080, 1170);
                // AreaViewHeight is updated here, before AreaPage.SetData runs below, so its clip
                // offset and scroll check use the new height.
                _APage_Hot.AreaViewHeight = 1170;
            }
            else
            {
                _AreaObj.SetActive(true);
                _HotAreaObj.transform.localPosition = Vector3.zero;
                _APage_Hot.transform.localPosition = new Vector3(0, 365, 0);
                _APage_Hot.GetComponent<UIPanel>().SetRect(0, 0, 1080, 730);
                _APage_Hot.AreaViewHeight = 730;
                Set_AreaData(gData);
            }

            List<object> HotData = data["specialGoodsArea"] as List<object>;
            // Only the first special area is used. Its info becomes HotAreaInfo and supplies the
            // featured title.
            if (HotData.Count > 0)
            {
                Dictionary<string, object> hData = HotData[0] as Dictionary<string, object>;
                AreaInfo ainfo = new AreaInfo()
                {
                    ID = hData["gaid"].ToString(),
                    Title = hData["ganame"].ToString(),
                    Content = hData["gaproduce"].ToString(),
                    Icon = hData["gaicon"].ToString(),
                    CreateTime = hData["gadate"].ToString(),
                    ConstraintScore = float.Parse(hData["ruleScore"].ToString()),
                    TitleColor = hData["fontColor"].ToString(),
                };
                Set_HotArea(ainfo);
            }

            // The featured goods arrive in the same response, so AreaPage receives them directly
            // without a second request. An empty list hides the whole featured section.
            List<object> aData = data["SpecialZone"] as List<object>;
            if (aData.Count == 0)
            {
                _HotAreaObj.SetActive(false);
            }
            else
            {
                _HotAreaObj.SetActive(true);
                _APage_Hot.SetData(HotAreaInfo, aData);
                
            }

        }
        else
        {
            ShowSupervise._Instance.ShowTip(4);
        }
    }

    /// <summary>
    /// 重置信息
    /// </summary>
    private void Clear_AreaData()
    {
        _Panel_Area.transform.localPosition = InitAreaPanelPos;
        // The offset of -150 is half the 300-unit row height set in On_AreaPanel_Set.
        _Panel_Area.clipOffset = new Vector2(0, -150);
        AreaInfoData.Clear();
    }

    /// <summary>
    /// 刷新积分区界面
    /// </summary>
    /// <param name="data"></param>
    private void Set_AreaData(List<object> data)
    {
        // count starts at 1 so that count == qty marks the final area. That item is told not to
        // show its separator line.
        int count = 1;
        int qty = data.Count;
        foreach (object o in data)
        {
            Dictionary<string, object> info = o as Dictionary<string, object>;
            AreaInfo ainfo = new AreaInfo()
            {
                ID = info["gaid"].ToString(),
                Title = info["ganame"].ToString(),
                Content = info["gaproduce"].ToString(),
                Icon = info["gaicon"].ToString(),
                CreateTime = info["gadate"].ToString(),
                ConstraintScore = float.Parse(info["ruleScore"].ToString()),
                TitleColor = info["fontColor"].ToString(),
            };
            Create_Item(ainfo, count == qty);
            AreaInfoData.Add(ainfo);
            count++;
        }
        // The row scrolls only when the items overflow the width. At 320 each on a 1080 view,
        // three areas (960) stay fixed and four (1280) scroll.
        _ScrollView_Area.enabled = AreaInfoData.Count * AreaItemWidth > AreaViewWidth;
        for (int i = AreaInfoData.Count; i < _Tran_AreaParent.childCount; i++)
        {
            _Tran_AreaParent.GetChild(i).gameObject.SetActive(false);
        }

    }

    private void Create_Item(AreaInfo ainfo, bool last)
    {
        GameObject go = null;
        // Called before AreaInfoData.Add, so Count is this item's index. An existing child at that
        // index is reused; otherwise a new AreaItem prefab is instantiated.
        int info_index = AreaInfoData.Count;
        int child_count = _Tran_AreaParent.childCount;
        child_count = child_count - info_index;
        child_count = child_count < 0 ? 0 : child_count;
        if (child_count > 0)  //加载现有节点
        {
            go = _Tran_AreaParent.GetChild(info_index).gameObject;
        }
        else  //生成新节点
        {
            go = Instantiate(Resources.Load("Prefabs/AreaItem")) as GameObject;
        }
        go.SetActive(true);
        go.transform.parent = _Tran_AreaParent;
        go.transform.localScale = Vector3.one;
        // Areas line up left to right 320 units apart, so index 2 sits at x = 640.
        go.transform.localPosition = new Vector3(AreaInfoData.Count * AreaItemWidth, 0);
        go.name = ainfo.ID;
        go.GetComponent<AreaItem>().SetData(ainfo, !last);
    }

    private void Set_HotArea(AreaInfo ainfo)
    {
        HotAreaInfo = ainfo;
        // Uses the same colour-tag rule as AreaItem: 333333 when no colour is given, otherwise the
        // colour minus its first character.
        _Lab_HotAreaTitle.text = string.IsNullOrEmpty(ainfo.TitleColor) ? "[333333]" + ainfo.Title + "[-]" : "[" + ainfo.TitleColor.Substring(1) + "]" + ainfo.Title + "[-]";
    }

    private void Set_HotData(List<object> data)
    {
        Debug.Log(data.Count);
    }


    #region 商城

    private void On_BtnMall_Clicked()
    {
        ShowSupervise._Instance.ShowCircleLoding();
        HTTPRequest request = new HTTPRequest(new Uri(MMUtils._MPath.MallPath + "/loginUrl"), HTTPMethods.Post, On_GetMallUrl_Finshed);
        request.AddField("userId", UserID);
        request.AddField("tokenId", User._User.Me.ID);
        request.AddField("token", User._User.Token);
        // The mall login request sends the user's current score as credits.
        request.AddField("credits", IntegralSupervise.GetInstance().GetIntegral(UserID).Score.ToString());
        request.Send();
    }

    /// <summary>
    /// 获取商城地址返回
    /// </summary>
    /// <param name="req"></param>
    /// <param name="resp"></param>
    private void On_GetMallUrl_Finshed(HTTPRequest req, HTTPResponse resp)
    {
        bool Success = false;
        if (req.State == HTTPRequestStates.Finished && resp.IsSuccess)
        {
            Success = true;
        }
        // The loading indicator is closed before branching, so every reply that reaches this
        // callback removes it.
        ShowSupervise._Instance.CloseCircleLoding();
        if (Success)
        {
            // An empty body is treated like a failure and shows tip 4.
            if (!string.IsNullOrEmpty(resp.DataAsText))
            {
                Dictionary<string, object> data = MiniJSON.Json.Deserialize(resp.DataAsText) as Dictionary<string, object>;
                string url = data["loginUrl"].ToString();
                MainManagerController.Page.NewPage(PageTable.WebView.ToString());
                MainManagerController.Page.GetStackTransformPage.GetComponent<WebViewPage>().SetUrl(url, null);
            }
            else
            {
                ShowSupervise._Instance.ShowTip(4);
            }
        }
        else
        {
            ShowSupervise._Instance.ShowTip(4);
        }
    }

    #endregion
}
