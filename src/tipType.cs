/// <summary>
/// Resources/Xml/ShowText 中提示文字的id
/// </summary>
public enum tipType
{
	NetNotWork = 4
}
