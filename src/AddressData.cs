/// <summary>
/// 地点：描述及经纬度坐标
/// </summary>
public struct AddressData
{
	//无地点：各字段为空字符串（存储和发送时即如此）
	public static readonly AddressData Empty = new AddressData { Details = string.Empty, Longitude = string.Empty, Latitude = string.Empty };

	/// <summary>
	/// Fields are strings, so an empty string, as in Empty, marks that no location is set.
	/// </summary>
	public string Details;
	public string Longitude;
	public string Latitude;
}
