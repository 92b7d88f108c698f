/// <summary>
/// 红点提醒；子项的数值为父项数值加1到9
/// </summary>
public enum PushMsgTips
{
	Message = 10,
	OwnFriend = 20,
	NewFriend = 21
}
