/*
 * Runs the nearby-post radar. A button click switches to the searching panel, restarts the three
 * circle tweens, and two seconds later asks LBSPlugin for the device location. The location is
 * sent to the server's searchMap endpoint, and Download_Data then fetches each returned user's
 * icon one after another, collecting entries whose icon loads with their position, distance and
 * user details. The result is serialized, kept in _RadarData and handed to LBSPlugin.NearbyMimi;
 * it is pushed again on each later enable until Clear empties it. When the plugin reports a chosen
 * post, its detail page is opened.
 */
using System.Collections.Generic;
using System;
using System.Text;
using UnityEngine;
using BestHTTP;

public class MiRadar : MonoBehaviour
{
    public TweenScale _Circle_W;
    public TweenScale _Circle_G;
    public TweenScale _Circle_E;

    public GameObject _NormarPanelObj;
    public GameObject _FoundPanelObj;

    /// <summary>
    /// Set in Awake, so it refers to the most recently awoken radar.
    /// </summary>
    public static MiRadar _Instance;

    /// <summary>
    /// Search radius, page size and page number sent with every searchMap request.
    /// </summary>
    int SarchRadius = 10000;
    int SearchNums = 30;
    int pageIdx = 1;
    int IconDownProgress = 0;
    int DownLoadCount = 0;
    /// <summary>
    /// Last serialized result, replayed to the plugin by OnEnable while not empty.
    /// </summary>
    private string _RadarData = string.Empty;
    private List<object> resultList = null;
    private List<object> tudeList = null;

    void Awake()
    {
        _Instance = this;
    }

    void OnEnable()
    {
        // Plugin events are attached only while enabled; OnDisable and OnDestroy detach them.
        LBSPlugin.GetLocationFinished += On_RadarLocation_CallBack;
        LBSPlugin.GetNearbyMimiFinshed += On_RadarMimi_CallBack;
        if (!string.IsNullOrEmpty(_RadarData))
            On_PushData_Radar(_RadarData);
    }

    void OnDisable()
    {
        // Disabling also restores the normal panel and cancels a pending finish call.
        On_RadarAnimation_Finished();
        DestroyEvent();
    }

    void OnDestroy()
    {
        DestroyEvent();
    }

    void DestroyEvent()
    {
        LBSPlugin.GetLocationFinished -= On_RadarLocation_CallBack;
        LBSPlugin.GetNearbyMimiFinshed -= On_RadarMimi_CallBack;
    }

    public void Clear()
    {
        _RadarData = string.Empty;
    }
    //雷达按钮点击
    public void On_RadarBtn_Clicked()
    {
        // Shows the searching panel and starts the circle animation before the location is
        // requested.
        _NormarPanelObj.SetActive(false);
        _FoundPanelObj.SetActive(true);
        On_CircleE_TweenFinished();

        // The location request is delayed by two seconds via Invoke by method name.
        Invoke("GetMyLoction", 2f);
    }

    void GetMyLoction()
    {
        LBSPlugin.GetLocation();
    }
    /// <summary>
    /// 获取到我的位置的时候,开始获取附近白泽
    /// </summary>
    /// <param name="result"></param>
    void On_RadarLocation_CallBack(string result)
    {
        // An empty location result ends the search with a tip and restores the normal panel.
        if (string.IsNullOrEmpty(result))
        {
            ShowSupervise._Instance.ShowTip(48);
            On_RadarAnimation_Finished();
            return;
        }
        // The location string is split on commas; its first part is sent as latitude and its
        // second as longitude.
        string[] tudes = result.Split(',');
        On_GetNearByFromSever(tudes);/*Radar传回的数据string result*/
    }

    void On_GetNearByFromSever(string[] tudes)
    {
        HTTPRequest request = new HTTPRequest(new Uri(MMUtils._MPath.ServerRoot + "/searchMap"), HTTPMethods.Post, On_GetNearByFromSever_Finished);
        request.AddField("longitude", tudes[1]);
        request.AddField("latitude", tudes[0]);
        request.AddField("radius", SarchRadius.ToString());
        request.AddField("number", SearchNums.ToString());
        request.AddField("page", pageIdx.ToString());
        request.Send();
    }
    /// <summary>
    /// 获取到附近白泽返回后
    /// </summary>
    /// <param name="req"></param>
    /// <param name="resp"></param>
    void On_GetNearByFromSever_Finished(HTTPRequest req, HTTPResponse resp)
    {
        // Success requires both a finished request and a successful HTTP status.
        bool isSuccess = false;
        if (req.State == HTTPRequestStates.Finished && resp.IsSuccess)
            isSuccess = true;

        if (isSuccess)
        {
            Dictionary<string, object> dict = MiniJSON.Json.Deserialize(resp.DataAsText) as Dictionary<string, object>;
            // A count of 0 means nothing is nearby; only a positive count reads the "datas" list.
            int count = int.Parse(dict["count"].ToString());
            if (count > 0)
            {
                tudeList = dict["datas"] as List<object>;
                resultList = new List<object>();
                Download_Data(0);
            }
            else
            {
                ShowSupervise._Instance.ShowTip(11);
                On_RadarAnimation_Finished();
            }
        }
        else
        {
            ShowSupervise._Instance.ShowTip(4);
            On_RadarAnimation_Finished();
        }
    }

