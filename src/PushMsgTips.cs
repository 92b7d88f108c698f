/// <summary>
/// Red-dot reminders; a child's number is its parent's number plus 1 to 9
/// </summary>
public enum PushMsgTips
{
	Message = 10,
	OwnFriend = 20,
	NewFriend = 21
}
