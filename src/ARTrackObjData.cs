using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The objects of one tracked marker
/// </summary>
public class ARTrackObjData
{
	public GameObject TrackObj;
	public GameObject PreviewObj;
	public Dictionary<string, GameObject> DataObj;
	//-2 failed, -1 not loaded, 0 loading, 1 done
	public int InitTrackDataState;
	public DownloadSupervise DownloaderObj;
	public ARSidebar Slidebar;
	public bool HaveSlidebar;

	public ARTrackObjData (GameObject trackObj, GameObject previewObj, Dictionary<string, GameObject> dataObj, int initTrackDataState)
	{
		TrackObj = trackObj;
		PreviewObj = previewObj;
		DataObj = dataObj;
		InitTrackDataState = initTrackDataState;
	}
}
