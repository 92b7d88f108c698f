/// <summary>
/// Runs a third-party login for one platform as soon as it is constructed, and reports the result
/// through the Successed callback with a shared AuthorizeParm holding Type, Token and OpenID.
/// WEIXIN goes through MMWechat, and its authorization code is exchanged by a POST to
/// MMUtils._MPath.WechatLogin for an access token and openid. QQ first registers its app id and
/// key; then it and every other platform use Social.Authorize. Every failure path shows tip 54 and
/// does not invoke Successed.
/// </summary>
public class Authorize_Sup
{
    private MThirdPartyPlatform MPlatform;
    private System.Action<AuthorizeParm> Successed;
    /// <summary>
    /// A single instance is filled by whichever branch completes. Type is set before any branch
    /// runs, so the callback always sees it.
    /// </summary>
    private AuthorizeParm Parm = new AuthorizeParm();

    public Authorize_Sup(MThirdPartyPlatform mPlatform,System.Action<AuthorizeParm> successed)
    {
        this.MPlatform = mPlatform;
        this.Successed = successed;
        // Authorization starts inside the constructor, so callers get the result only through
        // successed, which may be null.
        this.Run();
    }
    private void Run()
    {
        this.Parm.Type = this.MPlatform.Type;
        switch(this.MPlatform.Platform)
        {
            case UMPlatform.WEIXIN:
                MMWechat.wechat.Init(this.MPlatform.ID);
                // The handler is assigned before Authorize is called, so it is in place when the
                // SDK reports back. Only state "1" leads to the token exchange.
                MMWechat.wechat.OnFinished = (string state, string code) =>
                {
                    if(state == "1")
                    {
                        BestHTTP.HTTPRequest request = new BestHTTP.HTTPRequest(new System.Uri(MMUtils._MPath.WechatLogin), BestHTTP.HTTPMethods.Post, (req, rep) =>
                        {
                            bool opSucceed = false;
                            System.Collections.Generic.Dictionary<string, object> dic = null;
                            if(req.State == BestHTTP.HTTPRequestStates.Finished && rep.IsSuccess)
                            {
                                dic = MiniJSON.Json.Deserialize(rep.DataAsText) as System.Collections.Generic.Dictionary<string, object>;
                                // Success needs a finished request, a success status, a JSON
                                // object and both keys. A timeout, an error status or an error
                                // JSON all end in tip 54.
                                opSucceed = dic != null && dic.ContainsKey("access_token") && dic.ContainsKey("openid");
                            }
                            if(opSucceed)
                            {
                                this.Parm.Token = dic["access_token"].ToString();
                                this.Parm.OpenID = dic["openid"].ToString();

                                if (this.Successed != null)
                                {
                                    this.Successed(this.Parm);
                                }
                            }
                            else
                            {
                                ShowSupervise._Instance.ShowTip(54);
                            }
                        });
                        // Both timeouts are Globe.LoginOverTime seconds; a value of 15 gives
                        // TimeSpan 00:00:15.
                        request.ConnectTimeout = new System.TimeSpan(0, 0, Globe.LoginOverTime);
                        request.Timeout = new System.TimeSpan(0, 0, Globe.LoginOverTime);

                        request.AddField("appid", this.MPlatform.ID);
                        request.AddField("secret", this.MPlatform.Secret);
                        request.AddField("code", code);
                        request.AddField("grant_type", "authorization_code");

                        request.Send();
                    }
                    else
                    {
                        ShowSupervise._Instance.ShowTip(54);
                    }
                };
                MMWechat.wechat.Authorize();
                // The return keeps WEIXIN out of the Social.Authorize call below, while QQ's break
                // falls into it.
                return;
            case UMPlatform.QQ:
                Social.SetQQAppIdAndAppKey(this.MPlatform.ID, this.MPlatform.Secret);
                break;
            default:
                break;
        }
        Social.Authorize(this.MPlatform.Platform, (platform, stCode, usid, token) =>
        {
            // Only status 200 counts as success. usid becomes OpenID and token becomes Token.
            if (stCode == 200)
            {
                UnityEngine.Debug.Log("授权成功usid:" + usid);

                this.Parm.Token = token;
                this.Parm.OpenID = usid;
                if (this.Successed != null)
                {
                    this.Successed(this.Parm);
                }
            }
            else
            {
                ShowSupervise._Instance.ShowTip(54);
                UnityEngine.Debug.Log("授权失败");
            }
        });
    }

}
