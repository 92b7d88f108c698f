/// <summary>
/// A file kept under Path + Name, downloaded from Url
/// </summary>
public class MFile
{
	public string Path;
	public string Name;
	public string Url;
}
