/*
 * Publishes one Mimi post in a callback chain. ReleaseData handles one step index: each resource
 * is uploaded through QiniuInterface or recorded directly, then a description XML is built and
 * uploaded, and finally the collected URLs go to the server's addDynamic endpoint.
 * OnUploadFinished stores each result in ReleasedDict and calls ReleaseData with the next index.
 * Callers construct a Release, Add each resource, then call Run. On server success the post is
 * inserted into the local Mimi table and its files are copied into local storage; OnReleaseEnd
 * runs on success and on every failure.
 */
using UnityEngine;
using BestHTTP;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using MiniJSON;

public class Release
{
    /// <summary>
    /// Local key of the post: added to and removed from Mimi._UploadMimi, used as the file name of
    /// Content/ID.xml, and matched against the UploadingMimi table on success.
    /// </summary>
    string ID = string.Empty;
    /// <summary>
    /// mimi标题
    /// </summary>
    string Title = string.Empty;

    //@Mimi 
    string RemindsID = string.Empty;
    string Type = "mimi";
    List<object> RemindList = new List<object>();//@Mimi列表
    AddressData Address;
    /// <summary>
    /// mimi标记id
    /// </summary>
    public long RelId;
    /// <summary>
    /// 资源列表
    /// </summary>
    public List<ReleaseInfo> ResList;
    /// <summary>
    /// 七牛服务器
    /// </summary>
    QiniuInterface Qiniu = new QiniuInterface();
    /// <summary>
    /// 提示信息
    /// </summary>
    public string Message;
    /// <summary>
    /// 已上传资源列表
    /// </summary>
    Dictionary<string, string> ReleasedDict;

    /// <summary>
    /// 添加资源
    /// </summary>
    /// <param name="res"></param>
    public void Add(ReleaseInfo res)
    {
        // List.Contains uses default equality, and ReleaseInfo as shown does not override Equals,
        // so only the very same instance is skipped, not an equal copy.
        if (!ResList.Contains(res))
        {
            ResList.Add(res);
        }
    }

