/// <summary>
/// 显示语言；其数值保存在PlayerPrefs中
/// </summary>
public enum Language
{
	SimplifiedChinese,
	TraditionalChinese
}
