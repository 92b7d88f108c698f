/*
 * Handles scene navigation, posts social actions on posts to the server, and handles the Escape
 * (back) key for every scene. Start publishes the instance through the static App field, so other
 * scripts can call it only after this component has started. Each Send method builds a form POST
 * with BestHTTP and sends it without blocking. The form carries the current user's ID as both
 * userId and tokenId, plus the session token from User._User. Update routes Escape to the handler
 * for the active scene. When quitting is allowed, one press shows a tip from Statement and a
 * second press within three seconds quits.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;
using MMCommon;
using Newtonsoft.Json.Converters;
using System;
using MMCommon.Constants.NotificationType;

public class AppController : MonoBehaviour {
	/// <summary>
	/// Set in Start, so it stays null while every Awake runs and until this component's Start has
	/// run.
	/// </summary>
	public static AppController App;

    /// <summary>
    /// Position in Statement of the next tip to show on a first Escape press; it wraps back to 0
    /// when it runs past the end.
    /// </summary>
    private int index = 0;
	void Awake(){
		// Fills the tip ids that Update cycles through; with two entries the first-press tips
		// alternate between them.
		Statement.Add (27);
        Statement.Add(28);
    }
	void Start(){
		App = this;

	}
    /// <summary>
    /// 跳转到发布界面
    /// </summary>
    public void ToRelease() {
        Application.LoadLevel("Release");
    }

    /// <summary>
    /// 跳转到主页
    /// </summary>
    public void ToMain() {
        // Application.LoadLevel replaces the current scene, so objects in the old scene are
        // destroyed unless they are marked to persist.
        Application.LoadLevel("Main");
    }

    /// <summary>
    /// 跳转到登陆界面
    /// </summary>
    public void ToLogin() {
        Application.LoadLevel("Login");
    }

    /// <summary>
    /// 跳转到引导界面
    /// </summary>
    public void ToGuide()
    {
        Application.LoadLevel("Guide");
    }

    /// <summary>
    /// 马上体验按钮
    /// </summary>
    public void LoadingToMain() 
    {
		// Shows the loading indicator before ToMain starts the scene change.
		ShowSupervise._Instance.ShowCircleLoding (43, new Vector3(0, -150, 0));
		ToMain ();
    
    }

    /// <summary>
    /// 跳转到AR
    /// </summary>
    public void ToAR()
    {
		ShowSupervise._Instance.ShowCircleLoding (44, Vector3.zero);

        
    }

    #region 分享模块

    /// <summary>
    /// Close review.
    /// </summary>
    public UIInput IptReview;
    public UIButton btnSender;
    /// <summary>
    /// Hides the button that raised the click and resets the review panel. The entry named "Review"
    /// is hidden and every other entry in UIReviewList is shown, then the input text is cleared.
    /// </summary>
    public void OnReviewClose()
    {
        UIButton.current.gameObject.SetActive(false);
        for (int i = 0; i < UIReviewList.Count; i++)
        {
            if (UIReviewList[i].name.Equals("Review"))
            {
                UIReviewList[i].SetActive(false);
            }
            else
            {
                UIReviewList[i].SetActive(true);
            }
        }
        IptReview.value = string.Empty;
    }

    /// <summary>
    /// 评论发送
    /// </summary>
    /// <param name="uid"></param>
    /// <param name="did"></param>
    /// <param name="content"></param>
    public void SendReviewPush(string uid, string did, string content)
    {

        // The request has no callback, so the server's reply is never read.
        var uri = new Uri(MMUtils._MPath.InteractivePath + "addComment");
        var req = new BestHTTP.HTTPRequest(uri, BestHTTP.HTTPMethods.Post);
        req.AddField("userId", User._User.Me.ID);
        req.AddField("tokenId", User._User.Me.ID);
        req.AddField("token", User._User.Token);
        req.AddField("dynamicId", did);
        req.AddField("content", content);
        req.AddField("commentType", ((int)CommentType.COMMENTSTYPE).ToString());
        req.Send();
        // The input is cleared as soon as the request is sent, without waiting for a reply.
        IptReview.value = string.Empty;
    
    }
    /// <summary>
    /// 点赞
    /// </summary>
    public void SendParisePush(string uid, string did,string type)
    {
        // The type argument is appended to InteractivePath as the endpoint name, so the caller
        // chooses which action is posted.
        var uri = new Uri(MMUtils._MPath.InteractivePath + type);
        var req = new BestHTTP.HTTPRequest(uri, BestHTTP.HTTPMethods.Post, PariseMsgCallback);
        req.AddField("userId", User._User.Me.ID);
        req.AddField("tokenId", User._User.Me.ID);
        req.AddField("token", User._User.Token);
        // The friend's id (uid) is sent only by this request; the comment request does not send
        // it.
        req.AddField("friendId", uid);
        req.AddField("dynamicId", did);
        // An empty content field is sent, and commentType is PRAISETYPE rather than COMMENTSTYPE.
        req.AddField("content", "");
        req.AddField("commentType", ((int)CommentType.PRAISETYPE).ToString());
        req.Send();
    }

    void PariseMsgCallback(BestHTTP.HTTPRequest request, BestHTTP.HTTPResponse response)
    {
        switch (request.State)
        {
            // The request finished without any problem.
            case BestHTTP.HTTPRequestStates.Finished:
                break;
        }
    }

    /// <summary>
    /// 删除动态
    /// </summary>
    /// <param name="did"></param>

    public void SendDelPush(string did)
    {
        // Unlike the comment and praise calls, delete, favorite and report requests go to
        // ServerRoot, not InteractivePath.
        var uri = new Uri(MMUtils._MPath.ServerRoot + "deleteDynamic");
        var req = new BestHTTP.HTTPRequest(uri, BestHTTP.HTTPMethods.Post, DeleteMsgCallback);
        req.AddField("dynamicId", did);
        req.AddField("userId", User._User.Me.ID);
        req.AddField("tokenId", User._User.Me.ID);
        req.AddField("token", User._User.Token);
        req.Send();
    }
    void DeleteMsgCallback(BestHTTP.HTTPRequest request, BestHTTP.HTTPResponse response)
    {
        switch (request.State) {
            case BestHTTP.HTTPRequestStates.Finished:
                if (response.DataAsText.Equals("1")) {
                     
                    break;
                }
                    break;
        }
    }
    
    /// <summary>
    /// 关注/取消关注
    /// </summary>
    /// <param name="fid"></param>
    /// <param name="Follow"></param>
    /// <param name="remarks"></param>
    public void SendFloowPush(string fid,bool Follow,string remarks)
    {
        // The local friendship record is written before the request is sent, as "1" for follow and
        // "0" for unfollow. The local state therefore changes whatever the server later returns.
        DBHelper.Instance.SetUserFriendShip(User._User.Me.ID, fid, Follow ? "1" : "0", remarks);
        // The Follow flag selects the endpoint, addFollow or delFollow, under UserInfoPath.
        var uri = new Uri(MMUtils._MPath.UserInfoPath + ((Follow) ? "addFollow" : "delFollow"));
        var req = new BestHTTP.HTTPRequest(uri, BestHTTP.HTTPMethods.Post, FloowMsgCallback);
        req.AddField("userId", User._User.Me.ID);
        req.AddField("tokenId", User._User.Me.ID);
        req.AddField("token", User._User.Token);
         req.AddField("friendId", fid);
        req.AddField("commentType", ((int)CommentType.FOLLOW).ToString());
        req.Send();
    }
    void FloowMsgCallback(BestHTTP.HTTPRequest request, BestHTTP.HTTPResponse response)
    {
        switch (request.State)
        {
            // The request finished without any problem.
            case BestHTTP.HTTPRequestStates.Finished:
                break;
        }
    }
    /// <summary>
    /// 收藏动态
    /// </summary>
    public void SendCollectionPush(string did)
    { 
        // The request has no callback, so the result is not observed.
        var uri = new Uri(MMUtils._MPath.ServerRoot + "favoriteDynamic");
        var req = new BestHTTP.HTTPRequest(uri, BestHTTP.HTTPMethods.Post);
        req.AddField("userId", User._User.Me.ID);
        req.AddField("tokenId", User._User.Me.ID);
        req.AddField("token", User._User.Token);
        req.AddField("dynamicId", did);
        req.Send();
    }

    void CollectionMsgCallback(BestHTTP.HTTPRequest request, BestHTTP.HTTPResponse response)
    {
        switch (request.State)
        {
            // The request finished without any problem.
            case BestHTTP.HTTPRequestStates.Finished:
                Debug.Log("sss");
                break;
        }
    }
    /// <summary>
    /// 动态删除收藏
    /// </summary>
    /// <param name="did"></param>
    public void SendDelCollectionPush(string did)
    {
        var uri = new Uri(MMUtils._MPath.ServerRoot + "deleteDavorite");
        var req = new BestHTTP.HTTPRequest(uri, BestHTTP.HTTPMethods.Post);
        req.AddField("userId", User._User.Me.ID);
        req.AddField("tokenId", User._User.Me.ID);
        req.AddField("token", User._User.Token);
        req.AddField("dynamicId", did);
        req.Send();
    }


    /// <summary>
    /// 举报
    /// </summary>
    /// <param name="did"></param>
    public void SendReportPush(string did)
    {
        var uri = new Uri(MMUtils._MPath.ServerRoot + "reportDynamic");
        var req = new BestHTTP.HTTPRequest(uri, BestHTTP.HTTPMethods.Post);
        req.AddField("userId", User._User.Me.ID);
        req.AddField("tokenId", User._User.Me.ID);
        req.AddField("token", User._User.Token);
        req.AddField("dynamicId", did);
        req.Send();
    }

    void ReportMsgCallback(BestHTTP.HTTPRequest request, BestHTTP.HTTPResponse response)
    {
        switch (request.State)
        {
            // The request finished without any problem.
            case BestHTTP.HTTPRequestStates.Finished:
                Debug.Log("sss");
                break;
        }
    }

    /// <summary>
    /// 点击触发显示标签页
    /// </summary>
    [SerializeField]
    public List<GameObject> UIReviewList;
    #endregion
    #region 营销机器人需求
    /// <summary>
    /// Tip ids shown by Update, filled in Awake; if it were empty, Statement[index] in Update would
    /// throw.
    /// </summary>
    List<int> Statement = new List<int>();
    
    #endregion
	void Update (){
		// Escape handling depends on the scene name. Init allows quitting, Guide goes to Login,
		// and Login lets LoginController decide. Main pops a page unless at most one page is left,
		// and Release forwards to its return button.
		if (Input.GetKeyUp (KeyCode.Escape)) 
        {
			bool canQuit=false;
			switch(Application.loadedLevelName)
			{
			case "Init":
				canQuit = true;
				break;
			case "Guide":
				ToLogin();
				break;
			case "Login":
                canQuit = LoginController._LoginController.OnReturn();
				break;
            case "Main":
                // Quitting is allowed only when the page stack holds one page or none; otherwise
                // the top page is popped.
                if (MainManagerController.Page.GetPageCount <= 1)
                    canQuit = true;
                else
                    MainManagerController.Page.RemovePageFromStack();
				break;
            case "Release":
                 RStepAssistant._Instance.On_ReturnBtn_Clicked();
                break;
			}
			
			if(canQuit){
	            
		    	// count holds the number of quit-eligible presses inside the current three-second
		    	// window.
		    	count++;
			
	            switch (count) {
	                case 1:
	                    
                        // Wraps index before reading Statement. With two tips the sequence is 0,
                        // 1, then 2 resets to 0.
                        if (index > Statement.Count - 1) {
		                    index = 0;
	                    }
                        ShowSupervise._Instance.ShowTip(Statement[index]);
                        

	                    // Clears count after three seconds, so the press then counts as a first
	                    // press again.
	                    vp_Timer.In(3.0f, delegate ()
	                    {
	                        count = 0;
	                    });
	                    index++;
	                    break;
	                // Any second press before the timer clears count quits the application.
	                default:
	                    count = 0;
	                    Debug.Log("我退出了");
	                    Application.Quit();
	                    break;

	            }
				if (count == 2) {

					Application.Quit();

				}

			}

        }
    }

    /// <summary>
    /// Shared between Update and the vp_Timer callback that resets it.
    /// </summary>
    int count = 0;
}
