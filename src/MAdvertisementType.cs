/// <summary>
/// Kind of advert banner; the number is the server's "type", the name the cache folder
/// </summary>
public enum MAdvertisementType
{
	Activity
}
