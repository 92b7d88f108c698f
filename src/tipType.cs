/// <summary>
/// Ids of tip texts in Resources/Xml/ShowText
/// </summary>
public enum tipType
{
	NetNotWork = 4
}
