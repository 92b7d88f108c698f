/*
 * Holds a container object for web page buttons beside an AR marker. The container stays inactive
 * until SetParent places it under a tracker. Item_Add creates a button for item ID 0, stacks it
 * above earlier items and loads its icon from a local file, or otherwise from its URL.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;

public class ARSidebar : MonoBehaviour {

	private GameObject _Slidebar ;
	private List<GameObject> _ItemList = new List<GameObject>();

	/// <summary>
	/// With a null parent the container stays inactive until SetParent activates it.
	/// </summary>
	public ARSidebar (Transform parent) {

		_Slidebar = new GameObject ();
		if (parent == null) {
			_Slidebar.SetActive(false);
				} else {
			SetParent (parent);
				}
	}

	public void SetParent(Transform parent)
	{
		if (!_Slidebar) {
			return;
		}
		_Slidebar.SetActive (true);
		_Slidebar.transform.parent = parent;
		_Slidebar.transform.localPosition = new Vector3 (0.5f, -0.5f, 0);
		_Slidebar.transform.localScale = Vector3.one;
		_Slidebar.transform.localRotation = Quaternion.Euler (new Vector3 (0f, 0, 0));
	}

	public void Item_Add(int itemID,Action<GameObject>actTap,MFile mfile)
	{
        GameObject _Item = null;
		// Only item ID 0 is handled; any other ID returns without adding anything.
		switch (itemID) {
		case 0:
            _Item = Instantiate(Resources.Load("Prefabs/AR/WebPage")) as GameObject;
            _Item.transform.parent = _Slidebar.transform;
            // Items stack upward by 0.1 each, so the third item sits at y 0.2.
            _Item.transform.localPosition = new Vector3(0f, _ItemList.Count * 0.1f, 0f);
            _Item.transform.localScale = Vector3.one * 0.05f;
            _Item.transform.localRotation = Quaternion.Euler(Vector3.zero);
		if (!string.IsNullOrEmpty (mfile.Path) && !string.IsNullOrEmpty (mfile.Name) && File.Exists (mfile.Path + mfile.Name)) {
				new Task (PhotoController.Instance.LoadTexture ("file:///" + mfile.Path + mfile.Name, _Item.GetComponentInChildren<UITexture> (), null, null, true), true);
			} else if (!string.IsNullOrEmpty (mfile.Url)) {
				new Task (PhotoController.Instance.LoadTexture (mfile.Url, mfile.Path, mfile.Name, _Item.GetComponentInChildren<UITexture> (), null, null, true), true);
			}
            // actTap is registered as the item's tap trigger.
            _Item.GetComponentInChildren<TranObjCtrl>().SetTrigger(true, actTap);
                 
			break;
		default:
			return;
		}
		_ItemList.Add (_Item);
	}
}
