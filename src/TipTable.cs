/// <summary>
/// Resources/Xml/ShowText 中提示文字的id
/// </summary>
public static class TipTable
{
	public const int Attention_1 = 1;
	public const int Attention_3 = 3;
	/// <summary>
	/// Same text id 4 as ShowTipType.DefaultNetworkError, so both name one entry.
	/// </summary>
	public const int Common_FaildeToGetData = 4;
	public const int Attention_5 = 5;
	public const int DialogBox_DeleteMimi = 40;
}
