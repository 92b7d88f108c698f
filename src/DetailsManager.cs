/*
 * Shows one post's detail page with a review, praise or forward list under it. OnEnable reads the
 * page arguments, and OnSetID clears the previous post, lists and menu pages. OnSetDetails then
 * builds the post item from Mimi's cached data, or from a queryDynamic POST whose callback falls
 * back to the local database. Building the item writes its height into _dynamicHeight, which
 * GetReview passes to the list managers as their offset, so a list must not be initialised before
 * the item exists. Button handlers read mimiData, mimiItem, MimiID and UserID when they are
 * clicked.
 */
using UnityEngine;
using System.Collections.Generic;
using BestHTTP;
using MiniJSON;
using System;
using com.velsaNo.CPlayerPrefs;
using System.IO;
public class DetailsManager : MonoBehaviour
{
    public Transform Parent;
    /// <summary>
    /// Selects the visible list by finding a child of Parent named after each ReviewType value, so
    /// every value needs a child with that exact name.
    /// </summary>
    public ReviewType Type = ReviewType.Review;
    private MimiItem mimiItem;
    private MimiData mimiData;
    /// <summary>
    /// Position of the post in Mimi._MimiData: -1 from FindIndex when the post is not cached, then
    /// replaced by AddData's index once server or database data is added.
    /// </summary>
    private int _MimiDataIndex;
    public UIButton btnShare;
    /// <summary>
    /// One-shot switch: when false, the next OnEnable skips OnSetDetails and sets it back to true.
    /// </summary>
    public static bool NeedToSetDetails = true;
    public DNewsManager RManager;
    public DNewsManager PManager;
    public DNewsManager FManager;
    public static DetailsManager _Instance;

    /// <summary>
    /// Height of the post item, set by CreatMimiToObj through its out parameter and reduced in
    /// OnRefreshScollListPos; 920 stands until an item is built.
    /// </summary>
    private int _dynamicHeight = 920;
    private int _dynamicInitedHeight = 920;

    private string MimiID = string.Empty;
    private string UserID = string.Empty;
    private string LastPageName = string.Empty;
    /// <summary>
    /// Menu pages for the share button; cleared in OnSetID and filled by TranMoreMenuPage.
    /// </summary>
    private List<MoreMenuPage> morePage = new List<MoreMenuPage>();

    #region Variable
    public UIButton btnAt;
    /// <summary>
    /// 评论按钮
    /// </summary>
    public UIButton btnComment;
    /// <summary>
    /// 赞按钮
    /// </summary>
    public UIButton btnPraise;
    public Transform line;
    #endregion


    #region Default Function
    void Start()
    {
        _Instance = this;
        // Runs once here, not on every enable.
        CalculatePostion();
    }

    void OnEnable()
    {
        MimiID = MainManagerController.Page.GetArg("id");
        UserID = MainManagerController.Page.GetArg("userId");
        LastPageName = MainManagerController.Page.GetArg("lastPage");
        // An empty userId picks the two-argument overload, which also resets the list positions;
        // UserID then stays empty until a server response sets it.
        if (string.IsNullOrEmpty(UserID))
        {
            OnSetID(MimiID, LastPageName);
        }
        else
        {
            OnSetID(MimiID, UserID, LastPageName);
        }

        if (NeedToSetDetails)
        {
            OnSetDetails(Type);
        }
        else
        {
            NeedToSetDetails = true;
        }
    }

    void OnDisable()
    {
        ShowSupervise._Instance.CloseCenterLoading();
    }

    void OnDestroy()
    {
        // The handlers were passed to the item through CMimiParameter; with no item there is
        // nothing to unsubscribe.
        if (!mimiItem)
            return;
        mimiItem.PraiseHandle -= OnPraiseBtnClicked;
        mimiItem.ReviewHandle -= OnReviewBtnClicked;
        mimiItem.FowardHandle -= OnFowardBtnClicked;
        mimiItem.ReFreshPosHandle -= OnRefreshScollListPos;
    }
    #endregion
    /// <summary>
    /// Lays out the buttons and divider marks from the width of line's texture. For width 400:
    /// btnAt and btnPraise sit at x = ±(100 + 96) = ±196, the marks at ±68, and each button is
    /// floor(132) + 16 = 148 wide; btnComment is resized but not moved.
    /// </summary>
    public void CalculatePostion()
    {
        int width = line.GetComponent<UITexture>().width;

        float xpos = (0.25f * width) + 96;
        float lineXpos = (0.17f * width );
        int btnWidth = Mathf.FloorToInt((0.33f * width)) + 16;

        btnAt.transform.localPosition = new Vector3(-xpos, 54, 0);
        btnPraise.transform.localPosition = new Vector3(xpos, 54, 0);
        line.Find("left").transform.localPosition = new Vector3(-lineXpos, -100, 0);
        line.Find("right").transform.localPosition = new Vector3(lineXpos, -100, 0);
        btnAt.GetComponent<UITexture>().SetDimensions(btnWidth, 108);
        btnPraise.GetComponent<UITexture>().SetDimensions(btnWidth, 108);
        btnComment.GetComponent<UITexture>().SetDimensions(btnWidth, 108);

    }

