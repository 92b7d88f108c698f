/// <summary>
/// 实物奖品的收货地址
/// </summary>
public class Order
{
	/// <summary>
	/// Recipient and address fields are plain strings with no checks here.
	/// </summary>
	public string Name;
	public string Phone;
	public string Postcode;
	public string Address;
	public string DetailsAddress;
}
