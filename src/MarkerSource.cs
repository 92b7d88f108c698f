/// <summary>
/// 识别图的来源
/// </summary>
public enum MarkerSource
{
	/// <summary>
	/// Values count from 0 in this order; inserting one shifts the rest.
	/// </summary>
	Caputre,
	Album
}
