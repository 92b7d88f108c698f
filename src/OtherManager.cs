/*
 * Drives the profile page for the user whose id comes from the page argument "id". OnEnable builds
 * the header through User._User.CreateUserInfoItem, initialises the follow and fan lists and
 * requests the post, follow and fan counts. Start lays out three tab buttons over the children of
 * DetailParent. A tab click slides the Pressed highlight and shows the matching panel, and the
 * post panel then fetches its first page. Each request falls back to DBHelper data when it fails,
 * and OnDisable returns the page to its first tab and clears the lists and cached items.
 */
using System;
using System.Collections.Generic;
using System.Data;
using UnityEngine;

/// <summary>
/// 他人界面管理。
/// </summary>
public partial class OtherManager : MonoBehaviour
{
    public UITexture _UserHeadPortrait;     //用户头像
    public UILabel _UserNameLab;            //用户昵称
    public UILabel _RemarksLab;
    public UILabel _MiMiLab;                //用户米米

    public UISprite _UserSex;               //用户性别 

    public UILabel mimiCount;               //用户Mimi数
    public UILabel attentionCount;          //用户关注量
    public UILabel fansCount;               //用户粉丝量

    /// <summary>
    /// Needs at least three children, because CalculatePosition reads child indices 0, 1 and 2 as
    /// the three tab buttons.
    /// </summary>
    public Transform ButtonParent;          //按钮面板的父级
    /// <summary>
    /// Each child is one tab panel with a "ScrollView" child carrying a UIPanel, and child order is
    /// tab order.
    /// </summary>
    public Transform DetailParent;          //明细面板的父级

    public UITexture Bg;                   //总背景
    public UITexture Pressed;              //选中背景

    public UIButton FollowBtn;              //关注按钮
    public UIButton CustomerBtn;            //按下查看资料

    public UIButton FunctionBtn;            //更多

    public GameObject FunctionListPanel;

    public Transform BottomLoadingTip;      //滚动列表底部载入中提示

    /// <summary>
    /// Filled once by CalculatePosition in DetailParent child order; tab clicks and OnDisable index
    /// into it.
    /// </summary>
    List<Transform> panelList = new List<Transform>();

    public string uid { get; set; }

    List<UserItem> FansItemList = new List<UserItem>();         //粉丝对象列表
    List<UserItem> AttItemList = new List<UserItem>();          //关注对象列表
    /// <summary>
    /// Every GameObject in this list is destroyed and the list emptied in OnDisable.
    /// </summary>
    List<UserItem> CacheList = new List<UserItem>();            //缓存对象列表

    /// <summary>
    /// Assigned in FinishedCall; RefreashCall and OnAddRemarksBtnClicked read it, so they depend on
    /// the header having finished loading.
    /// </summary>
    UserInfoItem ThisUserItem;                                  //当前界面单例玩家数据

    public FriendSupervise AttentSuper, FansSuper;

    public GameObject CacheParent;

    void OnEnable()
    {
        // Read on every enable, so the reused page shows whichever user the latest navigation
        // passed in.
        uid = MainManagerController.Page.GetArg("id");
        SetUserInfo();
        //刷新数据
        GetDataCount(uid);
    }

    void Awake()
    {
    }

    void OnDisable()
    {
        //按钮缩回
        Pressed.transform.localPosition = new Vector3(-Pressed.width, 0, 0);
        //按钮重置回第一个
        for (int i = 0; i < panelList.Count; i++)
        {
            // Only panel 0 stays active, matching the highlight moved back to -Pressed.width,
            // which is the first button's position.
            if (i == 0)
                panelList[i].gameObject.SetActive(true);
            else
                panelList[i].gameObject.SetActive(false);
        }
        // Both lists are emptied before the next enable calls Init again, possibly with a
        // different uid.
        FansSuper.Clear();
        AttentSuper.Clear();
        foreach (var item in CacheList)
        {
            // The list is cleared only after the loop, so it is not changed while being iterated.
            Destroy(item.gameObject);
        }
        CacheList.Clear();
    }

