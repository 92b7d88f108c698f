/*
 * Bundles a third-party token and openID with either the current user or a username and password,
 * plus a success callback.
 */
using System;

/// <summary>
/// 将第三方账号绑定到Mimi账号的参数
/// </summary>
public class BindAccountParm
{
	//true：绑定到当前登录用户；false：通过用户名和密码绑定
	public bool FromUserID;
	public MThirdPartyPlatform MPlatform;
	public string AuthorizeToken;
	public string AuthorizeOpenID;
	public string UserName;
	public string Pwd;
	public Action Successed;
}
