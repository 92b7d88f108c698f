/// <summary>
/// 排队的服务器请求类型
/// </summary>
public enum RequestType
{
	/// <summary>
	/// Values count from 0 in this order; inserting one shifts the rest.
	/// </summary>
	CheckDynamicByID,
	UserInfo
}
