/// <summary>
/// 用户列表容器类型
/// </summary>
public enum UserContainerType
{
	/// <summary>
	/// Implicit values run from 0 to 18 in declaration order, so inserting a member renumbers every
	/// later one.
	/// </summary>
	Me,
	Self,
	Other,
	MiMi,
	Friends,
	Frans,
	FindNewFriends,
	MobileContact,
	RemindFriends,
	Review,
	Search,
	Integral,
	Collection,
	MyMimi,
	MissAsia,
	MyMissAsia,
	BeautifulWoman,
	RecommendUsers,
	RecommendEnterprise
}
