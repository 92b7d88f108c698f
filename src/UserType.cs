/// <summary>
/// Kind of user row
/// </summary>
public enum UserType
{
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
