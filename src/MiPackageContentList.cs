using UnityEngine;

/// <summary>
/// 识别图上显示的一项内容
/// </summary>
public class MiPackageContentList
{
	//类型：Picture, Audio, Video, FullVideo, Model, CarveImage, Game...
	public string Type;
	//地址；模型为"class#id#name"
	public string Content;
	public string LocalContentPath;
	public string LocalContentName;
	public string FileName;
	//游戏id
	public string Extend;
	public Vector3 Position;
	public Vector3 Scale;
	public Vector3 Rostation;
}
