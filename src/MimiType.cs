/// <summary>
/// 米米列表类型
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
