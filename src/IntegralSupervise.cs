/*
 * Keeps the signed-in user's score state in a lazily created singleton and drives the score
 * features around it. Per-user IntegralData entries are created on demand; for the current user,
 * every change is pushed to each bound IntegralUI. Task lists are fetched once per TasksType
 * through TasksInfo, which caches the result and answers later callers from it. Sign-in and
 * exchange requests go to the score server, and their results flow back through SetIntegral and
 * TransformIntegral. Clear drops all of this state.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using BestHTTP;
using MiniJSON;

public class IntegralSupervise : MonoBehaviour 
{
	private static IntegralSupervise Instance = null;
	private static readonly object locker = new object();

	private bool isEnableSign = false;
	private bool isInitSign = false;
	private bool isInitInfo = false;

	private Dictionary<string, object> CommonData = new Dictionary<string, object>();
	private List<IntegralData> UserIntegral = new List<IntegralData>();
	private List<IntegralUI> IntegralUIData = new List<IntegralUI>();


	private List<TasksInfo> TasksInfoData = new List<TasksInfo>{
			new TasksInfo(TasksType.Daily),
			new TasksInfo(TasksType.Advanced)
	};
	private List<TasksItem> TasksItemsList = new List<TasksItem>();
	private List<Exchange> ExchangeList = new List<Exchange>();

	private IntegralSupervise(){}
	


	/// <summary>
	/// 获得一个单例实例
	/// </summary>
	/// <returns>The instance.</returns>
	public static IntegralSupervise GetInstance() 
	{
		// Uses double-checked locking. The new object is parented under NotDestroyObj._Instance in
		// the hierarchy.
		if(Instance == null) 
		{
			lock (locker) 
			{
				if(Instance == null) 
				{
					Instance = new GameObject("IntegralSupervise").AddComponent<IntegralSupervise>();

					Instance.transform.parent = NotDestroyObj._Instance.transform;
				}
			}
		}
		
		return Instance;
	}

	/// <summary>
	/// 设置共通数据信息
	/// </summary>
	private void SetCommonData(string key, object data)
	{
		if(CommonData.ContainsKey(key))
		{
			CommonData[key] = data;

		}else
		{
			CommonData.Add(key, data);
		}
	}

	/// <summary>
	/// 获取通用数据信息
	/// </summary>
	/// <returns>The common data.</returns>
	/// <param name="key">Key.</param>
	private object GetCommonData(string key)
	{
		if(CommonData.ContainsKey(key))
		{
			return CommonData[key];

		}else
		{
			return null;
		}
	}

	/// <summary>
	/// 设置今日上限分值
	/// </summary>
	/// <param name="score">Score.</param>
	public void Set_DayScoreLimit(string score)
	{
		SetCommonData ("DayScoreLimit", score);
	}

	/// <summary>
	/// 获得今日上限分值
	/// </summary>
	/// <returns>The d ayscore limit.</returns>
	public string Get_DayScoreLimit()
	{
		object d = GetCommonData ("DayScoreLimit");
		// Returns an empty string when no limit has been stored yet.
		return d != null ? d.ToString () : string.Empty;
	}

	/// <summary>
	/// 清除数据
	/// </summary>
	public void Clear()
	{
		CommonData.Clear();
		UserIntegral.Clear();
		// The task lists are replaced by fresh Ready instances, so the next GetTasks call fetches
		// again.
		ClearTasksData();
		ResetSignData();
	}

	/// <summary>
	/// 设置指定用户的积分数量
	/// </summary>
	/// <param name="number">Number.</param>
	public void SetIntegral(string userid, float score  = -1, float dscore = -1, string ranking = "")
	{
		IntegralData iData = GetIntegral(userid);
		// A score of -1 or an empty ranking means leave that field unchanged, so a caller can
		// update one value; SetIntegral(id, dscore: 5) changes only TodayScore.
		if(score != -1) iData.Score = score;

		if(dscore != -1) iData.TodayScore = dscore;

		if(string.IsNullOrEmpty(ranking) == false) iData.Ranking = ranking;

		// Only the current user's data is pushed to the bound labels. Entries for other users are
		// updated silently.
		if(userid == User._User.Me.ID)
		{
			foreach(var obj in IntegralUIData)
			{
				obj.SetData(iData);
			}
		}
	}
	
	/// <summary>
	/// 增加积分
	/// </summary>
	/// <param name="score">Score.</param>
	public void TransformIntegral(string userid, float score)
	{
		IntegralData iData = GetIntegral(userid);
		iData.Score += score;
		
		if(userid == User._User.Me.ID)
		{
			foreach(var obj in IntegralUIData)
			{
				obj.SetData(iData);
			}
		}
	}

	public IntegralData GetIntegral(string userid)
	{
		// Never returns null: an unknown user gets a new entry with zero scores and the ranking
		// "null".
		int index = UserIntegral.FindIndex(o => o.UserID == userid);
		if( index == -1)
		{
			UserIntegral.Add(new IntegralData(userid));
			index = UserIntegral.Count - 1;
		}

		return UserIntegral[index];
	}

	/// <summary>
	/// 绑定积分UI
	/// </summary>
	/// <param name="scoreLab">Score lab.</param>
	public void SetIntegralUI(int id, UILabel scoreLab = null, UILabel tscoreLab = null, UILabel rankingLab = null, Action<IntegralData> setAction = null, Action finished = null)
	{
		// Rebinding an existing ID replaces all of its labels and callbacks, setting omitted
		// arguments to null.
		int index = IntegralUIData.FindIndex(o => o.ID == id);

		IntegralUI ui;

		if(index == -1)
		{
			ui = new IntegralUI();
			ui.ID = id;
			ui.Score = scoreLab;
			ui.TodayScore = tscoreLab;
			ui.Ranking = rankingLab;
			ui.SetAction = setAction;
			ui.Finished = finished;
			
			IntegralUIData.Add(ui);

		}else
		{
			ui = IntegralUIData[index];
			ui.ID = id;
			ui.Score = scoreLab;
			ui.TodayScore = tscoreLab;
			ui.Ranking = rankingLab;
			ui.SetAction = setAction;
			ui.Finished = finished;
			// IntegralUI is a struct, so the edited copy must be written back, or the list would
			// keep the old values.
			IntegralUIData[index] = ui;
		}

		IntegralData iData = GetIntegral(User._User.Me.ID);
		// A new binding is filled at once with the current user's data, which also runs its
		// SetAction and Finished callbacks.
		ui.SetData(iData);
	}

	/// <summary>
	/// 移除积分UI
	/// </summary>
	/// <param name="scoreLab">Score lab.</param>
	public void RemoveIntegralUI(int id)
	{
		int index = IntegralUIData.FindIndex(o => o.ID == id);
		
		if(index != -1)
		{
			IntegralUIData.RemoveAt(index);
		}
	}

	/// <summary>
	/// 获取任务（每一个任务类型只能调用一次）
	/// </summary>
	/// <param name="type">Type.</param>
	/// <param name="onfinished">Onfinished.</param>
	public void GetTasks(TasksType type, Action<int, TasksType, List<TasksUnit>> onfinished)
	{
		// Looks up the Daily or Advanced entry. The callback may arrive immediately with cached
		// tasks, or later once the request completes.
		TasksInfo info = TasksInfoData.Find(o => o.Type == type);

		info.GetTasks(onfinished);
	}

	/// <summary>
	/// 添加及时干预的任务按钮
	/// </summary>
	/// <param name="item">Item.</param>
	public void AddTasksItem(TasksItem item)
	{
		TasksItemsList.Add(item);
	}

	/// <summary>
	/// 清除与任务相关的数据
	/// </summary>
	private void ClearTasksData()
	{
		TasksInfoData = new List<TasksInfo>{
			new TasksInfo(TasksType.Daily),
			new TasksInfo(TasksType.Advanced)
		};
		
		ClearTasksItem();
	}

	/// <summary>
	/// 清除与应用进程中互相关联的任务按钮
	/// </summary>
	public void ClearTasksItem()
	{
		TasksItemsList.Clear();
	}

	/// <summary>
	/// 完成任务（发送给服务器请求加分数）
	/// </summary>
	/// <param name="tid">Tid.</param>
	public void AccomplishTasks(string type, Dictionary<string, string> parm)
	{
		string urlpath = string.Empty;
		// "Share" completions go to addScoreForShare on the server root, and every other type goes
		// to addScore. No callback is attached, so the reply is not read here.
		switch(type)
		{
		case "Share":
			urlpath = MMUtils._MPath.ServerRoot + "addScoreForShare";
			break;
		default:
			urlpath = MMUtils._MPath.Integral + "addScore";
			break;
		}
		BestHTTP.HTTPRequest request = new BestHTTP.HTTPRequest(new Uri(urlpath), BestHTTP.HTTPMethods.Post);
		
		foreach(var obj in parm)
		{
			request.AddField(obj.Key, obj.Value);
		}

		request.AddField("tokenId", User._User.Me.ID);
		request.AddField("token", User._User.Token);
		
		request.Send();
	}
	
	public bool IsEnableSign
	{
		get{ return isEnableSign; }
		set{ isEnableSign = value; }
	}

	private void ResetSignData()
	{
		isInitSign = false;
		isInitInfo = false;
		IsEnableSign = false;
	}

	/// <summary>
	/// 设置连续签到积分
	/// </summary>
	/// <param name="score">Score.</param>
	public void Set_ContinueSign_Score(string score)
	{
		SetCommonData("ContinueSign", score);
		isInitInfo = true;
	}
	/// <summary>
	/// 获得连续签到积分
	/// </summary>
	/// <returns>The continue sign score.</returns>
	public string Get_ContinueSign_Score()
	{
		object cs = GetCommonData("ContinueSign");
		return cs != null ? cs.ToString () : string.Empty;
	}

	public void Set_IsSign(bool issign)
	{
		GetIntegral(User._User.Me.ID).IsSign = issign;
		
		// The task row whose unit ID is "1" carries the sign button. That row and the open
		// IntegralPage, if there is one, are both refreshed to the new state.
		int index = TasksItemsList.FindIndex(o => o.Unit.ID == "1");
		if(index != -1)
		{
			TasksItemsList[index].SetSignBtn();
		}
		
		if(IntegralPage._Instance)
		{
			IntegralPage._Instance.SetSignBtn();
		}
	}

	public void InitSign(bool isSign)
	{
		// Marks sign-in as available and applies the server's signed state without sending a
		// request.
		IsEnableSign = true;
		Set_IsSign(isSign);
	}

	public bool IsSign()
	{
		return GetIntegral(User._User.Me.ID).IsSign;
	}

	public void DoSign()
	{
		if(IsSign())
		{
			return;
		}

		// The user is marked as signed before the request is sent, so repeated taps return early.
		// The failure branches revert this.
		Set_IsSign(true);

		BestHTTP.HTTPRequest request = new BestHTTP.HTTPRequest(new Uri(MMUtils._MPath.Integral + "doSign"), BestHTTP.HTTPMethods.Post, OnDoSignFinshed);
		
		request.AddField("userId", User._User.Me.ID);
		request.AddField("tokenId", User._User.Me.ID);
		request.AddField("token", User._User.Token);
		
		request.Send();
	}

	private void OnDoSignFinshed(BestHTTP.HTTPRequest req, BestHTTP.HTTPResponse resp)
	{
		bool isSuccess = false;
		
		if(req.State == BestHTTP.HTTPRequestStates.Finished && resp.IsSuccess)
		{
			isSuccess= true;
		}
		
		if(isSuccess==true)
		{
			Dictionary<string, object> data = Json.Deserialize(resp.DataAsText) as Dictionary<string, object>;


			// A resultCode of "0" means success. resultMsg then holds the awarded points, and
			// resultObj holds the new total and today's total, which replace the stored values.
			if(data["resultCode"].ToString() == "0")
			{
				ShowSupervise._Instance.ShowTip("签到成功，获得 " + data["resultMsg"].ToString() + " 积分");
				
				Dictionary<string, object> sObj = data["resultObj"] as Dictionary<string, object>;
				SetIntegral(User._User.Me.ID, float.Parse(sObj["scoreSum"].ToString()), float.Parse(sObj["scoreDaySum"].ToString()), string.Empty);
			}else
			{
				// A server refusal and a transport failure both revert the sign state, but they
				// show different tips: 64 and 4.
				Debug.Log(data["resultMsg"].ToString());
				Set_IsSign(false);

				ShowSupervise._Instance.ShowTip(64);
			}

		}else
		{
			Set_IsSign(false);
			ShowSupervise._Instance.ShowTip(4);
		}
	}

	/// <summary>
	/// 兑换服务
	/// </summary>
	/// <param name="aUnit">A unit.</param>
	public void On_AreaUnitExchange(AreaUnit aUnit, Action<string, int, Dictionary<string, object>> finished)
	{
		// The callback finds its Exchange by ID. Only when result is 1 does it add the item's
		// parsed Score to the current user's total through TransformIntegral. It then removes the
		// Exchange from ExchangeList and reports the unit's ID to the caller.
		Exchange e = new Exchange(aUnit, (string id, int result, Dictionary<string, object> resultDict)=>{
			Exchange ex = ExchangeList.Find(o => o.ID == id);
			if(result == 1)
			{
				TransformIntegral(User._User.Me.ID, float.Parse(ex.AUnit.Score));
			}
			
			ExchangeList.Remove(ex);

			finished(aUnit.ID, result, resultDict);
		});
		e.Run();

		// ExchangeList holds each running Exchange until its callback removes it.
		ExchangeList.Add(e);
	}
	/// <summary>
	/// 兑换物品
	/// </summary>
	/// <param name="aUnit">A unit.</param>
	public void On_AreaUnitExchange(AreaUnit aUnit, Order order, Action<string, int, Dictionary<string, object>> finished)
	{
		// Follows the same flow as the service exchange, with the Order's delivery details passed
		// to the Exchange.
		Exchange e = new Exchange(aUnit, order, (string id, int result, Dictionary<string, object> resultDict)=>{
			Exchange ex = ExchangeList.Find(o => o.ID == id);
			if(result == 1)
			{
				TransformIntegral(User._User.Me.ID, float.Parse(ex.AUnit.Score));
			}
			
			ExchangeList.Remove(ex);

			finished(aUnit.ID, result, resultDict);
		});
		e.Run();
		
		ExchangeList.Add(e);
	}
}


public class IntegralData
{
	public IntegralData(string userID)
	{
		UserID = userID;
		// IntegralUI.SetData shows this literal "null" ranking as having no ranking.
		Ranking = "null";
	}

	public string UserID
	{
		get;
		set;
	}

	public float Score
	{
		get;
		set;
	}
	
	public float TodayScore
	{
		get;
		set;
	}

	public bool IsSign
	{
		get;
		set;
	}

	public string Ranking
	{
		get;
		set;
	}
}


public struct IntegralUI
{
	public int ID;
	public UILabel Score;
	public UILabel TodayScore;
	public UILabel Ranking;
	public Action Finished;
	public Action<IntegralData> SetAction;


	/// <summary>
	/// Each label is written only if it is assigned, so a binding can show any subset. SetAction
	/// and then Finished run after the labels, in that order.
	/// </summary>
	public void SetData(IntegralData iData)
	{
		
		if(Score)
		{
			Score.text = iData.Score.ToString();
		}
		
		if(TodayScore)
		{
			TodayScore.text = iData.TodayScore.ToString();
		}

		if(Ranking)
		{
			// Shows 未有排名 for the "null" ranking; otherwise shows 排名 followed by the value, as in
			// 排名12.
			Ranking.text = iData.Ranking.Equals("null") ? "未有排名" : "排名" + iData.Ranking;
		}

		if(SetAction != null) SetAction(iData);

		if(Finished != null) Finished();
	}
}

public class TasksInfo
{
	public TasksInfo(TasksType type)
	{
		Type = type;
		State = MGState.Ready;
	}

	public TasksType Type
	{
		get;
		set;
	}

	public List<TasksUnit> Units
	{
		get;
		set;
	}

	public MGState State
	{
		get;
		set;
	}

	private Action<int, TasksType, List<TasksUnit>> OnFinished
	{
		get;
		set;
	}

	private void Finish(int result)
	{
		if(OnFinished != null) OnFinished(result, Type, Units);
	}

	/// <summary>
	/// In Ready the request is sent. In Geting only the callback is swapped, so the latest caller
	/// gets the result. In Finished the method answers at once with 1 and the cached Units.
	/// </summary>
	public void GetTasks(Action<int, TasksType, List<TasksUnit>> onFinished)
	{
		OnFinished = onFinished;

		if(State == MGState.Ready)
		{
			State = MGState.Geting;

			BestHTTP.HTTPRequest request 
			= new BestHTTP.HTTPRequest(new Uri(MMUtils._MPath.Integral + "queryTask"), BestHTTP.HTTPMethods.Post, OnGetTasksFinshed);
			
			request.AddField("userId", User._User.Me.ID);
			request.AddField("taskType", ((int)Type).ToString());
			request.AddField("tokenId", User._User.Me.ID);
			request.AddField("token", User._User.Token);
			
			request.Send();

		}else if(State == MGState.Geting)
		{
			return;
		}else
		{
			Finish(1);
		}

	}

	private void OnGetTasksFinshed(BestHTTP.HTTPRequest req, BestHTTP.HTTPResponse resp)
	{
		bool isSuccess = false;
		if(req.State == BestHTTP.HTTPRequestStates.Finished && resp.IsSuccess)
		{
			isSuccess= true;
		}
		
		if(isSuccess==true)
		{
			Dictionary<string, object> data = Json.Deserialize(resp.DataAsText) as Dictionary<string, object>;

			// Units is replaced rather than appended to, so it holds only this reply's tasks.
			Units = new List<TasksUnit>();
			List<object> tList = data["taskList"] as List<object>;
			for(int i = 0; i < tList.Count; i++)
			{
				Dictionary<string, object> taskDict = tList[i] as Dictionary<string, object>;
				TasksUnit unit = new TasksUnit();
				unit.ID = taskDict["tid"].ToString();
				unit.Title = taskDict["tname"].ToString();
				unit.Content = taskDict["tdescribe"].ToString();
				unit.Score = taskDict["tscore"].ToString();
				unit.Icon = taskDict["ticon"].ToString();
				unit.Type = taskDict["ttype"].ToString();
				unit.CreateTime = taskDict["tdate"].ToString();
				unit.TObj = taskDict["tobj"].ToString();
				Units.Add(unit);
			}

			State = MGState.Finished;
			
			Finish(1);

		}else
		{
			// Failure returns to Ready so a later call retries. The callback gets 0 with Units
			// unchanged, which is null if no fetch has succeeded.
			State = MGState.Ready;
			Finish(0);
			ShowSupervise._Instance.ShowTip(4);
		}
	}
}
