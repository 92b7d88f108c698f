using System;

/// <summary>
/// Parameters of binding a third-party account to a Mimi account
/// </summary>
public class BindAccountParm
{
	//true: bind to the signed-in user; false: bind with user name and password
	public bool FromUserID;
	public MThirdPartyPlatform MPlatform;
	public string AuthorizeToken;
	public string AuthorizeOpenID;
	public string UserName;
	public string Pwd;
	public Action Successed;
}
