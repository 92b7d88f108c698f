/*
 * Binds a third-party platform login to a user account on the server. The constructor stores the
 * parameters and immediately calls Run, which first asks MimiPush for a push id and then posts the
 * bind request. BindAccount_OnFinised closes the loading indicator and maps the outcome to a tip.
 * Credentials come either from the logged-in user's session or from a user name and password,
 * chosen by Parm.FromUserID. The Successed callback fires only when the server returns result "1".
 */
using System;
using System.Collections.Generic;
using BestHTTP;
using MiniJSON;
using UMSDK;
using UnityEngine;

public class BindAccount_Sup
{
    /// <summary>
    /// Set once by the constructor and read both when building the request and in the response
    /// handler.
    /// </summary>
    BindAccountParm Parm;

    public BindAccount_Sup(BindAccountParm parm)
    {
        Parm = parm;

        // Run starts the asynchronous flow during construction, so creating the object is enough
        // to trigger a bind and callers keep no reference.
        Run();
    }

    void Run()
    {
        MimiPush._Instance.GetMMPushID(() =>
        {
            // Shows the same prompt box as the timeout branch of the response handler.
            ShowSupervise._Instance.ShowPromptBox(29, 56, null);
        },
        () =>
        {
            // The loading indicator stays up until BindAccount_OnFinised closes it.
            ShowSupervise._Instance.ShowCircleLoding(-1, new Vector3(0, -150));

            HTTPRequest BindAccount_Req = new HTTPRequest(new Uri(MMUtils._MPath.UserInfoPath + "authorizationBind"), HTTPMethods.Post, BindAccount_OnFinised);
            // Both the connect timeout and the overall timeout use Globe.LoginOverTime seconds.
            BindAccount_Req.ConnectTimeout = new TimeSpan(0, 0, Globe.LoginOverTime);
            BindAccount_Req.Timeout = new TimeSpan(0, 0, Globe.LoginOverTime);
            // FromUserID true sends the current session's id and token; false sends the supplied
            // user name and password instead.
            if (Parm.FromUserID)
            {
                BindAccount_Req.AddField("userId", User._User.Me.ID);
                BindAccount_Req.AddField("tokenId", User._User.Me.ID);
                BindAccount_Req.AddField("token", User._User.Token);
            }
            else
            {
                BindAccount_Req.AddField("username", Parm.UserName);
                BindAccount_Req.AddField("password", Parm.Pwd);
            }

            BindAccount_Req.AddField("accessToken", Parm.AuthorizeToken);
            BindAccount_Req.AddField("openid", Parm.AuthorizeOpenID);
            BindAccount_Req.AddField("type", Parm.MPlatform.Type);
            // Cid is read inside this callback, after GetMMPushID has run.
            BindAccount_Req.AddField("clientId", MimiPush._Instance.Cid);

            BindAccount_Req.Send();
        });
    }

    void BindAccount_OnFinised(HTTPRequest req, HTTPResponse rep)
    {
        ShowSupervise._Instance.CloseCircleLoding();

        // Show records whether a specific message has already been displayed; if it stays false,
        // the generic tip 55 appears at the end.
        bool Show = false;

        switch (req.State)
        {
            case HTTPRequestStates.Finished:
                if (rep.IsSuccess)
                {
                    Show = true;
                    Dictionary<string, object> dict = Json.Deserialize(rep.DataAsText) as Dictionary<string, object>;

                    // Result "-1" shows tip 58, "0" shows tip 15, and "1" shows tip 59 and then
                    // runs the success callback; any other value shows nothing because Show is
                    // already true.
                    switch (dict["result"].ToString())
                    {
                        case "-1":
                            ShowSupervise._Instance.ShowTip(58);
                            break;
                        case "0":
                            ShowSupervise._Instance.ShowTip(15);
                            break;
                        case "1":
                            Debug.Log("绑定成功");
                            ShowSupervise._Instance.ShowTip(59);
                            if (Parm.Successed != null)
                            {
                                Parm.Successed();
                            }

                            break;
                    }
                }
                break;
            case HTTPRequestStates.Error:
            // Errors, aborts and non-success HTTP responses leave Show false, so they end with tip
            // 55.
            case HTTPRequestStates.Aborted:
                break;

            case HTTPRequestStates.ConnectionTimedOut:
            case HTTPRequestStates.TimedOut:
                Show = true;
                ShowSupervise._Instance.ShowPromptBox(29, 56, null);
                break;
        }

        if (!Show)
        {
            ShowSupervise._Instance.ShowTip(55);
        }
    }
}
