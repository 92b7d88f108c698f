/// <summary>
/// 应用的发布渠道
/// </summary>
public enum AppType
{
	Mimi_Official,
	EMimi_Official,
	Mimi_Investor,
	EMimi_Investor,
	Store
}
