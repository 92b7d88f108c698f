/*
 * Shows a recorded video and lets the user share it. InitVideoTran stores the video path, preview
 * image, title and user info, wires the share button and builds the share-target menu. It then
 * schedules StartToPlay half a second later, which instantiates a player prefab under this object
 * and plays the file. While enabled, the UI camera clears only depth. On disable it goes back to a
 * solid colour, the stored data is cleared and the player object is destroyed.
 */
using UnityEngine;
using System.Collections.Generic;
using thelab.mvc;
using com.adjust.sdk;
using System.IO;

public class VideoTran : MonoBehaviour {
    public static VideoTran _VT;
    private MediaPlayerCtrl _MPC;
    private GameObject _TipObj;
    private string _VideoPath;
    private string _FromPage = string.Empty;
    private string _UserName;
    private string _UserID;
    private Texture2D _PreviewTex;
    private string _Title;
    private GameObject videoObj;
    public UIButton btnShare;
    private ShareData _Sdata;
    private List<MoreMenuPage> morePage = new List<MoreMenuPage>();
	void Start () {
        // Exposes the most recently started instance through a static field.
        _VT = this;
	}

    void OnEnable()
    {
        MainManagerController.GetUICamera.clearFlags = CameraClearFlags.Depth;
    }

    void OnDisable()
    {
        // Leaving a page opened from "AR" sets the AR page's initLast flag.
        if (_FromPage == "AR")
            ARPage._AR.initLast = true;

        MainManagerController.GetUICamera.clearFlags = CameraClearFlags.SolidColor;
        ClearTranData();
    }

    private void ClearTranData()
    {
        _PreviewTex = null;
        _FromPage = string.Empty;
        _VideoPath = string.Empty;
        _UserName = string.Empty;
        _Title = string.Empty;
        if (_Sdata != null)
            _Sdata.MShare.Stop();
        _Sdata = null;
        morePage.Clear();
        // Unbinds the share button by binding an empty handler. Destroying videoObj also removes
        // the player built in StartToPlay.
        EventDelegate.Set(btnShare.onClick, () => {});
        Destroy(videoObj);
    }

    public void InitVideoTran(string videoPath, string fromPage, string username, string userid, Texture2D previewTex, string title)
    {
        EventDelegate.Set(btnShare.onClick, OnShareBtnClicked);
        _PreviewTex = previewTex;
        _Title = title;
        _FromPage = fromPage;
        _VideoPath = videoPath;
        _UserName = username;
        _UserID = userid;
        // Playback begins 0.5 s after initialisation. _MPC, which OnShare uses, is assigned only
        // once StartToPlay has run.
        Invoke("StartToPlay", .5f);
        TranMoreMenuPage();
    }

    void StartToPlay()
    {
        videoObj = Instantiate(Resources.Load("Prefabs/VideoPlayerUI")) as GameObject;
        videoObj.transform.parent = transform;
        videoObj.transform.localPosition = Vector3.zero;
        videoObj.transform.localRotation = Quaternion.Euler(Vector3.zero);
        videoObj.transform.localScale = Vector3.one;

        _MPC = videoObj.GetComponentInChildren<MediaPlayerCtrl>();
        _MPC.Load("file:///" + _VideoPath);
        _MPC.Play();
        _MPC.Resize();
    }

     void TranMoreMenuPage()
    {
        MoreMenuPage item;
        item = new MoreMenuPage();
        item.Title = "分享到";
        item.MData = new List<MoreData>()
        {
            new MoreData("btn_weixin_normal", "wechat","微信好友",OnShare),
            new MoreData("btn_pyq_normal", "moment","朋友圈",OnShare),
            new MoreData("btn_qq_normal", "qq","QQ好友",OnShare),
            new MoreData("btn_qzone_normal", "qqzone","QQ空间",OnShare),
        };
        // Appends one page per Init; the list is emptied only when the object is disabled.
        morePage.Add(item);
    }

     private void OnShareBtnClicked()
     {
         // Ignores the tap when the preview or path is missing, or when a previous share is still
         // in the Shareing state.
         if (_PreviewTex == null
             || string.IsNullOrEmpty(_VideoPath)|| (_Sdata != null && _Sdata.MShare.State == ShareState.Shareing))
             return;
         ShowSupervise._Instance.ShowMoreMenuPage(morePage);
     }

     private void OnShare()
     {
         //保存图片到本地
         File.WriteAllBytes(Application.persistentDataPath + "/MMShare.png", _PreviewTex.EncodeToPNG());
         _Sdata = new ShareData(_Title, Application.persistentDataPath + "/MMShare.png", _VideoPath
             , _UserName, _UserID, ShareType.Video, UIButton.current.name);
         // The video size passed to the share comes from the player's reported width and height.
         _Sdata.VideoSize = new Vector2(_MPC.GetVideoWidth(), _MPC.GetVideoHeight());
         MMUtils._TPSup.ShareContent(_Sdata);
     }
}
