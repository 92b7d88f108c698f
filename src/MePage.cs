/*
 * Fetches the logged-in user's mimis or favourites from the server page by page and hands them to
 * MimiScrollViewManager._SVM, falling back to rows from DBHelper when the request fails. Down-pull
 * passes true and works from maxId; up-pull passes false and works from dynamicId.
 * Value_LoadHandle refreshes the mimi, follow and fan counts the same way, server first then local
 * database. Start shows the first ten of my mimis, and OnEnable refreshes all counts each time the
 * page is shown.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// "我"的页面：我的米米、我的收藏两个列表的分页获取，以及米米、关注、粉丝数量
/// </summary>
public class MePage : MonoBehaviour
{
	public UILabel mimiCount;               //我的Mimi数
	public UILabel attentionCount;          //我的关注量
	public UILabel fansCount;               //我的粉丝量
	public ToggleSupervise _ToggleS;        //我的米米、我的收藏两个标签

	private static MePage _MePage;

	/// <summary>
	/// Creates a host object if none exists; Awake on the new component fills _MePage, so the
	/// getter returns that instance.
	/// </summary>
	public static MePage GetMePage
	{
		get
		{
			if (!_MePage) {
				new GameObject ("MePage").AddComponent<MePage> ();
			}
			return _MePage;
		}
	}

	void Awake ()
	{
		_MePage = this;
	}

	void Start ()
	{
		// 打开页面时显示我的米米，并获取最新的米米
		_ToggleS.Init ();
		// Ten items from maxId "0" for the logged-in user.
		GetDownPullByUser ("10", "0", User._User.Me.ID);
	}

	void OnEnable ()
	{
		Value_LoadHandle (null);
	}

	#region MimiService --Cache
	// 我的米米：下拉获取最新
	public void GetDownPullByUser (string num, string maxid, string userid)
	{
		GetDownPull ("downPullByUser", num, maxid, userid, false);
	}

	// 我的米米：上拉获取更早
	public void GetUpPullByUser (string dynamicId, string num, string userid)
	{
		GetUpPull ("upPullByUser", dynamicId, num, userid, false);
	}

	// 我的收藏：下拉获取最新(maxid 为收藏ID favoriteId)
	public void GetDownPullByCollectionUser (string num, string maxid, string userid)
	{
		GetDownPull ("downPullByFavorite", num, maxid, userid, true);
	}

	// 我的收藏：上拉获取更早(dynamicId 为最早显示的收藏ID favoriteId)
	public void GetUpPullByCollectionUser (string dynamicId, string num, string userid)
	{
		GetUpPull ("upPullByFavorite", dynamicId, num, userid, true);
	}

	void GetDownPull (string api, string num, string maxid, string userid, bool collection)
	{
		// Only down-pull shows the centre loading indicator, and the callback closes it after both
		// success and failure.
		ShowSupervise._Instance.ShowCenterLoading (transform);

		BestHTTP.HTTPRequest request = new BestHTTP.HTTPRequest (
		new Uri (MMUtils._MPath.ServerRoot + api), BestHTTP.HTTPMethods.Post, (req, resp) =>
		{
			if (req.State == BestHTTP.HTTPRequestStates.Finished && resp.IsSuccess) {
				// A body that is not a JSON array becomes null and is passed on as an empty list,
				// so the view gets an empty page rather than the local fallback.
				List<object> list = MiniJSON.Json.Deserialize (resp.DataAsText) as List<object>;
				MimiScrollViewManager._SVM.ItemDataCallback (list ?? new List<object> (), true);
			} else {
				// On request failure the same page is read from the local database with the same
				// num and id that were sent.
				DataTable dt = collection ? DBHelper.Instance.GetCollection (userid, num, maxid, true) : DBHelper.Instance.GetMyMimi (userid, num, maxid, true);
				MimiScrollViewManager._SVM.ItemDBDataCallback (dt, true);
			}

			ShowSupervise._Instance.CloseCenterLoading ();
		});

		request.AddField ("number", num);
		request.AddField ("maxId", maxid);
		request.AddField ("userId", userid);
		// tokenId is always the logged-in user, while userId is whatever the caller passed.
		request.AddField ("tokenId", User._User.Me.ID);
		request.AddField ("token", User._User.Token);

		request.Send ();
	}

	/// <summary>
	/// Same as GetDownPull but with no loading indicator, dynamicId instead of maxId, and false as
	/// the direction flag.
	/// </summary>
	void GetUpPull (string api, string dynamicId, string num, string userid, bool collection)
	{
		BestHTTP.HTTPRequest request = new BestHTTP.HTTPRequest (
		new Uri (MMUtils._MPath.ServerRoot + api), BestHTTP.HTTPMethods.Post, (req, resp) =>
		{
			if (req.State == BestHTTP.HTTPRequestStates.Finished && resp.IsSuccess) {
				List<object> list = MiniJSON.Json.Deserialize (resp.DataAsText) as List<object>;
				MimiScrollViewManager._SVM.ItemDataCallback (list ?? new List<object> (), false);
			} else {
				DataTable dt = collection ? DBHelper.Instance.GetCollection (userid, num, dynamicId, false) : DBHelper.Instance.GetMyMimi (userid, num, dynamicId, false);
				MimiScrollViewManager._SVM.ItemDBDataCallback (dt, false);
			}
		});

		request.AddField ("dynamicId", dynamicId);
		request.AddField ("number", num);
		request.AddField ("userId", userid);
		request.AddField ("tokenId", User._User.Me.ID);
		request.AddField ("token", User._User.Token);

		request.Send ();
	}
	#endregion

	#region 个人资料
	// 头像栏点击：打开自己的资料页，可以编辑
	public void OnCustomerInfo ()
	{
		MainManagerController.Page.NewPage (PageTable.UserInfo.ToString ());
		// The page just pushed is fetched from the page stack and told to show the logged-in user
		// with editing enabled.
		MainManagerController.Page.GetStackTransformPage.GetComponentInChildren<SelfUserInfoManager> ().SetInfo (User._User.Me.ID, true);
	}
	#endregion

	#region 粉丝、关注、Mimi数量信息
	/// <summary>
	/// 重新获取数量
	/// </summary>
	/// <param name="key">"Mimi"、"Follows"、"Fans"，null：全部</param>
	public void Value_LoadHandle (string key)
	{
		// Skipped before login, so OnEnable on an early page makes no request.
		if (User._User == null || User._User.Me == null) {
			return;
		}
		string userId = User._User.Me.ID;
		var request = new BestHTTP.HTTPRequest (
		new Uri (MMUtils._MPath.UserInfoPath + "/getPersonal"), BestHTTP.HTTPMethods.Post, (req, resp) =>
		{
			if (req.State == BestHTTP.HTTPRequestStates.Finished && resp.IsSuccess) {
				SetCountInfo (key, MiniJSON.Json.Deserialize (resp.DataAsText) as Dictionary<string, object>);
			} else {
				// SetCountInfo reads the same dynamics, follows and fans keys from the local
				// result.
				SetCountInfo (key, DBHelper.Instance.GetDataCount (userId));
			}
		});
		request.AddField ("userId", userId);
		request.AddField ("tokenId", userId);
		request.AddField ("token", User._User.Token);

		request.Send ();
	}

	void SetCountInfo (string key, Dictionary<string, object> dict)
	{
		// A null result, e.g. a JSON body that is not an object, leaves the labels unchanged.
		if (dict == null) {
			return;
		}
		// A null key updates all three labels; any key other than the three names updates none,
		// and a missing entry in dict throws.
		if (key == null || key == "Mimi") {
			mimiCount.text = dict["dynamics"].ToString ();
		}
		if (key == null || key == "Follows") {
			attentionCount.text = dict["follows"].ToString ();
		}
		if (key == null || key == "Fans") {
			fansCount.text = dict["fans"].ToString ();
		}
	}
	#endregion
}
