/*
 * Loads one category of score records from the server page by page and lays them out as a scroll
 * list, inserting a month header row whenever the month changes. On_GetData requests up to
 * ShowNumber records after the last loaded record ID. On_GetData_Finshed appends header and item
 * objects under a disposable Parent and advances CurrentListHeight as it goes. Pulling the scroll
 * view up loads the next page, and scroll movement toggles which rows are active. ResetData
 * destroys the rows and clears the paging state so the next load starts over.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class IntegralRecordUnit : MonoBehaviour 
{
	public IntegralRecordType _Type;

	public Transform _Parent;
	private Transform Parent;
	private List<TasksUnit> Units = new List<TasksUnit>();
	private List<GameObject> UnitsObj = new List<GameObject>();

	private float TasksItemHeight = 180f;
	private float RecordsTipHeight = 80f;
	private int ShowNumber = 10;

	public ScrollviewSupervise _ScrollviewSuperviseCtrl;
	public UITexture _ScrollBg;
	private bool IsGetingData = false;
	public bool Inited = false;
	private float CurrentListHeight = 0f;
	private int CurrentIndex = 0;
	private string CurrentMonth = string.Empty;
	//在途的请求，重置后到达的旧回复不再追加
	private BestHTTP.HTTPRequest DataRequest;

	
	
	private void Start()
	{
		_ScrollviewSuperviseCtrl.pullUp += PullUp;
		_ScrollviewSuperviseCtrl.pulling += ReSetScollList;

		this.GetComponent<SpringPanel>().enabled = false;
		CreateParent();
	}

	private void OnDestroy()
	{
		_ScrollviewSuperviseCtrl.pullUp -= PullUp;
		_ScrollviewSuperviseCtrl.pulling -= ReSetScollList;
	}

	private void PullUp()
	{
		On_GetData();
	}

	private void OnPullActionEnd()
	{
		_ScrollviewSuperviseCtrl.OnPullActionEnd();
	}

	/// <summary>
	/// 动态设置滚动数据
	/// </summary>
	public void ReSetScollList(int index)
	{
		// Visibility is only rebuilt after the index moves at least 3 rows (ShowNumber 10 × 0.3)
		// and the list holds more than 10 rows. Rows within 10 of the index stay active, so index
		// 25 keeps rows 15 to 35.
		if(Mathf.Abs(index - CurrentIndex) < ShowNumber * 0.3f || UnitsObj.Count <= ShowNumber) return;

		CurrentIndex = index;

		int count = UnitsObj.Count;
		for(int i = 0; i < count; i++)
		{
			UnitsObj[i].SetActive(!(i < index - ShowNumber || i > index + ShowNumber));
		}

	}

	/// <summary>
	/// 重置状态
	/// </summary>
	public void ResetData()
	{
		if(Inited == true)
		{
			ReSetScollList(0);
			_ScrollviewSuperviseCtrl.GoToHome(false);

			UnitsObj.Clear();
			Units.Clear();
			if(Parent.gameObject)
			{
				Destroy(Parent.gameObject);
			}
			CreateParent();
		}
		
		IsGetingData = false;
		DataRequest = null;
		Inited = false;
		CurrentListHeight = 0;
		CurrentIndex = 0;
		CurrentMonth = string.Empty;
		
		OnPullActionEnd();
	}

	/// <summary>
	/// 获取数据
	/// </summary>
	public void On_GetData()
	{
		// A second call while a page is loading is ignored. The flag is cleared when the reply is
		// handled or by ResetData.
		if(IsGetingData == true)return;
		
		IsGetingData = true;
		
		BestHTTP.HTTPRequest request = DataRequest = new BestHTTP.HTTPRequest(new Uri(MMUtils._MPath.Integral + "getQueryScoreRecordMouthByUserid"), BestHTTP.HTTPMethods.Post, On_GetData_Finshed);
		
		request.AddField("userId", User._User.Me.ID);

		switch(_Type)
		{
		case IntegralRecordType.All:
			request.AddField("optype", string.Empty);
			break;
		case IntegralRecordType.Obtain:
			request.AddField("optype", "0");
			break;
		case IntegralRecordType.Use:
			request.AddField("optype", "1");
			break;
		}

		// The srid of the last loaded record is sent as minId, so each request continues after the
		// records already shown. The first request sends no minId.
		if(Units.Count!=0)
		{
			request.AddField("minId", Units[Units.Count - 1].RID);
		}

		request.AddField("tokenId", User._User.Me.ID);
		request.AddField("token", User._User.Token);
		request.AddField("number", ShowNumber.ToString());
		
		request.Send();
	}

	private void On_GetData_Finshed(BestHTTP.HTTPRequest req, BestHTTP.HTTPResponse resp)
	{
		// This is a reference comparison, so a reply to a request that ResetData discarded returns
		// without touching IsGetingData or the pull state, which ResetData has already reset.
		if(req != DataRequest) return;

		bool isSuccess = false;
		
		if(req.State==BestHTTP.HTTPRequestStates.Finished && resp.IsSuccess)
		{
			isSuccess = true;
		}
		
		// A body that is the literal text null is treated like a failed request and shows tip 4.
		if(isSuccess==true && resp.DataAsText != "null")
		{
			List<object> obj = MiniJSON.Json.Deserialize(resp.DataAsText) as List<object>;
			
			int max = obj.Count;
			for(int i=0; i<max; i++)
			{
				Dictionary<string, object> dObj = obj[i] as Dictionary<string, object>;

				// CurrentMonth persists across pages, so a page that continues the previous month
				// adds no second header.
				if(dObj["mouth"].ToString() != CurrentMonth)
				{
					CurrentMonth = dObj["mouth"].ToString();

					GameObject tipUnit = Instantiate(Resources.Load("Prefabs/RecordTipItem")) as GameObject;
					tipUnit.transform.parent = Parent;
					tipUnit.transform.localPosition = new Vector3(0,-CurrentListHeight,0);
					tipUnit.transform.localRotation = Quaternion.Euler(Vector3.zero);
					tipUnit.transform.localScale = Vector3.one;
					tipUnit.GetComponent<RecordTipItem>().SetData(CurrentMonth, dObj["getScore"].ToString(), dObj["useScore"].ToString(), _Type);
					
					CurrentListHeight += RecordsTipHeight;
				}

				TasksUnit rUnit = new TasksUnit();
				rUnit.ID = dObj["srTaskId"].ToString();
				rUnit.Title = dObj["srinfo"].ToString();
				rUnit.Content = dObj["srdate"].ToString();
				rUnit.Score = dObj["srScore"].ToString();
				rUnit.Icon = dObj["sricon"].ToString();
				rUnit.Type = dObj["srtype"].ToString();
				rUnit.CreateTime = dObj["srdate"].ToString();
				rUnit.TObj = dObj["srobj"].ToString();
				rUnit.RID = dObj["srid"].ToString();
				Units.Add(rUnit);

				GameObject unit = Instantiate(Resources.Load("Prefabs/TasksItem")) as GameObject;
				unit.transform.parent = Parent;
				unit.transform.localPosition = new Vector3(0,-CurrentListHeight,0);
				unit.transform.localRotation = Quaternion.Euler(Vector3.zero);
				unit.transform.localScale = Vector3.one;
				unit.GetComponent<TasksItem>().SetRecordData(rUnit);
				UnitsObj.Add(unit);
				
				CurrentListHeight += TasksItemHeight;
			}

			// For example, one month with three records gives 80 + 3 × 180 = 620, which is below
			// the 1642 minimum, so the background stays 1642 high.
			_ScrollBg.height = (int)((CurrentListHeight > 1642) ? CurrentListHeight : 1642);

			Inited = true;

		}else
		{

			ShowSupervise._Instance.ShowTip(4);
		}

		OnPullActionEnd();
		
		IsGetingData = false;
	}

	private void CreateParent()
	{
		// Every row is parented here, so ResetData can remove all of them by destroying this one
		// object.
		Parent = new GameObject("Parent").transform;
		Parent.transform.parent = _Parent;
		Parent.transform.localPosition = Vector3.zero;
		Parent.transform.localRotation = Quaternion.Euler(Vector3.zero);
		Parent.transform.localScale = Vector3.one;
	}
}
