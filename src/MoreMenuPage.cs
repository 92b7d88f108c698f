using System.Collections.Generic;

/// <summary>
/// A page of the more menu
/// </summary>
public class MoreMenuPage
{
	public string Title;
	public List<MoreData> MData;
}