    #region Set Data
    /// <summary>
    /// Resets the page for a new post when the user ID is known. Unlike the two-argument overload,
    /// it keeps the list positions, empties only the container's item list, and scrolls by 840
    /// instead of 825.
    /// </summary>
    private void OnSetID(string mimiID,string userID, string lastPage)
    {
        ShowSupervise._Instance.ShowCenterLoading(MainManagerController.GetUICamera.transform);

        Mimi._Mimi.TranMimiContainer(MimiType.Details, Parent.gameObject);

		morePage.Clear ();

        RManager.ClearData();
        FManager.ClearData();
        PManager.ClearData();

        if (mimiItem)
        {
            mimiItem.DestroyMimi();
        }
        MimiContainer Container = Mimi._Mimi._MimiContainer.Find((o) => { return o.MimiType == MimiType.Details; });
        Container.MimiItem.Clear();

        // The panel and its clipOffset move by opposite amounts so that the clipping region stays
        // over the same content; the two values must stay paired.
        Parent.parent.localPosition = new Vector3(0, 840, 0);
        Parent.parent.GetComponent<UIPanel>().clipOffset = new Vector2(0, -840);

        MimiID = mimiID;
        UserID = userID;
        LastPageName = lastPage;
        _MimiDataIndex = Mimi._MimiData.FindIndex((o) => { return o.ID == MimiID; });
    }
    private void OnSetID(string mimiID, string lastPage)
    {
        ShowSupervise._Instance.ShowCenterLoading(MainManagerController.GetUICamera.transform);

        Mimi._Mimi.TranMimiContainer(MimiType.Details, Parent.gameObject);
		morePage.Clear ();
        RManager.ClearData();
        FManager.ClearData();
        PManager.ClearData();
        // OnRefreshScollListPos shifts the lists cumulatively, so they return to zero for the new
        // post.
        RManager.transform.localPosition = Vector3.zero;
        PManager.transform.localPosition = Vector3.zero;
        FManager.transform.localPosition = Vector3.zero;

        if (mimiItem)
        {
            mimiItem.DestroyMimi();
        }
        MimiContainer Container = Mimi._Mimi._MimiContainer.Find((o) => { return o.MimiType == MimiType.Details; });
        Container.Clear(false);

        Parent.parent.localPosition = new Vector3(0, 825, 0);
        Parent.parent.GetComponent<UIPanel>().clipOffset = new Vector2(0, -825);

        MimiID = mimiID;
        LastPageName = lastPage;
        _MimiDataIndex = Mimi._MimiData.FindIndex((o) => { return o.ID == MimiID; });
    }

