/// <summary>
/// 亚洲小姐选手相册中的一张照片
/// </summary>
public class CoverAlbum
{
	public string ID;
	public string Url;
}
