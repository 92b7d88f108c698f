/*
 * Builds a scrollable list of area and phone-prefix rows from the PhoneNumberPrefix XML resource
 * and reports the row the user taps. Start instantiates one prefab per item node and records it in
 * _PhonePrefixData. While the scroll view is dragged, Update turns the scroll offset into a row
 * index, and ReSetScollList keeps only rows near it active. A tap passes that row's data to
 * SelectFinished and hides the panel.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using System.Timers;

using System.Net.Security;
using System.Security.Cryptography.X509Certificates;



using UnityEngine;
using UnityEngine.UI;


public class AreaPrefix : MonoBehaviour
{
		public Action<PhonePrefixData> SelectFinished;

		public Transform _ItemParent;
		public UIScrollView _UISV;
		private UnityEngine.Object _ItemObj;

		private List<PhonePrefixData> _PhonePrefixData = new List<PhonePrefixData> ();



		private XmlDocument xmlDoc;
		private XmlElement root;
		private XmlNodeList nodelist;

		private bool _IsDraging;

		private float _ItemHeight;

		/// <summary>
		/// Half of this value (10) is the index jump that triggers a refresh; the full value is the
		/// number of rows kept active on each side of the current index.
		/// </summary>
		private int _ItemNumCount = 20;//一页显示20个

		private int _CurrentIndex = 0;

		private int forcount = 0;

		// Use this for initialization
		void Start ()
		{
				xmlDoc = new XmlDocument ();
				xmlDoc.LoadXml (Resources.Load ("Xml/PhoneNumberPrefix").ToString ());
		
				root = xmlDoc.DocumentElement;  
				nodelist = root.ChildNodes;
				_ItemObj = Resources.Load ("Prefabs/PhonePrefix");
				int index = 0;
				foreach (XmlNode node in xmlDoc.SelectNodes("//item")) {
						GameObject _Obj =Instantiate (_ItemObj) as GameObject;
						// The height is read once from the first row's UITexture, and rows are
						// spaced 2 units apart, so row 3 with height 60 sits at y -186.
						if (_ItemHeight == 0) {
								_ItemHeight = _Obj.GetComponent<UITexture> ().height;
						}
						_Obj.transform.parent = _ItemParent;
						_Obj.transform.localPosition = new Vector3 (0, -(_ItemHeight + 2) * index, 0);
						_Obj.transform.localScale = Vector3.one;
					
						EventDelegate.Add (_Obj.GetComponent<UIButton> ().onClick, new EventDelegate.Callback (OnPhonePrefixBtnClicked));
					
						Transform _Area = _Obj.transform.FindChild ("area");
						_Area.GetComponent<UILabel> ().text = node ["area"].InnerText;
					
						Transform _Prefix = _Obj.transform.FindChild ("prefix");
						_Prefix.GetComponent<UILabel> ().text = node ["prefix"].InnerText;
						_PhonePrefixData.Add (new PhonePrefixData (_Obj, node ["area"].InnerText, node ["prefix"].InnerText));
						// Rows 0 through 20 start active and every later row starts hidden.
						if (index > _ItemNumCount) {
								_Obj.SetActive (false);
						}
						index++;
				}
		}


		void OnEnable ()
		{
				_UISV.onDragStarted += OnViewScrollStarted;
				_UISV.onDragFinished += OnViewScrollFinished;
		}

		void OnDisable ()
		{
				OnSubEvent ();
		}

		void OnDestroy ()
		{
				OnSubEvent ();
		}

		private void OnSubEvent ()
		{
				_UISV.onDragStarted -= OnViewScrollStarted;
				_UISV.onDragFinished -= OnViewScrollFinished;
		}

		private void OnViewScrollStarted ()
		{
				_IsDraging = true;
		}

		private void OnViewScrollFinished ()
		{
				_IsDraging = false;

		}

		
		void Update ()
		{	
				if (_IsDraging) {
						// The offset is truncated to a row index, so y 620 with row height 60
						// gives 10.
						int _CurrentItemIndex = (int)(_UISV.transform.localPosition.y / _ItemHeight);
						ReSetScollList (_CurrentItemIndex);

				}
		}

		public void ReSetScollList (int index)
		{	
				forcount = _PhonePrefixData.Count;
				// Nothing changes until the index moves 10 or more rows from the last refresh, and
				// nothing ever changes with 20 rows or fewer.
				if (Mathf.Abs (index - _CurrentIndex) < _ItemNumCount * 0.5f || forcount <= _ItemNumCount) {
						return;
				}
				_CurrentIndex = index;
				if (index < _ItemNumCount * 0.5f) {
						for (int i = 0; i < forcount; i++) {
								_PhonePrefixData [i]._Obj.SetActive (i <= _ItemNumCount ? true : false);
						}
				} else if (index > forcount - 1) {
						for (int i = forcount - _ItemNumCount; i < forcount; i++) {
								_PhonePrefixData [i]._Obj.SetActive (true);
						}
				} else {
						// With 200 rows, a previous _CurrentIndex of 0 and index 15, rows 0
						// through 35 stay active, since the window runs from 15 - 20 to 15 + 20.
						for (int i = 0; i < forcount; i++) {
								_PhonePrefixData [i]._Obj.SetActive ((i >= _CurrentIndex - _ItemNumCount && i <= _CurrentIndex + _ItemNumCount) ? true : false);
						}
				}

		}


		private void OnPhonePrefixBtnClicked ()
		{

				PhonePrefixData _PPData = _PhonePrefixData.Find (o => o._Obj == UIButton.current.gameObject);
				// SelectFinished is invoked without a null check, so it must be assigned before
				// any row is tapped.
				SelectFinished (_PPData);
				this.gameObject.SetActive (false);
		}


		public void OnReturnBtnClicked ()
		{
				LoginController._LoginController.OnReturn ();
		}

}

/// <summary>
/// Holds one list row: its GameObject plus the area and prefix text read from its XML item.
/// </summary>
public class PhonePrefixData
{
		public PhonePrefixData (GameObject obj, string Area, string Prefix)
		{
				_Obj = obj;
				_Area = Area;
				_Prefix = Prefix;
		}

		private GameObject Obj;

		public GameObject _Obj {
				get {
						return Obj;
				}
				set {
						Obj = value;
				}
		}

		private string Area;

		public string _Area {
				get {
						return Area;
				}
				set {
						Area = value;
				}
		}

		private string Prefix;

		public string _Prefix {
				get {
						return Prefix;
				}
				set {
						Prefix = value;
				}
		}
}