    /// <summary>
    /// Shows the chosen list, then either builds the post from cache and loads the list at once, or
    /// sends the request and leaves both steps to OnGetDetailsFinshed. EventDelegate.Set replaces
    /// earlier delegates, so repeated calls do not stack handlers.
    /// </summary>
    public void OnSetDetails(ReviewType type)
    {
        Type = type;
        foreach (ReviewType item in Enum.GetValues(typeof(ReviewType)))
        {
            Parent.FindChild(item.ToString()).gameObject.SetActive(item == Type);
        }
        try
        {
            mimiData = Mimi._Mimi.GetData(MimiID);

            if (mimiData != null)
            {
                CreateItemToList(mimiData);
                ShowSupervise._Instance.CloseCenterLoading();
                // Runs after CreateItemToList so that the list gets the item's real height as its
                // offset.
                GetReview(Type);
            }
            else
            {
                //Request
                HTTPRequest DetailsRequest = new HTTPRequest(new Uri(MMUtils._MPath.ServerRoot + "queryDynamic"), HTTPMethods.Post, OnGetDetailsFinshed);
                DetailsRequest.AddField("dynamicId", MimiID);
                DetailsRequest.AddField("userId", User._User.Me.ID);
                DetailsRequest.AddField("tokenId", User._User.Me.ID);
                DetailsRequest.AddField("token", User._User.Token);
                DetailsRequest.Send();
            }
        }
        catch (Exception ex)
        {
            UnityEngine.Debug.Log("检测失败:" + ex.Message);
        }

        EventDelegate.Set(btnAt.onClick, () =>
        {

            MainManagerController.Page.NewPage(PageTable.Forward.ToString());
            MainManagerController.Page.GetStackTransformPage.GetComponent<ForwardController>().SetForwardContent(mimiData, mimiItem._UserNameLab.text);
        });

        EventDelegate.Set(btnComment.onClick, () =>
        {
            MainManagerController.Page.NewPage(PageTable.WriteComment.ToString());
            // UserID may still be empty here when the page was opened without userId and the post
            // came from cache.
            MainManagerController.Page.GetStackTransformPage.GetComponent<WriteCommentController>().SetWriteComment(UserID, MimiID, _MimiDataIndex);

        });
        EventDelegate.Set(btnShare.onClick, OnShareBtnClicked);
    }

    /// <summary>
    /// Initialises only the manager for the given type, and only while its IsInitedData is false,
    /// so switching back to a tab reuses the list already loaded.
    /// </summary>
    public void GetReview(ReviewType type)
    {
        switch (type)
        {
            case ReviewType.Review:
                if (RManager.IsInitedData)
                    break;
                RManager.Init(mimiData, _dynamicHeight);
                break;
            case ReviewType.Praise:
                if (PManager.IsInitedData)
                    break;
                PManager.Init(mimiData, _dynamicHeight);
                break;
            case ReviewType.Forward:
                if (FManager.IsInitedData)
                    break;
                FManager.Init(mimiData, _dynamicHeight);
                break;
        }
    }
    /// <summary>
    /// 获取动态详细内容
    /// </summary>
    /// <param name="req"></param>
    /// <param name="resp"></param>
    private void OnGetDetailsFinshed(HTTPRequest req, HTTPResponse resp)
    {
        bool isSuccess = false;
        if (req.State == HTTPRequestStates.Finished && resp.IsSuccess)
        {
            isSuccess = true;
        }
        Dictionary<string, object> _DetailsData = new Dictionary<string, object>();
        ShowSupervise._Instance.CloseCenterLoading();
        if (!isSuccess)
        {
            ShowSupervise._Instance.ShowTip(4);
            _DetailsData = DBHelper.Instance.GetMimiByID(MimiID);
        }
        else
        {
            if (resp.DataAsText == "null")
            {
                ShowSupervise._Instance.ShowTip(3);
                Invoke("BackToLastPage", 1);
                return;
            }
            else
            {
                // A body that is not a JSON object gives null here, so the next step throws and
                // the catch shows tip 6.
                _DetailsData = Json.Deserialize(resp.DataAsText) as Dictionary<string, object>;
            }
        }
        try
        {

            CreateItemToList(_DetailsData, !isSuccess);
            // This is where UserID gets filled when the page was opened without userId.
            UserID = _DetailsData["userId"].ToString();
            GetReview(Type);

        }
        catch
        {

            UnityEngine.Debug.Log("加载失败");
            ShowSupervise._Instance.ShowTip(6);
        }
    }

    /// <summary>
    /// Called by name through Invoke, so renaming it breaks that call.
    /// </summary>
    private void BackToLastPage()
    {
        ShowSupervise._Instance.CloseTip();
        MainManagerController.Page.RemovePageFromStack();
    }

