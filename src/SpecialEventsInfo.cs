/// <summary>
/// A special event of the discovery page
/// </summary>
public class SpecialEventsInfo
{
	public string ID;
	public string Icon;
	public string Name;
	public string Cover;
	//"SpecialEvent" or "Missasia"
	public string Category;
	public string UpdateTime;
}
