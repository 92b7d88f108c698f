/// <summary>
/// 分享内容类型；名称同时也是七牛的类型
/// </summary>
public enum ShareType
{
	Mimi,
	Activity,
	Picture,
	Video,
	AR
}
