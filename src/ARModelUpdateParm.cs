/// <summary>
/// A model download whose URL is asked from the server before it runs
/// </summary>
public class ARModelUpdateParm
{
	public string DownloadID;
	public string ModelID;
}
