/// <summary>
/// 发现页的专题活动
/// </summary>
public class SpecialEventsInfo
{
	public string ID;
	public string Icon;
	public string Name;
	public string Cover;
	//类别："SpecialEvent" 或 "Missasia"
	public string Category;
	/// <summary>
	/// UpdateTime is kept as text and is not parsed here.
	/// </summary>
	public string UpdateTime;
}
