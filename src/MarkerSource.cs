/// <summary>
/// Where a captured marker comes from
/// </summary>
public enum MarkerSource
{
	Caputre,
	Album
}
