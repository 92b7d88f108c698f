using UnityEngine;

/// <summary>
/// 抠像：带透明通道的视频贴纸及其声音
/// </summary>
public struct MCarveImage
{
	public GameObject Obj;
	//视频路径
	public string Video;
	public AudioClip Audio;
	//发布内容中的CarveImage：类别id#单元id#名称
	public string Name;
}
