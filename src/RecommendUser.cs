/*
 * Shows a paged, vertically stacked list of user cards under ItemParent, fed either by a supplied
 * list or by a nearby-people lookup. In RecommendUsers mode, a pull-up calls GetPeopleNearby,
 * which starts LBSPlugin.GetNearbyPeople. The result arrives through GetNearbyFinshed in
 * GetPeopleNearbyCallBack, which skips users already shown, posts getMapRecommendUser, and appends
 * each returned user with its distance to DataList before the next page is shown. Other modes page
 * straight through DataList. ShowItemList reuses or instantiates cards, accumulates CurrentHeight
 * for layout and passes each card its data. ReSetScollList deactivates cards far from the scroll
 * position.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using BestHTTP;
using MiniJSON;//WWWForm还不支持HTTPForm.Fields类型。需要设置不用byte[]而是string。


public class RecommendUser : MonoBehaviour {

	public UserContainerType types;
	public Transform ItemParent;
	/// <summary>
	/// ItemList, DataList and ItemParent's children are kept in the same order, so position i
	/// refers to the same user in all three.
	/// </summary>
	private List<RecommendUserItem> ItemList = new List<RecommendUserItem>();//已显示个体
	private List<object> DataList = new List<object>();				//数据列表

	/// <summary>
	/// Page size: how many cards one ShowItemList call adds, and the window unit used by
	/// ReSetScollList.
	/// </summary>
	private int ShowNumber=10;
	private float CurrentHeight;			//累加高度
	private int _CurrentIndex=0;
	private bool FromDB=false;//记录是否从数据库获取

	public ScrollviewSupervise _ScrollviewSuperviseCtrl;//最外层滚动条控制
	public GameObject _FunctionMenuObj;//功能菜单
	public GameObject _FunctionListObj;//功能菜单列表

	/// <summary>
	/// Blocks overlapping lookups; only GetPeopleNearbyFinished clears it.
	/// </summary>
	private bool IsGetingPeopleNearby=false;

	void Start() {
		// These subscriptions are removed again in OnDestroy, so a destroyed list receives no
		// callbacks.
		_ScrollviewSuperviseCtrl.pullUp += PullUp;
		_ScrollviewSuperviseCtrl.pulling+=ReSetScollList;//根据位置判断加载
		
		LBSPlugin.GetNearbyFinshed+=GetPeopleNearbyCallBack;//LBS返回回来的列表需要根据空间列表筛选出来，然后请求显示

		if (types==UserContainerType.RecommendUsers) {
			_FunctionMenuObj.SetActive(true);
		}
	}

	void OnDestroy() {
		_ScrollviewSuperviseCtrl.pullUp -= PullUp;
		_ScrollviewSuperviseCtrl.pulling-=ReSetScollList;

		LBSPlugin.GetNearbyFinshed-=GetPeopleNearbyCallBack;

		//设置了离开页面即清除自己地理位置信息
		if (types==UserContainerType.RecommendUsers) {
			CancelInvoke("ClearNearbyGPS");
			ClearNearbyGPS();
		}
	}

	void PullUp() {
		if (types==UserContainerType.RecommendUsers) {
			GetPeopleNearby();
		}else{
			ShowItemList(ItemList.Count,ShowNumber);
		}
	}

	void OnDisable(){
		// Disabling mid-lookup closes the loading indicator and clears the busy flag; the event
		// subscription stays until OnDestroy.
		GetPeopleNearbyFinished(false);
	}
	#region 内部方法

	public void Clear() {
		_ScrollviewSuperviseCtrl.GoToHome (false);
		
		int ItemCount = ItemList.Count;
		for (int a = 0; a < ItemCount; a++) {
			// Cards are only deactivated, not destroyed, so ShowItemList can reuse them as
			// existing children.
			ItemList[a].gameObject.SetActive(false);
		}

		ItemList.Clear ();
		DataList.Clear ();
		CurrentHeight = 0;
	}

	#endregion
	public void FillingData(List<object> list,bool fromDB) {
		Clear ();

		// The caller's list object is stored itself, so a later Clear empties that same list.
		DataList=list;

		FromDB = fromDB;
		
		if (GetComponentInChildren<SpringPanel> ()) {
			GetComponentInChildren<SpringPanel> ().target = new Vector3 (0, 860f, 0);
			GetComponentInChildren<SpringPanel> ().enabled = true;
		}

		ShowItemList (ItemList.Count,ShowNumber);
	}

	/// <summary>
	/// 可以发送消息请求数据，此处没有请求
	/// </summary>
	public void FillingData() {
		Clear ();

		if (GetComponentInChildren<SpringPanel> ()) {
			GetComponentInChildren<SpringPanel> ().target = new Vector3 (0, 860f, 0);
			GetComponentInChildren<SpringPanel> ().enabled = true;
		}
		
		GetPeopleNearby ();
	}

	#region 点击推荐用户
	#region 获取地理位置用户信息
	/// <summary>
	/// 获取地理位置的用户，需要先请求一个列表，然后使用搜索引擎搜索列表中的人是否附近的人，并添加列表中
	/// </summary>
	private void GetPeopleNearby(){
		if (IsGetingPeopleNearby) {
			return;
		}
		ShowSupervise._Instance.ShowCenterLoading (MainManagerController.Page.GetPageParent);

		IsGetingPeopleNearby = true;
		//检索附近的人数据库检索
		LBSPlugin.GetNearbyPeople(User._User.Me.ID);

		CancelInvoke ("ClearNearbyGPS");
		// CancelInvoke before Invoke restarts the 600-second timer, so the location is cleared 600
		// s after the most recent lookup.
		Invoke ("ClearNearbyGPS", 600f);
	}

	/// <summary>
	/// 请求他的数据完成后
	/// </summary>
	private void GetPeopleNearbyFinished(bool isHaveNewData){
		// Makes the call a no-op when no lookup is pending, as when OnDisable fires while idle.
		if (!IsGetingPeopleNearby) {
			return;
		}

		ShowSupervise._Instance.CloseCenterLoading ();
		IsGetingPeopleNearby = false;
		_ScrollviewSuperviseCtrl.OnPullActionEnd ();

		if (isHaveNewData) {
			ShowItemList (ItemList.Count,ShowNumber);
		}
	}

	/// <summary>
	/// Gets the content callback.获取附近的人回调
	/// </summary>
	/// <param name="result">Result.</param>
	private void GetPeopleNearbyCallBack(string result){
		if (string.IsNullOrEmpty (result) || result.Equals ("null")) {
			GetPeopleNearbyFinished (false);
			return;
		}

		List<object> list = Json.Deserialize (result) as List<object>;

		//请求附近的人的详细信息
		Dictionary<string, object> dict = new Dictionary<string, object> ();
		List<string> nearUserIDs = new List<string> ();
		List<string> nearUserDis=new List<string>();
		int count = 0;

		foreach (object o in list) {
			dict = o as Dictionary<string, object>;
			// Cards are named by user id in ShowItemList, so users already on screen are skipped
			// here.
			if (ItemList.Find (m => m.name == dict ["uid"].ToString ())) {
				count++;
				continue;
			}
			
			nearUserIDs.Add (dict ["uid"].ToString ());
			// nearUserIDs and nearUserDis are filled in parallel, so equal positions hold one
			// user's id and distance.
			nearUserDis.Add(dict["distance"].ToString());
			
			count++;
		}
		if(nearUserIDs.Count==0){//没有附近的人
			GetPeopleNearbyFinished(false);
			return;
		}
		// For example, ids 12, 15 and 20 are sent as "12,15,20".
		var userIds = string.Join (",", nearUserIDs.ToArray ());

		HTTPRequest m_request = new HTTPRequest(new Uri(MMUtils._MPath.UserInfoPath + "getMapRecommendUser"),HTTPMethods.Post, delegate (HTTPRequest req, HTTPResponse resp)
		{
			bool retValue = false;
			if (req.State == HTTPRequestStates.Finished){
				if (resp.IsSuccess){
					retValue = true;
				}else{
				}
			}

			if(retValue){						
				List<object> userList = Json.Deserialize (resp.DataAsText) as List<object>;

				int loadCount = userList.Count;
				
				for(int a=0;a<loadCount;a++){
					dict = userList[a] as Dictionary<string,object>;	
					// The distance is found through the id's position in nearUserIDs, so each
					// returned "id" must be one of the requested ids.
					dict.Add("distance",nearUserDis[nearUserIDs.IndexOf(dict["id"].ToString())]);

					DataList.Add(dict);
				}
				
				// The next page is shown only if the server returned at least one user.
				GetPeopleNearbyFinished(loadCount>0);
			}else{
				ShowSupervise._Instance.ShowTip(4);
				GetPeopleNearbyFinished(false);
			}
			
			return;
		});
		//抽取服务器获取附近的人
		m_request.AddField("userId",User._User.Me.ID);
		m_request.AddField("tokenId",User._User.Me.ID);
		m_request.AddField("token",User._User.Token);
		m_request.AddField ("userIds",userIds);
		
		m_request.Send ();
	}

	/// <summary>
	/// 清楚个人创新的坐标数据，必须在设定自己的坐标数据之后执行，
	/// 解决由于用户创新商家坐标数据的技术性缺陷。
	/// </summary>
	private void ClearNearbyGPS() {
		LBSPlugin.ClearUser ();
	}
	#endregion


	public void ShowItemList(int fromIndex,int showNums) {
		GameObject itemObj = null;

		int tempDataCount = ItemList.Count;
		// Children beyond those already in ItemList are inactive cards that can be reused.
		int itemCount = ItemParent.childCount - tempDataCount;
		itemCount = itemCount < 0 ? 0 : itemCount;
		// For example, DataList 25, shown 20 and showNums 10 gives 25 > 30 false, so showSize is
		// 5.
		int showSize = DataList.Count > (tempDataCount + showNums) ? showNums : DataList.Count - tempDataCount;
		
		if (showSize <= 0) {
			_ScrollviewSuperviseCtrl.OnPullActionEnd();
			return;
		}

		if (itemCount >= showSize) {
			for (int a = 0; a < showSize; a++) {	
				itemObj=ItemParent.GetChild (tempDataCount + a).gameObject;
				itemObj.SetActive (true);
				itemObj.transform.localScale = Vector3.one;
				itemObj.transform.localPosition = new Vector3 (0, -CurrentHeight, 0);
				CurrentHeight += itemObj.GetComponent<RecommendUserItem>().lastHeight+5;
				ItemList.Add (itemObj.GetComponent<RecommendUserItem> ());
			}
		} else if (itemCount < showSize) {
			for (int a = 0; a < showSize; a++) {
				if (a < itemCount) {
					itemObj=ItemParent.GetChild (tempDataCount + a).gameObject;
					itemObj.SetActive (true);
					itemObj.transform.localScale = Vector3.one;
					itemObj.transform.localPosition = new Vector3 (0, -CurrentHeight, 0);
					CurrentHeight += itemObj.GetComponent<RecommendUserItem>().lastHeight+5;
					ItemList.Add (itemObj.GetComponent<RecommendUserItem> ());
				} else {
					itemObj = UnityEngine.Object.Instantiate (Resources.Load ("Prefabs/RecommendUserItem")) as GameObject;
					itemObj.transform.parent = ItemParent;
					itemObj.transform.localScale = Vector3.one;
					itemObj.transform.localPosition = new Vector3 (0, -CurrentHeight, 0);
					// New cards advance the layout by a fixed 565, while reused ones use their
					// lastHeight plus 5.
					CurrentHeight += 565;
					ItemList.Add (itemObj.GetComponent<RecommendUserItem>());
				}
			}
		}


		//此处是和上拉一起使用
		for (int a = 0; a < showSize; a++) {
			// Data and child are both taken at tempDataCount+a, which relies on child order
			// matching ItemList.
			Dictionary<string, object> dict = DataList [tempDataCount + a] as Dictionary<string, object>;
			
			Transform itemTran=ItemParent.GetChild(tempDataCount+a);
			// Renaming the child to the user id is what the uid filter and OnRefreshScollListPos
			// search on.
			itemTran.name = dict ["id"].ToString ();
			itemTran.GetComponent<RecommendUserItem>().SettingData(types,dict,types!=UserContainerType.RecommendEnterprise,FromDB,this);
		}
		
		//只有当内容大于容器大小的时候，才使用上拉
		_ScrollviewSuperviseCtrl.GetComponent<UIScrollView> ().enabled = CurrentHeight > 1700f;
		//刷新平局高度。用于ReSetScollList的判断
		_ScrollviewSuperviseCtrl.averageHeight = CurrentHeight / ItemList.Count;

		_ScrollviewSuperviseCtrl.OnPullActionEnd();
	}

	/// <summary>
	/// Shifts every card after the one with this ID by moveHeight and reduces CurrentHeight; zero
	/// or an unknown ID changes nothing.
	/// </summary>
	public void OnRefreshScollListPos(string ID,float moveHeight) {
		if (moveHeight == 0) {
			return;
		}
		//获取被移除高度位置
		int index = ItemList.FindIndex (m => m.name == ID);

		if (index < 0)
			return;

		//从移除位置的下一阶段滚动条需要移动该位置的间距
		int itemsNumber=ItemList.Count;
		for (int a = index + 1; a < itemsNumber; a++) {
			ItemList [a].transform.localPosition += new Vector3 (0, moveHeight, 0);
		}
		
		CurrentHeight -= moveHeight;
	}

	/// <summary>
	/// 按index加载显示和隐藏显示数据
	/// </summary>
	/// <param name="index">Index.</param>
	public void ReSetScollList(int index) {
		// Refreshes only when index has moved at least 3 cards (0.3 × 10) since the last refresh
		// and more than 10 cards are shown.
		if (Mathf.Abs (index - _CurrentIndex) < ShowNumber*0.3f || ItemList.Count <= ShowNumber) {
			return;
		}
		
		_CurrentIndex = index;
		int ItemCount = ItemList.Count;
		for (int a = 0; a < ItemCount; a++) {
			// Keeps cards within 8 of index active; for example, index 20 leaves cards 12 through
			// 28 active.
			ItemList [a].gameObject.SetActive (!(a < index - ShowNumber*0.8f || a > index + ShowNumber*0.8f));
		}

	}

	//分享功能菜单
	public void OnFunctionBtnClicked(){
		_FunctionListObj.SetActive (!_FunctionListObj.activeSelf);
	}
	//仅显示女性
	public void OnShowSexItemBtnClicked(){
		OnFunctionBtnClicked ();
	}
	//清楚我的坐标
	public void On_ClearGPSBtn_Clicked(){
		OnFunctionBtnClicked ();
		LBSPlugin.ClearUser ();

		// Clearing the location also leaves this page.
		MainManagerController.Page.RemovePageFromStack ();
	}
	#endregion
}
