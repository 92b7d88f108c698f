/*
 * Category and unit picker for models or keyed-out videos: it asks for more categories or units
 * when a list is dragged past its end, and swaps visible items as the lists scroll. On selection
 * it loads the unit's local package; a model is instantiated under _UnitModelObjParent, replacing
 * any earlier one, while a video unit is wrapped in an MCarveImage. Either result is then handed
 * to _UnitModel_SelectedFinished with the unit's type.
 */
using UnityEngine;
using System;
using System.Text;

/// <summary>
/// 模型或抠像视频的选择器
/// </summary>
public class Model_Sup : ModelSupervise
{

	/// <summary>
	/// 选中回调（类型，模型物体或抠像MCarveImage）
	/// </summary>
	public Action<MType, object> _UnitModel_SelectedFinished;

	private void Start ()
	{
		Init ();
	}

	public override void Init ()
	{
		base.Init ();
		Get_TypeClass ();
	}

	//-------------------------------------控件事件回调-------------------------------
	/// <summary>
	/// 类别列表拖拽结束回调
	/// </summary>
	public override void On_ClassScrollDrag_Finished ()
	{
		base.On_ClassScrollDrag_Finished ();
		//拖拽超出末端：加载更多
		Vector3 consatrain = _ClassScrollView.panel.CalculateConstrainOffset (
			                     _ClassScrollView.bounds.min, _ClassScrollView.bounds.max);
		// A constrain offset with x above 100 means the list was pulled more than 100 units past
		// its end, which loads the next page starting from the current count.
		if (consatrain.sqrMagnitude > 0f && consatrain.x > 100f) {
			Show_TypeClass (_Class.Count, _PerLoadClassCount);
		}
	}

	/// <summary>
	/// 类别列表滚动过程回调
	/// </summary>
	public override void On_ClassScroolling ()
	{
		base.On_ClassScroolling ();
		// Index of the first visible item: with localPosition.x at -460 and item size 100, (540 +
		// 460) / 100 gives 10.
		int showindex = (int)((540f - _ClassScrollView.transform.localPosition.x) / _ClassItemSize);
		// Items are only swapped after moving at least 30% of the visible count, e.g. 3 items when
		// 10 are visible; negative indices are ignored.
		if (Mathf.Abs (showindex - _currentShowClassIndex) < _VisualClassCount * 0.3f || showindex < 0) return;
		_currentShowClassIndex = showindex;
		On_ClassList_Replacement (showindex);
	}

	/// <summary>
	/// 单元列表拖拽结束回调
	/// </summary>
	public override void On_UnitScrollDrag_Finished ()
	{
		base.On_UnitScrollDrag_Finished ();
		Vector3 consatrain = _UnitScrollView.panel.CalculateConstrainOffset (
			                     _UnitScrollView.bounds.min, _UnitScrollView.bounds.max);
		if (consatrain.sqrMagnitude > 0f && consatrain.x > 100f) {
			Show_TypeClassUnit (_CurrentTypeClass.Unit.Count, _PerLoadUnitCount);
		}
	}

	/// <summary>
	/// 单元列表滚动过程回调
	/// </summary>
	public override void On_UnitScroolling ()
	{
		base.On_UnitScroolling ();
		// Same index rule as the category list, with a 340 offset and no check for negative
		// indices.
		int showindex = (int)((340f - _UnitScrollView.transform.localPosition.x) / _UnitItemSize);
		if (Mathf.Abs (showindex - _currentShowUnitIndex) < _VisualUnitCount * 0.3f) return;
		_currentShowUnitIndex = showindex;
		On_UnitList_Replacement (showindex);
	}

	/// <summary>
	/// 选中单元：从本地资源包加载
	/// </summary>
	/// <param name="mcu">选中的单元</param>
	public override void On_Unit_Selected (MClassUnit mcu)
	{
		base.On_Unit_Selected (mcu);
		//资源包路径（与下载时一致）
		StringBuilder path = new StringBuilder (MMUtils._MPath.LocalModelPath);
		// Builds LocalModelPath + type/classId/unitId; a model adds _v, the model version and the
		// first three letters of the unit's type (model gives mod), then .mimi.
		path.Append (_MType.ToString ()); path.Append ("/"); path.Append (mcu.ClassID); path.Append ("/"); path.Append (mcu.ID);
		if (_MType == MType.model) {
			path.Append ("_v"); path.Append (Globe.ModelVersion); path.Append (mcu.Type.ToString ().Substring (0, 3)); path.Append (".mimi");
		} else {
			path.Append (_MType.ToString ().Substring (0, 3)); path.Append (".mimi");
		}

		DownloaderInfo info = new DownloaderInfo (string.Empty, path.ToString (),
			(mcu.Type == MType.model) ? MimiContentType.Model : MimiContentType.CarveImage, false, true);
		DownloadSupervise loader = new DownloadSupervise (() => {
				On_UnitModel_Loaded (mcu, info);
			}, () => {
				// Tip id 6 is the download failure text named in ShowTipType.
				ShowSupervise._Instance.ShowTip (6);
			}, null);
		loader.Add (info);
		loader.Run ();
	}

	/// <summary>
	/// 资源包加载完成
	/// </summary>
	private void On_UnitModel_Loaded (MClassUnit mcu, DownloaderInfo info)
	{
		object item;
		//发布内容中的Model、CarveImage：类别id#单元id#名称
		string content = mcu.ClassID + "#" + mcu.ID + "#" + mcu.Name;
		if (mcu.Type == MType.model) {
			//同一时间只保留一个模型
			Clear ();
			GameObject modelObj = Instantiate (info.Model.LoadAsset (mcu.Name)) as GameObject;
			modelObj.name = content;
			// Unloading with false drops the package but leaves the instantiated copy in the
			// scene.
			info.Model.Unload (false);
			modelObj.transform.parent = _UnitModelObjParent;
			modelObj.transform.localPosition = new Vector3 (0f, 0f, -1f);
			modelObj.transform.localScale = Vector3.one;
			modelObj.transform.localRotation = Quaternion.Euler (Vector3.zero);
			On_UnitModel_Selected (modelObj);
			item = modelObj;
		} else {
			MCarveImage carve = new MCarveImage ();
			carve.Video = info.Video;
			carve.Audio = info.Audio;
			carve.Name = content;
			item = carve;
		}
		if (_UnitModel_SelectedFinished != null) {
			_UnitModel_SelectedFinished (mcu.Type, item);
		}
	}

	/// <summary>
	/// 模型复位
	/// </summary>
	public void On_ModelReset ()
	{
		Reset ();
	}
}
