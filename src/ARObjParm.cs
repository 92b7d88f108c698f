using UnityEngine;

/// <summary>
/// What ARSupervise.CreateObj builds: a downloaded content and where it goes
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
