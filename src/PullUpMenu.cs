/*
 * Bottom sheet that recreates one labelled button per menu entry on each Show; pressing an entry
 * closes the sheet then runs its callback, while cancel closes it and runs the cancel callback.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// 底部弹出菜单：每个菜单项一个按钮(以菜单文本命名)，以及取消按钮
/// </summary>
public class PullUpMenu : MonoBehaviour
{
	public UIGrid _Grid;            //菜单按钮的父物体

	public UIButton _CancelBtn;

	private Action _CancelCallBack;

	private List<GameObject> _BtnObjs = new List<GameObject>();

	void Awake ()
	{
		EventDelegate.Set (_CancelBtn.onClick, OnCancelBtnClicked);
	}

	public void Show (List<Menu> btnlist, Action cancelCallback)
	{
		_CancelCallBack = cancelCallback;

		//移除上次的按钮
		foreach (GameObject obj in _BtnObjs) {
			obj.name = "Removed";
			obj.SetActive (false);
			// Destroy waits until frame end, so old buttons are hidden now.
			Destroy (obj);
		}
		_BtnObjs.Clear ();

		foreach (Menu menu in btnlist) {
			// Local copy so each lambda binds its own menu entry.
			Menu thisMenu = menu;
			GameObject btnObj = new GameObject (menu.Text);
			btnObj.transform.parent = _Grid.transform;
			btnObj.transform.localPosition = Vector3.zero;
			btnObj.transform.localScale = Vector3.one;
			btnObj.AddComponent<UILabel> ().text = menu.Text;
			EventDelegate.Set (btnObj.AddComponent<UIButton> ().onClick, () => OnMenuBtnClicked (thisMenu));
			_BtnObjs.Add (btnObj);
		}
		_Grid.Reposition ();
	}

	void OnMenuBtnClicked (Menu menu)
	{
		// The menu closes before the entry's action runs; the cancel callback is not called on
		// this path.
		ShowSupervise._Instance.ClosePullUpMenu ();
		if (menu.OnClick != null) {
			menu.OnClick ();
		}
	}

	public void OnCancelBtnClicked ()
	{
		ShowSupervise._Instance.ClosePullUpMenu ();
		if (_CancelCallBack != null) {
			_CancelCallBack ();
		}
	}
}