    private void Download_Data(int index)
    {
        Dictionary<string, object> itemDict, userDict;
        Dictionary<string, object> tudeDict = new Dictionary<string, object>();
        IconDownProgress = 0;
        // Walks tudeList one index per call and moves on only after the current entry is handled,
        // so icon downloads run one at a time.
        int tudeListCount = tudeList.Count;
        if (index < tudeListCount)
        {
            tudeDict = tudeList[index] as Dictionary<string, object>;
            string iconUrl = tudeDict["icon_url"].ToString();
            // Entries with no icon URL or the value "0" are skipped without being added to the
            // results.
            if (string.IsNullOrEmpty(iconUrl) || iconUrl.Equals("0"))
            {
                index = ++index;
                Download_Data(index);
                return;
            }
            string userid = tudeDict["userId"].ToString();
            // Each entry's "_location" is split on commas, with its first part stored as Longitude
            // and its second as Latitude.
            string[] tudes = tudeDict["_location"].ToString().Split(',');
            string mid = tudeDict["mid"].ToString();
            StringBuilder sbder = new StringBuilder();
            sbder.Append(MMUtils._MPath.LocalUserIconPath);
            sbder.Append(userid);
            sbder.Append(".mimi");
            // Icons are saved as <userId>.mimi under the local icon folder, and that path is
            // passed on as headPath.
            User._User.GetUserIconHead(userid, iconUrl, sbder, (result) =>
            {
                try
                {
                    // Only a result of 1 adds the entry; any other result, or a missing key that
                    // throws, still moves on to the next index.
                    if (result == 1)
                    {
                        itemDict = new Dictionary<string, object>();
                        itemDict.Add("mid", mid);
                        itemDict.Add("headPath", sbder.ToString());
                        itemDict.Add("Longitude", tudes[0]);
                        itemDict.Add("Latitude", tudes[1]);
                        itemDict.Add("distance", tudeDict["_distance"].ToString());
                        userDict = tudeDict["user"] as Dictionary<string, object>;
                        itemDict.Add("sex", userDict["sex"].ToString());
                        itemDict.Add("nickname", userDict["nickname"].ToString());
                        resultList.Add(itemDict);
                    }
                    index = ++index;
                    Download_Data(index);
                }
                catch
                {
                    index = ++index;
                    Download_Data(index);
                }
            });
        }
        else
        {
            Is_TranData_Finished();
        }
    }

    private void Is_TranData_Finished()
    {
        // Cancels any scheduled call to this method before showing the result.
        base.CancelInvoke("Is_TranData_Finished");
        On_RadarAnimation_Finished();
        // No collected entries gives a "nothing found" tip; otherwise the list goes to the plugin.
        if (resultList.Count == 0)
            ShowSupervise._Instance.ShowTip(11);
        else
        {
            _RadarData = MiniJSON.Json.Serialize(resultList);
            On_PushData_Radar(_RadarData);
        }
    }
    /// <summary>
    /// Call 到插件端执行
    /// </summary>
    /// <param name="data"></param>
    void On_PushData_Radar(string data)
    {
        // Hands the serialized list to the native plugin, which shows the nearby posts.
        LBSPlugin.NearbyMimi(data);
    }

    public void On_RadarAnimation_Finished()
    {
        _NormarPanelObj.SetActive(true);
        _FoundPanelObj.SetActive(false);
        // Also cancels a scheduled finish, so an ended search cannot be finished twice.
        base.CancelInvoke("Is_TranData_Finished");
    }
    /// <summary>
    /// 动画结束后需要恢复状态
    /// </summary>
    public void On_CircleE_TweenFinished()
    {
        // Restarts all three circle tweens from their start values.
        _Circle_W.ResetToBeginning();
        _Circle_W.PlayForward();
        _Circle_G.ResetToBeginning();
        _Circle_G.PlayForward();
        _Circle_E.ResetToBeginning();
        _Circle_E.PlayForward();
    }
    /// <summary>
    /// 雷达浏览白泽完毕
    /// </summary>
    /// <param name="result"></param>
    public void On_RadarMimi_CallBack(string result)
    {
        //View mimi detail
        string currPage = MainManagerController.Page.GetStackTransformPage.name;
        // Opens the detail page for the chosen post id with no user id, passing the current page's
        // name so the detail page knows which page it came from.
        Dictionary<string, string> dict = new Dictionary<string, string>();
        dict.Add("id", result);
        dict.Add("userId", string.Empty);
        dict.Add("lastPage", currPage);
        MainManagerController.Page.NewPage(PageTable.Details.ToString(), string.Empty, dict);
    }

}
