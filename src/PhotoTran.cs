/*
 * Shows a captured photo and lets the user share it or save it to the gallery. InitPhotoTran
 * stores the photo, its preview, title and user info, stretches the photo into the UI texture,
 * wires the share button and adds one share-target menu page. Picking a target writes both images
 * as PNGs and hands a ShareData to the share service. OnDisable resets all of this, so each
 * opening must call InitPhotoTran again.
 */
using UnityEngine;
using System.Collections.Generic;
using thelab.mvc;
using System.IO;

public class PhotoTran : MonoBehaviour {
    public static PhotoTran _PT;
    public UITexture _PhotoUITex;
    private GameObject _TipObj;
    private Texture2D _Tex;
    private string _Title;
    private Texture2D _PreviewTex;
    private string _FromPage = string.Empty;
    private bool _CanSavePicture = true;
    private string _UserName;
    private string _UserID;
    public UIButton btnShare;
    private ShareData _Sdata;
    private List<MoreMenuPage> morePage = new List<MoreMenuPage>();
    void Start()
    {
        // Exposes the most recently started instance through a static field for other code.
        _PT = this;
    }

    void OnDisable()
    {
        // Leaving a page that was opened from "AR" sets the AR page's initLast flag before the
        // data is cleared.
        if (_FromPage == "AR")
            ARPage._AR.initLast = true;

        ClearTranData();
    }

    private void ClearTranData()
    {
        _CanSavePicture = true;
        _PreviewTex = null;
        _FromPage = string.Empty;
        _UserName = string.Empty;
        _Tex = null;
        if (_Sdata != null)
            _Sdata.MShare.Stop();
        _Sdata = null;
        morePage.Clear();
        // Binds the share button to an empty handler, so taps do nothing until InitPhotoTran binds
        // it again.
        EventDelegate.Set(btnShare.onClick, () => {});
    }

    public void InitPhotoTran(Texture2D tex, string fromPage, string username, string userid, Texture2D previewTex, string title)
    {
        EventDelegate.Set(btnShare.onClick, OnShareBtnClicked);
        _PreviewTex = previewTex;
        _Title = title;
        _FromPage = fromPage;
        _UserName = username;
        _UserID = userid;
        _Tex = tex;
        _PhotoUITex.mainTexture = _Tex;
        Globe.SetUITexureStretch(_PhotoUITex, MMUtils._MApp._ViewSize);

        // Each call appends one page, and the list is emptied only in ClearTranData, so a second
        // Init without a disable leaves two pages.
        TranMoreMenuPage();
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
        morePage.Add(item);
    }

    private void OnShareBtnClicked()
    {
        // Ignores the tap when either texture is missing or a previous share is still in the
        // Shareing state.
        if (_PreviewTex == null || _Tex == null || (_Sdata != null && _Sdata.MShare.State == ShareState.Shareing))
            return;
        ShowSupervise._Instance.ShowMoreMenuPage(morePage);
    }

    private void OnShare()
    {
        //保存图片到本地
        File.WriteAllBytes(Application.persistentDataPath + "/MMShare.png", _PreviewTex.EncodeToPNG());
        // Both PNGs are rewritten at fixed names in persistentDataPath on every share, overwriting
        // the previous files.
        File.WriteAllBytes(Application.persistentDataPath + "/PMMShare.png", _Tex.EncodeToPNG());
        _Sdata = new ShareData(_Title, Application.persistentDataPath + "/MMShare.png", Application.persistentDataPath + "/PMMShare.png"
            , _UserName, _UserID, ShareType.Picture,UIButton.current.name);
        // On the iPhone player the share angle is 180, and on every other platform it is 0.
        _Sdata.Angle = Application.platform == RuntimePlatform.IPhonePlayer ? 180 : 0;
        MMUtils._TPSup.ShareContent(_Sdata);
    }

    public void OnReturn()
    {
        MainManagerController.Page.RemovePageFromStack();
    }

    public void SavePictureToGallery()
    {
        // _CanSavePicture starts true and is reset to true by ClearTranData. After one successful
        // save the callback sets it false, so further taps show tip 9 instead of saving again.
        if (_CanSavePicture)
        {
            new Task(PhotoController.Instance.SavePictureFileToGallery(_Tex, () =>
            {
                ShowSupervise._Instance.ShowTip(8);
                _CanSavePicture = false;
            }), true);
        }
        else
        {
            ShowSupervise._Instance.ShowTip(9);
        }
    }
}
