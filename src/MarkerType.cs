/// <summary>
/// 识别图贴图的种类
/// </summary>
public enum MarkerType
{
	/// <summary>
	/// Values count from 0 in this order; inserting one shifts the rest.
	/// </summary>
	Marker,
	Preview,
	Thumbnail
}
