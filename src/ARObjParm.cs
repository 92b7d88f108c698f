/*
 * Input for ARSupervise.CreateObj: Info picks the content kind, Parent is the marker object, and
 * Position, Scale and Rotation (Euler angles) are applied locally under it.
 */
using UnityEngine;

/// <summary>
/// ARSupervise.CreateObj 的创建参数：已下载的内容及其摆放位置
/// </summary>
public class ARObjParm
{
	public DownloaderInfo Info;
	public string MimiType;
	public string MiPackgeType;
	public string ModelName;
	public string ObjName;
	public Vector3 Position;
	public Vector3 Scale;
	public Vector3 Rotation;
	public Transform Parent;
	public int Index;
	public float MarkerRatio;
}
