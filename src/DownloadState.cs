/// <summary>
/// 内容下载状态
/// </summary>
public enum DownloadState
{
	Downloading,
	Finished,
	Stop,
	Failed
}
