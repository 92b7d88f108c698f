/// <summary>
/// Kind of interaction on a Mimi; the number is the server's type code
/// </summary>
public enum ReviewType
{
	Praise = 1,
	Review = 2,
	Forward = 3
}
