/// <summary>
/// Ids of tip texts in Resources/Xml/ShowText
/// </summary>
public static class ShowTipType
{
	public const int DefaultNetworkError = 4;
	public const int DownloadAssetFaild = 6;
}
