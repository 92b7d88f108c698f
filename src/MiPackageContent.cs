/*
 * One marker in a package: remote and local marker, preview and web icon files, place, time
 * window, and the contents shown on it.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// 资源包中的一张识别图及其显示的内容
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
	//识别图的高/宽比
	public float MarkerRatio;
}
