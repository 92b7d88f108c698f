using UnityEngine;

/// <summary>
/// A content shown on a marker
/// </summary>
public class MiPackageContentList
{
	//Picture, Audio, Video, FullVideo, Model, CarveImage, Game...
	public string Type;
	//URL; for a model "class#id#name"
	public string Content;
	public string LocalContentPath;
	public string LocalContentName;
	public string FileName;
	//Game id
	public string Extend;
	public Vector3 Position;
	public Vector3 Scale;
	public Vector3 Rostation;
}
