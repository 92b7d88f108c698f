/// <summary>
/// Shipping address of a physical reward
/// </summary>
public class Order
{
	public string Name;
	public string Phone;
	public string Postcode;
	public string Address;
	public string DetailsAddress;
}
