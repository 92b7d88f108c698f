/// <summary>
/// 模型下载参数（下载前先向服务器请求下载地址）
/// </summary>
public class ARModelUpdateParm
{
	/// <summary>
	/// Both IDs are plain strings and stay null until set.
	/// </summary>
	public string DownloadID;
	public string ModelID;
}
