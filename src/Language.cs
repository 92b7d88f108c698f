/// <summary>
/// Display language; its number is kept in PlayerPrefs
/// </summary>
public enum Language
{
	SimplifiedChinese,
	TraditionalChinese
}
