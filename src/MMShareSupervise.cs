/*
 * Shares content to a chosen social platform, uploading the file first when needed. Share picks a
 * path by ShareType: Mimi skips the upload and goes straight to OnUploadEnd with success, Activity
 * builds the share link from Name and shares directly, and other types upload through Qiniu, whose
 * events all end in OnUploadEnd. On success, OnUploadEnd posts the file details to the
 * encryptShare endpoint. OnGetShareHtmlFinished then takes the returned slogan and page key,
 * builds the link and calls GotoSeletedPlatformShare, which invokes the platform SDK. State moves
 * from Shareing to Finished or Failed, and Stop forces Failed.
 */
using System;
using System.Collections.Generic;
using BestHTTP;
using MiniJSON;
using UMSDK;
using UnityEngine;

public class MMShareSupervise
{
    ShareData shareData;
    /// <summary>
    /// Joined with the server's returned "str" value to form the link for uploaded and Mimi shares.
    /// </summary>
    string shareStr = "mimi/share.html?id="; //分享html匹配
    /// <summary>
    /// Joined with ShareData.Name to form the link for activity shares.
    /// </summary>
    string activityShareStr = "mimi/activityShare.html?activityId=";
    public ShareState State = ShareState.None;
    QiniuInterface Qiniu = new QiniuInterface();
    /// <summary>
    /// Reset to text 49 on each Share call and replaced by the server's slogan when the share page
    /// request succeeds; used as the share text on every platform.
    /// </summary>
    string DefaultSlogan = String.Empty;


    public MMShareSupervise()
    {

    }

    public void Share(ShareData sData)
    {
        DefaultSlogan = ShowSupervise._Instance.GetText(49);
        State = ShareState.Shareing;
        shareData = sData;

        if (sData.Type == ShareType.Mimi)
        {
            ShowSupervise._Instance.ShowCircleLoding(-1, Vector3.zero);
            // Mimi content already has a usable Path, so it reuses the upload-success path with an
            // empty name, which is later sent as the "key" field.
            OnUploadEnd(true, String.Empty);
        }
        else if (sData.Type == ShareType.Activity)
        {
            shareData.Html = MMUtils._MPath.Server + activityShareStr+ sData.Name;
            GotoSeletedPlatformShare();
            // Finished is set right after the platform call starts; it doesn't wait for the SDK
            // callback.
            State = ShareState.Finished;
        }
       
        else
        {
            ShowSupervise._Instance.ShowFillLoading();

            if (sData.Type == ShareType.Video)
            {
                // Videos get an explicit ".mp4" suffix; other types pass an empty suffix.
                Qiniu.PutFileToQiniu(shareData.Path,shareData.Type.ToString(),".mp4");
            }
            else
            {
                Qiniu.PutFileToQiniu(shareData.Path, shareData.Type.ToString(), string.Empty);
            }

            // Allows the upload two minutes before timing out.
            Qiniu.TimeOutLength = new TimeSpan(0, 2, 0);
            Qiniu.UpFinished += OnUploadFinished;
            Qiniu.UpProgress += OnUploadProgress;
            // Token failures and upload failures both route into OnUploadFail overloads, which
            // report failure with a status or code string.
            Qiniu.GetTokenFailed += OnUploadFail;
            Qiniu.UpFailure += OnUploadFail;
        }
    }

    public void Stop()
    {
        // Stops the Qiniu instance and closes both loading indicators; a share already handed to a
        // platform is not undone.
        Qiniu.Stop();
        ShowSupervise._Instance.CloseCircleLoding();
        ShowSupervise._Instance.CloseFillLoading();
        State = ShareState.Failed;
    }


    #region 上传
    void OnUploadFinished(object sender, OnUpFinished e)
    {
        Debug.Log("上传成功:" + e.key);
        // An empty key counts as a failure even though the upload finished.
        if (String.IsNullOrEmpty(e.key))
        {
            Debug.Log("上传失败:404");
            OnUploadEnd(false, null);
        }
        else
        {
            OnUploadEnd(true, e.key);
        }
    }

    void OnUploadFail(object sender, OnFailure e)
    {
        Debug.Log("上传失败:"+ e.StatusCode);
        OnUploadEnd(false, e.StatusCode.ToString());
    }

    void OnUploadFail(string code)
    {
        Debug.Log("上传失败:" + code);
        OnUploadEnd(false, code);
    }

    void OnUploadProgress(object sender, OnUpProgress e)
    {
        if (shareData.Type != ShareType.Mimi)
        {
            // Divides the percent by 100 to get the fill value, so 45 becomes 0.45.
            ShowSupervise._Instance._fillLoadingCtrl._progress = e.progressPercent / 100f;
        }
    }

