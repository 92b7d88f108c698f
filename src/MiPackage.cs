using System.Collections.Generic;

/// <summary>
/// The AR content package of a Mimi or an activity (Content is null while nothing is loaded)
/// </summary>
public struct MiPackage
{
	//The MMType of the package
	public string Type;
	public List<MiPackageContent> Content;

	public MiPackage (string type)
	{
		Type = type;
		Content = new List<MiPackageContent>();
	}
}
