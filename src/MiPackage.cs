/*
 * Package type plus its marker list; only the constructor creates a non-null Content list.
 */
using System.Collections.Generic;

/// <summary>
/// 米米或活动的AR内容包（未加载时Content为null）
/// </summary>
public struct MiPackage
{
	//资源包的MMType
	public string Type;
	public List<MiPackageContent> Content;

	public MiPackage (string type)
	{
		Type = type;
		Content = new List<MiPackageContent>();
	}
}