    #region UserInfo个人信息
    public void SetUserInfo()
    {
        // The follow button shows only when uid differs from the signed-in user's ID, and its
        // visibility then decides the scroll sizes below.
        FollowBtn.gameObject.SetActive(!uid.Equals(User._User.Me.ID));
        //前往他人界面
        EventDelegate.Set(CustomerBtn.onClick, OnCustomerInfo);

        int childCount = DetailParent.childCount;
        for (int i = 0; i < childCount; i++)
        {
            // With the follow button shown, each scroll view is offset 50 and 1300 high; without
            // it, 0 and 1400, so the view takes back those 100 units.
            if (FollowBtn.gameObject.activeSelf)
            {
                DetailParent.GetChild(i).FindChild("ScrollView").GetComponent<UIPanel>().SetRect(0, 50, 1080, 1300);
            }
            else
            {
                DetailParent.GetChild(i).FindChild("ScrollView").GetComponent<UIPanel>().SetRect(0, 0, 1080, 1400);
            }
        }

        // The bottom loading tip follows the same choice: y -40 with the follow button, -150
        // without.
        BottomLoadingTip.localPosition = FollowBtn.gameObject.activeSelf ? new Vector3(0, -40, 0) : new Vector3(0, -150, 0);

        CUserParameter param;
        param = new CUserParameter();
        // The header widgets are passed in the parameter so that CreateUserInfoItem fills them
        // itself.
        param.containertype = UserContainerType.Other;
        param.type = UserType.Info;
        param.userId = uid;
        param.itemObj = this._UserHeadPortrait.gameObject;
        param.UserHeadPortrait = this._UserHeadPortrait;
        param.UserSex = this._UserSex;
        param.UserNameLab = this._UserNameLab;
        param.RemarksLab = this._RemarksLab;
        param.FollowBtn = this.FollowBtn;
        param.FinishedCall = delegate
        {
            // The UserInfoItem is found among CustomerBtn's children and kept for later calls.
            ThisUserItem = CustomerBtn.GetComponentInChildren<UserInfoItem>();

            // The more button appears only for another user who is already followed.
            FunctionBtn.gameObject.SetActive(!uid.Equals(User._User.Me.ID) && ThisUserItem._ThisData.IsFollow);


            _MiMiLab.text = ThisUserItem._ThisData.MiMi;

            // With no remark, the remark label takes the nickname and the separate nickname label
            // hides, so the name shows once.
            if (string.IsNullOrEmpty(ThisUserItem._ThisData.Remarks))
            {
                _RemarksLab.text = _UserNameLab.text;
                this._UserNameLab.gameObject.SetActive(false);
            }
            else
            {
                this._UserNameLab.gameObject.SetActive(true);
            }

            // The sex icon sits 30 units past the remark label's width: label x 100 and width 240
            // gives icon x 370, with y unchanged.
            this._UserSex.transform.localPosition = new Vector3(this._RemarksLab.transform.localPosition.x + this._RemarksLab.width + 30f, this._UserSex.transform.localPosition.y, 0f);
        };

        // Repeats only the label layout; it does not update MiMi or the more button.
        param.RefreashCall = delegate
        {
            if (string.IsNullOrEmpty(ThisUserItem._ThisData.Remarks))
            {
                _RemarksLab.text = _UserNameLab.text;
                this._UserNameLab.gameObject.SetActive(false);
            }
            else
            {
                this._UserNameLab.gameObject.SetActive(true);
            }

            this._UserSex.transform.localPosition = new Vector3(this._RemarksLab.transform.localPosition.x + this._RemarksLab.width + 30f, this._UserSex.transform.localPosition.y, 0f);
        };

        User._User.CreateUserInfoItem(param);

        // Both lists are initialised with the same uid as the header.
        AttentSuper.Init(uid);
        FansSuper.Init(uid);
    }

    //检测按键是否可见
    public void EnableFollowBtnObj(bool show)
    {
        // Returns at once on one's own profile, so the scroll view keeps the full-height rect from
        // SetUserInfo.
        if (!FollowBtn.gameObject.activeSelf)
            return;

        if (show)
        {
            // Only MimiPanel is resized here; the other panels keep the rect set in SetUserInfo.
            DetailParent.FindChild("MimiPanel/ScrollView").GetComponent<UIPanel>().SetRect(0, 50, 1080, 1300);
        }
        else
        {
            DetailParent.FindChild("MimiPanel/ScrollView").GetComponent<UIPanel>().SetRect(0, 0, 1080, 1400);
        }


    }

