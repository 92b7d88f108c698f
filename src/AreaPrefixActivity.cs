/*
 * Builds a scrolling list of phone area prefixes from an XML resource, stacking one item per item
 * node. While the list is dragged, only a window of items around the scroll position stays active.
 * Clicking an item passes its data to the callback given to Show and closes the panel. Scroll
 * events are subscribed in OnEnable and removed in OnDisable and OnDestroy.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Xml;

public class AreaPrefixActivity : MonoBehaviour {
	private Action<PhonePrefixData> SelectFinished; 

	public Transform _ItemParent;
	public UIScrollView _UISV;
	
	private UnityEngine.Object _ItemObj;
	private List<PhonePrefixData> _PhonePrefixData = new List<PhonePrefixData>();
	private XmlDocument xmlDoc;
	private XmlElement root;
	private XmlNodeList nodelist;

	private bool _IsDraging;
	/// <summary>
	/// Radius of the active window. At load, items with an index above 20 start hidden.
	/// </summary>
	private int _ItemNumCount = 20;
	private float _ItemHeight;
	private int _CurrentIndex;

	private int forcount;
	
	private void Awake() {
		xmlDoc = new XmlDocument();
		xmlDoc.LoadXml(Resources.Load("Xml/PhoneNumberPrefix").ToString());
		root = xmlDoc.DocumentElement;

		nodelist = root.ChildNodes;
		_ItemObj = Resources.Load("Prefabs/PhonePrefix");

		int k = 0;
		XmlNodeList childNodeList = xmlDoc.SelectNodes("//item");
		foreach(XmlNode node in childNodeList) {
			GameObject itemGo = Instantiate(_ItemObj) as GameObject;
			if(_ItemHeight == 0) {
				_ItemHeight = itemGo.GetComponent<UITexture>().height;
			}
			itemGo.transform.parent = _ItemParent;
			// Items are spaced by their height plus 2, so with height 80 the item at index 3 sits
			// at y = -246.
			itemGo.transform.localPosition = new Vector3(0, -(_ItemHeight+2) * k, 0);
			itemGo.transform.localScale = Vector3.one;
			EventDelegate.Add(itemGo.GetComponent<UIButton>().onClick, OnPhonePrefixBtnClicked);
			itemGo.transform.FindChild("area").GetComponent<UILabel>().text = node["area"].InnerText;
			itemGo.transform.FindChild("prefix").GetComponent<UILabel>().text = node["prefix"].InnerText;
			_PhonePrefixData.Add(new PhonePrefixData(itemGo, node["area"].InnerText, node["prefix"].InnerText));
			if(k>_ItemNumCount) {
				itemGo.SetActive(false);
			}
			++k;
		}
	}
	
	public void Show(Action<PhonePrefixData> onFinished) {
		SelectFinished = onFinished;
	}

	void OnEnable() {
		_UISV.onDragStarted += OnViewScrollStarted;
		_UISV.onDragFinished += OnViewScrollFinished;
	}

	void OnDisable() {
		OnSubEvent();
	}	
	
	void OnDestroy() {
		OnSubEvent();
	}

	void OnSubEvent() {
		_UISV.onDragStarted -= OnViewScrollStarted;
		_UISV.onDragFinished -= OnViewScrollFinished;
	}

	void OnViewScrollStarted() {
		_IsDraging = true;
	}

	void OnViewScrollFinished() {
		_IsDraging = false;
	}

	void Update() {
		if(_IsDraging) {
			// The window index is the scroll offset divided by the item height, truncated.
			ReSetScollList((int)(_UISV.transform.localPosition.y / _ItemHeight));
		}
	}

	public void ReSetScollList(int index) {
		forcount = _PhonePrefixData.Count;
		// Does nothing unless the index moved 10 or more from the last one. For index 30, items 10
		// through 50 are left active.
		if(Mathf.Abs(index - _CurrentIndex) < _ItemNumCount * 0.5f) { return; }
		if(forcount <= _ItemNumCount) { return; }
		_CurrentIndex = index;
		if(index < _ItemNumCount * 0.5f) {
			for(int i=0;i<forcount;i++) {
				_PhonePrefixData[i]._Obj.SetActive(i <= _ItemNumCount);
			}
		} else if(index > (forcount - 1)){
			for(int i=(forcount-_ItemNumCount);i<forcount;i++) {
				_PhonePrefixData[i]._Obj.SetActive(true);
			}
		} else {
			for(int i=0;i<forcount;i++) {
				_PhonePrefixData[i]._Obj.SetActive(i >= (_CurrentIndex-_ItemNumCount) && i <= (_CurrentIndex + _ItemNumCount));
			}
		}
	}

	private void OnPhonePrefixBtnClicked() {
		// Find gives null when no item matches, and that null is passed to the callback.
		PhonePrefixData phonePrefixData = _PhonePrefixData.Find(o => o._Obj == UIButton.current.gameObject);
		if(SelectFinished != null) {
			SelectFinished(phonePrefixData);
		}
		ShowSupervise._Instance.CloseAreaPrefix();
	}

	public void OnReturnBtnClicked() {
		ShowSupervise._Instance.CloseAreaPrefix();
	}
}
