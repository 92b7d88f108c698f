/// <summary>
/// An area of the points mall
/// </summary>
public class AreaInfo
{
	public string ID;
	public string Title;
	public string Content;
	public string Icon;
	public string CreateTime;
	//Points needed to enter
	public float ConstraintScore;
	//"#rrggbb"
	public string TitleColor;
}