    /// <summary>
    /// 动态计算位置。
    /// </summary>
    void CalculatePosition()
    {
        #region 逻辑注释
        //选中按钮的父级节点下子节点的个数//根据该个数等宽均分底板的宽度//按钮预设体是x=0的中心点
        //获取选中按钮下的子节点列表
        //根据子节点的个数等宽度计算底板的宽度
        //按钮分布在底板的左，中，右
        //按钮按照顺序坐下而右
        //Info：总底板宽 * 1/3 = 按钮底板宽度
        //Info：按钮底板宽 * 0 = 左侧开始
        //Info：按钮底板宽 * 1 = 中间开始
        //Info：按钮底板宽 * 2 = 右侧开始
        #endregion

        //算出Detail内部子集内容
        int childCounts = DetailParent.childCount;
        // Every panel is collected and hidden, and panel 0 is reactivated afterwards. A second
        // call would add duplicates to panelList.
        for (int i = 0; i < childCounts; i++)
        {
            panelList.Add(DetailParent.GetChild(i));
            DetailParent.GetChild(i).gameObject.SetActive(false);
        }

        //设置按钮背景
        Pressed.width = Bg.width / 3;
        //按钮重置回最左边
        Pressed.transform.localPosition = new Vector3(-Pressed.width, 0, 0);
        //按钮重置回第一个
        panelList[0].gameObject.SetActive(true);


        //设置按钮子集
        for (int i = -1; i < 2; i++)
        {
            //申明临时按钮变量
            Transform btnSub = ButtonParent.GetChild(i + 1);
            //设置名称为索引值
            btnSub.name = i.ToString();
            //算出位置关系
            btnSub.localPosition = new Vector3(Pressed.width * i, 0, 0);
            //设置碰撞体积
            btnSub.GetComponent<BoxCollider>().size = new Vector3(Pressed.width, Pressed.height, 0);

            //绑定点击事件
            EventDelegate.Add(btnSub.GetComponent<UIButton>().onClick,
            delegate
            {
                // Buttons are named "-1", "0" and "1" and placed at Pressed.width times that
                // number. With Bg 1080 wide, Pressed is 360 and the buttons sit at -360, 0 and
                // 360, so parsing the name gives both the highlight x and the tab index.
                int index = int.Parse(UIButton.current.name);
                //算出位置关系
                Pressed.transform.localPosition = new Vector3(Pressed.width * index, 0, 0);


                for (int j = 0; j < panelList.Count; j++)
                {
                    // Panel j matches button index j-1, so button "-1" shows panel 0 and button
                    // "1" shows panel 2; every other panel is hidden.
                    if (index == j - 1)
                    {
                        panelList[j].gameObject.SetActive(true);

                        switch (panelList[j].name)
                        {
                            case "MimiPanel":
                                // Compares the count label set by SetCountInfo. At zero posts,
                                // CacheHandle runs on the MimiScrollViewManager of the current
                                // stack page instead of sending a request.
                                if (this.mimiCount.text == "0")
                                {
                                    MimiScrollViewManager mmManager = MainManagerController.Page.GetStackTransformPage.GetComponentInChildren<MimiScrollViewManager>();
                                    mmManager.CacheHandle();
                                }
                                else
                                {
                                    // Otherwise requests the first 10 posts with maxId "0", again
                                    // on every click of this tab.
                                    GetDownPullByUser("10", "0", uid);
                                }
                                break;
                        }
                    }
                    else
                    {
                        panelList[j].gameObject.SetActive(false);
                    }
                }
            });
        }
    }

    void Start()
    {
        CalculatePosition();
    }
    #endregion


    #region MimiService --Cache
    public void GetDownPullByUser(string num, string maxid, string userid)
    {
        // The overlay on this transform is closed in both the success and the fallback branch.
        ShowSupervise._Instance.ShowCenterLoading(transform);

        BestHTTP.HTTPRequest request = new BestHTTP.HTTPRequest(
        new Uri(MMUtils._MPath.ServerRoot + "downPullByUser"), BestHTTP.HTTPMethods.Post, (req, resp) =>
        {
            bool isLoaded = false;

            if (req.State == BestHTTP.HTTPRequestStates.Finished && resp.IsSuccess)
            {
                isLoaded = true;
            }

            if (isLoaded)
            {
                // The body must be a JSON array; any other body gives a null list that is passed
                // on as is.
                List<object> list = MiniJSON.Json.Deserialize(resp.DataAsText) as List<object>;
                MimiScrollViewManager._SVM.ItemDataCallback(list, true);
            }
            else
            {
                // On failure the same page is read from the local database, using maxid as the
                // bound.
                DataTable dt = DBHelper.Instance.GetMyMimi(userid, num, maxid, true);
                MimiScrollViewManager._SVM.ItemDBDataCallback(dt, true);
            }

            ShowSupervise._Instance.CloseCenterLoading();
        });

        request.AddField("number", num);
        request.AddField("maxId", maxid);
        request.AddField("userId", userid);
        request.AddField("tokenId", User._User.Me.ID);
        request.AddField("token", User._User.Token);

        request.Send();
    }

