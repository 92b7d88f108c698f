/*
 * Drives the expression-texture panel on top of ModelSupervise's paged class and unit scroll
 * lists. Dragging a list past its right edge loads another page, and scrolling swaps the visible
 * range. Selecting a unit builds a local file URL and loads its texture either into the shared
 * preview texture, in preview mode, or into a new preview object that is then selected and closes
 * the panel. Clicking that object hides it and reopens the panel in preview mode, tweening from
 * the object's position; closing tweens back and restores it. Init must have run before
 * Show_WithMUnit or On_Event_Close, since both use the cached tween and start position.
 */
using UnityEngine;

public class Expression_Sup : ModelSupervise {

	public UITexture _PreviewUITex;	//模型预览

	private UITexture _targetUITex;

	/// <summary>
	/// Set by Show_WithMUnit and cleared by Refresh; decides where a selected unit's texture goes
	/// and whether closing plays the return tween.
	/// </summary>
	private bool _isShowWithPreview;	//是否直接进入预览
	/// <summary>
	/// Captured once in Init; the preview slides between this point and the clicked target's
	/// position.
	/// </summary>
	private Vector3 _previewUITexInitPos;
	private TweenPosition _previewUITexTP;

	public RStep2_1 _stepSupervise;

	private void Start () {
		Init ();
	}

	private void OnEnable () {
		base.OnEnable ();
		// Every enable starts outside preview mode; Show_WithMUnit sets the flag only after
		// calling Show, so a reset during Show does not undo it.
		Refresh ();
	}

	private void OnDisable () {
		base.OnDisable ();
	}

	public override void Init () {
		base.Init ();
		_previewUITexInitPos = _PreviewUITex.transform.localPosition;
		_previewUITexTP = _PreviewUITex.GetComponent < TweenPosition > ();
		Get_TypeClass();
	}

	/// <summary>
	/// 每次打开面板重置
	/// </summary>
	private void Refresh () {
		_PreviewUITex.gameObject.SetActive(false);
		_isShowWithPreview = false;
	}

	/// <summary>
	/// 获取类别
	/// </summary>
	public override void Get_TypeClass () {
		//一系列加载自定义类
		base.Get_TypeClass ();
	}

	//-------------------------------------控件事件回调-------------------------------
	/// <summary>
	/// 拖拽类滚动框回弹回调
	/// </summary>
	public override void On_ClassScrollDrag_Finished () {
		base.On_ClassScrollDrag_Finished ();
		//是否拖拽到一定范围外
		Vector3 consatrain = _ClassScrollView.panel.CalculateConstrainOffset (
			                     _ClassScrollView.bounds.min, _ClassScrollView.bounds.max);
		// Loads the next page only when the list is pulled more than 100 units past its right
		// limit, e.g. an offset x of 120 appends _PerLoadClassCount classes starting at index
		// _Class.Count.
		if (consatrain.sqrMagnitude > 0f && consatrain.x > 100f) {
			//加载
			Show_TypeClass (_Class.Count, _PerLoadClassCount);
		}

	}

	/// <summary>
	/// 类滚动过程回调
	/// </summary>
	public override void On_ClassScroolling () {
		base.On_ClassScroolling ();
		// Converts scroll position to the first visible index, e.g. x of -460 with item size 100
		// gives (540 + 460) / 100 = 10.
		int showindex = (int)((540f - _ClassScrollView.transform.localPosition.x) / _ClassItemSize);
		// Skips small moves: with 10 visible items the index must change by 3 or more; negative
		// indices, from scrolling before the start, are ignored.
		if (Mathf.Abs (showindex - _currentShowClassIndex) < _VisualClassCount * 0.3f || showindex < 0) return;
		_currentShowClassIndex = showindex;
		//切换模型
		On_ClassList_Replacement (showindex);
	}

	/// <summary>
	/// 类切换替换回调
	/// </summary>
	/// <param name="index">Index.</param>
	public override void On_ClassList_Replacement (int index) {
		base.On_ClassList_Replacement (index);
	}

	/// <summary>
	/// 拖拽单位滚动框回弹回调
	/// </summary>
	public override void On_UnitScrollDrag_Finished () {
		base.On_UnitScrollDrag_Finished ();
		//是否拖拽到一定范围外
		Vector3 consatrain = _UnitScrollView.panel.CalculateConstrainOffset (
			                     _UnitScrollView.bounds.min, _UnitScrollView.bounds.max);
		if (consatrain.sqrMagnitude > 0f && consatrain.x > 100f) {
			//加载
			Show_TypeClassUnit (_CurrentTypeClass.Unit.Count, _PerLoadUnitCount);
		}
	}

	/// <summary>
	/// 单位滚动过程回调
	/// </summary>
	public override void On_UnitScroolling () {
		base.On_UnitScroolling ();
		// Same conversion with 340 as the reference, e.g. x of 140 with item size 100 gives index
		// 2.
		int showindex = (int)((340f - _UnitScrollView.transform.localPosition.x) / _UnitItemSize);
		if (Mathf.Abs (showindex - _currentShowUnitIndex) < _VisualUnitCount * 0.3f) return;
		_currentShowUnitIndex = showindex;
		//切换模型
		On_UnitList_Replacement (showindex);
	}

	/// <summary>
	/// 单位切换替换回调
	/// </summary>
	/// <param name="index">当前可视起始序号.</param>
	public override void On_UnitList_Replacement (int index) {
		base.On_UnitList_Replacement (index);
	}

