/*
 * Drives the points details page. It refreshes the user's total and daily score from the server,
 * shows the daily-limit tip, and lists daily or advanced tasks in two tabs. Selecting a tab maps
 * the toggle name to a TasksType and asks IntegralSupervise for that type's tasks. The callback
 * sizes the tab's background, instantiates one TasksItem per task and registers each with
 * IntegralSupervise, which is told to clear them when the page is destroyed. The score label is
 * registered under key 2, with ResetInfoData as the callback that redraws the tip.
 */
using UnityEngine;
using BestHTTP;
using System;
using MiniJSON;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// 积分详情页面
/// </summary>
public class IntegralDetails : MonoBehaviour
{
    #region Values

    public static IntegralDetails _Instance;

    /// <summary>
    /// 积分记录
    /// </summary>
    public UIButton _Btn_Record;


    public Transform _Tran_DTasksParent;

    public Transform _Tran_ATasksParent;

    /// <summary>
    /// 当前积分
    /// </summary>
    public UILabel _Lab_Score;

    /// <summary>
    /// 提示
    /// </summary>
    public UILabel _Lab_TasksTip;

    public ToggleSupervise _ToggleS;

    #endregion

    private string UserID;
    /// <summary>
    /// 当前任务类型
    /// </summary>
    private TasksType CurrentTaskType;

    private bool Get_ATasks;

    private bool Get_DTasks;

    private float TasksItemHeight = 180;

    private void Awake()
    {
        _Instance = this;
        EventDelegate.Set(_Btn_Record.onClick, On_BtnRecord_Clicked);

        _ToggleS.OnSelected = On_TPanel_Selected;

        IntegralSupervise.GetInstance().SetIntegralUI(2, _Lab_Score, null, null, ResetInfoData);

    }

    private void OnDestroy()
    {
        IntegralSupervise.GetInstance().ClearTasksItem();
        IntegralSupervise.GetInstance().RemoveIntegralUI(2);
    }

    public void SetData(string userid)
    {
        UserID = userid;
        _ToggleS.Init();
        OnRegetData();
    }

    private void On_TPanel_Selected(string name)
    {
        // Toggle names must match TasksType member names exactly, or Enum.Parse throws.
        CurrentTaskType = (TasksType)Enum.Parse(typeof(TasksType), name);
        OnGetTasks();
    }

    /// <summary>
    /// 向服务器发送获取最新积分的请求
    /// </summary>
    private void OnRegetData()
    {
        HTTPRequest request = new HTTPRequest(new Uri(MMUtils._MPath.Integral + "queryUserSumScore"), HTTPMethods.Post, OnGetDataFinshed);
        request.AddField("userId", UserID);
        request.AddField("tokenId", User._User.Me.ID);
        request.AddField("token", User._User.Token);
        request.Send();
    }

    private void OnGetDataFinshed(HTTPRequest req, HTTPResponse resp)
    {
        bool Success = false;
        if (req.State == HTTPRequestStates.Finished && resp.IsSuccess)
        {
            Success = true;
        }
        if (Success)
        {
            Dictionary<string, object> data = MiniJSON.Json.Deserialize(resp.DataAsText) as Dictionary<string, object>;
           
            Dictionary<string, object> scoreInfo = data["userScore"] as Dictionary<string, object>;
            string score = scoreInfo["scoreSum"].ToString();
            string dayscore = scoreInfo["scoreDaySum"].ToString();
            // Reads scoreSum and scoreDaySum from userScore, plus the top-level daily limit and
            // continuous sign-in score, and stores them all in IntegralSupervise.
            IntegralSupervise.GetInstance().Set_DayScoreLimit(data["dailyScoreLimit"].ToString());
            IntegralSupervise.GetInstance().Set_ContinueSign_Score(data["continuAttendScore"].ToString());
            IntegralSupervise.GetInstance().SetIntegral(UserID, float.Parse(score), float.Parse(dayscore));
        }
        else
        {
            ShowSupervise._Instance.ShowTip(4);
        }
    }

    /// <summary>
    /// 重设数据
    /// </summary>
    public void ResetInfoData(IntegralData iData)
    {
        // Builds the tip from NGUI colour-tagged pieces. With a limit of 100 and 30 earned today,
        // the text reads 任务每天最多获得 100 积分,今日已获得 30 积分.
        StringBuilder strb = new StringBuilder("[333333]任务每天最多获得[-][FB7B81] ");
        strb.Append(IntegralSupervise.GetInstance().Get_DayScoreLimit().ToString());
        strb.Append(" [-][333333]积分,今日已获得[-][FB7B81] ");
        strb.Append(iData.TodayScore);
        strb.Append(" [-][333333]积分[-]");
        _Lab_TasksTip.text = strb.ToString();
    }

    /// <summary>
    /// 显示任务列表统计完成情况
    /// </summary>
    private void OnGetTasks()
    {
        // Each task type is fetched at most once per page. The flags are set only on a successful
        // result, so a failed load is retried on the next selection.
        if (CurrentTaskType == TasksType.Daily && Get_DTasks || CurrentTaskType == TasksType.Advanced && Get_ATasks)
            return;
        IntegralSupervise.GetInstance().GetTasks(CurrentTaskType, OnGetTasksFinshed);
    }


    private void OnGetTasksFinshed(int result, TasksType type, List<TasksUnit> TasksUnitList)
    {
        if (result == 1)
        {
            if (type == TasksType.Daily)
            {
                Get_DTasks = true;
                // More than seven tasks stretch the background to count × 180, so ten tasks give
                // 1800. Otherwise the height stays at a fixed 1304.
                _Tran_DTasksParent.parent.GetComponent<UITexture>().height = TasksUnitList.Count > 7 ? (int)(TasksUnitList.Count * TasksItemHeight) : 1304;

            }
            else
            {
                Get_ATasks = true;
                _Tran_ATasksParent.parent.GetComponent<UITexture>().height = TasksUnitList.Count > 7 ? (int)(TasksUnitList.Count * TasksItemHeight) : 1304;
            }
            for (int i = 0; i < TasksUnitList.Count; i++)
            {
                GameObject go = Instantiate(Resources.Load("Prefabs/TasksItem")) as GameObject;
                go.transform.parent = (type == TasksType.Daily) ? _Tran_DTasksParent : _Tran_ATasksParent;
                // Tasks stack downward 180 units apart, under the parent chosen by the type the
                // callback reports.
                go.transform.localPosition = new Vector3(0, -TasksItemHeight * i);
                go.transform.localRotation = Quaternion.Euler(Vector3.zero);
                go.transform.localScale = Vector3.one;
                go.GetComponent<TasksItem>().SetData(TasksUnitList[i]);
                IntegralSupervise.GetInstance().AddTasksItem(go.GetComponent<TasksItem>());
            }
        }
    }

    /// <summary>
    /// 积分获取记录
    /// </summary>
    private void On_BtnRecord_Clicked()
    {
        MainManagerController.Page.NewPage(PageTable.IntegralRecord.ToString());
        MainManagerController.Page.GetStackTransformPage.GetComponent<IntegralRecord>().Reset();
    }
}