    /// <summary>
    /// 启动
    /// </summary>
    public void Run()
    {
        if (ResList.Count == 0)
        {
            return;
        }
        // Marks the post as in progress; OnReleaseEnd removes it again after both success and
        // failure.
        Mimi._UploadMimi.Add(ID);
        ReleaseData(0);
    }
    public Release(string id, string title, AddressData address, string type,List<object> remindList)
    {
        ID = id;
        Title = title;
        var remindIds = new string[remindList.Count];
        for (int i = 0, length = remindList.Count; i < length; i++)
        {
            // An entry that is not a Dictionary<string, object> becomes null through as and throws
            // on the indexer; a missing "id" key throws KeyNotFoundException.
            remindIds[i] = (remindList[i] as Dictionary<string, object>)["id"].ToString();
        }
        // Entries with ids 12 and 34 give "12,34"; an empty list gives an empty string.
        RemindsID = string.Join(",",remindIds);
        Address = address;
        Type = type;
        RemindList = remindList;
        RelId = GetMessageID();
        ResList = new List<ReleaseInfo>();
        ReleasedDict = new Dictionary<string, string>();
    }
    /// <summary>
    /// 获取消息ID，精确到秒
    /// </summary>
    /// <returns></returns>
    private long GetMessageID()
    {
        // Formats the local time as digits from year to second and parses them, so two Release
        // objects made within the same second share the same RelId.
        return long.Parse(DateTime.Now.ToString("yyyyMMddHHmmss"));
    }
    /// <summary>
    /// 资源上传
    /// </summary>
    /// <param name="index"></param>
    private void ReleaseData(int index)
    {
        // For n resources, indices 0..n-1 handle each resource, index n writes and uploads the
        // XML, and n+1 is the only value above n ever reached, which sends the final request.
        if (index > ResList.Count)
        {
            Debug.Log("全部上传成功");
            var dict = new Dictionary<string, object>();
            dict.Add("userId", User._User.Me.ID);
            dict.Add("tokenId", User._User.Me.ID);
            dict.Add("token", User._User.Token);
            dict.Add("type", Type);
            dict.Add("title", Title);
            dict.Add("remind", RemindsID);
            dict.Add("address", Address.Details);
            dict.Add("longitude", Address.Longitude);
            dict.Add("latitude", Address.Latitude);
            // Both keys must exist here: ResList needs a DiscernImg entry uploaded in an earlier
            // step, and "xml" is added by the last OnUploadFinished; otherwise the indexer throws
            // KeyNotFoundException.
            dict.Add("discernImg", ReleasedDict["DiscernImg"]);
            dict.Add("content", ReleasedDict["xml"]);
            dict.Add("geotable_id", "148735");
            dict.Add("coord_type", "3");
            dict.Add("icon_url",User._User.Me.HeadUrl);
            string json = Json.Serialize(dict);
            var req = new HTTPRequest(new Uri(MMUtils._MPath.ServerRoot + "addDynamic"), HTTPMethods.Post, OnReleaseFinished);
            // The whole JSON text travels in one form field named json, passed through
            // Globe.StringToUrlCode first; the reply goes to OnReleaseFinished.
            req.AddField("json", Globe.StringToUrlCode(json));
            req.Send();
        }
        else
        {
            if (index == ResList.Count)//上传配置文本到Qiniu
            {
                Debug.Log("资源上传成功");
                // TranXML reads ReleasedDict by each resource's type name, which is why it runs
                // only after every resource step has added its entry.
                TranXML();
                Qiniu = new QiniuInterface();
                // Uploads the file TranXML just saved under the Other type, whose storage URL
                // prefix OnUploadFinished adds to the returned key.
                Qiniu.PutFileToQiniu(MMUtils._MPath.LocalUploadResPath+"/Content/" + ID + ".xml" , "Other", string.Empty);
                Qiniu.UpFinished += OnUploadFinished;
                Qiniu.UpProgress += OnUploadProgress;
                Qiniu.GetTokenFailed += OnUploadFail;
                Qiniu.UpFailure += OnUploadFail;
            }
            else
            {
                // Model and CarveImage entries are not uploaded: their Content is stored as is,
                // and the chain moves on at once within this same call.
                if (ResList[index].Type == MimiContentType.Model || ResList[index].Type == MimiContentType.CarveImage)
                {
                    // Keys are type names, so each type may occur only once in ResList;
                    // Dictionary.Add throws ArgumentException on a repeated key.
                    ReleasedDict.Add(ResList[index].Type.ToString(), ResList[index].Content);
                    ReleaseData(++index);
                    return;
                }
                Qiniu = new QiniuInterface();
                Qiniu.PutFileToQiniu(ResList[index].Content, ResList[index].Type.ToString(), string.Empty);
              
                Qiniu.UpFinished += OnUploadFinished;
                Qiniu.UpProgress += OnUploadProgress;
                Qiniu.GetTokenFailed += OnUploadFail;
                Qiniu.UpFailure += OnUploadFail;
            }
        }
    }
    /// <summary>
    /// ReleasedDict.Count is the index of the step that just finished, because every earlier step
    /// added exactly one key. With [DiscernImg, Model], the upload finishes at count 0, Model is
    /// recorded at index 1, and the XML upload finishes at count 2.
    /// </summary>
    private void OnUploadFinished(object sender, OnUpFinished e)
    {
        // An empty key counts as a failed upload and ends the post without sending it.
        if (string.IsNullOrEmpty(e.key))
        {
            Debug.Log("上传失败:" + 404);
            OnReleaseEnd();
        }
        else
        {
            var index = ReleasedDict.Count;
            if (ReleasedDict.Count < ResList.Count)
            {
                // Stores the full URL: the type's storage URL prefix from Get_StorageUrl followed
                // by the key the upload returned.
                ReleasedDict.Add(ResList[ReleasedDict.Count].Type.ToString(), MMUtils._MPath.Get_StorageUrl(ResList[ReleasedDict.Count].Type) + e.key);
            }
            else
            {
                ReleasedDict.Add("xml", MMUtils._MPath.Get_StorageUrl(MimiContentType.Other) + e.key);
            }
                ReleaseData(++index);
        }
    }
    private void OnUploadFail(object sender, OnFailure e)
    {
        Debug.Log("上传失败:" + e.StatusCode);
        OnReleaseEnd();
    }
    private void OnUploadFail(string code)
    {
        Debug.Log("上传失败:" + code);
        OnReleaseEnd();
    }
    private void OnUploadProgress(object sender, OnUpProgress e)
    {
    }
    /// <summary>
    /// 完成Mimi发布
    /// </summary>
    private void OnReleaseEnd()
    {
        // Runs after every outcome, success included, so the post is no longer listed as
        // uploading; in the Main scene the home controller is asked to recheck failed posts.
        Mimi._UploadMimi.Remove(ID);
        if(Application.loadedLevelName == "Main")
        {
            HomeMimiController._HomeMimiController.OnCheckUploadFailMimi();
        }
    }
    /// <summary>
    /// 发布完成，服务器回调
    /// </summary>
    /// <param name="req"></param>
    /// <param name="resp"></param>
    private void OnReleaseFinished(HTTPRequest req, HTTPResponse resp)
    {
        bool isSucceed = false;
        // Only a Finished request with a success status and a result of "1" counts as success;
        // Error, Aborted and both timeout states fall through with isSucceed still false.
        switch (req.State)
        {
            case HTTPRequestStates.Finished:
                if (resp.IsSuccess)
                {
                    // An exception in parsing, the database insert or the file copies is swallowed
                    // and leaves isSucceed false; steps already done are not undone.
                    try
                    {
                        var dict = Json.Deserialize(resp.DataAsText) as Dictionary<string, object>;
                        if (dict.Count != 0)
                        {
                            if (dict["result"].ToString() == "1")
                            {
                                //MiMi插入本地数据库
                                DBHelper.Instance.Insert("Mimi", 
                                new string[]{ "ID",
                                                   "userId",
                                                   "type",
                                                   "createtime",
                                                   "title",
                                                   "content",
                                                   "discernImg",
                                                   "status",
                                                   "likes",
                                                   "comments",
                                                   "forwardNum",
                                                   "remindUser",
                                                     "address",
                                                     "longitude",
                                                     "latitude"
                                },
                                new string[]{ dict["dynamicId"].ToString(),
                                                    User._User.Me.ID,
                                                    Type,
                                                     DateTime.Now.ToString(),
                                                     Globe.str_Encode(Title),
                                                    ReleasedDict["xml"],
                                                    ReleasedDict["DiscernImg"],
                                                    "1",
                                                    "0","0","0",
                                                   Json.Serialize(RemindList),
                                                   Globe.str_Encode(Address.Details), Address.Longitude, Address.Latitude
                                });
                                //内容保存本地
                                Directory.CreateDirectory(MMUtils._MPath.LocalDynamicContentPath);
                                Directory.CreateDirectory(MMUtils._MPath.LocalMarkerPath);
                                // Copies each local resource under the server's dynamicId. index
                                // keeps file names aligned with ResList positions, e.g. the third
                                // entry of post 88 becomes 88_2.mimi; DiscernImg goes to the
                                // marker folder as 88_0.mimi.
                                for (int i = ResList.Count, index = 0; index < i; index++)
                                {
                                    ReleaseInfo res = ResList[index];
                                    switch (res.Type)
                                    {
                                        case MimiContentType.DiscernImg:
                                            File.Copy(res.Content, MMUtils._MPath.LocalMarkerPath + dict["dynamicId"].ToString() + "_0.mimi", true);
                                            break;
                                        // Model and CarveImage entries were never uploaded as
                                        // files, so nothing is copied for them.
                                        case MimiContentType.Model:
                                           
                                        case MimiContentType.CarveImage:

                                            break;
                                        case MimiContentType.Video:
                                            File.Copy(res.Content, MMUtils._MPath.LocalDynamicContentPath + dict["dynamicId"].ToString() + "_" + index + (Application.platform == RuntimePlatform.Android ? ".mp4" : ".mimi"), true);
                                            break;
                                        default:
                                            File.Copy(res.Content, MMUtils._MPath.LocalDynamicContentPath + dict["dynamicId"].ToString() + "_" + index + ".mimi", true);
                                            break;
                                    }
                                }
                                File.Copy(MMUtils._MPath.LocalUploadResPath + "/Content/" + ID + ".xml", MMUtils._MPath.LocalDynamicContentPath + dict["dynamicId"].ToString() + ".mimi", true);
                                DBHelper.Instance.ExcuteSQL("DELETE FROM UploadingMimi WHERE ID =" + ID);
                                if(Application.loadedLevelName == "Main")
                                {
                                    HomeMimiController._HomeMimiController.OnReleaseMimiSuccessed(ID, dict["dynamicId"].ToString());
                                }
                                isSucceed = true;
                            }
                        }
                    }
                    catch (Exception)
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
        OnReleaseEnd();
        if (isSucceed == false)
        {
            Debug.Log("发布mimi失败");
        }
        else
        {
            ShowSupervise._Instance.ShowTip(25);
        }
    }


    /// <summary>
    /// 物体配置xml
    /// </summary>
    private void TranXML()
    {
        // Builds <MiMi> with one <dynamic> child per entry, holding type, content, position,
        // rostation and scale, and saves it where ReleaseData uploads it from.
        XmlDocument xml = new XmlDocument();
        XmlNode node = xml.CreateXmlDeclaration("1.0", "UTF-8", null);
        xml.AppendChild(node);
        XmlNode root = xml.CreateElement("MiMi");
        xml.AppendChild(root);

        // The bound is ResList.Count - 1, so the last entry gets no element: with 3 entries only
        // indices 0 and 1 are written.
        for (int i = ResList.Count - 1, index = 0; index < i; index++)
        {
            var info = xml.CreateElement("dynamic");

            //类型
            var type = xml.CreateElement("type");
            type.InnerText = ResList[index].Type.ToString();
            info.AppendChild(type);

            //发布的资源
            var content = xml.CreateElement("content");
            // The uploaded URL, or the raw Content for Model and CarveImage, looked up by type
            // name.
            content.InnerText = ReleasedDict[ResList[index].Type.ToString()];
            info.AppendChild(content);

            //位置
            var pos = xml.CreateElement("position");
            pos.InnerText = ResList[index].Position.ToString();
            info.AppendChild(pos);

            //旋转
            var ros = xml.CreateElement("rostation");
            ros.InnerText = ResList[index].Rotation.ToString();
            info.AppendChild(ros);

            //缩放比
            var sca = xml.CreateElement("scale");
            sca.InnerText = ResList[index].Scale.ToString();
            info.AppendChild(sca);

            root.AppendChild(info);
        }
        // The Content folder is not created here; XmlDocument.Save throws
        // DirectoryNotFoundException if it is missing.
        xml.Save(MMUtils._MPath.LocalUploadResPath+ "/Content/" + ID + ".xml");
    }
}

/// <summary>
/// 资源信息
/// </summary>
public class ReleaseInfo
{
    /// <summary>
    /// Content is a local file path for uploaded types and the value itself for Model and
    /// CarveImage, which are sent without upload.
    /// </summary>
    public ReleaseInfo(string content, string pos, string ros,string sca, MimiContentType type)
    {
        Content = content;
        Position = pos;
        Rotation = ros;
        Scale = sca;
        Type = type;
    }
    /// <summary>
    /// 资源
    /// </summary>
    public string Content { get; set; }
    /// <summary>
    /// 位置
    /// </summary>
    public string Position { get; set; }
    /// <summary>
    /// 旋转
    /// </summary>
    public string Rotation { get; set; }
    /// <summary>
    /// 缩放比
    /// </summary>
    public string Scale { get; set; }
    /// <summary>
    /// 类型
    /// </summary>
    public MimiContentType Type { get; set; }
    public Vector2 VideoSize { get; set; }
}
