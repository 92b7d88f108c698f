/// <summary>
/// Kind of push message; its number is the Message table's type
/// </summary>
public enum MimiMessageType
{
	At
}
