/// <summary>
/// 商城专区中的商品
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
	/// <summary>
	/// Score and the start and end times are strings, unlike AreaInfo.ConstraintScore, so numeric
	/// or date use needs parsing.
	/// </summary>
	public string Score;
	public string StartTime;
	public string EndTime;
	//实物商品需要填写收货地址
	public bool IsEntity;
	public int ExchangeTimes;
}
