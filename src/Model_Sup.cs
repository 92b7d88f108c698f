using UnityEngine;
using System;
using System.Text;

/// <summary>
/// Picker of a model or a carve-image video
/// </summary>
public class Model_Sup : ModelSupervise
{

	/// <summary>
	/// Picked (type, the model object or the carve image MCarveImage)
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

	//------------------------------------- widget callbacks -------------------------------
	/// <summary>
	/// Drag of the class list ended
	/// </summary>
	public override void On_ClassScrollDrag_Finished ()
	{
		base.On_ClassScrollDrag_Finished ();
		//dragged past the end: load more
		Vector3 consatrain = _ClassScrollView.panel.CalculateConstrainOffset (
			                     _ClassScrollView.bounds.min, _ClassScrollView.bounds.max);
		if (consatrain.sqrMagnitude > 0f && consatrain.x > 100f) {
			Show_TypeClass (_Class.Count, _PerLoadClassCount);
		}
	}

	/// <summary>
	/// Class list scrolling
	/// </summary>
	public override void On_ClassScroolling ()
	{
		base.On_ClassScroolling ();
		int showindex = (int)((540f - _ClassScrollView.transform.localPosition.x) / _ClassItemSize);
		if (Mathf.Abs (showindex - _currentShowClassIndex) < _VisualClassCount * 0.3f || showindex < 0) return;
		_currentShowClassIndex = showindex;
		On_ClassList_Replacement (showindex);
	}

	/// <summary>
	/// Drag of the unit list ended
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
	/// Unit list scrolling
	/// </summary>
	public override void On_UnitScroolling ()
	{
		base.On_UnitScroolling ();
		int showindex = (int)((340f - _UnitScrollView.transform.localPosition.x) / _UnitItemSize);
		if (Mathf.Abs (showindex - _currentShowUnitIndex) < _VisualUnitCount * 0.3f) return;
		_currentShowUnitIndex = showindex;
		On_UnitList_Replacement (showindex);
	}

	/// <summary>
	/// A unit was picked: load it from its local package
	/// </summary>
	/// <param name="mcu">the picked unit</param>
	public override void On_Unit_Selected (MClassUnit mcu)
	{
		base.On_Unit_Selected (mcu);
		//package path (as downloaded)
		StringBuilder path = new StringBuilder (MMUtils._MPath.LocalModelPath);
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
				ShowSupervise._Instance.ShowTip (6);
			}, null);
		loader.Add (info);
		loader.Run ();
	}

	/// <summary>
	/// The package is loaded
	/// </summary>
	private void On_UnitModel_Loaded (MClassUnit mcu, DownloaderInfo info)
	{
		object item;
		if (mcu.Type == MType.model) {
			//one model at a time
			Clear ();
			GameObject modelObj = Instantiate (info.Model.LoadAsset (mcu.Name)) as GameObject;
			//the post's Model content: class id#model id#name
			modelObj.name = mcu.ClassID + "#" + mcu.ID + "#" + mcu.Name;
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
			item = carve;
		}
		if (_UnitModel_SelectedFinished != null) {
			_UnitModel_SelectedFinished (mcu.Type, item);
		}
	}

	/// <summary>
	/// Puts the model back in place
	/// </summary>
	public void On_ModelReset ()
	{
		Reset ();
	}
}
