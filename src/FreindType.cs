/// <summary>
/// Which list the friends page shows
/// </summary>
public enum FreindType
{
	Friends,
	Follows,
	Fans
}
