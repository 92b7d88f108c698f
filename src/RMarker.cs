using UnityEngine;

/// <summary>
/// The marker captured in the release wizard
/// </summary>
public struct RMarker
{
	public static readonly RMarker Empty;

	//Cropped marker
	public Texture2D MK;
	//Full photo
	public Texture2D MP;
	public Vector3 MPScale;
	//Rect of the view box
	public Rect MVRect;
	public float MHeight;
	public MarkerSource Type;
}
