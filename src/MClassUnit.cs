/*
 * Holds one selectable unit: its IDs, name, paths, the UI objects for its list item, download
 * state and model type. Every property is set by the constructor and stays writable.
 * Expression_Sup builds a unit's texture file path from ClassID and ID.
 */
using UnityEngine;

public class MClassUnit {
	public MClassUnit (string id, string classid, string name, string downloadPath, string modelURLPath,
                 GameObject mobj, GameObject loadTip, GameObject downloadBtn, int downloadState, bool isRecord, MType type) {
		ID = id;
		ClassID = classid;
		Name = name;
		DownloadPath = downloadPath;
		ModelURLPath = modelURLPath;
		MObj = mobj;
		LoadTip = loadTip;
		DownloadBtn = downloadBtn;
        DownloadState = downloadState;
		IsRecord = isRecord;
		Type = type;
	}

	//单位ID
	public string ID {get; set;}
	//所属类ID
	public string ClassID {get; set;}
	//单位类名
	public string Name {get; set;}
	//下载路径
	public string DownloadPath {get; set;}
	//UI贴图对象
	public GameObject MObj {get; set;}
	//正在加载
	public GameObject LoadTip {get; set;}
	//下载
	public GameObject DownloadBtn {get; set;}
	//下载状态
	public int DownloadState {get; set;}
	//是否下载
	public bool IsRecord {get; set;}
	//模型url路径
	public string ModelURLPath {get; set;}
	//模型类型
	public MType Type {get; set;}
}
