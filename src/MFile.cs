/// <summary>
/// 保存在 Path + Name 下的文件，从 Url 下载
/// </summary>
public class MFile
{
	public string Path;
	public string Name;
	public string Url;
}
