/// <summary>
/// A place: its description and coordinates
/// </summary>
public struct AddressData
{
	//No place: empty texts, as they are stored and sent
	public static readonly AddressData Empty = new AddressData { Details = string.Empty, Longitude = string.Empty, Latitude = string.Empty };

	public string Details;
	public string Longitude;
	public string Latitude;
}
