//IxsalixContentType, the old name DownloadSupervise uses, is the same type
global using IxsalixContentType = MimiContentType;

/// <summary>
/// Kind of content; the name is also a content type of the package XML and a Qiniu bucket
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
	ARPicture,
	ARVideo,
	DiscernImg,
	head,
	Album,
	Other
}
