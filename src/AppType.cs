/// <summary>
/// The app's release channel
/// </summary>
public enum AppType
{
	Mimi_Official,
	EMimi_Official,
	Mimi_Investor,
	EMimi_Investor,
	Store
}
