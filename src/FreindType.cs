/// <summary>
/// 好友页面显示的列表
/// </summary>
public enum FreindType
{
	Friends,
	Follows,
	Fans
}
