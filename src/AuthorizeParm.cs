/// <summary>
/// 第三方授权结果
/// </summary>
public class AuthorizeParm
{
	//平台代码："0" 微信，"1" QQ
	public string Type;
	public string Token;
	public string OpenID;
}
