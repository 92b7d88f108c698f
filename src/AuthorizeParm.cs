/// <summary>
/// Result of a third-party authorization
/// </summary>
public class AuthorizeParm
{
	//Platform code: "0" WeChat, "1" QQ
	public string Type;
	public string Token;
	public string OpenID;
}
