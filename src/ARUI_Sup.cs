/*
 * Drives the overlay UI of the AR screen. Awake finds the buttons under the more-menu and common
 * UI objects, wires their handlers and publishes the instance in the static _ARUISup. Initialize
 * must then be called with the parameters and a dictionary holding "ARScript", "TrackData" and
 * "Title". It reads the option dictionary, sets the address label and button states, builds the
 * marker thumbnails and the share page, and reports 1 or 0 through the finished callback.
 * Thumbnails are either loaded one after another or fetched in one call, and each adds an entry to
 * the caller's track data list.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System;
using UnityARInterface;

public class ARUI_Sup : MonoBehaviour {

	#region property
	/// <summary>
	/// Set in Awake, so if more than one instance wakes, the last one is the one published.
	/// </summary>
	public static ARUI_Sup _ARUISup;
	public Camera			_UICamera;
	public GameObject		_ARUIObj,
							_MoreTranObj,
							_CommonUIObj,
							_AddressUIObj;
	
	/// <summary>
	/// Derived from MMType in Initialize. They choose the thumbnail path and which buttons are
	/// greyed out.
	/// </summary>
	private bool 			isBussiness,
							isLBSMimi,
							isActivityMimi,
							_IsMMCamera;

	#region uiitem
	private Transform		_ScanerTran;
	private UIButton		_Btn_FlashLamp,
							_Btn_Reset,
							_Btn_Follow,
							_Btn_Share,
							_Btn_SwapCamera,
							_Btn_Collection,
							_Btn_Report;
	#endregion
	
	private bool			_IsShowAddressUI;
	private ARMParameter	_ARMParameter;
	private GameObject		markerPreviewObj;
	private List<MoreMenuPage> morePage = new List<MoreMenuPage>();
	
	private int				_MarkerClickedIndex;

	private ARScriptWrapper _ARScriptWrapper;
	/// <summary>
	/// This is the same list object the caller passed in under "TrackData", so the entries
	/// TranDataInfoMarker appends are visible to the caller.
	/// </summary>
	private List<ARTrackObjData> _ARTrackObjData;

	/// <summary>
	/// Receives 1 when Initialize completes and 0 when any step inside it throws.
	/// </summary>
	private System.Action<int> Finished;
	#endregion

	#region Interface
	/// <summary>
	/// 关闭/打开   返回按钮
	/// </summary>
	public UIButton			_Btn_Return,
    						_Btn_ShowUI,
							_Btn_More,
							_Btn_DataInfo,
							_Btn_CloseVideo;
	/// <summary>
	/// 关闭/打开   录制按钮
	/// </summary>
	public UIEventTrigger	_Btn_Capture,
							_Btn_ShowMarker;
	/// <summary>
	/// 录包隐藏物
	/// </summary>
	public GameObject[]		_RecorderHideObj;
	/// <summary>
	/// 关闭/打开   Marker预览显示
	/// </summary>
	public GameObject		_MarkerPanel;
	private bool			_IsFollow,
							_IsCollection,
							_IsReport;
	private string			_OriginalID,
							_UID,
							_Address;
	private string[]		_MarkerUrl;
	private string			_Title,
							_NickName;
	private System.Action	_ReportHandle,
							_CollectionHandle,
							_FollowHandle;
	private System.Action<string, string> _ShareHandle;
	private System.Action	_VideoShareHandle;
	private System.Action<Texture2D> _PictureShareHandle;
	// 如果是自己的，则不存在 ‘关注’按钮
	private string			_UserID;
	/// <summary>
	/// Checked by the sequential thumbnail download so that Stop ends the chain at the next step.
	/// </summary>
	private bool 			_Stop;
	#endregion

	#region MonoBehaviour 


	private void Awake () {
		_ARUISup = this;
		_Stop = false;
		// Awake runs before Initialize, so these child paths must exist when the object wakes.
		// FindChild returns null for a missing path, and GetComponent on it then throws.
		_ScanerTran = _CommonUIObj.transform.FindChild("CenterAnchor/ScanerUI");
		
		_Btn_Share = _MoreTranObj.transform.FindChild("btn_share").GetComponent<UIButton>();
		_Btn_Reset = _MoreTranObj.transform.FindChild("btn_reset").GetComponent<UIButton>();
        _Btn_Follow = _MoreTranObj.transform.FindChild("btn_follow").GetComponent<UIButton>();
		_Btn_Collection = _MoreTranObj.transform.FindChild("btn_collection").GetComponent<UIButton>();
        _Btn_Report = _MoreTranObj.transform.FindChild("btn_report").GetComponent<UIButton>();
		_Btn_FlashLamp = _MoreTranObj.transform.FindChild("btn_flashLamp").GetComponent<UIButton>();
		_Btn_SwapCamera = _MoreTranObj.transform.FindChild("btn_swap").GetComponent<UIButton>();

		// NGUI's EventDelegate.Set replaces whatever the list held. The reset button is not wired
		// here; SetResetBtn adds and removes its callbacks instead.
		EventDelegate.Set(_Btn_Share.onClick, OnBtnShare_Clicked);
		EventDelegate.Set(_Btn_FlashLamp.onClick, OnBtnFlashLight_Clicked);
		EventDelegate.Set(_Btn_SwapCamera.onClick, OnBtnSwapCamera_Clicked);
        EventDelegate.Set(_Btn_Report.onClick, OnBtnReport_Clicked);
        EventDelegate.Set(_Btn_Collection.onClick, OnBtnCollection_Clicked);
        EventDelegate.Set(_Btn_Follow.onClick, OnBtnFollow_Clicked);

		EventDelegate.Set(_Btn_Return.onClick, OnBtnReturn_Clicked);
        EventDelegate.Set(_Btn_ShowUI.onClick, OnBtnShowUI_Clicked);
        EventDelegate.Set(_Btn_More.onClick, OnBtnShowMore_Clicked);
		EventDelegate.Set(_Btn_Capture.onPress, OnBtnRecordVideo_Press);
        EventDelegate.Set(_Btn_Capture.onRelease, OnBtnRecordVideo_Release);
		EventDelegate.Set(_Btn_ShowMarker.onPress, OnBtnShowMarker_Presse);
		EventDelegate.Set(_Btn_ShowMarker.onRelease, OnBtnShowMarker_Release);
		EventDelegate.Set(_Btn_CloseVideo.onClick, OnBtnCloseVideo_Clicked);
		
		markerPreviewObj = _MarkerPanel.transform.FindChild("MarkerThumbnailObj").gameObject;
	}
	#endregion

	#region TranData   
	/// <summary>
	/// Any exception in the body, such as a missing dictionary key or a failed cast, is caught and
	/// reported as 0. Whatever UI state was set before the throw is kept.
	/// </summary>
	public void Initialize(ARMParameter arMParm, Dictionary<string, object> ParmDict, System.Action<int> finished) {
		Finished = finished;
		try {
			_ARMParameter = arMParm;
			isBussiness = MMTypeSupervise.IsFromBusiness(_ARMParameter.MMType);
			isLBSMimi = MMTypeSupervise.IsLBS(_ARMParameter.MMType);
			isActivityMimi = MMTypeSupervise.IsActivity(arMParm.MMType);
			_IsMMCamera = MMTypeSupervise.IsMMCamera(arMParm.MMType);
			_ARScriptWrapper = ParmDict["ARScript"] as ARScriptWrapper;
			_ARTrackObjData = ParmDict["TrackData"] as List<ARTrackObjData>;
			_Title = ParmDict["Title"] as string;

#region Init UI Infomation
			// Activity mode reads none of these keys, so _UID, _UserID and _Address stay null. The
			// button checks below test isActivityMimi first and so never compare these fields in
			// that mode.
			if (isActivityMimi) {
				_MarkerClickedIndex = 0;
			} else {
				// Unboxing needs the exact boxed type. A value stored as another numeric type
				// throws InvalidCastException, which makes Initialize report 0.
				_MarkerClickedIndex = (int)_ARMParameter.OParm["MarkerClickedIndex"];
				_IsFollow = (bool)_ARMParameter.OParm["IsFollow"];
				_IsCollection = (bool)_ARMParameter.OParm["IsCollection"];
				_IsReport = (bool)_ARMParameter.OParm["IsReport"];
				_OriginalID = _ARMParameter.OParm["OriginalID"].ToString();
				_UID = _ARMParameter.OParm["UID"].ToString();
				_Address = _ARMParameter.Address;
				_NickName = _ARMParameter.OParm["NickName"].ToString();
				_ReportHandle = _ARMParameter.OParm["ReportHandle"] as Action;
				_CollectionHandle = _ARMParameter.OParm["CollectionHandle"] as Action;
				_FollowHandle = _ARMParameter.OParm["FollowHandle"] as Action;
				_UserID = _ARMParameter.OParm["UserID"].ToString();
				_ShareHandle = _ARMParameter.OParm["ShareHandle"] as Action<string, string>;
			}

			// Both modes read these two handlers. An "as" cast gives null on a type mismatch, and
			// every use of them checks for null first.
			_VideoShareHandle = _ARMParameter.OParm["VideoShareHandle"] as Action;
			_PictureShareHandle = _ARMParameter.OParm["PictureShareHandle"] as Action<Texture2D>;

			TranAddressUI();	

			TranShareBtn();
			TranFollowBtn(_IsFollow);
			TranCollectionBtn(_IsCollection);
			TranReportBtn(_IsReport);

			TranDataInfoMarker();

			if (!isActivityMimi) {
				TranMoreMenuPage();
			}
#endregion

			// The UI camera is enabled only on the success path; a failure leaves it as it was.
			_UICamera.enabled = true;
			OnFinished(1);
		} catch {
			OnFinished(0);
		}
	}

	private void OnFinished(int result) {
		if(Finished != null) {
			Finished(result);
		}
	}

	public void Stop() {
		_Stop = true;
	}

	/// <summary>
	/// Collects every marker URL, then takes one of three paths. Activity mode adds placeholder
	/// track entries and, unless LBS, downloads the thumbnails one by one. Business mode creates
	/// every thumbnail at once and fills them through GetMimiMarker. Any other mode creates a
	/// single thumbnail.
	/// </summary>
	private void TranDataInfoMarker() { 
		int MPackCount = _ARMParameter.MPack.Content.Count;
		_MarkerUrl = new string[MPackCount];
		for(int i=0; i<MPackCount; i++) {
			_MarkerUrl[i] = _ARMParameter.MPack.Content[i].Marker;
		}
		if(isActivityMimi) { 
			for(int i=0;i<MPackCount;i++) {
				// Placeholder entries have no holder object; only their count matches the content.
				_ARTrackObjData.Add(new ARTrackObjData(null, null, new Dictionary<string, GameObject>(), -1));
			}
			if(!isLBSMimi) {	
				Marker_Download(0,MPackCount);
			}
		} else if (isBussiness) {
			GameObject markerHolder = null;
			for(int i=0;i<MPackCount;i++) {
				markerHolder = Create_MarkerItem(i, MPackCount);
				_ARTrackObjData.Add(new ARTrackObjData(null, markerHolder, new Dictionary<string, GameObject>(), -1));
			}
			UITexture[] markerpreviewTex = markerPreviewObj.GetComponentsInChildren<UITexture>();
			// The callback's argument is not used. When not LBS it stores each ratio as height
			// over width, so a 400-wide, 600-high texture gives 1.5.
			Mimi._Mimi.GetMimiMarker(_OriginalID, _UID, _MarkerUrl, markerpreviewTex, (a) =>{ 
				if(!isLBSMimi) {
					for(int i=0;i<MPackCount;i++) {
						_ARMParameter.MPack.Content[i].MarkerRatio = (float)(markerpreviewTex[i].mainTexture.height) / (float)(markerpreviewTex[i].mainTexture.width);
					}
				}
			}, MarkerType.Preview, _ARMParameter.MMType);
		} else {
			GameObject markerHolder = Create_MarkerItem(0, 1);
			_ARTrackObjData.Add(new ARTrackObjData(null, markerHolder, new Dictionary<string, GameObject>(), -1));
			UITexture[] markerpreviewTex = markerPreviewObj.GetComponentsInChildren<UITexture>();
			Mimi._Mimi.GetMimiMarker(_OriginalID, _UID, _MarkerUrl, markerpreviewTex, (a) =>{ 
				// Here the ratio is skipped for both LBS and MMCamera types.
				if(!isLBSMimi && !_IsMMCamera) {
					for(int i=0;i<MPackCount;i++) {
						_ARMParameter.MPack.Content[i].MarkerRatio = (float)(markerpreviewTex[i].mainTexture.height) / (float)(markerpreviewTex[i].mainTexture.width);
					}
				}
			}, MarkerType.Preview, _ARMParameter.MMType);
		}
	}

	/// <summary>
	/// Assigning transform.parent keeps the world transform. That is why local scale and rotation
	/// are reset after parenting and positioning.
	/// </summary>
	private GameObject Create_MarkerItem(int index, int count) {
		GameObject markerGo = Instantiate(Resources.Load("Prefabs/MarkerThumbnail")) as GameObject;
		markerGo.name = index.ToString();

		markerGo.transform.parent = markerPreviewObj.transform;
		
		SetMarkerPosScal(markerGo.transform, index, count);

		markerGo.transform.localScale = Vector3.one;
		markerGo.transform.localRotation = Quaternion.Euler(Vector3.zero);

		return markerGo;
	}

	/// <summary>
	/// Fixed layout for 1 to 9 thumbnails. Any other count leaves the position at zero and the size
	/// at 1x1. With count 5 and index 4: x = (4-3)*300+328 = 628, y = 752, size 250x400. With count
	/// 4 and index 3: x = 698, y = 752.
	/// </summary>
	private void SetMarkerPosScal(Transform Tran, int index, int count) {
		Vector2 markerPos = Vector2.zero;
		Vector2 markerScal = Vector2.one;
		switch(count) {
			case 1:
				markerPos.x = 478;
				markerPos.y = 532;
				markerScal = new Vector2(800, 800);
			break;
			case 2:
				markerPos.x = index * 440 + 258;
				markerPos.y = 532;
				markerScal = new Vector2(400, 800);
			break;
			case 3:
				if(index < 2) {
					markerPos.x = index * 440 + 258;
					markerPos.y = 312;
				} else {
					markerPos.x = 478;
					markerPos.y = 752;
				}
				markerScal = new Vector2(400, 400);
			break;
			case 4:
				markerPos.x = (index % 2) * 440 + 258;
				markerPos.y = (index / 2) * 440 + 312;
				markerScal = new Vector2(400, 400);
			break;
			case 5:
				if(index < 3) {
					markerPos.x = index * 300 + 178;
					markerPos.y = 312;
				} else {
					markerPos.x = (index - 3) * 300 + 328;
					markerPos.y = 752;
				}
				markerScal = new Vector2(250, 400);
			break;
			case 6:
				markerPos.x = (index % 3) * 300 + 178;
				markerPos.y = (index / 3) * 440 + 312;
				markerScal = new Vector2(250, 400);
			break;
			case 7:
				if(index < 6) {
					markerPos.x = (index % 3) * 300 + 178;
					markerPos.y = (index / 3) * 300 + 232;
				} else {
					markerPos.x = 478;
					markerPos.y = 832;
				}
				markerScal = new Vector2(250, 250);
			break;
			case 8:
				if(index < 6) {
					markerPos.x = (index % 3) * 300 + 178;
					markerPos.y = (index / 3) * 300 + 232;
				} else {
					markerPos.x = (index - 6) * 300 + 328;
					markerPos.y = 832;
				}
				markerScal = new Vector2(250, 250);
			break;
			case 9:
				markerPos.x = (index % 3) * 300 + 178;
				markerPos.y = (index / 3) * 300 + 232;
				markerScal = new Vector2(250, 250);
			break;
		}
		Tran.localPosition = markerPos;
		// The thumbnail prefab must carry a UITexture, because its width and height take the
		// chosen size.
		Tran.GetComponent<UITexture>().width = (int)markerScal.x;
		Tran.GetComponent<UITexture>().height = (int)markerScal.y;
	}
	
	/// <summary>
	/// Loads one thumbnail and continues from the load callbacks. Both success and failure call
	/// MarkerLoad_Finished, which moves on to index+1, so a failed load does not stall the chain.
	/// When index reaches the count the recursion ends.
	/// </summary>
	private void Marker_Download(int index, int MPackCount) {
		UITexture marker;
		int count = MPackCount;
		if(index < count) {
			GameObject markerItem = Create_MarkerItem(index, count);
			// The check comes after Create_MarkerItem, so the current thumbnail object is still
			// created after Stop.
			if(_Stop) { return; }
			marker = markerItem.GetComponent<UITexture>(); 
			MiPackageContent mContent = _ARMParameter.MPack.Content[index];
			marker = markerItem.GetComponent<UITexture>();
			if(!File.Exists(mContent.LocalMarkerPath + mContent.LocalPreviewName)) {
				new Task(PhotoController.Instance.LoadTexture((mContent.Marker + "?imageView2/2/w/376"), 
				                                              mContent.LocalMarkerPath, mContent.LocalPreviewName, marker,() => {
					// The ratio is height divided by width, so 376 wide and 500 high gives about
					// 1.33.
					mContent.MarkerRatio = (float)(marker.mainTexture.height)/(float)(marker.mainTexture.width);
					MarkerLoad_Finished(marker, index, MPackCount);
				}, () => {
					MarkerLoad_Finished(marker, index, MPackCount);
				}, false), true);
			} else {
				new Task(PhotoController.Instance.LoadTexture("file:///" + (mContent.LocalMarkerPath + mContent.LocalPreviewName), 
				                                              marker, () => {
					mContent.MarkerRatio = (float)(marker.mainTexture.height)/(float)(marker.mainTexture.width);
					MarkerLoad_Finished(marker, index, MPackCount);
				}, () => {
					MarkerLoad_Finished(marker, index, MPackCount);
				}, false), true);
			}
		} else {
			Debug.Log("加载完成");
		}
	}

	/// <summary>
	/// Returns without stretching or advancing once Stop has been called.
	/// </summary>
	private void MarkerLoad_Finished(UITexture marker, int index, int MPackCount) {
		if(_Stop) { return; }

		Globe.SetUITexureStretch(marker);
		Marker_Download(++index, MPackCount);
	}

	private void TranAddressUI() {
		// The literal string "null" counts as no address.
		if(!string.IsNullOrEmpty(_Address) && _Address != "null") {
			_IsShowAddressUI = true;
			_AddressUIObj.SetActive(true);
			UILabel addLabel = _AddressUIObj.GetComponentInChildren<UILabel>();
			addLabel.text = _Address;
			// Labels wider than 730 wrap at 730 with a top-left pivot. The icon then sits at x =
			// -730/2 - 35 = -400.
			if(addLabel.width > 730) {
				addLabel.overflowMethod = UILabel.Overflow.ResizeHeight;
				addLabel.pivot = UIWidget.Pivot.TopLeft;
				addLabel.width = 730;
				addLabel.transform.localPosition = new Vector3(-355, 21, 0);
			}
			addLabel.ResizeCollider();
			_AddressUIObj.GetComponentInChildren<UITexture>().transform.localPosition = new Vector3(-addLabel.width/2f - 35, 0, 0);
		}
	}

	/// <summary>
	/// All four entries call OnShare. OnShare tells them apart only by the clicked button's name.
	/// </summary>
	private void TranMoreMenuPage() {
		MoreMenuPage page;
		page = new MoreMenuPage();
		page.Title = "分享到";
		page.MData = new List<MoreData>(){
				new MoreData("btn_weixin_normal", "wechat", "微信好友", new EventDelegate.Callback(OnShare)),
				new MoreData("btn_pyq_normal", "moment", "朋友圈", new EventDelegate.Callback(OnShare)),
				new MoreData("btn_qq_normal", "qq", "QQ好友", new EventDelegate.Callback(OnShare)),
				new MoreData("btn_qzone_normal", "qqzone", "QQ空间", new EventDelegate.Callback(OnShare))
			};
		morePage.Add(page);
	}

	#endregion

	#region Button_Click
	/// <summary>
	/// Adds a fresh TweenScale on each click and destroys it when it finishes. Closing shrinks Y to
	/// 0 and then deactivates the panel; opening activates it first so the growth is visible.
	/// </summary>
	private void OnBtnShowMore_Clicked() {
		TweenScale ts = _MoreTranObj.AddComponent<TweenScale>();
		ts.from = _MoreTranObj.transform.localScale;
		ts.duration = 0.1f;
		if(_MoreTranObj.activeSelf) {
			ts.to = new Vector3(1, 0, 1);
			EventDelegate.Set(ts.onFinished, () => {
				_MoreTranObj.SetActive(false);
				Destroy(ts);
			});
        } else {
			_MoreTranObj.SetActive(true);
			ts.to = Vector3.one;
			EventDelegate.Set(ts.onFinished, () => {
				Destroy(ts);
			});
        }
		ts.PlayForward();
	}

	private void OnBtnShowUI_Clicked() {
		_ARUIObj.SetActive(!_ARUIObj.activeSelf);
		UIButton btn = UIButton.current;
		// UIButton.current is the button being clicked. All four sprite states are set so the icon
		// matches the new visibility in every state.
		btn.normalSprite = btn.pressedSprite = btn.disabledSprite = btn.hoverSprite = _ARUIObj.activeSelf ? "btn_yinchang_normal":"btn_buyinchang_normal";
	}


	public void OnTrack(bool isTracked, int tindex) {
		_ScanerTran.gameObject.SetActive(!isTracked);
        if (isBussiness)
        {
        }
	}

	/// <summary>
	/// Add and Remove allow several callbacks to stack. Remove only takes off a callback equal to
	/// the one that was added.
	/// </summary>
	public void SetResetBtn(bool isShow, EventDelegate.Callback callback) {
		if(isShow) {
			EventDelegate.Add(_Btn_Reset.onClick, callback);
		} else {
			EventDelegate.Remove(_Btn_Reset.onClick, callback);
		}
	}

	private void OnBtnReturn_Clicked() {
		MainManagerController.Page.RemovePageFromStack ();
	}

	private void ShowRecorderHideObj(bool isShow) {
		foreach(GameObject go in _RecorderHideObj) {
			go.SetActive(isShow);
		}
	}

	public void On_BtnCloseVideo_Show(bool isActive) {
		_Btn_CloseVideo.gameObject.SetActive(isActive);
		_Btn_Capture.gameObject.SetActive(!isActive);
	}

	private void OnBtnCloseVideo_Clicked() {
		ARSupervise._Instance.CloseVideo();
		On_BtnCloseVideo_Show(false);
	}

	private void OnBtnShowMarker_Presse() {
		_MarkerPanel.SetActive(true);
	}

	private void OnBtnShowMarker_Release() {
		_MarkerPanel.SetActive(false);
	}

	private void OnBtnSwapCamera_Clicked() {
		// The flash is switched off before the swap while it is on. After the swap the flash
		// sprite shows whether the back camera is active.
		if(FlashLight.trunonAndoff) {
			OnBtnFlashLight_Clicked();
		}
		_ARScriptWrapper.switchCamera();
		if(!_ARScriptWrapper.arScript.backCamera) {
			_Btn_FlashLamp.normalSprite = _Btn_FlashLamp.hoverSprite = _Btn_FlashLamp.pressedSprite = _Btn_FlashLamp.disabledSprite = "btn_shangdengx_normal";
		} else {
			_Btn_FlashLamp.normalSprite = _Btn_FlashLamp.hoverSprite = _Btn_FlashLamp.pressedSprite = _Btn_FlashLamp.disabledSprite = "btn_shangdeng_normal";
		}
	}

	private void OnBtnFlashLight_Clicked() {
		// Does nothing on the front camera. The sprite follows FlashLight.trunonAndoff as read
		// after the call.
		if(_ARScriptWrapper.arScript.backCamera) {
			FlashLight.OpenFlashLight();
			_Btn_FlashLamp.normalSprite = _Btn_FlashLamp.hoverSprite = _Btn_FlashLamp.pressedSprite = _Btn_FlashLamp.disabledSprite = FlashLight.trunonAndoff ? "btn_shangdeng_pressed" : "btn_shangdeng_normal";
		}
	}

	private void OnBtnShare_Clicked() {
		ShowSupervise._Instance.ShowMoreMenuPage(morePage);
	}

	private void OnShare() {
		if(_ShareHandle != null) {
			_ShareHandle(_Title, UIButton.current.name);
		}
	}

	private void TranShareBtn() {
		// Share is greyed and its button component disabled in activity mode, or when _UID is
		// anything other than "-1".
		if(isActivityMimi || _UID != "-1") {
			_Btn_Share.defaultColor = Color.gray;
			_Btn_Share.enabled = false;
		}
	}

	private void OnBtnReport_Clicked() {
		Debug.Log("举报");
        if (_ReportHandle != null)
        {
            _ReportHandle();
        }
		// After the handler runs, the button is greyed out and is never enabled again here.
		TranReportBtn(true);
	}

	private void TranReportBtn(bool isPressed) {
		// Greyed out in activity mode, when _UID is not "-1", for the user's own content (_UserID
		// equals MeID), or once reported.
		if(isActivityMimi || _UID != "-1" || _UserID == _ARMParameter.MeID || isPressed) {
			_Btn_Report.defaultColor = Color.gray;
			_Btn_Report.enabled = false;
			return;
		}
	}

	private void OnBtnCollection_Clicked() {
		Debug.Log("收藏");
        if (_CollectionHandle != null)
        {
            _CollectionHandle();
        }
		TranCollectionBtn(true);
	}

	private void TranCollectionBtn(bool isPressed) {
		if(isActivityMimi || _UID != "-1") {
            _Btn_Collection.defaultColor = Color.gray;
			_Btn_Collection.enabled = false;
			return;
		}
        // Outside the greyed case, a press disables the button but leaves its colour, and swaps in
        // the collected sprite.
        if (isPressed)
        {
            _Btn_Collection.enabled = false;
        }
		_Btn_Collection.normalSprite = _Btn_Collection.hoverSprite = _Btn_Collection.pressedSprite = _Btn_Collection.disabledSprite = isPressed ? "btn_yishouc_normal" : "btn_shouchang_normal";
	}

	private void OnBtnFollow_Clicked() {
		Debug.Log("关注");
        if (_FollowHandle != null)
        {
            _FollowHandle();
        }
		// The flag flips on each click, so follow and unfollow alternate, and the sprite follows
		// the flag.
		_IsFollow = !_IsFollow;
		TranFollowBtn(_IsFollow);
	}

	private void TranFollowBtn(bool isPressed) {
		// The user's own content, or activity mode, greys out the follow button.
		if(isActivityMimi || _UserID == _ARMParameter.MeID) {
            _Btn_Follow.defaultColor = Color.gray;
			_Btn_Follow.enabled = false;
			return;
		}
		_Btn_Follow.normalSprite = _Btn_Follow.hoverSprite = _Btn_Follow.pressedSprite = _Btn_Follow.disabledSprite = isPressed ? "btn_yiguanzhu_normal" : "btn_jiaguanzhu_normal";
	}

	private float btnRecordPressTime;
	private void OnBtnRecordVideo_Press() {
		btnRecordPressTime = Time.time;
		// Recording starts only if the press lasts 0.5 s. Invoke finds the method by its name, so
		// renaming ToRecord breaks this.
		Invoke("ToRecord", 0.5f);
	}


	void ToRecord() {	
		if(!ScreenRecorder.IsRecordingSupported()) { return; }
		ShowRecorderHideObj(false);
		// The subscription is removed in OnRecordFinshed, so each recording subscribes exactly
		// once.
		ScreenRecorder.RecordFinished += OnRecordFinshed;
		ScreenRecorder._SR.StartRecord();
	}

	private void OnBtnRecordVideo_Release() {
		// A press at 10.0 s released at 10.3 s gives 0.3 s, so the pending start is cancelled and
		// a photo is taken instead. A longer hold stops the recording.
		if(Time.time - btnRecordPressTime > 0.5f) {
			if(ScreenRecorder.IsRecordingSupported()) {
				ScreenRecorder._SR.StopRecord();
			}
		} else {
			CancelInvoke("ToRecord");
			On_BtnCapture_Clicked();
		}
	}

	void OnRecordFinshed(bool result) {
		ShowRecorderHideObj(true);
		// The hidden objects come back whether or not recording succeeded; the video handler runs
		// only on success.
		if(result && _VideoShareHandle != null) { _VideoShareHandle(); }
		ScreenRecorder.RecordFinished -= OnRecordFinshed;
	}

	public void On_BtnCapture_Clicked() {	
		// This UI is deactivated before the capture and reactivated in the callback, before the
		// picture handler gets the texture.
		this.gameObject.SetActive(false);
		new Task(PhotoController.CaptureScreen(new Rect(0, 0, Screen.width, Screen.height), (tex) => {
			this.gameObject.SetActive(true);
			if(_PictureShareHandle != null) {
				_PictureShareHandle(tex);
			}
		}), true);
	}
	#endregion
}
