/*
 * Runs a paged, pull-to-load list of activities. Init clears state, refreshes the advertisement
 * carousel and asks the server for the first page; each response is appended to DataList, and
 * ShowItemList turns the next few entries into rows. Rows are child objects of _Parent whose order
 * follows ShowActivity, so child i shows the i-th shown activity and is named after its id. A
 * pull-up either shows more buffered entries or fetches the next page, and a pulling event keeps
 * active only the rows near the current position. Cover images are cached under the local activity
 * folder, and the database updateDate decides when they are downloaded again.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections.Generic;
using BestHTTP;

/// <summary>
/// 拍客活动
/// </summary>
public class MiActivity : MonoBehaviour 
{
	/// <summary>
	/// Appended to the cover URL for remote downloads only.
	/// </summary>
	public const string ActivityZoomStr = "?imageView2/2/w/1024";

	/// <summary>
	/// Set in Start to the last instance that ran Start.
	/// </summary>
	public static MiActivity _Instance;
	/// <summary>
	/// 滑动容器允许同时出现的条目数量
	/// </summary>
	public  int _ViewNumbers = 3;

	
	/// <summary>
	/// 广告管理水平
	/// </summary>
	public Advertisement _Advertisement;
	/// <summary>
	/// 条目的父容器
	/// </summary>
	public Transform _Parent;
	/// <summary>
	/// scrollview
	/// </summary>
	public UIScrollView _Scrollview;
    /// <summary>
    /// 用于监听scrollview的状态
    /// </summary>
	public ScrollviewSupervise _ScrollviewSuperviseCtrl;

	/// <summary>
	/// 一次装载的数据数量（用于调优）每次加载后页码会+ 1
	/// </summary>
	private int _LoadNumbers = 10;
	/// <summary>
	/// 实际显示的数量
	/// </summary>
	private int _ShowNumbers = 5;
	/// <summary>
	/// 条目的高度
	/// </summary>
	public  int _ItemHeight = 400;


	/// <summary>
	/// Holds every raw activity dictionary received so far, in server order; ShowActivity.Count
	/// marks how many of them already have rows.
	/// </summary>
	private List<object> DataList = new List<object>();
	/// <summary>
	/// 已经出现过的条目的ID
	/// </summary>
	private List<string> ShowActivity = new List<string>();
	/// <summary>
	/// Cache of built activity models keyed by ID, reused across Init calls unless the database
	/// shows a newer updateDate.
	/// </summary>
	private List<MMAcitivty> ActivityList = new List<MMAcitivty>();
	/// <summary>
	/// The next server page to request; it starts at 1 and advances only after a non-empty
	/// response.
	/// </summary>
	private int PageNumber = 1;
	/// <summary>
	/// 显示区域
	/// </summary>
	private Vector2 _ViewVec;
    /// <summary>
    /// 加载图片显示区域
    /// </summary>
    private Vector2 _InitTexViewVec;

    /// <summary>
    /// 默认图片
    /// </summary>
    private Texture _initTex;

    private int _CurrentIndex;

    void Start() {
		_Instance = this;
        _initTex = Resources.Load("Textures/defaultTx") as Texture;
        // The placeholder's own size is used to stretch it, while real covers use _ViewVec.
        _InitTexViewVec = new Vector2(_initTex.width, _initTex.height);
        _ViewVec = new Vector2(1030f, _ItemHeight);
	}

	void OnEnable()
	{
		// The scroll supervisor drives loading: pullUp asks for more rows and pulling reports the
		// current index.
		_ScrollviewSuperviseCtrl.pullUp += PullUp;
        _ScrollviewSuperviseCtrl.pulling += ReSetScollList;
	}

    void OnDisable()
	{
		_ScrollviewSuperviseCtrl.pullUp -= PullUp;
        _ScrollviewSuperviseCtrl.pulling -= ReSetScollList;
    }
    
    public void Init()
	{
		_ScrollviewSuperviseCtrl.averageHeight = _ItemHeight;
		// Resets the list: each child is hidden and renamed "-1" so it can be reused by position
		// and no longer matches an activity id.
		_ScrollviewSuperviseCtrl.GoToHome(false);
		for(int i = 0; i < _Parent.childCount; i++)
		{
            _Parent.GetChild(i).gameObject.SetActive(false);
            _Parent.GetChild(i).name = "-1";
		}
		PageNumber = 1;
		ShowActivity.Clear();
		DataList.Clear();
		// Refreshes the advertisement carousel too, then loads page 1 with an empty buffer.
		_Advertisement.Init();
		Get_Data_FromSever();
	}

	void Get_Data_FromSever()
	{
        HTTPRequest req = new HTTPRequest(new Uri(MMUtils._MPath.ActivityPath + "queryActivity"), HTTPMethods.Post, On_GetActivity_Finshed);

        req.AddField("number", _LoadNumbers.ToString());
		// Requests _LoadNumbers entries of page PageNumber.
		req.AddField("page", PageNumber.ToString());
       
        req.Send ();
	}

	private void On_GetActivity_Finshed(HTTPRequest req, HTTPResponse resp)
	{
		bool success = false;
		if (req.State == HTTPRequestStates.Finished && resp.IsSuccess)
		{
			success = true;
		}
		if (success)
		{
			// A "null" body or an empty list leaves PageNumber unchanged, so the next pull asks
			// for the same page again.
			if(resp.DataAsText != "null")
			{
				List<object> list = MiniJSON.Json.Deserialize(resp.DataAsText) as List<object>;
				if(list.Count > 0)// 成功返回数据
				{
					DataList.AddRange(list);
					PageNumber++;
				}
			}
			// Scrolling is enabled only when more entries are loaded than fit in view; with
			// _ViewNumbers 3, four or more are needed.
			_Scrollview.enabled = DataList.Count > _ViewNumbers ? true : false;
			ShowItemList(ShowActivity.Count, _ShowNumbers);

		}
		else
		{
			ShowSupervise._Instance.ShowTip(4);
			// On failure the scroll lock is still released so a later pull can try again.
			OnPullActionEnd();
		}
	}
    
	private void ShowItemList(int fromIndex, int showNums)
	{
		List<GameObject> ObjList = new List<GameObject>();
		GameObject obj = null;
		int showCount = ShowActivity.Count;
        int resetCount = _Parent.childCount - showCount;
		resetCount = resetCount < 0 ? 0 : resetCount;
        // Shows at most showNums new rows. With 12 loaded, 10 shown and 5 requested: 12 > 15 is
        // false, so 12 - 10 = 2 rows.
        int length = DataList.Count > showCount + showNums ? showNums : (DataList.Count - showCount);
        if (length <= 0)
        {
            // Nothing new to show, so the pull ends here and the lock is released.
            OnPullActionEnd();
            return;
        }
		for (int i = 0; i < length; i++)
		{
			Dictionary<string, object> dict = DataList[showCount + i] as Dictionary<string, object>;
            
            obj = Get_Item();
			obj.name = dict["id"].ToString();
            obj.SetActive(true);
			obj.transform.parent = _Parent;
            obj.transform.localScale = Vector3.one;
            // Placed before the ID is added to ShowActivity, so row n sits at y = -_ItemHeight *
            // n; the third row, n = 2, lands at -800.
            obj.transform.localPosition = new Vector3(0, -_ItemHeight * ShowActivity.Count, 0f);
			//实例化
			MMAcitivty mactivity = ActivityList.Find(o => o.ID == dict["id"].ToString());
			DataRow dr = DBHelper.Instance.GetActivity(dict["id"].ToString());
			bool isNeedUpgrade = (dr.Count > 0 && dr["updateDate"].ToString() != dict["updateDate"].ToString())|| (dr.Count == 0);
			// The cached model is kept unless it is missing or the database has no row or an older
			// updateDate, in which case it is rebuilt from the dictionary.
			if (mactivity == null || isNeedUpgrade)
			{
				//已更新的活动替换旧条目
				ActivityList.Remove(mactivity);
                mactivity = new MMAcitivty(dict["id"].ToString(), dict["name"].ToString(), dict["partakeCount"].ToString(),
                                                    DateTime.Parse(dict["startTime"].ToString()), DateTime.Parse(dict["stopTime"].ToString()), dict["coverImage"].ToString(),
                                                    dict["updateDate"].ToString());
				ActivityList.Add(mactivity);
			}//end if 
			ShowActivity.Add (mactivity.ID);
            StringBuilder pather = new StringBuilder(MMUtils._MPath.LocalActivity);
			pather.Append(mactivity.ID);
			pather.Append("/image/");
			// On an update the row first shows the default texture, the database row is saved, and
			// the activity's image folder is deleted only if it resolves inside the local activity
			// root.
			if (isNeedUpgrade)
            {
                //先赋默认图片
                obj.GetComponent<UITexture>().mainTexture = _initTex;
                Globe.SetUITexureStretch(obj.GetComponent<UITexture>(), _InitTexViewVec);
                //重新赋图
                DBHelper.Instance.SaveActivity(dict);
                if (IsInsideFolder(MMUtils._MPath.LocalActivity, pather.ToString()) && System.IO.Directory.Exists(pather.ToString()))
                {
                    System.IO.Directory.Delete(pather.ToString(), true);
                }
			}
			// Called with no forced update, but after a deletion the cover file is gone, so
			// Fill_Item downloads it again anyway.
			Fill_Item(obj, mactivity, pather, false);
		}
        OnPullActionEnd();
	}
	
	/// <summary>
	/// Checks that path lies under baseFolder after both are made absolute; the root gets exactly
	/// one trailing separator so "/x/ab" does not count as inside "/x/a", and an empty base means
	/// the current directory.
	/// </summary>
	private static bool IsInsideFolder(string baseFolder, string path)
	{
		string root = System.IO.Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder)
			.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
		string full = System.IO.Path.GetFullPath(path);
		// Ordinal comparison, so case must match.
		return full.StartsWith(root, StringComparison.Ordinal);
	}

	/// <summary>
	/// Reuses the child at the next row index if one exists, otherwise instantiates a new row,
	/// which ShowItemList then parents under _Parent.
	/// </summary>
	private GameObject Get_Item()
	{
		// 重用条目
		int index = ShowActivity.Count;
		int resetCount = _Parent.childCount - index;
		resetCount = resetCount < 0 ? 0 : resetCount;

		if(resetCount > 0)
		{
			return _Parent.GetChild(index).gameObject;
		}
		else
		{// 新建侧栏显示条目
            return Instantiate(Resources.Load("Prefabs/ActivityItem")) as GameObject;
		}
	}
	
	private void Fill_Item(GameObject obj, MMAcitivty mactivity, StringBuilder pather, bool isNeedUpdate = false)
	{
		// Writes the name and participant count into the CommonPanel labels, then the start and
		// end dates as "yyyy.MM.dd-yyyy.MM.dd".
		Transform p = obj.transform.FindChild("CommonPanel");
		p.FindChild("Name").GetComponent<UILabel>().text = mactivity.Name;
		p.FindChild("Numbers").GetComponent<UILabel>().text = mactivity.Participants;

		StringBuilder sb = new StringBuilder(mactivity.StartTime.ToString("yyyy.MM.dd"));
		sb.Append("-");
		sb.Append(mactivity.EndTime.ToString("yyyy.MM.dd"));
		p.FindChild("Time").GetComponent<UILabel>().text = sb.ToString();

        // Downloads the cover when forced or when "cover.mimi" is missing, skipping activities
        // with no cover URL; otherwise loads the cached file.
        if (isNeedUpdate || !System.IO.File.Exists(pather.ToString() + "cover.mimi"))
        {
			if(!string.IsNullOrEmpty(mactivity.Cover))
			{
				new Task (PhotoController.Instance.LoadTexture(mactivity.Cover + ActivityZoomStr, pather.ToString(), "cover.mimi", obj.GetComponent<UITexture>(), delegate
				                                              {
					Globe.SetUITexureStretch(obj.GetComponent<UITexture>(), _ViewVec);
				}), true);
			}
        }
        else
        {
			new Task (PhotoController.Instance.LoadTexture("file:///" + pather.ToString() + "cover.mimi", obj.GetComponent<UITexture>(), delegate
			{
				Globe.SetUITexureStretch(obj.GetComponent<UITexture>(), _ViewVec);
			}, null), true);

        }//end if else
               
        // The collider matches the display area so the whole row can be tapped; Set replaces
        // earlier click handlers on reused rows.
        obj.GetComponent<BoxCollider>().size = _ViewVec;
		EventDelegate.Set(obj.GetComponent<UIButton>().onClick, new EventDelegate.Callback(On_Item_Clicked));
	}
	
	private void On_Item_Clicked()
	{
		// The row's name is the activity ID, so the clicked button leads back to its model.
		MMAcitivty mActivity = ActivityList.Find(o => o.ID == UIButton.current.name);
        MainManagerController.Page.SetOriginalTitle(PageTable.MiActivityDetails.ToString(), mActivity.Name);
        // The title is set before the details page is pushed, and the page on top of the stack is
        // then initialized with the model.
        MainManagerController.Page.NewPage(PageTable.MiActivityDetails.ToString());
        MainManagerController.Page.GetStackTransformPage.GetComponent<MiActivityDetails>().Init(mActivity);
    }
	/// <summary>
	/// 上拉
	/// </summary>
	private void PullUp()
	{
		// Shows buffered entries first and asks the server only once every loaded entry already
		// has a row.
		if(DataList.Count > ShowActivity.Count)
		{
			ShowItemList(ShowActivity.Count, _ShowNumbers);
		}
		else 
		{
			Get_Data_FromSever();
		}
	}

    /// <summary>
    /// 执行单次滚动回调后 释放滚动对象锁
    /// </summary>
    private void OnPullActionEnd()
    {
        // Every show or failure path ends here to let the supervisor accept the next pull.
        _ScrollviewSuperviseCtrl.OnPullActionEnd();
    }

    /// <summary>
    /// 只激活当前位置附近的条目
    /// </summary>
    /// <param name="index">当前位置</param>
    private void ReSetScollList(int index)
    {
        // Skips small moves and short lists: with _ShowNumbers 5 the index must move by 2 or more
        // (threshold 1.5), and more than 5 rows must be shown.
        if (Mathf.Abs(index - _CurrentIndex) < (_ShowNumbers * .3f) || ShowActivity.Count <= _ShowNumbers)
        {
            return;
        }
        _CurrentIndex = index;

        int numc = ShowActivity.Count;

        for (int i = 0; i < numc; i++)
        {
            // Keeps active only rows within 5 of the index; at index 12, rows 7 to 17 stay active.
            _Parent.GetChild(i).gameObject.SetActive((i >= index - _ShowNumbers) && (i <= index + _ShowNumbers));
        }
    }

    /// <summary>
    /// 活动数据变更
    /// </summary>
    /// <param name="mActivity">M activity.</param>
    public void On_Data_Refresh(MMAcitivty mActivity)
    {
        // Replaces the cached model with the new one, then redraws its row, found by its ID name,
        // with a forced cover reload.
        MMAcitivty ma = ActivityList.Find(o => o.ID == mActivity.ID);
        ActivityList[ActivityList.IndexOf(ma)] = ma = mActivity;
        StringBuilder pather = new StringBuilder(MMUtils._MPath.LocalActivity);
        pather.Append(ma.ID);
        pather.Append("/image/");
        Fill_Item(_Parent.FindChild(ma.ID).gameObject, ma, pather, true);
    }
}


/// <summary>
/// Activity model; the constructor sets ID, name, participants, start and end times, cover and
/// update date, resets MPack to its default, and leaves the other properties unset.
/// </summary>
public class MMAcitivty 
{
	public MMAcitivty(string id, string name, string participants, DateTime startTime, DateTime endTime, string cover,string udate)
	{
		ID = id;
		Name = name;
		Participants = participants;

		StartTime = startTime;
		EndTime = endTime;

		Cover= cover;
		UDate = udate;
		MPack= default(MiPackage);

	}
	public string ID{get; set;}
	public string Name{get; set;}
	public string Participants{get; set;}
	public string Introduce{get; set;}
    public DateTime StartTime {get; set;}
    public DateTime EndTime { get; set; }
    public string Cover{get; set;}
	public string Preview{get; set;}
	public string Image{get; set;}
    public string Address { get; set; }
	public string UDate{get; set;}
	public string Score{get; set;}
	public MiPackage MPack{get; set;}
}
