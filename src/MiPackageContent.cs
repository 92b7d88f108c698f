using System;
using System.Collections.Generic;

/// <summary>
/// A marker of a package and the contents it shows
/// </summary>
public class MiPackageContent
{
	public string ID;
	public string Marker;
	public string WebIcon;
	public string WebPage;
	public string LocalMarkerPath;
	public string LocalMarkerName;
	public string LocalPreviewName;
	public string LocalWebIcon;
	public AddressData Address;
	public DateTime StartTime;
	public DateTime EndTime;
	public List<MiPackageContentList> CList;
	//Height / width of the marker
	public float MarkerRatio;
}
