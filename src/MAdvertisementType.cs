/// <summary>
/// 广告横幅类型；数值即服务器的"type"，名称即缓存文件夹
/// </summary>
public enum MAdvertisementType
{
	Activity
}
