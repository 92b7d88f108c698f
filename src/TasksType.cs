/// <summary>
/// 积分任务类型；名称即按钮名，数值即服务器的"taskType"
/// </summary>
public enum TasksType
{
	Daily = 1,
	Advanced = 2
}
