/*
 * Sets up AR tracking for a package of markers and, once a marker is seen, downloads and builds
 * that marker's content. Initialize reads the parameter dictionary, registers one tracker per
 * marker, and reports the outcome through Finished. Image markers load from local files or after a
 * download through LoadMarker, while LBS and camera markers are bound to the VR camera. Every
 * tracker reports to OnTracking, which updates the UI, checks activity time windows and
 * full-screen video, and starts LoadTrackingData when a marker's InitTrackDataState is -1.
 * LoadTrackingData queues downloads, sometimes resolving model URLs over HTTP first, and
 * CreateTrackingObj builds the objects when they finish; the _Stop flag set by Stop makes late
 * download callbacks return early.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;
using BestHTTP;
using MiniJSON;
using System.Collections;

public class ARProgram_Sup : MonoBehaviour 
{
	
	private ARMParameter 				_ARMParameter;				//AR參數類
	private bool						_IsLBSMimi;					//是否是LBS米覓
	private bool						_IsBussiness;				//是否是商業版
	private bool						_IsMMCamera;				//是否是魔覓相機
	private bool						_IsUploadingMimi;			//是否是來自上傳的米覓
	private bool						_IsActivityMimi;			//是否是活動米覓
	/// <summary>
	/// Index i here lines up with index i in the package Content and in _MarkerUrl, and each
	/// tracker is named with that index as a string, which OnTracking parses back.
	/// </summary>
	private List<ARTrackObjData>		_ARTrackObjData;			//ARTrackObj數據
	private ARScriptWrapper				_ARScriptWrapper;			//Vuforia腳本接口
	private Transform					_parent;					//AR父對象
	private GameObject					_MarkerObj;					//標識圖像對象物
	private GameObject					_VRCameraObj;
	/// <summary>
	/// OnTracking ignores every event until Initialize sets this, so trackers that fire during
	/// setup are dropped.
	/// </summary>
	private bool						_initDone; 					//AR載入結束
	public static Action<bool>			OnLBSTracked;				//追蹤Marker時的事件
	/// <summary>
	/// Initialize passes 1 when setup completes and 0 when it catches an exception.
	/// </summary>
	public System.Action<int>			Finished = null;			//大於0則正常 小于0則異常
	#region AR參數
	private string 						_UID;						//米覓用戶ID
	private string[] 					_MarkerUrl; 				//Marker下載路徑
	private int 						_MarkerClickedIndex;		//棱鏡Marker點擊序號
	private MiPackage					_ARMiPack;					//下載米包
	/// <summary>
	/// Makes the "Decipher" task report happen at most once for this instance.
	/// </summary>
	private bool						IsDeciphered = false;		//標記是否已經解密
	private bool 						_Stop;						//是否已停止
	/// <summary>
	/// Index of the most recently found marker; the tap handlers and Close_Video act on this entry.
	/// </summary>
	private int							currentTrack;				//當前Track序號
	/// <summary>
	/// Logo of the marker most recently passed to LoadTrackingData, used by the tap handler to
	/// pause or resume its download.
	/// </summary>
	private UISprite 					LoadingLogo;				//Loading圖標
	/// <summary>
	/// Stops repeated web page opens until LoadTrackingData clears it for the next marker with a
	/// web page.
	/// </summary>
	private bool 						iswebpagetap = false;
	#endregion
	
	/// <summary>
	/// 停止運行
	/// </summary>
	public void Stop()
	{
		// The flag is set before Destroy so download callbacks that still arrive afterwards see it
		// and do nothing.
		_Stop = true;
		Destroy (this);
		return;
	}

	/// <summary>
	/// The tap event is static, so without this removal it would keep calling into this component
	/// after it is gone.
	/// </summary>
	void OnDestroy()
	{
		//加載中被停止或銷毀時取消靜態點擊事件
		EasyTouch.On_SimpleTap -= On_TrackLogoTap;
	}
	
	/// <summary>
	/// 初始化AR
	/// </summary>
	/// <param name="parent">AR父對象</param>
	/// <param name="arMParm">AR參數類</param>
	public void Initialize(Transform parent,ARMParameter arMParm,Dictionary<string,object> ParmDict,Action<int> onFinished)
	{
		_ARMParameter 	    = arMParm;			
		_parent 		    = parent;			
		// These lookups run before the try block, so a missing "ARScript" or "TrackData" key
		// throws out of Initialize and Finished is never called.
		_ARScriptWrapper    = ParmDict["ARScript"] as ARScriptWrapper;
		_ARTrackObjData	    = ParmDict["TrackData"] as List<ARTrackObjData>;
		_IsLBSMimi			= MMTypeSupervise.IsLBS(arMParm.MMType);
		_IsMMCamera			= MMTypeSupervise.IsMMCamera(arMParm.MMType);
		if(_IsLBSMimi || _IsMMCamera)
		{
			_VRCameraObj	= ParmDict["VRCamera"] as GameObject;
		}
		Finished 		    = onFinished;
		try
		{
			// Everything from here on is inside the try, so any failure reports 0 through
			// Finished.
			MimiCamera.mimiCamera.ThisCamera.depth = 2f;
			_IsActivityMimi    	= MMTypeSupervise.IsActivity(_ARMParameter.MMType);
			_IsBussiness		= MMTypeSupervise.IsFromBusiness(_ARMParameter.MMType);
			
			if(!_IsActivityMimi)
			{
				//通用參數
				_UID			   = _ARMParameter.OParm["UID"].ToString();
				_MarkerClickedIndex   = (int)_ARMParameter.OParm["MarkerClickedIndex"];
				// A UID of "-1" marks a package that was not uploaded; any other value takes the
				// uploaded path, which registers only the first marker.
				_IsUploadingMimi   = _UID != "-1";
			}
			else
			{
				_IsUploadingMimi = false;
			}
			
			//初始下載標識圖像集
			int mLength 	= _ARMParameter.MPack.Content.Count;
			// One URL per content entry; _ARTrackObjData is indexed in step with it, so it needs
			// at least as many entries.
			_MarkerUrl 		= new string[mLength]; 
			for(int i=0;i<mLength;i++)
			{
				_MarkerUrl[i] = _ARMParameter.MPack.Content[i].Marker;
			}
			_ARMiPack 		= _ARMParameter.MPack;
			
			//實例化Marker標識物
			_MarkerObj 			= new GameObject();
			_MarkerObj.name 	= "TargetObj";
			_MarkerObj.transform.parent = _parent;
			//創建Tracker
			if(!_IsLBSMimi && !_IsMMCamera)
			{
				// Uploaded packages register only Content[0], and only when its file is already on
				// disk; nothing is downloaded here.
				if(_IsUploadingMimi)
				{
					if(File.Exists(_ARMiPack.Content[0].LocalMarkerPath + _ARMiPack.Content[0].LocalMarkerName))
					{
						_ARTrackObjData[0].TrackObj = MarkerController.GetInstance().LoadMarkerToAR(SourceType.FILE_MARKER,
						                                                                             _ARScriptWrapper,
						                                                                             _MarkerObj.transform,
						                                                                             "0",
						                                                                             _ARMiPack.Content[0].LocalMarkerPath + _ARMiPack.Content[0].LocalMarkerName,
						                                                                             OnTracking);
					}
				}
				else
				{
					// Each marker is loaded straight from disk when its file exists; otherwise it
					// is downloaded asynchronously and registered when the file arrives.
					for(int i = 0;i < _MarkerUrl.Length;i++)
					{
						if(File.Exists(_ARMiPack.Content[i].LocalMarkerPath + _ARMiPack.Content[i].LocalMarkerName))
						{
							_ARTrackObjData[i].TrackObj = MarkerController.GetInstance().LoadMarkerToAR(SourceType.FILE_MARKER,
							                                                                             _ARScriptWrapper,
							                                                                             _MarkerObj.transform,
							                                                                             i.ToString(),
							                                                                             _ARMiPack.Content[i].LocalMarkerPath + _ARMiPack.Content[i].LocalMarkerName,
							                                                                             OnTracking);
						}
						else
						{
							LoadMarkerToARWithIndex(i);
						}
					}
				}
			}
			else
			{
				// LBS and camera types use no marker file; each tracker is attached to the VR
				// camera instead.
				for(int i=0;i<_MarkerUrl.Length;i++)
				{
					_ARTrackObjData[i].TrackObj  = MarkerController.GetInstance().LoadLBSMarkerToAR(_MarkerObj.transform,
					                                                                                i.ToString(),
					                                                                                _VRCameraObj,
					                                                                                OnTracking);
				}
			}
			
			//標記AR準備完成
			_initDone = true;
			OnFinished(1);

			// The static event is raised with true after every successful setup, whatever the
			// package type.
			if(OnLBSTracked != null)
			{
				OnLBSTracked(true);
			}
	
			return;
		}
		catch
		{
			// The exception is swallowed; _initDone stays false, so OnTracking ignores all later
			// events, and OnLBSTracked is not raised.
			OnFinished(0);
		}
		return;
	}

	private void OnFinished(int result)
	{
		if(Finished != null)
		{
			Finished(result);
		}
	}

	private void LoadMarkerToAR()
	{
		// The marker index is read from the name of the clicked NGUI button's parent, so this only
		// works from a button click whose parent is named with an index such as "2".
		int index = int.Parse(UIButton.current.transform.parent.name);
		if(_IsActivityMimi)
		{
			// A Task runs the LoadMarker coroutine on the marker URL with a fixed query suffix
			// appended; the success callback registers the tracker from the saved file.
			Task RequestMarker = new Task(LoadMarker(_MarkerUrl[index] + "?imageView2/2/w/512",
			                                         _ARMiPack.Content[index].LocalMarkerPath,
			                                         _ARMiPack.Content[index].LocalMarkerName,
			                                         () =>
			                                         	{
														_ARTrackObjData[index].TrackObj = MarkerController.GetInstance().LoadMarkerToAR(SourceType.FILE_MARKER,
						                                                                             _ARScriptWrapper,
						                                                                             _MarkerObj.transform,
						                                                                             index.ToString(),
						                                                                             _ARMiPack.Content[index].LocalMarkerPath + _ARMiPack.Content[index].LocalMarkerName,
						                                                                             OnTracking);
			},null), true);
		}
		else
		{
			// While downloading, child 0 of the preview is hidden and child 1 shown; success hides
			// both, and failure restores child 0 and hides child 1.
			_ARTrackObjData[index].PreviewObj.transform.GetChild(0).gameObject.SetActive(false);
			_ARTrackObjData[index].PreviewObj.transform.GetChild(1).gameObject.SetActive(true);
			Task RequestMarker = new Task(LoadMarker(_MarkerUrl[index] + "?imageView2/2/w/512",
		                                         _ARMiPack.Content[index].LocalMarkerPath,
			                                         _ARMiPack.Content[index].LocalMarkerName,
			                                         () =>
			                                         	{
															_ARTrackObjData[index].TrackObj = MarkerController.GetInstance().LoadMarkerToAR(SourceType.FILE_MARKER,
						                                                                             _ARScriptWrapper,
						                                                                             _MarkerObj.transform,
						                                                                             index.ToString(),
						                                                                             _ARMiPack.Content[index].LocalMarkerPath + _ARMiPack.Content[index].LocalMarkerName,
						                                                                             OnTracking);
															_ARTrackObjData[index].PreviewObj.transform.GetChild(0).gameObject.SetActive(false);
															_ARTrackObjData[index].PreviewObj.transform.GetChild(1).gameObject.SetActive(false);
			},() =>
				{
																_ARTrackObjData[index].PreviewObj.transform.GetChild(0).gameObject.SetActive(true);
															_ARTrackObjData[index].PreviewObj.transform.GetChild(1).gameObject.SetActive(false);
				}
				), true);
		}
	}
	
	/// <summary>
	/// Same download-then-register flow as the click handler, but with an explicit index and a
	/// _Stop check so a stopped instance registers nothing.
	/// </summary>
	private void LoadMarkerToARWithIndex(int index)
	{
		if(_IsActivityMimi)
		{
			Task RequestMarker = new Task(LoadMarker(_MarkerUrl[index] + "?imageView2/2/w/512",
			                                         _ARMiPack.Content[index].LocalMarkerPath,
			                                         _ARMiPack.Content[index].LocalMarkerName,
				() =>
				{
						if(_Stop)
						{
							return;
						}
				_ARTrackObjData[index].TrackObj = MarkerController.GetInstance().LoadMarkerToAR(SourceType.FILE_MARKER,
						                                                                             _ARScriptWrapper,
						                                                                             _MarkerObj.transform,
						                                                                             index.ToString(),
						                                                                             _ARMiPack.Content[index].LocalMarkerPath + _ARMiPack.Content[index].LocalMarkerName,
						                                                                             OnTracking);
			},null), true);
		}
		else
		{
			// Child 0 of the preview is shown for the duration of the download and hidden again on
			// either success or failure.
			_ARTrackObjData[index].PreviewObj.transform.GetChild(0).gameObject.SetActive(true);
			Task RequestMarker = new Task(LoadMarker(_MarkerUrl[index] + "?imageView2/2/w/512",
		                                         _ARMiPack.Content[index].LocalMarkerPath,
			                                         _ARMiPack.Content[index].LocalMarkerName,
			                                         () =>
			                                         	{
						if(_Stop)
						{
							return;
						}
															_ARTrackObjData[index].TrackObj = MarkerController.GetInstance().LoadMarkerToAR(SourceType.FILE_MARKER,
						                                                                             _ARScriptWrapper,
						                                                                             _MarkerObj.transform,
						                                                                             index.ToString(),
						                                                                             _ARMiPack.Content[index].LocalMarkerPath + _ARMiPack.Content[index].LocalMarkerName,
						                                                                             OnTracking);
															_ARTrackObjData[index].PreviewObj.transform.GetChild(0).gameObject.SetActive(false);
			},() =>
																{
																_ARTrackObjData[index].PreviewObj.transform.GetChild(0).gameObject.SetActive(false);
																}
				), true);
		}
	}
	
	/// <summary>
	/// 加載遠程Marker到相應的UITexture
	/// </summary>
	/// <returns>The marker.</returns>
	private IEnumerator LoadMarker(string fileName,
	                               string savePath,
	                               string saveFileName,
	                               Action success,Action fail)
	{
		//防止爆掉，要先等一幀
	yield return new WaitForEndOfFrame();

		// A new downloader is created per call, and both handlers are attached before DownloadFile
		// so neither outcome is missed.
		QiniuInterface Qiniu = new QiniuInterface();
		
		Qiniu.DownloadFinished +=(object sender, OnDownloadFinished e) =>{
			// After Stop, the downloaded bytes are neither written nor passed to the success
			// callback.
			if(_Stop)
			{
				return;
			}
			// CreateDirectory does nothing when the folder exists; the file path is a plain
			// concatenation, so savePath must end with a separator.
			Directory.CreateDirectory(savePath);
			File.WriteAllBytes(savePath+saveFileName,e.rawBytes);
			if(success != null)
			{
				success();
			}
			return;
		};
		Qiniu.DownloadFailure +=(object sender, OnFailure e) => {
			Debug.Log("下载图片失败" + e.StatusCode + ":" + e.Error);
			if(fail != null)
			{
				fail();
			}
			return;
		};
		// Here fileName is the full remote URL, not a local name.
		Qiniu.DownloadFile(new Uri(fileName));
	}
	
	/// <summary>
	/// 追蹤事件
	/// </summary>
	private void OnTracking(bool isTracked,
	                        string  trackName)
	{
		if(!_initDone)
		{
			return;
		}
		// While the shared state is anything other than Common, for example Full during a
		// full-screen video, all found and lost events are ignored.
		if(ARSupervise._Instance.TrackState != TrackingState.Common)
		{
			return;
		}
		if(isTracked)
		{
			//加載數據
			currentTrack = int.Parse(trackName);
			ARUI_Sup._ARUISup.OnTrack(isTracked,currentTrack);
			if(_IsActivityMimi)
			{
				// Any IsExpired result other than 1 counts as being inside the activity time; a
				// result of 1 shows tip 50 and returns before any data loads.
				bool hasActiviyTime = !(MMUtils._MTime.IsExpired(DateTime.Now,
			                                                                   _ARMiPack.Content[currentTrack].StartTime,
			                                                                   _ARMiPack.Content[currentTrack].EndTime) == 1);
				if(!hasActiviyTime)
				{
					ShowSupervise._Instance.ShowTip(50);
					return;
				}
				// When the first content item is a full video, the state switches to Full and
				// every other registered tracker stops tracking, so later events are ignored until
				// the state returns to Common.
				if(MMTypeSupervise.IsFullVideo(_ARMiPack.Content[currentTrack].CList[0].Type))
				{
					ARSupervise._Instance.TrackState = TrackingState.Full;
					for(int i=0 ;i<_ARTrackObjData.Count ;i++)
					{
						if(i != currentTrack && _ARTrackObjData[i].TrackObj)
						{
							_ARTrackObjData[i].TrackObj.GetComponent<TrackableScript>()._CanTrack = false;
						}
					}
				}
			}
			//答題解碼成功點讚功能
			if(!IsDeciphered)
			{
				Dictionary<string,string> taskParms = new Dictionary<string, string>();
				taskParms.Add("userId",User._User.Me.ID);
				taskParms.Add("type","decipher");
				IntegralSupervise.GetInstance().AccomplishTasks("Decipher", taskParms);
				IsDeciphered = true;
			}
			// States used here: -1 not loaded, 0 loading, 1 built, -2 download failed; only -1
			// starts a load, so re-sightings during loading do nothing.
			if(_ARTrackObjData[currentTrack].InitTrackDataState == -1)
			{
				LoadTrackingData(currentTrack);
			}
		}
		else
		{
			// Losing a marker whose download failed resets it to -1 so the next sighting retries,
			// and restores the Common state; the entry checked is currentTrack, the last marker
			// found.
			if(_ARTrackObjData[currentTrack].InitTrackDataState == -2)
			{
				_ARTrackObjData[currentTrack].InitTrackDataState = -1;
				ARSupervise._Instance.TrackState = TrackingState.Common;
			}
			if(ARSupervise._Instance.TrackState == TrackingState.Common)
			{
				ARUI_Sup._ARUISup.OnTrack(isTracked,-1);
			}
		}
	}
	
	private void LoadTrackingData(int index)
	{
		// Setting 0 first keeps repeated sightings from starting a second load for this marker.
		_ARTrackObjData[index].InitTrackDataState = 0;
		// The tracker object must have a "LoadPanel/logo" child; its sprite shows progress and
		// serves as the pause/resume button.
		UISprite logo = LoadingLogo = _ARTrackObjData[index].TrackObj.transform.FindChild("LoadPanel/logo").GetComponent<UISprite>();
		MiPackageContent mContent = _ARMiPack.Content[index];
		if(_IsActivityMimi || _IsBussiness)
		{
			// A sidebar is built only when both a web page and an icon are set; it starts hidden
			// with no parent and is attached in CreateTrackingObj.
			if (!string.IsNullOrEmpty(mContent.WebPage) && !string.IsNullOrEmpty(mContent.WebIcon)) 
			{
				iswebpagetap = false;
				ARSidebar side = new ARSidebar(null);
				MFile photo = new MFile ();
				photo.Path = mContent.LocalMarkerPath;
				photo.Name=mContent.LocalWebIcon;
				photo.Url = mContent.WebIcon;
				side.Item_Add (0, On_WebPageTap, photo);
				_ARTrackObjData[index].Slidebar = side;
				_ARTrackObjData[index].HaveSlidebar = true;
			}
		}
		
		// Game content is handed to GameSupervise and nothing is downloaded here, so the state
		// stays 0 and CreateTrackingObj is not reached.
		if(mContent.CList[0].Type == "Game")
		{
			GameSupervise Game = new GameSupervise(int.Parse(mContent.CList[0].Extend),
			                                       _ARTrackObjData[index],
			                                       mContent,
			                                       _ARMParameter.MMType
				);
			return;
		}
		// Removing before adding keeps the handler subscribed once even when several markers load
		// at the same time.
		EasyTouch.On_SimpleTap -= On_TrackLogoTap;
		EasyTouch.On_SimpleTap += On_TrackLogoTap;
		DownloadSupervise downloader      = new DownloadSupervise(() =>
		                                        {
			Debug.Log("ARDownloadFinished");
			if(_Stop)
			{
				// On stop the queued downloads are cleared and nothing is built.
				_ARTrackObjData[index].DownloaderObj.Clear();
				return;
			}
			CreateTrackingObj(index);
							},() =>
									{
			Debug.Log("ARDownloadFailed");
			if(_Stop)
			{
				return;
			}
			// A failed download destroys any partly built data objects and marks the marker -2,
			// which OnTracking turns back into -1 when the marker is lost.
			foreach (KeyValuePair<string,GameObject> dobj in _ARTrackObjData[index].DataObj)
			{
				Destroy(dobj.Value);
			}
			_ARTrackObjData[index].DataObj.Clear();
			_ARTrackObjData[index].InitTrackDataState = -2;
			ShowSupervise._Instance.ShowTip(6);
		},(value) =>
				{
					// Progress writes into the local logo captured above, not LoadingLogo, which a
					// later marker may replace.
					logo.fillAmount = value;
		});
		List<ARModelUpdateParm> arup = new List<ARModelUpdateParm>();
		
		// Business packages queue only the first content item; Audio maps to Mp3Audio and any
		// other type name is parsed into the enum, which throws on an unknown name.
		if(_IsBussiness)
		{
			MiPackageContentList cList = mContent.CList[0];
			string path = cList.LocalContentPath+cList.LocalContentName;
			string url = cList.Content;
			if(cList.Type == "Audio")
			{
				downloader.Add(new DownloaderInfo(url,path,MimiContentType.Mp3Audio,false,true));
			}
			else
			{
				downloader.Add(new DownloaderInfo(url,path,(MimiContentType)Enum.Parse(typeof(MimiContentType),cList.Type),false,true));
			}
		}
		else
		{
			for(int i=0,pLength=mContent.CList.Count;i<pLength;i++)
			{
				MiPackageContentList cList = mContent.CList[i];
				string path = cList.LocalContentPath+cList.LocalContentName;
				// Uploaded packages queue an empty URL.
				string url = (_IsUploadingMimi)?(string.Empty):cList.Content;
				
				if(cList.Type == "Model" || cList.Type == "CarveImage")
				{
					if(_IsActivityMimi)
					{
						downloader.Add(new DownloaderInfo(url,
						                                  path,
						                                  (MimiContentType)Enum.Parse(typeof(MimiContentType),cList.Type),
						                                  false,
						                                  true));
					}
					else
					{
						// The model content is split on '#': element 1 is the model ID queried
						// below, and CreateTrackingObj uses element 2 as the model name, so
						// "a#42#b" gives ID "42" and name "b"; the URL stays empty until the query
						// fills it.
						MiPackageContentList modelCList = _ARMiPack.Content[index].CList[i];
						string[] content = modelCList.Content.Split('#');
						string modelUrl = string.Empty;
						DownloaderInfo modelInfo = new DownloaderInfo(modelUrl,
						                                  path,
						                                  (MimiContentType)Enum.Parse(typeof(MimiContentType),cList.Type),
						                                  false,
						                                  true);
						ARModelUpdateParm arupitem = new ARModelUpdateParm();
						downloader.Add(modelInfo);
						arupitem.DownloadID = modelInfo.ID;
						arupitem.ModelID = content[1];
						arup.Add(arupitem);
					}
				}
				else if(cList.Type == "Audio")
				{
					// Activity packages fetch audio as Mp3Audio, others as Audio.
					downloader.Add(new DownloaderInfo(url,path,(_IsActivityMimi)?(MimiContentType.Mp3Audio):(MimiContentType.Audio),false,true));
				}
				else if(MMTypeSupervise.IsVideo(cList.Type))
				{
					downloader.Add(new DownloaderInfo(url,path,MimiContentType.Video,false,true));
				}
				else
				{
					downloader.Add(new DownloaderInfo(url,path,(MimiContentType)Enum.Parse(typeof(MimiContentType),cList.Type),false,true));
				}
			}
		}
		// Stored so the tap handler can pause or resume it and CreateTrackingObj can walk its
		// list.
		_ARTrackObjData[index].DownloaderObj = downloader;
		if(arup.Count > 0)
		{
			int i = 0;
	    	foreach(var arupitem in arup)
			{
				// One POST per model; each callback increments the shared counter whether or not
				// the request succeeded, and the last callback to arrive starts the downloader.
				BestHTTP.HTTPRequest request = new BestHTTP.HTTPRequest(new Uri(MMUtils._MPath.ModelPath+"/queryModelsById"), HTTPMethods.Post,(req,rep) =>
				    {
					if(req.State == HTTPRequestStates.Finished)
					{
						if(rep.IsSuccess)
						{
							List<object> model = (List<object>)Json.Deserialize(rep.DataAsText);
							if(model.Count > 0)
							{
								Dictionary<string,object> tmp = model[0] as Dictionary<string,object>;
								// The download URL is taken from the "ios" entry on iPhone and
								// from the "androId" entry elsewhere.
								downloader.DownloadList.Find(o => o.ID == arupitem.DownloadID).Url = (Application.platform == RuntimePlatform.IPhonePlayer)?(tmp["ios"].ToString()):(tmp["androId"].ToString());

								DataRow data = DBHelper.Instance.GetModelData(arupitem.ModelID,MType.model.ToString());
								// A model is re-downloaded when there is no local record or the
								// stored createTime differs; the new createTime is saved before
								// the download runs.
								bool isHasBigModel  = (data.Count > 0 && data["createTime"].ToString()!=tmp["createTime"].ToString()) || 
															(data.Count == 0);
								if(isHasBigModel)
								{
									DBHelper.Instance.SetModelData(arupitem.ModelID,MType.model.ToString(),tmp["createTime"].ToString());
									downloader.DownloadList.Find(o => o.ID == arupitem.DownloadID).IsNeedToUpdate = true;
								}
							}
						}
					}
				// For example, with three models the third callback to return makes i equal 3 and
				// calls Run.
				if(++i == arup.Count)
				{
					downloader.Run();
				}
				});
				request.AddField("id",arupitem.ModelID);
				request.AddField("modelVersion",Globe.ModelVersion);
				request.Send();
			}
		}
		else
		{
			downloader.Run();
		}
	}
	
	private void CreateTrackingObj(int index)
	{
		if(_ARTrackObjData[index].HaveSlidebar)
		{
			_ARTrackObjData[index].Slidebar.SetParent(_ARTrackObjData[index].TrackObj.transform);
		}
		// appearIndex pairs each queued download with the content entry at the same position, so
		// the download list and CList must be in the same order.
		int appearIndex = 0;
		foreach(DownloaderInfo dInfo in _ARTrackObjData[index].DownloaderObj.DownloadList)
		{
			ARObjParm parm 		= new ARObjParm();
			parm.Info = dInfo;
			parm.MarkerRatio = _ARMiPack.Content[index].MarkerRatio;
			parm.MiPackgeType = _ARMiPack.Content[index].CList[appearIndex].Type;
			if(dInfo.Type == MimiContentType.Model ||
			   dInfo.Type == MimiContentType.CarveImage)
			{
				if(_IsBussiness || _IsActivityMimi)
				{
					parm.ModelName = _ARMiPack.Content[index].CList[appearIndex].FileName;
				}
				else
				{
					//唯一碼
					string[] modelItem = _ARMiPack.Content[index].CList[appearIndex].Content.Split('#');
					// Element 2 of the '#'-separated content is the model name.
					parm.ModelName = modelItem[2];
				}
			}
			parm.Position 	    = _ARMiPack.Content[index].CList[appearIndex].Position;
			parm.Scale		    = _ARMiPack.Content[index].CList[appearIndex].Scale;
			parm.Rotation		= _ARMiPack.Content[index].CList[appearIndex].Rostation;
			parm.Parent	 		= _ARTrackObjData[index].TrackObj.transform;
			parm.Index	 		= index;
			parm.ObjName   	    = dInfo.Type.ToString();
			GameObject obj = ARSupervise._Instance.CreateObj(parm,_ARTrackObjData[index]);
			appearIndex++;
		}
		// Marks the marker built, so OnTracking never reloads it.
		_ARTrackObjData[index].InitTrackDataState = 1;
		//其他識別圖仍在加載時保留點擊事件
		if(!_ARTrackObjData.Exists(o => o.InitTrackDataState == 0))
			EasyTouch.On_SimpleTap -= On_TrackLogoTap;

		// The loading panel, including the progress logo, is removed once the content exists.
		Destroy(_ARTrackObjData[index].TrackObj.transform.FindChild("LoadPanel").gameObject);
	}

	private void On_TrackLogoTap(Gesture gesture)
	{
		// Only a tap on the current loading logo counts; it toggles the download of the marker at
		// currentTrack.
		if(LoadingLogo && gesture.pickObject && gesture.pickObject == LoadingLogo.gameObject)
		{
			if(_ARTrackObjData[currentTrack].DownloaderObj.State != DownloadState.Stop)
			{
				// Stopping schedules the logo to switch to "playlogo" with a full fill after 0.2
				// seconds.
				_ARTrackObjData[currentTrack].DownloaderObj.Stop();
				Invoke("On_SetLoadingLogo_Play",0.2f);
			}
			else
			{
				// Resuming cancels that pending switch, so a quick stop and resume leaves the
				// "logo" sprite in place.
				CancelInvoke("On_SetLoadingLogo_Play");
				LoadingLogo.spriteName = "logo";
				_ARTrackObjData[currentTrack].DownloaderObj.Run();
			}
		}
	}

	private void On_SetLoadingLogo_Play()
	{
						LoadingLogo.spriteName = "playlogo";
						LoadingLogo.fillAmount = 1;
	}

    //網頁按鈕响應事件
    private void On_WebPageTap(GameObject obj)
    {
		// Only the first tap opens a page until LoadTrackingData clears the flag.
		if (iswebpagetap) 
		{
			return;
		}
		iswebpagetap = true;
        string web = _ARMiPack.Content[currentTrack].WebPage;
        if (!web.Contains("https://") && !web.Contains("http://"))
            web = "http://" + web;
        MainManagerController.Page.NewPage(PageTable.WebView.ToString());
        MainManagerController.Page.GetStackTransformPage.GetComponent<WebViewPage>().SetUrl(web, "AR");
    }

	public void Close_Video()
	{
		// Requires a "video" entry in the current marker's data objects; then every tracker with a
		// TrackableScript is reset.
		_ARTrackObjData[currentTrack].DataObj["video"].GetComponent<TrackDataController>().OnVideoClose();
		foreach(ARTrackObjData data in _ARTrackObjData)
		{
			if(data.TrackObj && data.TrackObj.GetComponent<TrackableScript>())
				data.TrackObj.GetComponent<TrackableScript>().Reset();
		}
	}
}
