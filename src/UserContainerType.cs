/// <summary>
/// Kind of user list container
/// </summary>
public enum UserContainerType
{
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
