/*
 * Bridges WeChat login and sharing to a native Android class through static AndroidJavaClass
 * calls. Start creates the class and sets the static wechat reference; until then Init, Authorize
 * and ShareURL do nothing. Init registers this GameObject's name and the method name "CallBack",
 * so the native side can address its results here as comma-separated "type,state[,data]" strings.
 * Type 1 reports a login to OnFinished, and type 2 reports a share to the delegate stored by
 * ShareURL.
 */
using UnityEngine;
using System;

public class MMWechat : MonoBehaviour
{
    public static MMWechat wechat;
    AndroidJavaClass mmwechat = null;

    public Action<string, string> OnFinished;//用于登陆授权返回

    Social.ShareDelegate ShareDelegate;//分享结果回调
    
    int Flag;//用于标记分享操作类型   == 0：分享给朋友，== 1：分享朋友圈

    public void Start()
    {
        wechat = this;
        mmwechat = new AndroidJavaClass("com.gartalio.mimiwechat.MMActivity"); //类别
    }

    public void Init(string appKey)
    {
        if (mmwechat != null)
        {
            //注册
            mmwechat.CallStatic("InitWachat", new object[] { appKey, this.gameObject.name, "CallBack" });
        }
    }

    public void Authorize()
    {
        if (mmwechat != null)
        {
            mmwechat.CallStatic("Authorize");
        }
    }

    public void ShareURL(int flag, string url, string title, string content, string filePath, Social.ShareDelegate shareDelegate)
    {
        if (mmwechat != null)
        {
            // Flag and the delegate are kept for the later type-2 callback; a second share before
            // that callback replaces them.
            Flag = flag;
            ShareDelegate = shareDelegate;
            mmwechat.CallStatic("ShareURL", new object[] { flag, url, title, content, filePath });
        }
    }

    private void CallBack(string result)
    {
        // results[1] is read for every message, so each one needs at least two fields, and a
        // successful login also needs a third that is passed on as the result.
        string[] results = result.Split(new char[] { ',' });
        string type = results[0];
        string stateCode = results[1];
        switch (results[0])
        {
            case "0":
                break;
            case "1":
                if (stateCode == "ERR_OK")
                {
                    if (OnFinished != null)
                    {
                        OnFinished("1", results[2]);
                    }
                }
                else
                {
                    if (OnFinished != null)
                    {
                        OnFinished("0", string.Empty);
                    }
                }
                break;
            case "2":
                if (ShareDelegate != null)
                {
                    if (stateCode == "ERR_OK")
                    {
                        // A share to friends (Flag 0) reports Wechat, any other flag reports
                        // WechatCircle; the code is 200 on success, or 0 with "Error" otherwise.
                        ShareDelegate(Flag == 0 ? UMPlatform.Wechat : UMPlatform.WechatCircle, 200, string.Empty);
                    }
                    else
                    {
                        ShareDelegate(Flag == 0 ? UMPlatform.Wechat : UMPlatform.WechatCircle, 0, "Error");
                    }
                    // Cleared after use so each share reaches its delegate at most once.
                    ShareDelegate = null;
                }
                break;
            default:
                break;
        }
 
    }
}
