/// <summary>
/// 内容类型；名称同时也是资源包XML中的内容类型和七牛空间名
/// </summary>
public enum MimiContentType
{
	Picture,
	Audio,
	Mp3Audio,
	Video,
	FullVideo,
	IOSVideo,
	MimiVideo,
	ABPicture,
	ABAudio,
	ABVideo,
	Model,
	RModel,
	CarveImage,
	Game,
	/// <summary>
	/// ARPicture and ARVideo are the kinds ARSupervise.CreateObj reports for picture and video
	/// content.
	/// </summary>
	ARPicture,
	ARVideo,
	DiscernImg,
	head,
	Album,
	Other
}
