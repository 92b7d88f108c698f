/*
 * Holds the registered third-party platforms and routes authorization, account binding and sharing
 * through helper objects. Platforms are added with Platform_Add and looked up by UMPlatform or by
 * Type string; lookups return null when nothing matches. Binding either authorizes first and
 * builds a BindAccountParm in the callback, or builds one from an existing AuthorizeParm. In both
 * cases the request itself runs inside a new BindAccount_Sup. ShareContent creates a fresh
 * MMShareSupervise for each share and stores it on the ShareData.
 */
using System;
using System.Collections.Generic;
using BestHTTP;
using MiniJSON;
using UMSDK;
using UnityEngine;


#region 第三方监管者
public class ThirdPartySupervise
{
    #region 第三方平台列表
    /// <summary>
    /// There is no duplicate check, so lookups find the first entry added for a given platform.
    /// </summary>
    List<MThirdPartyPlatform> _MSPlatform = new List<MThirdPartyPlatform>();

    public void Platform_Add(MThirdPartyPlatform platform)
    {
        _MSPlatform.Add(platform);
    }

    public MThirdPartyPlatform Platform_Get(UMPlatform uplatform)
    {
        return _MSPlatform.Find(o => o.Platform == uplatform);
    }

    /// <summary>
    /// Returns the live list, so callers can change it directly.
    /// </summary>
    public List<MThirdPartyPlatform> Platform_List
    {
        get
        {
            return _MSPlatform;
        }
    }
    #endregion

    #region 第三方授权
    public void Authorize(UMPlatform uplatform, Action<AuthorizeParm> successed)
    {
        MThirdPartyPlatform MTP = _MSPlatform.Find(o => o.Platform == uplatform);
        // Authorize_Sup receives the platform entry, which is null if uplatform wasn't registered.
        Authorize_Sup AuthorizeSup = new Authorize_Sup(MTP, successed);
    }
    #endregion

    #region 授权绑定
    public void Authorize_BindAccount(UMPlatform uplatform, Action Successed)
    {
        Authorize(uplatform, (AuthorizeParm authParm) =>
        {
            MThirdPartyPlatform MTP = _MSPlatform.Find(o => o.Platform == uplatform);
            BindAccountParm bapParm = new BindAccountParm();
            // Binds using the logged-in user's session instead of a user name and password.
            bapParm.FromUserID = true;
            bapParm.MPlatform = MTP;
            bapParm.AuthorizeToken = authParm.Token;
            bapParm.AuthorizeOpenID = authParm.OpenID;
            bapParm.Successed = Successed;
            BindAccount(bapParm);
        });
    }

    public void Authorize_BindAccount(UMPlatform uplatform, string UserName, string Pwd, AuthorizeParm authParm, Action Successed)
    {
        Authorize(uplatform, (AuthorizeParm newAuthParm) =>
        {
            MThirdPartyPlatform MTP = _MSPlatform.Find(o => o.Platform == uplatform);
            BindAccountParm bapParm = new BindAccountParm();
            bapParm.FromUserID = false;
            bapParm.MPlatform = MTP;
            bapParm.UserName = UserName;
            bapParm.Pwd = Pwd;
            // Uses the token and openid from the new authorization callback.
            bapParm.AuthorizeToken = newAuthParm.Token;
            bapParm.AuthorizeOpenID = newAuthParm.OpenID;
            bapParm.Successed = Successed;
            BindAccount(bapParm);
        });
    }

    public void BindAccount(BindAccountParm parm)
    {
        // Constructing BindAccount_Sup starts the request; no reference is kept.
        BindAccount_Sup BindSup = new BindAccount_Sup(parm);
    }

    public void BindAccount(AuthorizeParm authParm, string UserName, string Pwd, Action Successed)
    {
        // Matches on the Type string from the authorization rather than on UMPlatform, and doesn't
        // authorize again.
        MThirdPartyPlatform MTP = _MSPlatform.Find(o => o.Type == authParm.Type);
        BindAccountParm bapParm = new BindAccountParm();
        bapParm.MPlatform = MTP;
        bapParm.FromUserID = false;
        bapParm.UserName = UserName;
        bapParm.Pwd = Pwd;
        bapParm.AuthorizeToken = authParm.Token;
        bapParm.AuthorizeOpenID = authParm.OpenID;
        bapParm.Successed = Successed;
        BindAccount(bapParm);
    }
    #endregion

    #region 第三方分享
    public void ShareContent(ShareData sdata)
    {
        MMShareSupervise MShare = new MMShareSupervise();
        // Storing the supervisor on sdata lets callers reach it later, for example to call Stop.
        sdata.MShare = MShare;
        // A null or empty title falls back to text 49, the same text used as the default slogan.
        if (String.IsNullOrEmpty(sdata.Title))
            sdata.Title = ShowSupervise._Instance.GetText(49);
        sdata.MShare.Share(sdata);
    }
    #endregion

}
#endregion

#region 第三方平台
public class MThirdPartyPlatform
{
    public MThirdPartyPlatform(UMPlatform platform, string id, string secret, string type)
    {
        Platform = platform;
        ID = id;
        Secret = secret;
        Type = type;
    }

    public UMPlatform Platform { get; set; }
    public string ID { get; set; }
    public string Secret { get; set; }
    /// <summary>
    /// Not set by the constructor, so it starts false.
    /// </summary>
    public bool IsBinded { get; set; }

    public string Type { get; set; }
}
#endregion

#region 图片分享的三方平台
public class ShareData
{
    /// <summary>
    /// Constructor for content that gets uploaded; it sets Path and the author fields, while Url,
    /// Html and Name are filled in during sharing.
    /// </summary>
    public ShareData(string title, string previewPath, string path, string author, string authorid,ShareType type, string platform)
    {
        Title = title;
        PreviewPath = previewPath;
        Path = path;
        Author = author;
        AuthorID = authorid;
        Type = type;
        Platform = platform;
    }

    /// <summary>
    /// Sets Name instead of Path; the Activity share path builds its link from Name.
    /// </summary>
    public ShareData(string title, string previewPath, string name, ShareType type, string platform)
    {
        Title = title;
        PreviewPath = previewPath;
        Name = name;
        Type = type;
        Platform = platform;
    }

    public string Title { get; set; }
    public string PreviewPath { get; set; }
    public string Path { get; set; }
    public string Url { get; set; }
    public string Author { get; set; }
    public string AuthorID { get; set; }
    public string Name { get; set; }

	public string Html { get; set; }
    public string Platform { get; set; }

    public float Angle { get; set; }
    /// <summary>
    /// Angle and VideoSize stay zero unless set, and both are sent as strings with the share page
    /// request.
    /// </summary>
    public Vector2 VideoSize { get; set; }

    public ShareType Type { get; set; }

    public MMShareSupervise MShare { get; set; }
}
#endregion
