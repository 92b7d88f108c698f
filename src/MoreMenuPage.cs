using System.Collections.Generic;

/// <summary>
/// 更多菜单中的一页
/// </summary>
public class MoreMenuPage
{
	public string Title;
	public List<MoreData> MData;
}
