/// <summary>
/// Resources/Xml/ShowText 中提示文字的id
/// </summary>
public static class ShowTipType
{
	public const int DefaultNetworkError = 4;
	public const int DownloadAssetFaild = 6;
}
