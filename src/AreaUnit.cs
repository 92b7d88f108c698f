/// <summary>
/// Goods of a mall area
/// </summary>
public class AreaUnit
{
	public string ID;
	public string AreaID;
	public string Title;
	public string Content;
	public string Introduce;
	public string Icon;
	public string CreateTime;
	public string Score;
	public string StartTime;
	public string EndTime;
	//Physical goods need a shipping address
	public bool IsEntity;
	public int ExchangeTimes;
}
