/// <summary>
/// 米米的互动类型；数值即服务器的类型代码
/// </summary>
public enum ReviewType
{
	Praise = 1,
	Review = 2,
	Forward = 3
}
