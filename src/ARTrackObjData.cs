/*
 * Per-marker state for one AR run: the tracked marker object, its preview, content objects keyed
 * by kind such as "model" or "video", a load state, and the downloader that ARSupervise.Stop
 * stops.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 一张被追踪识别图的相关物体
/// </summary>
public class ARTrackObjData
{
	public GameObject TrackObj;
	public GameObject PreviewObj;
	public Dictionary<string, GameObject> DataObj;
	//-2 失败，-1 未加载，0 加载中，1 完成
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
