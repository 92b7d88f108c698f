/*
 * Runs the bottom tab bar. Start pairs each child of _PageUITran with the button at the same index
 * under _BottomBtnTran and records the pair as a CommonPageData. The page named "Mimi" is not
 * recorded; its button opens the Release scene instead. Switching hides the current page and
 * restores its button, then finds the page whose name matches the button and shows it with its
 * button pressed. Other scripts reach the instance through the static Common field.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
public class CommonController : MonoBehaviour {

    public Transform _PageUITran;
    public Transform _BottomBtnTran;

    public Transform _MimiBtnTran;
    public Transform _FriendBtnTran;

    public static CommonPageData _CurrentPageData;

    public static CommonController Common;
    List<CommonPageData> _CommonPageList = new List<CommonPageData>();
	// Use this for initialization
	void Start () {
        Common = this;
        int MyForIndex = 0;
        // _BottomBtnTran must have at least as many children as _PageUITran, or GetChild throws.
        // At least one page other than "Mimi" must exist, or the [0] lookup below throws.
        foreach (Transform pageUITran in _PageUITran)
        {
            var btn = _BottomBtnTran.GetChild(MyForIndex);
            if (pageUITran.name == "Mimi")
            {
                EventDelegate.Add(btn.GetComponent<UIButton>().onClick, OnBtnMimiClicked);
            }
            else
            {
                _CommonPageList.Add(new CommonPageData(pageUITran.gameObject, btn.GetComponent<UIButton>(), pageUITran.name));
                EventDelegate.Add(btn.GetComponent<UIButton>().onClick, OnBottomControllerBtnClicked);
            }
            MyForIndex++;
        }
        _CurrentPageData = _CommonPageList[0];
        SetBtnSprite(_CurrentPageData._Btn, false);
	}

    public void OnBtnMimiClicked()
    { 
		ShowSupervise._Instance.ShowCircleLoding (45, Vector3.zero);
		AppController.App.ToRelease ();

    }
    
	public void OnBottomControllerBtnClicked()
    {
        // Tapping Home while Home is already current refreshes its content instead of switching.
        if (_CurrentPageData._Name == UIButton.current.name && _CurrentPageData._Name == "Home")
        {
            HomeMimiController._HomeMimiController.OnGoToGetMimiAndRefreash();
            return;
        }
        _CurrentPageData._UIObj.SetActive(false);
        SetBtnSprite(_CurrentPageData._Btn, true);
        // Page names must match button names; if Find finds no match it returns null and the next
        // line throws.
        _CurrentPageData = _CommonPageList.Find(o => o._Name == UIButton.current.name);
        _CurrentPageData._UIObj.SetActive(true);
        SetBtnSprite(_CurrentPageData._Btn, false);
    }
    /// <summary>
    /// Switches tabs by page name from code, without the Home refresh check.
    /// </summary>
    public void OnGoToCommon(string name)
    {
        _CurrentPageData._UIObj.SetActive(false);
        SetBtnSprite(_CurrentPageData._Btn, true);
        _CurrentPageData = _CommonPageList.Find(o => o._Name == name);
        _CurrentPageData._UIObj.SetActive(true);
        SetBtnSprite(_CurrentPageData._Btn, false);
    }
    void SetBtnSprite(UIButton btn, bool isNormal) 
    {
        // The check reads _CurrentPageData, not btn. Callers restore the old button before
        // changing the current page and press the new one after, so the check applies to the page
        // that owns btn. Non-Home buttons lose their collider while selected, but Home's stays
        // enabled so a second tap can refresh.
        if (_CurrentPageData._Name != "Home") 
        {
            btn.GetComponent<BoxCollider>().enabled = isNormal;
        }
        // A button named "Home" gets "btn_home_pressed" when selected and "btn_home_normal"
        // otherwise.
        var sprieteName = "btn_" + btn.name.ToLower() + ((isNormal) ? "_normal" : "_pressed");
        btn.normalSprite = sprieteName;
        btn.disabledSprite = sprieteName;
    }

    public void OnTopBarnerDoubleClicked()
    {
        if (_CurrentPageData._Name == "Home")
        {
            HomeMimiController._HomeMimiController.OnGoToGetMimiAndRefreash();
        }
    }
    public GameObject _FunctionListPanelObj;


    public void OnMoreBtnClicked()
    {
        _FunctionListPanelObj.SetActive(!_FunctionListPanelObj.activeSelf);

    }
}

/// <summary>
/// Holds a page object, its bottom button and its name; the name is what button clicks are matched
/// against.
/// </summary>
public class CommonPageData
{
    GameObject UIObj;
    UIButton Btn;
    string Name;
    public CommonPageData(GameObject uiobj, UIButton Btn, string name) {
        _UIObj = uiobj;
        _Btn = Btn;
        _Name = name;
    }

    public GameObject _UIObj
    {
        get { return UIObj; }
        set { UIObj = value; }
    }

    public UIButton _Btn
    {
        get { return Btn; }
        set { Btn = value; }
    }

    public string _Name
    {
        get { return Name; }
        set { Name = value; }
    }
} 
