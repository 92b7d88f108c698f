/// <summary>
/// Which profile field is edited
/// </summary>
public enum UInfoType
{
	Head,
	NickName,
	Sex,
	Age,
	Email,
	Signature
}