    /// <summary>
    /// Registers the author with User and adds the post to Mimi. The returned index then feeds the
    /// item, _MimiDataIndex and mimiData. Setting fromDB skips the "id" copy.
    /// </summary>
    private void CreateItemToList(Dictionary<string, object> itemDict, bool fromDB)
    {
        if (!fromDB)
        {
            // Dictionary.Add throws if server data already has an "id" key, and the caller's catch
            // then shows tip 6.
            itemDict.Add("id", itemDict["userId"]);
        }
        User._User.AddUserData(itemDict, false);


        int Index = Mimi._Mimi.AddData(itemDict["ID"].ToString(), "-1", itemDict, false);
        var param = new CMimiParameter();
        param.mimiItemIndex = 0;
        param.mimiIndex = Index;
        param.mimiType = MimiType.Details;
        param.reviewHandle = OnReviewBtnClicked;
        param.praiseHandle = OnPraiseBtnClicked;
        param.forwardHandle = OnFowardBtnClicked;
        param.ReFreshPosHandle = OnRefreshScollListPos;

        mimiItem = Mimi._Mimi.CreatMimiToObj(param, out _dynamicHeight);
        _MimiDataIndex = Index;

        mimiData = Mimi._MimiData[_MimiDataIndex];

        mimiItem.SetData();
        MainManagerController.Page.SetOriginalTitle(PageTable.Details.ToString(), mimiItem._UserNameLab.text);
        BasicPager.masterPage._Title.text = mimiItem._UserNameLab.text;
        // The label shows one of two texts, chosen by whether the current user has already praised
        // the post.
        btnPraise.GetComponentInChildren<UILabel>().text = mimiItem._thisData.IsPraise ? "取消赞" : "点赞";
        EventDelegate.Set(btnPraise.onClick, mimiItem.OnTypeDetailPraiseClicked);


        TranMoreMenuPage();
    }
    private void CreateItemToList(MimiData mimiData)
    {
        var param = new CMimiParameter();
        param.mimiItemIndex = 0;
        param.mimiIndex = _MimiDataIndex;
        param.mimiType = MimiType.Details;
        param.reviewHandle = OnReviewBtnClicked;
        param.praiseHandle = OnPraiseBtnClicked;
        param.forwardHandle = OnFowardBtnClicked;
        param.ReFreshPosHandle = OnRefreshScollListPos;
        mimiItem = Mimi._Mimi.CreatMimiToObj(param, out _dynamicHeight);

        mimiItem.SetData();
        MainManagerController.Page.SetOriginalTitle(PageTable.Details.ToString(), mimiItem._UserNameLab.text);
        BasicPager.masterPage._Title.text = mimiItem._UserNameLab.text;
        btnPraise.GetComponentInChildren<UILabel>().text = mimiItem._thisData.IsPraise ? "取消赞" : "点赞";
        EventDelegate.Set(btnPraise.onClick, mimiItem.OnTypeDetailPraiseClicked);
        // Added after Set, so it follows mimiItem's own handler in onClick, then reads IsPraise to
        // add or remove the user's entry in the praise list.
        EventDelegate.Add(btnPraise.onClick, OnDetailPraiseBtnClicked);

        TranMoreMenuPage();
    }

    /// <summary>
    /// Builds an action page and a share page. The action page offers delete for the current user's
    /// own post and report otherwise, plus collect or uncollect. The share page holds four targets
    /// that all call OnShare. Entries are appended without clearing, so morePage depends on
    /// OnSetID's clear.
    /// </summary>
    private void TranMoreMenuPage()
    {
        MoreMenuPage actionPage = new MoreMenuPage();
        actionPage.Title = string.Empty;
        actionPage.MData = new List<MoreData>();
        if (mimiItem._thisData.UserID == User._User.Me.ID)
        {
            actionPage.MData.Add(new MoreData("btn_pdelete_normal", "delete", "删除", mimiItem.MimiItem_Delete));
        }
        else
        {
            actionPage.MData.Add(new MoreData("btn_pjubao_normal", "report", "举报", mimiItem.MmItem_Report));
        }


        // Uncollect appears only when the page came from Favorite and the post is in the
        // MyCollection container. It pops this page, then deletes the collection through that
        // container's matching item.
        if (LastPageName == "Favorite" && Mimi._Mimi.ExistThisMimi(MimiType.MyCollection, mimiItem._MimiID, "-1"))
        {
            actionPage.MData.Add(new MoreData("btn_pshouchang_normal", "collection", "取消收藏", () =>
                {
                    MainManagerController.Page.RemovePageFromStack();
                    MimiItem item = Mimi._Mimi._MimiContainer.Find((o) => { return o.MimiType == MimiType.MyCollection; })
                                             .MimiItem.Find((o) => { return o._MimiID == mimiItem._MimiID; });
                    item.MmItem_DeleteCollection();
                }));
        }
        else
        {
            actionPage.MData.Add(new MoreData("btn_pshouchang_normal", "collection", "收藏", mimiItem.MmItem_Collection));
        }

        MoreMenuPage sharePage = new MoreMenuPage();
        sharePage.Title = "分享到";
        sharePage.MData = new List<MoreData>
        {
            new MoreData("btn_weixin_normal",	"wechat",	"微信好友",	OnShare),
            new MoreData("btn_pyq_normal",		"moment",	"朋友圈",	OnShare),
            new MoreData("btn_qq_normal",		"qq",	    "QQ好友",	OnShare),
            new MoreData("btn_qzone_normal",	"qqzone",	"QQ空间",	OnShare)
        };
        morePage.Add(actionPage);
        morePage.Add(sharePage);

    }

