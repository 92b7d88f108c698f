/*
 * Rebuilds a paged share menu on each Show: old pages are torn down, then each page gets a title
 * label and a grid of buttons that close the menu before running their own callbacks.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 更多菜单(分享等)：每页一个标题和一行按钮，按钮以 MoreData.Name 命名(wechat、moment、qq、qqzone...)
/// </summary>
public class MoreMenu : MonoBehaviour
{
	public UIGrid _Grid;            //页面的父物体

	public UIButton _CancelBtn;

	private List<GameObject> _PageObjs = new List<GameObject>();

	void Awake ()
	{
		EventDelegate.Set (_CancelBtn.onClick, OnCancelBtnClicked);
	}

	public void Show (List<MoreMenuPage> pageList)
	{
		//移除上次的页面
		foreach (GameObject obj in _PageObjs) {
			// Destroy is deferred to the end of the frame, so old pages are renamed and
			// deactivated first to drop them from view right away.
			obj.name = "Removed";
			obj.SetActive (false);
			Destroy (obj);
		}
		_PageObjs.Clear ();

		for (int i = 0; i < pageList.Count; i++) {
			GameObject pageObj = new GameObject (i.ToString ());
			pageObj.transform.parent = _Grid.transform;
			pageObj.transform.localPosition = Vector3.zero;
			pageObj.transform.localScale = Vector3.one;
			pageObj.AddComponent<UILabel> ().text = pageList[i].Title;

			UIGrid btnGrid = pageObj.AddComponent<UIGrid> ();
			foreach (MoreData data in pageList[i].MData) {
				// Local copy so each button's lambda keeps its own entry.
				MoreData thisData = data;
				GameObject btnObj = new GameObject (data.Name);
				btnObj.transform.parent = pageObj.transform;
				btnObj.transform.localScale = Vector3.one;
				btnObj.AddComponent<UILabel> ().text = data.Label;
				UIButton btn = btnObj.AddComponent<UIButton> ();
				btn.normalSprite = data.Sprite;
				EventDelegate.Set (btn.onClick, () => OnMoreBtnClicked (thisData));
			}
			// Buttons are laid out inside each page before the outer grid arranges the pages.
			btnGrid.Reposition ();
			_PageObjs.Add (pageObj);
		}
		_Grid.Reposition ();
	}

	//关闭菜单后执行按钮回调(回调中可用 UIButton.current.name 区分按钮)
	void OnMoreBtnClicked (MoreData data)
	{
		ShowSupervise._Instance.CloseMoreMenuPage ();
		if (data.OnClick != null) {
			data.OnClick ();
		}
	}

	public void OnCancelBtnClicked ()
	{
		ShowSupervise._Instance.CloseMoreMenuPage ();
	}
}