    void OnUploadEnd(bool success, string name)
    {
        if (success)
        {
            Debug.Log("上传成功:" + name);
            // type is sent as the "type" field; Mimi shares are reported as Picture.
            string type = shareData.Type.ToString();
            shareData.Name = name;

            if (shareData.Type == ShareType.Video)
            {
                shareData.Url = MMUtils._MPath.Get_StorageUrl(MimiContentType.Video) + name;
            }
            else if (shareData.Type == ShareType.Picture)
            {
                shareData.Url = MMUtils._MPath.Get_StorageUrl(MimiContentType.Picture) + name;
            }
            else if (shareData.Type == ShareType.Mimi)
            {
                // Mimi items are not uploaded, so their Path is used directly as the URL.
                shareData.Url = shareData.Path;
                type = ShareType.Picture.ToString();
            }

            HTTPRequest GetShareHtml_Req = new HTTPRequest(new Uri(MMUtils._MPath.ServerRoot + "encryptShare"), HTTPMethods.Post, OnGetShareHtmlFinished);
            GetShareHtml_Req.AddField("title", shareData.Title);
            GetShareHtml_Req.AddField("video", shareData.Url);
            GetShareHtml_Req.AddField("key", shareData.Name);
            GetShareHtml_Req.AddField("author", shareData.Author);
            GetShareHtml_Req.AddField("type", type);
            GetShareHtml_Req.AddField("angle", shareData.Angle.ToString());
            GetShareHtml_Req.AddField("videoWidth", shareData.VideoSize.x.ToString());
            GetShareHtml_Req.AddField("videoHeight", shareData.VideoSize.y.ToString());
            GetShareHtml_Req.Send();
        }
        else
        {
            Debug.Log("文件上传失败");
            ShowSupervise._Instance.CloseCircleLoding();
            ShowSupervise._Instance.CloseFillLoading();
            // On failure, name holds the status code; "408" shows tip 53 and any other failure
            // shows tip 26.
            if (name == "408")
            {
                ShowSupervise._Instance.ShowTip(53);
            }
            else
            {
                ShowSupervise._Instance.ShowTip(26);
            }
            State = ShareState.Failed;
        }
    }
    #endregion

    void OnGetShareHtmlFinished(HTTPRequest req, HTTPResponse resp)
    {
        bool Success = false;

        switch (req.State)
        {
            case HTTPRequestStates.Finished:
                    if (resp.IsSuccess)
                    {
                        Success = true;
                    }
                break;
            case HTTPRequestStates.Error:
            case HTTPRequestStates.ConnectionTimedOut:
            case HTTPRequestStates.Aborted:
            case HTTPRequestStates.TimedOut:
                break;
        }

        if (Success)
        {
            // Reads the "slogan" and "str" keys from the JSON reply.
            Dictionary<string, System.Object> dict = Json.Deserialize(resp.DataAsText) as Dictionary<string, System.Object>;
            DefaultSlogan = dict["slogan"].ToString();
            shareData.Html = MMUtils._MPath.Server + shareStr + dict["str"].ToString();
            GotoSeletedPlatformShare();
            State = ShareState.Finished;
        }
        else
        {
            ShowSupervise._Instance.CloseCircleLoding();
            ShowSupervise._Instance.CloseFillLoading();
            ShowSupervise._Instance.ShowTip(26);
            State = ShareState.Failed;
        }
    }

    void GotoSeletedPlatformShare()
    {
        MThirdPartyPlatform platformInfo = null;

        // On status 200 the share counts toward the "Share" task, credited with the author id and
        // the current user id; other codes are only logged.
        Social.ShareDelegate ShareCallback = (UMPlatform platform, int stCode, string errorMsg) =>
        {
            if (stCode == 200)
            {
                Debug.Log("直接分享");
                Dictionary<string, string> taskParams = new Dictionary<string, string>();
                taskParams.Add("relUserId", shareData.AuthorID);
                taskParams.Add("userId", User._User.Me.ID);
                IntegralSupervise.GetInstance().AccomplishTasks("Share", taskParams);
            }
            else
            {
                Debug.Log("直接分享" + errorMsg);
            }
        };
        // moment and wechat share through MMWechat, to the timeline or to a session. weibo, qqzone
        // and qq use Social with preset content. Any other value shares nothing.
        switch (shareData.Platform)
        {
            case "moment":
                platformInfo = MMUtils._TPSup.Platform_Get(UMPlatform.WEIXIN);
                MMWechat.wechat.Init(platformInfo.ID);
                MMWechat.wechat.ShareURL(WXSceneType.kWXSceneTimeline, shareData.Html, shareData.Title, DefaultSlogan, shareData.PreviewPath, ShareCallback);
                break;
            case "wechat":
                platformInfo = MMUtils._TPSup.Platform_Get(UMPlatform.WEIXIN);
                MMWechat.wechat.Init(platformInfo.ID);
                MMWechat.wechat.ShareURL(WXSceneType.kWXSceneSession, shareData.Html, shareData.Title, DefaultSlogan, shareData.PreviewPath, ShareCallback);
                break;
            case "weibo":
                platformInfo = MMUtils._TPSup.Platform_Get(UMPlatform.SINA);
                Social.SetPlatformShareContent(UMPlatform.SINA, DefaultSlogan, shareData.PreviewPath, shareData.Title,shareData.Html);
                Social.DirectShare(UMPlatform.SINA, DefaultSlogan, shareData.PreviewPath, ShareCallback);
                break;
            case "qqzone":
                platformInfo = MMUtils._TPSup.Platform_Get(UMPlatform.QQ);
                // The QQ app id and key come from the registered platform entry; Platform_Get
                // returns null if QQ was never added.
                Social.SetQQAppIdAndAppKey(platformInfo.ID, platformInfo.Secret);
				Social.SetPlatformShareContent(UMPlatform.QZONE, DefaultSlogan, shareData.PreviewPath, shareData.Title,shareData.Html);
                Social.DirectShare(UMPlatform.QZONE, DefaultSlogan, shareData.PreviewPath, ShareCallback);
                break;
            case "qq":
                platformInfo = MMUtils._TPSup.Platform_Get(UMPlatform.QQ);
                Social.SetQQAppIdAndAppKey(platformInfo.ID, platformInfo.Secret);
                Social.SetPlatformShareContent(UMPlatform.QQ, DefaultSlogan, shareData.PreviewPath, shareData.Title, shareData.Html);
                Social.DirectShare(UMPlatform.QQ, DefaultSlogan, shareData.PreviewPath, ShareCallback);
                break;
        }


        // Loading indicators close here for every platform value, including values that match no
        // case.
        ShowSupervise._Instance.CloseCircleLoding();
        ShowSupervise._Instance.CloseFillLoading();
    }

}
