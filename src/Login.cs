/*
 * Signs a user in against the server, either with a user name and password or with a third-party
 * authorization result, then moves the app to its main scene. Both paths first ask the push
 * component for a push id, and only inside its second callback post a form request carrying the
 * push client id. Each request's handler closes the loading circle and branches on the request
 * state and the reply's result field. A result of "1" runs the shared success routine, which fills
 * the User object, saves the profile and starts main loading. Credentials and authorization
 * parameters are kept in fields so the asynchronous callbacks can read them.
 */
using System;
using UnityEngine;
using LitJson;
using MiniJSON;
using System.Collections.Generic;
using BestHTTP;

/// <summary>
/// Mimi登录.
/// </summary>
public class Login : MonoBehaviour
{
    /// <summary>
    /// 推送MonoBehaviour.
    /// </summary>
    private MimiPush _MimiPush;

    /// <summary>
    /// 登录页面.
    /// </summary>
    public static Login _Login;

    /// <summary>
    /// 登录使用的用户名.
    /// </summary>
    private string loginUserName = string.Empty;

    /// <summary>
    /// 登录使用的密码.
    /// </summary>
    private string loginUserPwd = string.Empty;

    /// <summary>
    /// 登录成功的id
    /// </summary>
    private string loginUserID = string.Empty;

    /// <summary>
    /// Latest third-party authorization result; Authorize_OnLoginFinised hands it to the
    /// register-and-bind flow when the server answers with result "0".
    /// </summary>
    private AuthorizeParm AuthParm = new AuthorizeParm();
    void Awake()
    {
        // Static handle that LoginController uses to start both login paths.
        Login._Login = this;
        // The scene must contain an object named MimiPush that carries the MimiPush component, or
        // this lookup throws.
        _MimiPush = GameObject.Find("MimiPush").GetComponent<MimiPush>();
    }

    public void ToLogin(string userName, string pwd)
    {
        // Stored because the request is built later inside the push-id callback, and LoginSuccess
        // reuses both values.
        loginUserName = userName;
        loginUserPwd = pwd;
        // The first callback only shows a prompt box; the second shows the loading circle and
        // sends the login request with the push client id as clientId.
        _MimiPush.GetMMPushID(()=>{
            ShowSupervise._Instance.ShowPromptBox(29,30);
        },()=>{
            ShowSupervise._Instance.ShowCircleLoding(-1,new Vector3(0,-150,0));
            HTTPRequest request = new HTTPRequest(new Uri(MMUtils._MPath.UserInfoPath + "login"), HTTPMethods.Post,OnLoginFinised);
            // Connect and total timeouts both use Globe.LoginOverTime seconds; running out lands
            // in the timed-out branch of OnLoginFinised, which shows a prompt box.
            request.ConnectTimeout = new TimeSpan(0, 0, Globe.LoginOverTime);
            request.Timeout = new TimeSpan(0, 0, Globe.LoginOverTime);
            request.AddField("username", loginUserName);
            request.AddField("password", loginUserPwd);
            request.AddField("clientId", MimiPush._Instance.Cid);
            request.Send();
        });
    }

    /// <summary>
    /// 登录回调.
    /// </summary>
    private void OnLoginFinised(HTTPRequest req, HTTPResponse rep)
    {
        ShowSupervise._Instance.CloseCircleLoding();

        // Set true by any branch that already gave feedback; if still false at the end, tip 14 is
        // shown. Example: Finished with a non-success HTTP status, Error or Aborted all leave it
        // false.
        bool responseTip = false;
        switch (req.State)
        {
            // RepondoPanel.  
            case HTTPRequestStates.Finished:
                if (rep.IsSuccess)
                {
                    responseTip = true;
                    // The body is parsed with MiniJSON and the result value is compared as a
                    // string, so only "0" and "1" act; any other value shows nothing, because
                    // responseTip is already true.
                    var obj = Json.Deserialize(rep.DataAsText) as Dictionary<string, object>;
                    switch (obj["result"].ToString())
                    {
                        case "0":
                            ShowSupervise._Instance.ShowTip(15);
                            break;
                        case "1":
                            Debug.Log("登录成功");
                            LoginSuccess(obj);
                            break;
                    }
                }
                else
                {
                }
                break;

            // Something went wrong  
            case HTTPRequestStates.Error:
            case HTTPRequestStates.Aborted:
                break;
            case HTTPRequestStates.ConnectionTimedOut:
            case HTTPRequestStates.TimedOut:
                responseTip = true;
                ShowSupervise._Instance.ShowPromptBox(29,30);
                break;
        }
        if (!responseTip)
        {
            ShowSupervise._Instance.ShowTip(14);
        }
    }
    #region 登录,注册逻辑

