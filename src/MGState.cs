/// <summary>
/// 任务获取状态
/// </summary>
public enum MGState
{
	Ready,
	Geting,
	Finished
}
