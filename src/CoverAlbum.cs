/// <summary>
/// A photo of a Miss Asia contestant's album
/// </summary>
public class CoverAlbum
{
	public string ID;
	public string Url;
}
