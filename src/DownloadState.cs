/// <summary>
/// State of a content download
/// </summary>
public enum DownloadState
{
	Downloading,
	Finished,
	Stop,
	Failed
}
