/*
 * Shows an activity's detail page. Init clears the view and posts a content request;
 * On_GetActivityContent_Finshed parses the JSON reply into mActivity and a rebuilt MiPackage,
 * saves changed entries to the database and works out a state code, and FillData then fills the
 * labels, the cover preview, the marker thumbnail strip and the start button. The start button
 * queues a DownloadSupervise for every file that is missing locally, and ToAR runs when that
 * finishes or when nothing is missing. Downloader is the one shared in-flight download; re-init,
 * disable, cancel and a refresh that finds changed content all stop it and clear it. Pull-down
 * refresh sends the same request again.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using BestHTTP;
using MiniJSON;

public class MiActivityDetails : MonoBehaviour//活动详情
{
    #region 初始化


    /// <summary>
    /// Suffix appended to a marker URL when fetching the small preview shown in the thumbnail
    /// strip; the full-size marker download in Download_MiPackAsset uses a different suffix.
    /// </summary>
    private const string PreviewMarkerZoomStr = "?imageView2/2/w/376";

    /// <summary>
    /// Set in Awake, so it refers to the most recently awakened instance.
    /// </summary>
    public static MiActivityDetails _Instance;
    public GameObject _UIObj;
    MMAcitivty mActivity;

    public UITexture _Preview;//封面大图
    public UITexture _Image;//基本型 活动施行地图
    public Transform _Marker;//AR识别图片列表
    public Transform _MarkerGroup;//AR识别图片列表

    public Transform _IntroduceTran;

    public UIButton _Btn_Start;
    public UIButton _Btn_Cancel;
    public UITexture _Progress;//进度条

    public ScrollviewSupervise _ScrollviewSuperviseCtrl;//下拉刷新组件

    public UIButton _Btn_Share;//分享按钮

    /// <summary>
    /// Set true by Init and false at the end of FillData, so the first response always fills
    /// labels, preview and markers even when nothing changed on the server.
    /// </summary>
    private bool IsFirst = true;

    #region AR识别区间参数
    UIScrollView _MarkerScrollViewPanel;
    UIDragScrollView _MarkerGroupScrollView;
    BoxCollider _MarkerGroupCollider;
    #endregion

    #region 文本参数
    UILabel _timeLbl;//时间文本
    UILabel _addressLbl;//地点文本
    UILabel _numbersLbl;//参与人数文本
    UILabel _contentLbl;//活动内容、主题文本
    UILabel _nameLbl;//标题文本
    #endregion

    #region 界面封面及活动标志范围
    /// <summary>
    /// Target sizes handed to Globe.SetUITexureStretch: 1030x400 for the cover, 400x400 for each
    /// marker thumbnail (the marker height also sets the strip collider height).
    /// </summary>
    Vector2 _PreviewViewVec;
    Vector2 _MarkerViewVec;
    #endregion

    /// <summary>
    /// Placeholder texture captured from the preview as set in the scene; Init and
    /// MarkerTran_Handle reset textures to it.
    /// </summary>
    Texture _NullTex;
    #endregion

    #region 内容分享参数
    List<MoreMenuPage> morePage = new List<MoreMenuPage>();
    /// <summary>
    /// Rebuilt on every Init as LocalActivity + activity ID + "/image/cover.mimi"; OnShare only
    /// acts when this file exists.
    /// </summary>
    StringBuilder SharePreviewPathder;
    #endregion

    #region 活动下载参数
    /// <summary>
    /// Non-null only while a package download runs; every completion, failure, cancel and refresh
    /// path sets it back to null.
    /// </summary>
    DownloadSupervise Downloader = null;
    #endregion

    void OnEnable()
    {
        // Subscribed only while enabled, so a hidden page does not react to pull-down refresh.
        _ScrollviewSuperviseCtrl.pullDown += PullDown;
    }
    void OnDisable()
    {
        _ScrollviewSuperviseCtrl.pullDown -= PullDown;
        // Leaving the page mid-download goes through the cancel handler, which also schedules the
        // progress bar reset.
        if (Downloader != null)
        {
            On_BtnCancel_Clicked();
        }
    }

    void PullDown()
    {
        // Reuses the Init request; mActivity must already have been set by Init.
        Get_Conent_FromSever();
    }
    void OnPullActionEnd()
    {
        // Ends the pull animation; called after every response, successful or not.
        _ScrollviewSuperviseCtrl.OnPullActionEnd();
    }

    void Awake()
    {
        _Instance = this;

        // Must run before any Init, because Init resets both textures to this captured value.
        _NullTex = _Preview.mainTexture;

        _PreviewViewVec = new Vector2(1030, 400);
        _MarkerViewVec = new Vector2(400, 400);

        // Labels are found by child name under _IntroduceTran; a missing child makes GetComponent
        // fail here.
        _timeLbl = _IntroduceTran.FindChild("Time").GetComponent<UILabel>();
        _addressLbl = _IntroduceTran.FindChild("Address").GetComponent<UILabel>();
        _numbersLbl = _IntroduceTran.FindChild("Numbers").GetComponent<UILabel>();
        _contentLbl  = _IntroduceTran.FindChild("Content").GetComponent<UILabel>();
        _nameLbl = _IntroduceTran.FindChild("Name").GetComponent<UILabel>();

        EventDelegate.Set(_Btn_Share.onClick, On_BtnShare_Clicked);

        //暂时关闭分享按钮
        //当前版本废除分享功能
        _Btn_Share.gameObject.SetActive(false);

        // The drag script is added at runtime and turned on or off by MarkerLoad_Finished
        // depending on how wide the strip grows; the scroll view is expected on the group's
        // parent.
        _MarkerGroupScrollView = _MarkerGroup.gameObject.AddComponent<UIDragScrollView>();
        _MarkerScrollViewPanel =_MarkerGroup.parent.GetComponent<UIScrollView>();
        _MarkerGroupCollider = _MarkerGroup.GetComponent<BoxCollider>();

        TranShareMenuPage();
    }

    /// <summary>
    /// 初始化材料，进入名图活动详情界面时初始化
    /// </summary>
    /// <param name="mactivity">Mactivity.</param>
    public void Init(MMAcitivty mactivity)
    {
        IsFirst = true;
        // Scrolls the marker strip back to its start so a previous activity's offset does not
        // carry over.
        _MarkerScrollViewPanel.transform.localPosition = Vector3.zero;
        _MarkerScrollViewPanel.panel.clipOffset = Vector2.zero;
        if (Downloader != null)
        {
            // Stops any download from a previously opened activity before its progress can show on
            // this one.
            Downloader.Stop();
        }
        Downloader = null;
        _Progress.fillAmount = 0;

        mActivity = mactivity;
        _nameLbl.text = string.Empty;
        _numbersLbl.text = string.Empty;
        _timeLbl.text = string.Empty;
        _addressLbl.text = string.Empty;
        _contentLbl.text = string.Empty;
        _Marker.gameObject.SetActive(false);
        // Both textures fall back to the placeholder at cover size until FillData loads real
        // images.
        _Image.mainTexture = _Preview.mainTexture = _NullTex;
        _Image.width = _Preview.width = (int)_PreviewViewVec.x;
        _Image.height = _Preview.height = (int)_PreviewViewVec.y;
        // Closed in the response handler whether the request succeeds or fails.
        ShowSupervise._Instance.ShowCenterLoading(base.transform);

        Get_Conent_FromSever();

        // EventDelegate.Set replaces existing listeners, so calling Init repeatedly does not stack
        // handlers.
        EventDelegate.Set(_Btn_Start.onClick, On_BtnStart_Clicked);
        EventDelegate.Set(_Btn_Cancel.onClick, On_BtnCancel_Clicked);

        SharePreviewPathder = new StringBuilder(MMUtils._MPath.LocalActivity);
        SharePreviewPathder.Append(mActivity.ID);
        SharePreviewPathder.Append("/image/cover.mimi");
    }

    /// <summary>
    /// 网络层获取活动详情数据
    /// </summary>
    void Get_Conent_FromSever()
    {
        // Posts the activity id; the reply arrives asynchronously in
        // On_GetActivityContent_Finshed.
        HTTPRequest postReq = new HTTPRequest(new Uri(MMUtils._MPath.ActivityPath + "queryActivityContent"), HTTPMethods.Post, On_GetActivityContent_Finshed);
        postReq.AddField("id",mActivity.ID);
        postReq.Send();
    }
    void On_GetActivityContent_Finshed(HTTPRequest req, HTTPResponse resp)
    {
        bool isResult = false;

        // Only a Finished request with a success status counts; error, timeout and abort states
        // fall through to the network error tip.
        switch (req.State)
        {
            case HTTPRequestStates.Finished:
                if (resp.IsSuccess)// 200 OK
                {
                    isResult = true;
                }
                break;
        }

        if (isResult)
        {
            // The reply must be a JSON array whose first element is the activity object; an empty
            // or non-array reply throws here.
            List<object> list = Json.Deserialize(resp.DataAsText) as List<object>;

            Dictionary<string, object> data = list[0] as Dictionary<string, object>;

            bool isDUpdate = false;//条目数据刷新判定
            bool isMUpdate = false;//识别包刷新判定
            // A changed updateDate rebuilds the activity from its header fields and tells the list
            // page, and isDUpdate makes FillData reload the title, labels and cover.
            if (mActivity.UDate != data["updateDate"].ToString())
            {
                isDUpdate = true;
                mActivity = new MMAcitivty(data["id"].ToString(), data["name"].ToString(), data["partakeCount"].ToString(), DateTime.Parse(data["startTime"].ToString()), DateTime.Parse(data["stopTime"].ToString()), data["coverImage"].ToString(), data["updateDate"].ToString());
                MiActivity._Instance.On_Data_Refresh(mActivity);
            }

            // Detail fields are copied on every response, changed or not.
            mActivity.Score = data["score"].ToString();
            mActivity.Address = data["address"].ToString();
            mActivity.Introduce = data["remark"].ToString();
            mActivity.Preview = data["maxImage"].ToString();
            mActivity.Image = data["screenshot"].ToString();
            mActivity.Participants = data["partakeCount"].ToString();

            // Entry count before this response; it is read after any rebuild above and compared
            // with the new pack to catch added or removed entries.
            int cCount = 0;
            if (mActivity.MPack.Content != null)
            {
                cCount = mActivity.MPack.Content.Count;
            }

            // -2 means no entry seen yet, 0 means at least one entry was added, and otherwise it
            // holds an IsExpired result from a skipped entry. For example, a Game entry returning
            // 1 sets 1, then a later non-Game entry returning -1 replaces it with -1, so the
            // button shows the not-started sprite.
            int state = -2;
            List<object> alist = data["activityContentList"] as List<object>;
            if (alist.Count > 0)
            {
                Dictionary<string, object> first = alist[0] as Dictionary<string, object>;
                // The pack starts with the first entry's contentType, but the loop overwrites Type
                // per entry, so it ends with the last entry's type.
                MiPackage pack = new MiPackage(first["contentType"].ToString());

                for (int i = 0; i < alist.Count; i++)
                {
                    Dictionary<string, object> cdata = alist[i] as Dictionary<string, object>;

                    DateTime cStartTime = DateTime.Parse(cdata["startTime"].ToString());
                    DateTime cStopTime = DateTime.Parse(cdata["stopTime"].ToString());
                    pack.Type = cdata["contentType"].ToString();

                    // Game entries are skipped only when IsExpired returns 1; any other result
                    // falls through and is added. Other entries are added only when it returns 0.
                    if (cdata["type"].ToString() == "Game")
                    {
                        if (MMUtils._MTime.IsExpired(DateTime.Now, cStartTime, cStopTime) == 1)
                        {
                            state = 1;
                            continue;
                        }
                    }
                    else
                    {
                        int curState = MMUtils._MTime.IsExpired(DateTime.Now, cStartTime, cStopTime);
                        if (curState != 0)
                        {
                            if (state == -2 || state == 1)
                            {
                                state = curState;
                            }
                            continue;
                        }
                    }

                    state = 0;

                    MiPackageContent content = new MiPackageContent();
                    content.ID = cdata["id"].ToString();
                    content.Marker = cdata["discernImg"].ToString();
                    content.WebPage = cdata["webPage"].ToString();
                    content.WebIcon = cdata["webIcon"].ToString();

                    AddressData address = new AddressData();
                    address.Details = cdata["address"].ToString();
                    address.Longitude = cdata["longitude"].ToString();
                    address.Latitude = cdata["latitude"].ToString();
                    content.Address = address;
                    content.StartTime = cStartTime;
                    content.EndTime = cStopTime;

                    content.CList = new List<MiPackageContentList>();
                    MiPackageContentList cList;
                    cList = new MiPackageContentList();
                    // Chooses the download URL by platform: the "ios" field on iPhone, the
                    // "android" field everywhere else, including the editor.
                    cList.Content = cdata[Application.platform == RuntimePlatform.IPhonePlayer ? "ios" : "android"].ToString();
                    cList.Type = cdata["type"].ToString();
                    cList.FileName = cdata["modelName"].ToString();
                    cList.Scale = Vector3.one;//暂时弃用缩放参数
                    cList.Extend = cdata["smallClass"].ToString();

                    // One folder per entry holds all of its files. For activity A7 and content C3
                    // it is LocalActivity/A7/miPackage/C3/, holding C3_M.mimi, C3_P.mimi and
                    // C3_W.mimi plus the content file.
                    StringBuilder LocalMarkerder = new StringBuilder(MMUtils._MPath.LocalActivity);
                    LocalMarkerder.Append(mActivity.ID);
                    LocalMarkerder.Append("/miPackage/");
                    LocalMarkerder.Append(content.ID);
                    LocalMarkerder.Append("/");
                    cList.LocalContentPath = LocalMarkerder.ToString();

                    // Video is saved as .mp4 on iPhone and .mimi elsewhere, Audio as .mp3, and any
                    // other type as .mimi.
                    if (MMTypeSupervise.IsVideo(cList.Type))
                        cList.LocalContentName = content.ID + (Application.platform == RuntimePlatform.IPhonePlayer ? ".mp4" : ".mimi");
                    else if (cList.Type == "Audio")
                        cList.LocalContentName = content.ID + ".mp3";
                    else
                        cList.LocalContentName = content.ID + ".mimi";

                    content.LocalMarkerPath = LocalMarkerder.ToString();
                    content.LocalMarkerName = content.ID + "_M.mimi";
                    content.LocalPreviewName = content.ID + "_P.mimi";
                    content.LocalWebIcon = content.ID + "_W.mimi";
                    content.CList.Add(cList);

                    LocalMarkerder.Append(content.ID);
                    LocalMarkerder.Append(".mimi");

                    pack.Content.Add(content);

                    //执行数据库操作
                    DataRow amiPackage = DBHelper.Instance.GetMiPackage(pack.Type, mActivity.ID, content.ID);

                    // An entry counts as changed when it has no stored row or its stored
                    // updateDate differs. Its whole folder is then deleted so the marker, preview
                    // and content are fetched again, any running download is stopped, and the new
                    // JSON is saved.
                    bool isContentUDate = amiPackage.Count == 0 || (amiPackage.Count >= 0 && amiPackage["updateDate"].ToString() != cdata["updateDate"].ToString());
                    if (isContentUDate)
                    {
                        isMUpdate = true;
                        //删除旧文件
                        if (Directory.Exists(cList.LocalContentPath))
                        {
                            Directory.Delete(cList.LocalContentPath, true);
                        }
                        //停止下载
                        if (Downloader != null)
                        {
                            Downloader.Stop();
                            Downloader = null;
                        }

                        DBHelper.Instance.SaveMiPackage(pack.Type, cdata);
                    }
                }

                // The pack holds only the entries that passed the time checks above.
                mActivity.MPack = pack;
            }
            else
            {
                // With an empty content list, MPack keeps its previous value and the state is 1.
                state = 1;
            }


            //处于下载和下载完将要触发下载再次触发操作
            if (!isMUpdate)
            {
                if (mActivity.MPack.Content != null)
                {
                    if (cCount != mActivity.MPack.Content.Count)
                    {
                        isMUpdate = true;
                        //停止下载
                        if (Downloader != null)
                        {
                            Downloader.Stop();
                            Downloader = null;
                        }
                    }
                }
            }

            FillData(state, isDUpdate, isMUpdate);
        }
        else
        {
            ShowSupervise._Instance.ShowTip(ShowTipType.DefaultNetworkError);
        }

        // Both indicators are closed on success and on failure.
        ShowSupervise._Instance.CloseCenterLoading();
        OnPullActionEnd();
    }

    void FillData(int state, bool isDUpdate, bool isMUpdate)
    {
        if (isDUpdate)
        {
            // The page title follows the activity name only when the activity data changed.
            BasicPager.masterPage._Title.text = mActivity.Name;
            MainManagerController.Page.SetOriginalTitle(PageTable.MiActivityDetails.ToString(), mActivity.Name);
        }
        // Cached images live in LocalActivity/<id>/image/; the cover preview is cached there as
        // preview.mimi.
        StringBuilder imagePath = new StringBuilder(MMUtils._MPath.LocalActivity);
        imagePath.Append(mActivity.ID);
        imagePath.Append("/image/");

        //展示文本
        if (IsFirst || isDUpdate)
        {
            _nameLbl.text = mActivity.Name;
            _numbersLbl.text = mActivity.Participants;
            _timeLbl.text = mActivity.StartTime.ToString("yyyy.MM.dd") + "-" + mActivity.EndTime.ToString("yyyy.MM.dd");
            _addressLbl.text = mActivity.Address;
            _contentLbl.text = mActivity.Introduce;
            
            if (isDUpdate || System.IO.File.Exists(imagePath.ToString() + "preview.mimi") == false)
            {
                if (!string.IsNullOrEmpty(mActivity.Preview))
                {
                    Task preview = new Task(PhotoController.Instance.LoadTexture(mActivity.Preview + "?imageView2/2/w/1024", imagePath.ToString(), "preview.mimi", _Preview, delegate()
                    {
                        Globe.SetUITexureStretch(_Preview, _PreviewViewVec);
                    }, null, false));
                }
            }
            else
            {
                Task preview = new Task(PhotoController.Instance.LoadTexture("file:///" + imagePath.ToString() + "preview.mimi", _Preview, delegate() {
                    Globe.SetUITexureStretch(_Preview, _PreviewViewVec);
                }, null, false));
            }
        }

        //图片识别体展示
        if (IsFirst || isMUpdate)
        {
            // The strip is shown only for a non-LBS package with entries, placed 320 units below
            // the bottom of the content label (label y minus its height).
            if(mActivity.MPack.Content!=null&&mActivity.MPack.Content.Count > 0&&MMTypeSupervise.IsLBS(mActivity.MPack.Type)==false)
            {
                _Marker.gameObject.SetActive(true);
                _Marker.localPosition = new Vector3(0, _contentLbl.transform.localPosition.y - _contentLbl.height - 320, 0);
                MarkerGroup_Handle(imagePath);
            }
            else
            {
                _Marker.gameObject.SetActive(false);
            }
        }

        //活动按钮状态 执行文本提示
        switch (state)
        {
            // In C# the position of default among the cases does not matter: 0 enables the button,
            // -1 shows the not-started sprite, and every other value shows the ended sprite.
            case 0:
                _Btn_Start.enabled = true;
                _Btn_Start.normalSprite = "btn_ksty_normal";
                break;
            default:
                _Btn_Start.enabled = false;
                _Btn_Start.normalSprite = "btn_huodongend_normal";
                break;
            case -1:
                _Btn_Start.enabled = false;
                _Btn_Start.normalSprite = "btn_weikaishi_normal";
                break;
        }

        IsFirst = false;
    }

    /// <summary>
    /// 图片捆绑体处理
    /// </summary>
    /// <param name="_ImagePathder">Image path.</param>
    void MarkerGroup_Handle(StringBuilder _ImagePathder)
    {
        // Starts the sequential thumbnail chain; the loop below then hides children left over from
        // an activity with more entries.
        Marker_Download(0, _ImagePathder);

        for (int i = mActivity.MPack.Content.Count; i < _MarkerGroup.childCount; i++)
        {
            _MarkerGroup.GetChild(i).gameObject.SetActive(false);
        }
    }

    void Marker_Download(int index, StringBuilder _ImagePathder)
    {

        int count = mActivity.MPack.Content.Count;


        // The chain ends once index reaches the entry count.
        if (index < count)
        {
            MiPackageContent content = mActivity.MPack.Content[index];

            // Thumbnails load one after another because MarkerTran_Handle places each one from the
            // previous child's width, which is final only after that child has been stretched.
            Transform markerTran = MarkerTran_Handle(index);
            UITexture marker = markerTran.GetComponent<UITexture>();

            // Without a cached _P preview, the small marker image is downloaded and saved;
            // otherwise the cached file is read. The success and failure callbacks both continue
            // the chain, so one failed image does not stop the rest.
            if (System.IO.File.Exists(content.LocalMarkerPath + content.LocalPreviewName) == false)
            {
                Task markerTask = new Task(PhotoController.Instance.LoadTexture(content.Marker + PreviewMarkerZoomStr, content.LocalMarkerPath, content.LocalPreviewName, marker,
                delegate()
                {
                    MarkerLoad_Finished(markerTran, marker, index, _ImagePathder);
                },
                delegate()
                {
                    MarkerLoad_Finished(markerTran, marker, index, _ImagePathder);
                }, false));
            }
            else
            {
                Task markerTask = new Task(PhotoController.Instance.LoadTexture("file:///" + content.LocalMarkerPath + content.LocalPreviewName, marker,
                    delegate()
                    {
                        MarkerLoad_Finished(markerTran, marker, index, _ImagePathder);
                    },
                    delegate()
                    {
                        MarkerLoad_Finished(markerTran, marker, index, _ImagePathder);
                    },
                    false));
            }
        }
    }
    void MarkerLoad_Finished(Transform markerTran, UITexture marker, int index, StringBuilder _ImagePathder)
    {
        // Stretching before the next call fixes this width, which the next item's position uses.
        Globe.SetUITexureStretch(marker, _MarkerViewVec);

        Marker_Download(index = index + 1, _ImagePathder);

        // Right edge of this thumbnail. Past 1050 the strip becomes draggable and the collider
        // spans it from Bound_Left: an edge of 1260 gives center x 660 and size 1260x400. Each
        // later call overwrites this, so the last thumbnail decides.
        float markerSizeX = (markerTran.localPosition.x + marker.width);
        if (markerSizeX > Bound_Width)
        {
            _MarkerGroupScrollView.enabled = true;
            _MarkerGroupCollider.center = new Vector3(markerSizeX / 2 + Bound_Left, 0, 0);
            _MarkerGroupCollider.size = new Vector3(markerSizeX, _MarkerViewVec.y, 0);
        }
        else
        {
            _MarkerGroupScrollView.enabled = false;
        }
    }
    float Bound_Left = 30;
    float Bound_Width = 1050;
    Transform MarkerTran_Handle(int index)
    {
        int count = _MarkerGroup.childCount;

        Transform markerTran;
        float space = 20;

        //并新增对象并设置锚点关系
        if (index >= count)
        {
            // With more entries than children, child 0 is cloned and placed 20 units right of the
            // previous one: a previous item at x 0 and 400 wide puts the new one at x 420.
            markerTran = (Transform)Instantiate(_MarkerGroup.GetChild(0));
            markerTran.name = index.ToString();
            markerTran.parent = _MarkerGroup;
            markerTran.localPosition = _MarkerGroup.GetChild(index - 1).localPosition + new Vector3(space + _MarkerGroup.GetChild(index - 1).GetComponent<UITexture>().width, 0, 0);
            markerTran.localRotation = Quaternion.Euler(Vector3.zero);
            markerTran.localScale = Vector3.one;
        }
        else
        {
            markerTran = _MarkerGroup.GetChild(index);
            markerTran.gameObject.SetActive(true);
            markerTran.name = index.ToString();
            //规避首位锚点改变
            if (index != 0)
            {
                markerTran.localPosition = _MarkerGroup.GetChild(index - 1).localPosition + new Vector3(space + _MarkerGroup.GetChild(index - 1).GetComponent<UITexture>().width, 0, 0);
            }
        }
        // Resets the texture to the placeholder until the new image arrives.
        markerTran.GetComponent<UITexture>().mainTexture = _NullTex;
        Globe.SetUITexureStretch(markerTran.GetComponent<UITexture>());

        return markerTran;
    }


    void On_BtnStart_Clicked()
    {
        // Without a package there is nothing to download or open.
        if (mActivity.MPack.Content == null)
        {
            return;
        }

        Download_MiPackAsset();
    }

    void On_BtnCancel_Clicked()
    {
        if (mActivity.MPack.Content == null)
        {
            return;
        }
        // The progress reset and button swap are delayed 0.2 s; the refresh path may already have
        // stopped and cleared the download.
        Invoke("On_SetLoadingProgress", 0.2f);//防止进度条在0.2s内跳变
        //下拉刷新发现更新时已停下并清空了下载
        if (Downloader != null) Downloader.Stop();
        Downloader = null;
    }
    void On_SetLoadingProgress()
    {
        _Progress.fillAmount = 0;
        _Btn_Start.gameObject.SetActive(true);
        _Btn_Cancel.gameObject.SetActive(false);
    }

    void Download_MiPackAsset()//进行素材下载操作
    {
        // Finish clears Downloader and opens AR, failure shows a tip, and progress drives the
        // bar's fill.
        DownloadSupervise mDown = new DownloadSupervise(delegate()
        {
            Debug.Log("ARDownloadFinished");
            Invoke("On_SetLoadingProgress", 0.2f);//防止进度条在0.2s内跳变
            Downloader = null;
            ToAR();
        },
        delegate()
        {
            Debug.Log("ARDownloadFailed");
            Invoke("On_SetLoadingProgress", 0.2f);//防止进度条在0.2s内跳变
            ShowSupervise._Instance.ShowTip(ShowTipType.DownloadAssetFaild);
            Downloader = null;
        },
        delegate(float value)
        {
            _Progress.fillAmount = value;
        });

        for (int i = 0; i < mActivity.MPack.Content.Count; i++)//识别内容体遍历
        {
            MiPackageContent content = mActivity.MPack.Content[i];

            // 活动发布请求时如果没有添加webIcon，会报错
            if (!string.IsNullOrEmpty(content.WebPage) && !string.IsNullOrEmpty(content.WebIcon) && System.IO.File.Exists(content.LocalMarkerPath + content.LocalWebIcon) == false)
            {
                mDown.Add(new DownloaderInfo(content.WebIcon + "?imageView2/2/w/512", content.LocalMarkerPath + content.LocalWebIcon, MimiContentType.Picture, false, false));
            }

            // LBS packages get no marker download.
            if (!MMTypeSupervise.IsLBS(mActivity.MPack.Type) && System.IO.File.Exists(content.LocalMarkerPath + content.LocalMarkerName) == false)
            {
                mDown.Add(new DownloaderInfo(content.Marker + "?imageView2/2/w/512", content.LocalMarkerPath + content.LocalMarkerName, MimiContentType.Picture, false, false));
            }

            for (int j = 0; j < content.CList.Count; j++)//资源内容体遍历
            {
                MiPackageContentList cList = content.CList[j];
                string LocalContentPath = cList.LocalContentPath + cList.LocalContentName;
                string UrlPath = cList.Content;
                // Model, Audio and FullVideo map explicitly; any other type string is parsed as a
                // MimiContentType name, so an unknown name throws from Enum.Parse.
                if (System.IO.File.Exists(LocalContentPath) == false)
                {
                    if(cList.Type == "Model")
                        mDown.Add(new DownloaderInfo(UrlPath, LocalContentPath, MimiContentType.Model, false, false));
                    else if (cList.Type == "Audio")
                        mDown.Add(new DownloaderInfo(UrlPath, LocalContentPath, MimiContentType.Mp3Audio, false, false));
                    else if (cList.Type == "FullVideo")
                        mDown.Add(new DownloaderInfo(UrlPath, LocalContentPath, MimiContentType.Video, false, false));
                    else
                        mDown.Add(new DownloaderInfo(UrlPath, LocalContentPath, (MimiContentType)System.Enum.Parse(typeof(MimiContentType),cList.Type), false, false));
                }
            }
        }

        // Only missing files were queued; with none queued the button stays as is and AR opens at
        // once.
        if (mDown.DownloadList.Count > 0)
        {
            _Btn_Start.gameObject.SetActive(false);
            _Btn_Cancel.gameObject.SetActive(true);
            Downloader = mDown;
            Downloader.Run();
        }
        else//已下载或无资源，直接跳转AR模块
        {
            mDown = null;
            Debug.Log("已经下载过");
            ToAR();
        }
    }

    void ToAR()
    {
        #region AR匹配模块配置

        // Builds the AR configuration from the activity and package; the share and validate
        // callbacks travel in OParm under string keys.
        ARMParameter parm = new ARMParameter();

        parm.MMID = mActivity.ID;
        parm.Title = mActivity.Name;
        parm.MMType = mActivity.MPack.Type;
        parm.MeID = User._User.Me.ID;
        parm.Address = mActivity.Address;
        parm.MPack = mActivity.MPack;
        parm.StartTime = mActivity.StartTime;
        parm.EndTime = mActivity.EndTime;

        Action ValidateHandle = delegate()
        {
            MainManagerController.Page.NewPage(PageTable.AR.ToString());
        };

        Action VideoShareHandle = OnARVideoShare;

        Action<Texture2D> PictureShareHandle = OnARPictureShare;

        Dictionary<string, object> OParm = new Dictionary<string, object>();

        OParm.Add("ValidateHandle", ValidateHandle);
        OParm.Add("VideoShareHandle", VideoShareHandle);
        OParm.Add("PictureShareHandle", PictureShareHandle);
        parm.OParm = OParm;

        // Constructing ARSupervise is what hands the configuration to the AR module.
        ARSupervise mARMInstance = new ARSupervise(parm, true);
        #endregion

        //活动参与唯一次数统计
        HTTPRequest postReq = new HTTPRequest(new Uri(MMUtils._MPath.Statistics + "savePartake"), HTTPMethods.Post, null);
        postReq.AddField("relationId", mActivity.ID);
        postReq.AddField("type", "1");
        postReq.AddField("userId", User._User.Me.ID);
        postReq.AddField("score", mActivity.Score);
        postReq.Send();
    }

    #region 内容分享模块
    void TranShareMenuPage()
    {
        MoreMenuPage mMenu;

        mMenu = new MoreMenuPage();
        mMenu.Title = "分享到";
        // All four entries use OnShare, which tells them apart by the clicked button's name.
        mMenu.MData = new List<MoreData>(){
            new MoreData("btn_weixin_normal","wechat","微信好友",OnShare),
            new MoreData("btn_pyq_normal","moment","朋友圈",OnShare),
            new MoreData("btn_qq_normal","qq","QQ好友",OnShare),
            new MoreData("btn_qzone_normal","qqzone","QQ空间",OnShare)
        };

        morePage.Add(mMenu);
    }

    void OnShare()
    {
        // Shares only once the cover is cached; it is copied to MMShare.png in persistent data,
        // overwriting any earlier copy.
        if (System.IO.File.Exists(SharePreviewPathder.ToString()))
        {
            System.IO.File.Copy(SharePreviewPathder.ToString(), Application.persistentDataPath + "/MMShare.png", true);
            //触发分享接口
			ShareData _share = new ShareData(mActivity.Name, Application.persistentDataPath + "/MMShare.png", mActivity.ID, ShareType.Activity, UIButton.current.name);
			MMUtils._TPSup.ShareContent(_share);
        }
    }

    void On_BtnShare_Clicked()
    {
        ShowSupervise._Instance.ShowMoreMenuPage(morePage);
    }
    #endregion

    #region AR分享
    public void OnARVideoShare()
    {
        // Stops a second VideoTran page from being pushed when one is already on top.
        if (MainManagerController.Page.GetStackTransformPage.name == "VideoTran")
            return;
        MainManagerController.Page.NewPage(PageTable.VideoTran.ToString());
        // Passes the fixed output.mp4 path and the cover texture cast to Texture2D.
        MainManagerController.Page.GetStackTransformPage.GetComponent<VideoTran>().InitVideoTran(Application.persistentDataPath + "/output.mp4", "AR", "精彩活动", "-1", (Texture2D)_Preview.mainTexture,mActivity.Name);
    }
    public void OnARPictureShare(Texture2D tex)
    {
        // Unlike the video path, this pushes a new PhotoTran page without checking the top page.
        MainManagerController.Page.NewPage(PageTable.PhotoTran.ToString());
        MainManagerController.Page.GetStackTransformPage.GetComponent<PhotoTran>().InitPhotoTran(tex, "AR", "精彩活动", "-1", (Texture2D)_Preview.mainTexture,mActivity.Name);
    }
    #endregion
}