    /// <summary>
    /// Mirrors GetDownPullByUser with dynamicId and a false flag, and shows no loading overlay.
    /// </summary>
    public void GetUpPullByUser(string dynamicId, string num, string userid)
    {
        BestHTTP.HTTPRequest request = new BestHTTP.HTTPRequest(
            new Uri(MMUtils._MPath.ServerRoot + "upPullByUser"), BestHTTP.HTTPMethods.Post, (req, resp) =>
        {
            bool isLoaded = false;

            if (req.State == BestHTTP.HTTPRequestStates.Finished && resp.IsSuccess)
            {
                isLoaded = true;
            }

            if (isLoaded)
            {
                List<object> list = MiniJSON.Json.Deserialize(resp.DataAsText) as List<object>;
                MimiScrollViewManager._SVM.ItemDataCallback(list, false);
            }
            else
            {
                DataTable dt = DBHelper.Instance.GetMyMimi(userid, num, dynamicId, false);
                MimiScrollViewManager._SVM.ItemDBDataCallback(dt, false);
            }
        });

        request.AddField("dynamicId", dynamicId);
        request.AddField("number", num);
        request.AddField("userId", userid);
        request.AddField("tokenId", User._User.Me.ID);
        request.AddField("token", User._User.Token);

        request.Send();
    }

    void OnSelfDynamicFinishedCallback(BestHTTP.HTTPRequest request, BestHTTP.HTTPResponse response)
    {
        // Checks only the Finished state, not IsSuccess, before parsing.
        if (request.State == BestHTTP.HTTPRequestStates.Finished)
        {
            List<object> list = MiniJSON.Json.Deserialize(response.DataAsText) as List<object>;
            MimiScrollViewManager._SVM.ItemDataCallback(list, true);
        }
    }

    #endregion

    #region 粉丝、关注、Mimi数量信息
    //刷新数据
    void GetDataCount(string userId)
    {
        var request = new BestHTTP.HTTPRequest(
        new Uri(MMUtils._MPath.UserInfoPath + "/getPersonal"), BestHTTP.HTTPMethods.Post, (req, resp) =>
        {

            bool isLoaded = false;
            if (req.State == BestHTTP.HTTPRequestStates.Finished && resp.IsSuccess)
            {
                isLoaded = true;
            }

            if (isLoaded)
            {
                Dictionary<string, object> dict = MiniJSON.Json.Deserialize(resp.DataAsText) as Dictionary<string, object>;
                SetCountInfo(dict);
            }
            else
            {
                // The failure path reads a cached row and uses the DataRow overload of
                // SetCountInfo.
                DataRow dict = DBHelper.Instance.GetDataCount(userId);
                SetCountInfo(dict);
            }

        });
        request.AddField("userId", userId);
        request.AddField("tokenId", User._User.Me.ID);
        request.AddField("token", User._User.Token);

        request.Send();
    }

    /// <summary>
    /// Needs the keys "dynamics", "follows" and "fans". A missing key throws KeyNotFoundException,
    /// and a body that is not a JSON object makes dict null.
    /// </summary>
    void SetCountInfo(Dictionary<string, object> dict)
    {
        //mimi数量,动态数量
        this.mimiCount.text = dict["dynamics"].ToString();
        //关注数量
        this.attentionCount.text = dict["follows"].ToString();
        //粉丝数量
        this.fansCount.text = dict["fans"].ToString();
    }
    #endregion

    #region OtherInfo

    void OnCustomerInfo()
    {
        // NewPage must push the UserInfo page before GetStackTransformPage is read; the page is
        // then filled for uid with editing off.
        MainManagerController.Page.NewPage(PageTable.UserInfo.ToString());
        SelfUserInfoManager selfUI = MainManagerController.Page.GetStackTransformPage.GetComponentInChildren<SelfUserInfoManager>();
        selfUI.SetInfo(uid, false);
    }
    // 显示/隐藏 更多界面
    public void OnFunctionBtnClicked()
    {
        FunctionListPanel.SetActive(!FunctionListPanel.activeSelf);
    }

    // 添加备注按钮 按下
    public void OnAddRemarksBtnClicked()
    {
        // Closes the menu by toggling it, then opens the Remarks page with the current user's
        // data.
        OnFunctionBtnClicked();
        MainManagerController.Page.NewPage(PageTable.Remarks.ToString());
        Remarks remarks = MainManagerController.Page.GetStackTransformPage.GetComponent<Remarks>();
        remarks.Init(ThisUserItem._ThisData);
    }


    #endregion
}
