/// <summary>
/// 用户条目类型
/// </summary>
public enum UserType
{
	/// <summary>
	/// Values count from 0 in this order; inserting one shifts the rest.
	/// </summary>
	Common,
	Commercial,
	Friends,
	Info,
	Integral,
	Personal,
	Review,
	Search,
	BeautifulWoman
}