    #endregion
    #region Event
    /// <summary>
    /// When the item's height changes by moveHeight, the offset shrinks by that amount and the
    /// lists move up by it. With moveHeight 100, an offset of 920 becomes 820 and each list's y
    /// grows by 100.
    /// </summary>
    public void OnRefreshScollListPos(string ID, MimiType type, int moveHeight)
    {
        _dynamicHeight -= moveHeight;
        RManager.transform.localPosition += new Vector3(0, moveHeight, 0);
        PManager.transform.localPosition += new Vector3(0, moveHeight, 0);
        FManager.transform.localPosition += new Vector3(0, moveHeight, 0);
    }

    /// <summary>
    /// The three tab handlers differ only in the type they select, and they do not read their
    /// parameters.
    /// </summary>
    private void OnPraiseBtnClicked(string id)
    {
        Type = ReviewType.Praise;
        foreach (ReviewType item in Enum.GetValues(typeof(ReviewType)))
        {
            Parent.FindChild(item.ToString()).gameObject.SetActive(item == Type);
        }
        GetReview(Type);
    }
    private void OnReviewBtnClicked(MimiItem mimiItem)
    {
        Type = ReviewType.Review;
        foreach (ReviewType item in Enum.GetValues(typeof(ReviewType)))
        {
            Parent.FindChild(item.ToString()).gameObject.SetActive(item == Type);
        }
        GetReview(Type);
    }
    private void OnFowardBtnClicked(MimiItem mimiItem)
    {
        Type = ReviewType.Forward;
        foreach (ReviewType item in Enum.GetValues(typeof(ReviewType)))
        {
            Parent.FindChild(item.ToString()).gameObject.SetActive(item == Type);
        }
        GetReview(Type);
    }
    /// <summary>
    /// Mirrors a praise toggle without reloading the list. A now-praised post gets an entry built
    /// from the current user's profile, with commentId "-1" and the local time; otherwise the
    /// user's entry is removed by ID.
    /// </summary>
    private void OnDetailPraiseBtnClicked()
    {
        if (mimiItem)
        {
            if (mimiItem._thisData.IsPraise)
            {

                Dictionary<string, object> dictionary = new Dictionary<string, object>();
                dictionary.Add("commentId", "-1");
                dictionary.Add("sex", User._User.Me.Sex);
                dictionary.Add("userId", User._User.Me.ID);
                dictionary.Add("nickname", User._User.Me.NickName);
                dictionary.Add("head", User._User.Me.HeadUrl);
                dictionary.Add("createtime", DateTime.Now);
                PManager.AddItem(dictionary);
            }
            else
            {
                PManager.RemoveItem(User._User.Me.ID);
            }
        }
    }

    #endregion

    #region MoreBtn
    void OnShareBtnClicked()
    {
        ShowSupervise._Instance.ShowMoreMenuPage(morePage);
    }

    /// <summary>
    /// Saves the marker's first preview texture as a PNG at one fixed path, overwritten on each
    /// share. It then shares it with the title, the first marker URL plus a suffix chosen by IsLBS,
    /// the author name and UserID. UIButton.current.name tells which menu button started the share.
    /// </summary>
    void OnShare()
    {      
		File.WriteAllBytes(Application.persistentDataPath+"/MMShare.png",Mimi._Mimi.GetMimiMarker(mimiData.OriginalID,mimiData.UID).PreviewTex[0].EncodeToPNG());
		string watermark = MMTypeSupervise.IsLBS(mimiData.Type)? "?imageView2/2/w/376" : "?imageView2/2/w/376|watermark/1/image/aHR0cDovL21pbWlvdGhlci5hcm1pbWkuY29tL3RlbGxtZVdhdGVyTU0ucG5n/dissolve/100/gravity/Center/dx/0/ws/0.5";
		ShareData shareContent = new ShareData(mimiData.Title, Application.persistentDataPath+"/MMShare.png", mimiData.MarkerUrl [0] + watermark, mimiItem._UserNameLab.text, UserID, ShareType.Mimi, UIButton.current.name);
		MMUtils._TPSup.ShareContent(shareContent);
    }

    #endregion
}