	/// <summary>
	/// 选中单位回调
	/// </summary>
	/// <param name="mcu">当前选中单位.</param>
	public override void On_Unit_Selected (MClassUnit mcu) {
		base.On_Unit_Selected (mcu);
		//加载模型
		System.Text.StringBuilder folderpath = new System.Text.StringBuilder ("file:///");
		folderpath.Append (MMUtils._MPath.LocalModelPath);
		folderpath.Append (_MType.ToString ());
		folderpath.Append ("/");
		folderpath.Append (mcu.ClassID);
		folderpath.Append ("/");
		folderpath.Append (mcu.ID);
		// No separator is added before the suffix, so unit ID 7 ends the path as "/7exp.mimi".
		folderpath.Append ("exp.mimi");

		//已经打开预览界面
		if (_isShowWithPreview) {
			new Task(PhotoController.Instance.LoadTexture (folderpath.ToString (), _PreviewUITex, () => {
					Globe.SetUITexureStretch (_PreviewUITex, new Vector2 (256, 256));
				}, null, false), true);	//不用删除任务
		} else {
			GameObject unitMObj = Instantiate (Resources.Load ("Prefabs/Release/ExpressionPreview")) as GameObject;
			unitMObj.transform.parent = _UnitModelObjParent;
			UITexture unitMObjTex = unitMObj.GetComponent < UITexture > ();
			_UnitModelObjList.Add (unitMObj);
			// Depth follows list size so each new preview draws above earlier ones, e.g. the third
			// gets depth 3.
			unitMObjTex.depth = _UnitModelObjList.Count;
			new Task(PhotoController.Instance.LoadTexture (folderpath.ToString (), unitMObjTex, () => {
					unitMObj.transform.localPosition = new Vector3 (0f, 0f, -1f);	//-5正面，-1表情
					unitMObj.transform.localScale = Vector3.one;
					unitMObj.transform.localRotation = Quaternion.Euler (Vector3.zero);
					Globe.SetUITexureStretch (unitMObjTex, new Vector2 (256, 256));
					unitMObjTex.ResizeCollider ();
					// This runs only after the texture loads, so the panel stays open until then;
					// selecting turns off _Zoom on all other objects.
					unitMObj.GetComponent < TranObjCtrl > ().SelectedObj = On_UnitModel_Selected;
					On_UnitModel_Selected (unitMObj);	//选中该次加载的预览模型
					On_Event_Close ();	//关闭面板
					//点击该模型后开启预览模式
					unitMObj.GetComponent < TranObjCtrl > ().SetTrigger (true, On_UnitModel_Clicked);
				}, null, false), true);	//不用删除任务
		}
	}

	//-------------------------------------功能事件-------------------------------
	//显示内部
	public override void Show () {
		base.Show ();
	}

	//关闭内部
	public override void Close () {
		base.Close ();
	}

	//主动打开模式，预览单位
	public void Show_WithMUnit (UITexture uiTex) {
		Show ();
		_targetUITex = uiTex;
		// Slides from the clicked object's position to the preview's home position.
		On_Preview_TweenPos (_targetUITex.transform.localPosition, _previewUITexInitPos, null);
		_isShowWithPreview = true;
		_PreviewUITex.gameObject.SetActive (true);
		// The preview shows the clicked object's current texture at once, before any new unit is
		// chosen.
		_PreviewUITex.mainTexture = _targetUITex.mainTexture;
		Globe.SetUITexureStretch (_PreviewUITex, new Vector2 (256, 256));
	}

	//选中模型回调
	public void On_UnitModel_Clicked (GameObject cobj) {
		// The object stays hidden while its texture is in the preview; On_Event_Close re-activates
		// it after the return tween.
		cobj.SetActive (false);
		Show_WithMUnit (cobj.GetComponent < UITexture > ());
	}

	/// <summary>
	/// 模型选中回调
	/// </summary>
	/// <param name="obj">Object.</param>
	public override void On_UnitModel_Selected (GameObject obj) {
		base.On_UnitModel_Selected (obj);
		//遍历所有模型，判断是否为该模型 用于某些必须的触发
		foreach (GameObject mobj in _UnitModelObjList) {
			// Clears _Zoom on every loaded object first, so obj is the only one left with it set.
			mobj.GetComponent < TranObjCtrl > ()._Zoom = false;
		}
		obj.GetComponent < TranObjCtrl > ()._Zoom = true;	//展长动画
	}

	/// <summary>
	/// 关闭按钮事件
	/// </summary>
	public override void On_Event_Close () {
		base.On_Event_Close ();
		if (_isShowWithPreview) {
			// Copies the preview texture back, so a unit picked in preview mode replaces the
			// target's image.
			_targetUITex.mainTexture = _PreviewUITex.mainTexture;
			Globe.SetUITexureStretch (_targetUITex, new Vector2 (256, 256));
			// Close waits until the return tween finishes.
			On_Preview_TweenPos (_previewUITexInitPos, _targetUITex.transform.localPosition, delegate {
					_targetUITex.gameObject.SetActive (true);
					Close ();
				});
		} else {
			Close ();
		}
	}

	//板凳特制坐标动画
	private void On_Preview_TweenPos (Vector3 despos, Vector3 targetpos, EventDelegate.Callback onfinished) {
		// Clearing old callbacks first stops an earlier tween's handler, such as a Close, from
		// firing when this tween ends.
		_previewUITexTP.onFinished.Clear (); 
		_previewUITexTP.ResetToBeginning ();
		_previewUITexTP.from = despos;
		_previewUITexTP.to = targetpos;
		if (onfinished != null)
			_previewUITexTP.AddOnFinished (onfinished);
		_previewUITexTP.PlayForward ();
	}

	//模型删除回调
	public override void On_DeleteUModel_Event () {
		//如果还在上一个界面，关闭该面板
		base.On_DeleteUModel_Event ();
		// In preview mode this closes directly, with no return tween and without re-activating the
		// target here.
		if (_isShowWithPreview) {
			Close ();
		}
	}
}
