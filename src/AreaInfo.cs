/// <summary>
/// 积分商城的专区
/// </summary>
public class AreaInfo
{
	public string ID;
	public string Title;
	public string Content;
	public string Icon;
	public string CreateTime;
	//进入所需积分
	public float ConstraintScore;
	//标题颜色，格式"#rrggbb"
	public string TitleColor;
}
