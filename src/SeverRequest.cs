/*
 * Sends one server request built from the first RequestInfo in ReqList and routes the reply back
 * through delegates stored on that same entry. RequestInfo is a bag of inputs and callbacks, and
 * only the fields used by a given RequestType need to be set. Request picks the call by ReqType,
 * and each response handler reads ReqList[0] again, so the list must not be emptied or reordered
 * while a request is pending. Dynamic refreshes report a status to RefreshedMimiAction and mirror
 * the result into the local database. User info falls back to the local database when the network
 * answer cannot be used.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using BestHTTP;
using System.IO;
using MiniJSON;
using UnityEngine;

 
/// <summary>
/// Holds the inputs and callbacks for a single request; which fields matter depends on ReqType.
/// </summary>
public class RequestInfo
{
    public delegate void DelegateHandle();
    public Uri ReqPath;

    public string Resname;
    public RequestType ReqType;
    public int FromIndex;
    public int ToIndex;
    public int Num;

    public OnRequestFinishedDelegate ReqFinished;
    public Action FinshedAction;
    public Action FailAction;
    public DelegateHandle HandleDelegate;
    public DelegateAction UserInfoRespAction;
    public MimiRefreashAction RefreshedMimiAction;
    public UITexture UITex;
    public UserInfoItem UserInfoItem;
    public string UserName;
    public string Password;
    public string ClientId;
    public string UserID;
    public string FriendID;
    public string PhoneNumer;
    public string Code;
    public string NewPassword;
    public Stream fileStream;
    public long Length;
    public string Email;
    public string Sex;
    public string Age;
    public string Url;
    public string Info;
    public string DynamicID;
    public int Platform;

    /// <summary>
    /// Receives user info as a dictionary plus the item to fill. fromDB is true when the data came
    /// from the local database rather than the server.
    /// </summary>
    public delegate void DelegateAction(Dictionary<string, object> item, UserInfoItem userItem, bool fromDB = false);
    /// <summary>
    /// Receives the dynamic id, a status (1 with counts, 0 when the item is missing or empty, -1 on
    /// failure), the like, comment and forward counts as strings, and the caller's finish and fail
    /// actions to pass along.
    /// </summary>
    public delegate void MimiRefreashAction(int id,int status,string praise, string review, string forward, Action finishedAction, Action fail);
}
 

public class SeverRequest
{
    public long ReqId;
    public List<RequestInfo> ReqList;
    private int sync = 0;  
    private int markersync = 0;
    public string Message;
    public bool IsPublic;
    private List<int> lockList = new List<int>();

    public SeverRequest()
    {
        // The id is the digits of the current local time read as a long, so two instances created
        // within the same second share an id.
        ReqId = this.GetMessageID();
        ReqList = new List<RequestInfo>();
    }
    static object lockObj = new object();

  

    private long GetMessageID()
    {
        return long.Parse(System.DateTime.Now.ToString("yyyyMMddhhmmss"));
    }
    public void Add(RequestInfo req)
    {
        // Contains uses reference equality because RequestInfo does not override Equals, so a
        // separate object with equal fields is still added.
        if (!ReqList.Contains(req))
            ReqList.Add(req);
    }
 
    public void Request()
    {   
        // Only the first entry drives the request. An empty list throws here, and types other than
        // the two handled send nothing.
        switch (ReqList[0].ReqType)
        {
            case RequestType.CheckDynamicByID:
                HTTPRequest checkReq = new HTTPRequest(ReqList[0].ReqPath, HTTPMethods.Post, OnRefreshDynamicFinished);
                // The dynamic id is carried in FromIndex and sent as its decimal text.
                checkReq.AddField("dynamicId", ReqList[0].FromIndex.ToString());
                checkReq.OnUploadProgress = OnUploadProgress;
                checkReq.Send();
                break;
            case RequestType.UserInfo:
                HTTPRequest userReq = new HTTPRequest(ReqList[0].ReqPath, HTTPMethods.Post, OnGetNetUserInfoFinised);
                userReq.AddField("uid", ReqList[0].UserID.ToString());
                userReq.AddField("userId", ReqList[0].FriendID.ToString());
                // The token fields come from the signed-in user, so User._User.Me must be set
                // before user info is requested.
                userReq.AddField("tokenId", User._User.Me.ID);
                userReq.AddField("token", User._User.Token);
                userReq.OnUploadProgress = OnUploadProgress;
                userReq.Send();
                break;
            default: 
                break;
        }   
    }
    private float progressPrecent = 0f;

    void OnUploadProgress(HTTPRequest request, long uploaded, long length)
    {
        // Gives the percentage of the body uploaded; for example, 50 of 200 bytes gives 0.25 * 100
        // = 25.
        progressPrecent = (float)uploaded / length * 100; 
    }

   

    private void DownloadPicture(Uri url, Texture tex)
    {
        // Uses the caller's ReqFinished callback and carries the texture in Tag for that callback
        // to read.
        HTTPRequest req = new HTTPRequest(url, ReqList[0].ReqFinished);
        req.UseAlternateSSL = true;
        req.Tag = tex;
        req.Send();
    }
    private void DownloadHeadPortrait(Uri url, Texture tex)
    {
        HTTPRequest req = new HTTPRequest(url, HeadPortraitDownload);
        req.UseAlternateSSL = true;
        req.Tag = tex;
        req.Send();
    }
    /// <summary>
    /// On success the image bytes are loaded into the texture held in Tag, and the same bytes are
    /// written under LocalUserPath as the first entry's UserID plus ".png". Every failure state is
    /// only logged.
    /// </summary>
    private void HeadPortraitDownload(HTTPRequest req, HTTPResponse resp)
    {
        switch (req.State)
        {
            //请求已经处理结束
            case HTTPRequestStates.Finished:
                //请求返回成功
                if (resp.IsSuccess)
                {
                    // Tag must hold a Texture2D, because the as cast yields null for any other
                    // type.
                    Texture2D tex = req.Tag as Texture2D;
                    tex.LoadImage(resp.Data);
                    //保存文件本地
                    Directory.CreateDirectory(MMUtils._MPath.LocalUserPath);
                    File.WriteAllBytes(MMUtils._MPath.LocalUserPath + this.ReqList[0].UserID + ".png", resp.Data);
                }
                //请求返回错误
                else
                    Debug.LogWarning(string.Format("Request finished Successfully, but the server sent an error. Status Code: {0}-{1} Message: {2}",
                                                    resp.StatusCode, resp.Message, resp.DataAsText));
                break;

            //请求错误
            case HTTPRequestStates.Error:
                Debug.LogError("Request Finished with Error! " +
                                (req.Exception != null ? (req.Exception.Message + "\n" + req.Exception.StackTrace) : "No Exception"));
                break;

            //取消请求
            case HTTPRequestStates.Aborted:
                Debug.LogWarning("Request Aborted!");
                break;

            //请求超时
            case HTTPRequestStates.ConnectionTimedOut:
                Debug.LogError("Connection Timed Out!");
                break;

            //请求超时
            case HTTPRequestStates.TimedOut:
                Debug.LogError("Processing the request Timed Out!");
                break;
        }
    }
    private void DownloadAudio(Uri url) 
    {
        HTTPRequest req = new HTTPRequest(url, ReqList[0].ReqFinished);
        req.Send();
    }
   
    /// <summary>
    /// 获取网络用户信息
    /// </summary>
    /// <param name="req"></param>
    /// <param name="resp"></param>
    private void OnGetNetUserInfoFinised(HTTPRequest req, HTTPResponse resp)
    {
        // Stays false unless the server returned a non-empty JSON object; a false value triggers
        // the local fallback below.
        bool isGetInfo = false;
        switch (req.State)
        {
            // 请求已经处理结束
            case HTTPRequestStates.Finished:
                //请求返回成功
                if (resp.IsSuccess)
                {
                    // Any exception from parsing, or from reading Count on a result that is not an
                    // object, is swallowed here. isGetInfo then stays false and the local fallback
                    // runs.
                    try
                    {
                        Dictionary<string, object> dicuserInfo = Json.Deserialize(resp.DataAsText) as Dictionary<string, object>;
                        if (dicuserInfo.Count != 0)
                        {
                            if (ReqList[0].UserInfoRespAction != null)
                            {
                                ReqList[0].UserInfoRespAction(dicuserInfo, ReqList[0].UserInfoItem);
                            }
                            isGetInfo = true;
                        }
                    }
                    catch
                    {
                    }
                }
                break;

            case HTTPRequestStates.Error:
                break;

            case HTTPRequestStates.Aborted:  
                
                break;

            case HTTPRequestStates.ConnectionTimedOut:
                break;

            case HTTPRequestStates.TimedOut: 
                
                break;
        }

        if (!isGetInfo)
        {
            // Looks up the friend's stored info. If there are no rows, the caller gets no callback
            // at all.
            DataTable data = DBHelper.Instance.GetUserInfo(ReqList[0].FriendID.ToString());
            if (data.Rows.Count != 0)
            {
                if (ReqList[0].UserInfoRespAction != null)
                {
                    ReqList[0].UserInfoRespAction(data.Rows[0], ReqList[0].UserInfoItem, true);
                }
            }
        }
    }
    /// <summary>
    /// 被忘记密码回调
    /// </summary>
    /// <param name="req"></param>
    /// <param name="resp"></param>
    private void OnGetNewPasswordFinised(HTTPRequest req, HTTPResponse resp)
    {
        // Only a finished, successful response counts as success; every other state shows the
        // network tip.
        bool isSuccess = false;
        switch (req.State)
        {
            // 请求已经处理结束
            case HTTPRequestStates.Finished:
                //请求返回成功
                if (resp.IsSuccess)
                {
                    isSuccess = true;
                }
                break;

            case HTTPRequestStates.Error:
            case HTTPRequestStates.Aborted: 
            case HTTPRequestStates.ConnectionTimedOut:
            case HTTPRequestStates.TimedOut: 
                break;
        }
        if (!isSuccess)
        {
            ShowSupervise._Instance.ShowTip((int)tipType.NetNotWork);
        } 
    }

    
    /// <summary>
    /// Reports to RefreshedMimiAction with status 0 and empty counts when the body is empty or
    /// "null" (the local record is also deleted) or when it is an empty object (the record is
    /// kept). Status 1 carries likes, comments and forwardNum from the body, and the local record
    /// is updated to match. Status -1 covers HTTP errors and every failed request state.
    /// </summary>
    private void OnRefreshDynamicFinished(HTTPRequest req, HTTPResponse rep)
    {
        
        switch (req.State)
        {
            // 请求已经处理结束
            case HTTPRequestStates.Finished:
                //请求返回成功
                if (rep.IsSuccess)
                {
                    if (string.IsNullOrEmpty(rep.DataAsText) || rep.DataAsText == "null")
                    {
                        if (ReqList[0].RefreshedMimiAction != null)
                        {
                            ReqList[0].RefreshedMimiAction(ReqList[0].FromIndex, 0, string.Empty, string.Empty, string.Empty, ReqList[0].FinshedAction, ReqList[0].FailAction);
                        }
                        DBHelper.Instance.DeleteMimi(ReqList[0].FromIndex.ToString());
                    }
                    else
                    {
                        Dictionary<string, object> reviewInfo = Json.Deserialize(rep.DataAsText) as Dictionary<string, object>;
                        if (reviewInfo.Count > 0)
                        {
                            if (ReqList[0].RefreshedMimiAction != null)
                            {
                                // The body must contain the likes, comments and forwardNum keys; a
                                // missing key throws here, before the database update.
                                ReqList[0].RefreshedMimiAction(ReqList[0].FromIndex, 1, reviewInfo["likes"].ToString(), reviewInfo["comments"].ToString(),reviewInfo["forwardNum"].ToString(), ReqList[0].FinshedAction, ReqList[0].FailAction);
                            }
                            DBHelper.Instance.UpdateMimi(ReqList[0].FromIndex.ToString(), reviewInfo["likes"].ToString(), reviewInfo["comments"].ToString(), reviewInfo["forwardNum"].ToString());
                        }
                        else
                        {
                            if (ReqList[0].RefreshedMimiAction != null)
                            {
                                ReqList[0].RefreshedMimiAction(ReqList[0].FromIndex, 0, string.Empty, string.Empty, string.Empty, ReqList[0].FinshedAction, ReqList[0].FailAction);
                            }
                        }
                    }
                }
                else
                {
                    if (ReqList[0].RefreshedMimiAction != null)
                    {
                        ReqList[0].RefreshedMimiAction(ReqList[0].FromIndex, -1, string.Empty, string.Empty, string.Empty, ReqList[0].FinshedAction, ReqList[0].FailAction);
                    }
                }
                break;

            case HTTPRequestStates.Error: 
            case HTTPRequestStates.Aborted:
            case HTTPRequestStates.ConnectionTimedOut: 
            case HTTPRequestStates.TimedOut:
                if (ReqList[0].RefreshedMimiAction != null)
                {
                    ReqList[0].RefreshedMimiAction(ReqList[0].FromIndex, -1, string.Empty, string.Empty, string.Empty, ReqList[0].FinshedAction, ReqList[0].FailAction);
                }
                break;
        }
    }
    
}
