/*
 * Points every child drag area at the scroll view of the grandparent's drag component, so drags on
 * these children scroll that outer view, then removes this component.
 */
using UnityEngine;

public class MarkerScroolViewCtrl : MonoBehaviour {

	UIScrollView _VerticalScroll;
	UIDragScrollView[] _ScrollVerticalTran;
	// Use this for initialization
	void Start () {
		_VerticalScroll = transform.parent.parent.GetComponent<UIDragScrollView> ().scrollView;
		_ScrollVerticalTran = transform.GetComponentsInChildren<UIDragScrollView> ();
		foreach(UIDragScrollView dragScroll in _ScrollVerticalTran)
		{
			dragScroll.scrollView = _VerticalScroll;
		}
		OnFinished ();
	}

	void OnFinished()
	{
		Destroy (this);
	}
}