    /// <summary>
    /// 登录成功.
    /// </summary>
    void LoginSuccess(Dictionary<string, object> dict)
    {
        // The server id and the typed credentials go to User before the token and full profile are
        // filled in.
        User._User.LoginUser(dict["id"].ToString(), loginUserName, loginUserPwd);
		BuglyAgent.SetUserId(PlayerPrefs.GetString("MimiUser")); 
        MimiAnalytics.ProfileSignIn(dict["id"].ToString());
		//初始化到个人账户
        User._User.Token = dict["token"].ToString();
        User._User.SetMe(dict);
        //此处保存详细信息
        try
        {
            // Errors while saving the detailed profile are swallowed, so loading the main scene
            // still happens.
            DBHelper.Instance.UpdateDetailUserToDB(dict);
        }
        catch
        {
        }
        AppController _AppController = new AppController();
        _AppController.LoadingToMain();
    }

    /// <summary>
    /// 插入记录到数据库.
    /// 暂时：本地存储用户简单信息
    /// </summary>
    private void InsertUserToDB(Dictionary<string, object> itemDict)
    {
        DBHelper.Instance.Open();
        // Writes id, nickname and head from the reply, plus today's date as a long date string,
        // into the User table; each key must exist in the dictionary or the lookup throws.
        DBHelper.Instance.Insert("User", 
            new string[] 
            {  
                "id",
                "nickname", 
                "head", 
                "createtime" 
            },
            new string[]{ 
                itemDict["id"].ToString(), 
                itemDict["nickname"].ToString(),
                itemDict["head"].ToString(),
                DateTime.Now.ToLongDateString() 
            });
    }
    #endregion
    #region 第三方授权登录
    /// <summary>
    /// 授权登录.
    /// </summary>
    /// <param name="uplatform">Uplatform.</param>
    public void TPAuthorizeLogin(UMPlatform uplatform)
    {
        // Resetting here stops a result left over from an earlier attempt from being reused.
        AuthParm = new AuthorizeParm();
        MMUtils._TPSup.Authorize(uplatform,TPAuthorizeLogin_ForSever);
    }

    /// <summary>
    /// 第三方登录进入服务器.
    /// </summary>
    /// <param name="authParm">AuthParm.</param>
    private void TPAuthorizeLogin_ForSever(AuthorizeParm authParm)
    {
        // Kept so Authorize_OnLoginFinised can pass it on to registration.
        AuthParm = authParm;
        _MimiPush.GetMMPushID(()=>{
            ShowSupervise._Instance.ShowPromptBox(29,30);
        },()=>{
            ShowSupervise._Instance.ShowCircleLoding(-1,new Vector3(0,-150,0));
            HTTPRequest request = new HTTPRequest(new Uri(MMUtils._MPath.UserInfoPath + "authorizationLogin"), 
                HTTPMethods.Post,Authorize_OnLoginFinised);
            request.ConnectTimeout = new TimeSpan(0, 0, Globe.LoginOverTime);
            request.Timeout = new TimeSpan(0, 0, Globe.LoginOverTime);
            // The third-party token, open id and type take the place of a user name and password.
            request.AddField("accessToken", AuthParm.Token);
            request.AddField("openid", AuthParm.OpenID);
            request.AddField("type", AuthParm.Type);
            request.AddField("clientId", MimiPush._Instance.Cid);
            request.Send();
        });

    }

    /// <summary>
    /// 授权登录完成.
    /// </summary>
    /// <param name="req">Req.</param>
    /// <param name="rep">Rep.</param>
    private void Authorize_OnLoginFinised(HTTPRequest req, HTTPResponse rep)
    {
        ShowSupervise._Instance.CloseCircleLoding();
        bool responseTip = false;
        switch (req.State)
        {
            // RepondoPanel.  
            case HTTPRequestStates.Finished:
                if (rep.IsSuccess)
                {
                    responseTip = true;
                    var obj = Json.Deserialize(rep.DataAsText) as Dictionary<string, object>;
                    // Result "0" shows tip 57 and opens registration with the stored parameters;
                    // result "1" follows the same success path as password login.
                    switch (obj["result"].ToString())
                    {
                        case "0":
                            ShowSupervise._Instance.ShowTip(57);
                            LoginController._LoginController.On_RegisterAndBindAccount(AuthParm);
                            break;
                        case "1":
                            Debug.Log("授权成功");
                            LoginSuccess(obj);
                            break;
                    }
                }
                else
                {
                }
                break;

            // Something went wrong  
            case HTTPRequestStates.Error:
            case HTTPRequestStates.Aborted:
                break;
            case HTTPRequestStates.ConnectionTimedOut:
            case HTTPRequestStates.TimedOut:
                responseTip = true;
                ShowSupervise._Instance.ShowPromptBox(29,30);
                break;
        }
        // Same fallback as OnLoginFinised, but with tip 54.
        if (!responseTip)
        {
            ShowSupervise._Instance.ShowTip(54);
        }
    }
    #endregion
}
