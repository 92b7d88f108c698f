using UnityEngine;

/// <summary>
/// 发布向导中拍摄的识别图
/// </summary>
public struct RMarker
{
	public static readonly RMarker Empty;

	//裁剪后的识别图
	public Texture2D MK;
	//完整照片
	public Texture2D MP;
	public Vector3 MPScale;
	//取景框区域
	public Rect MVRect;
	public float MHeight;
	public MarkerSource Type;
}
