/// <summary>
/// Variant of a marker texture
/// </summary>
public enum MarkerType
{
	Marker,
	Preview,
	Thumbnail
}
