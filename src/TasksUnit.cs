/// <summary>
/// 积分任务或积分记录
/// </summary>
public class TasksUnit
{
	public string ID;
	public string Title;
	public string Content;
	/// <summary>
	/// Score is kept as a string here, whereas AreaInfo keeps ConstraintScore as a float.
	/// </summary>
	public string Score;
	public string Icon;
	public string Type;
	public string CreateTime;
	public string TObj;
	public string RID;
}
