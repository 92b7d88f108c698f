/// <summary>
/// Kind of Mimi list
/// </summary>
public enum MimiType
{
	Details,
	MyCollection,
	MiMi,
	SomeOne,
	MyMiMi,
	MissAsia,
	MyMissAsia,
	Marbury
}
