/// <summary>
/// 正在编辑的个人资料字段
/// </summary>
public enum UInfoType
{
	/// <summary>
	/// Head is 0, the default of an unset UInfoType.
	/// </summary>
	Head,
	NickName,
	Sex,
	Age,
	Email,
	Signature
}
