/// <summary>
/// 推送消息类型；数值即Message表中的type
/// </summary>
public enum MimiMessageType
{
	At
}
