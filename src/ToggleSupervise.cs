/*
 * Switches between tab pages, each with a button, a background, a tip label and a panel. Awake
 * wires every page button to one click handler and hides every page. Init shows the first page,
 * hiding the previous one if it runs again. A click finds the page whose button is
 * UIButton.current, hides the current page and shows the new one, and OnSelected then receives the
 * button's name. Init must run before the first click, because a click first hides CurrentPage.
 */
using UnityEngine;
using System.Collections.Generic;
public class ToggleSupervise : MonoBehaviour
{
    public List<TogglePage> TPage = new List<TogglePage>();
    public System.Action<string> OnSelected;
    /// <summary>
    /// These defaults read MMUtils._MColor when the component is created.
    /// </summary>
    public Color Color_BtnBgEnable = MMUtils._MColor.NBlue;
    public Color Color_BtnBgDisable = Color.white;
    public Color Color_BtnTipEnable = Color.white;
    public Color Color_BtntipDisable = MMUtils._MColor.NGray;
	
    private TogglePage CurrentPage;
    private bool Inited = false;

    private void Awake()
    {
        foreach (TogglePage page in TPage)
        {
            EventDelegate.Add(page.Btn.onClick, On_Btn_Clicked);
            On_Page_Disable(page);
        }
    }

    public void Init()
    {
        if (Inited)
        {
            On_Page_Disable(CurrentPage);
        }
        CurrentPage = TPage[0];
        On_Page_Enable(CurrentPage);
        Inited = true;
    }

    void On_Btn_Clicked()
    {
        TogglePage newpage = TPage.Find(o=>(o.Btn == UIButton.current));

        On_Page_Disable(CurrentPage);
        CurrentPage = newpage;
        On_Page_Enable(CurrentPage);
    }

    void On_Page_Enable(TogglePage page)
    {
        page.Panel.SetActive(true);

        page.BtnBg.color = Color_BtnBgEnable;
        // Every button state gets the same colour, so hover and press do not change the look of
        // the selected tab.
        page.Btn.defaultColor = page.Btn.hover = page.Btn.pressed = page.Btn.disabledColor = Color_BtnBgEnable;
        page.LabTip.color = Color_BtnTipEnable;

        if (OnSelected != null)
        {
            OnSelected(page.Btn.name);
        }
    }

    void On_Page_Disable(TogglePage page)
    {
        page.Panel.SetActive(false);

        page.BtnBg.color = Color_BtnBgDisable;
        page.Btn.defaultColor = page.Btn.hover = page.Btn.pressed = page.Btn.disabledColor = Color_BtnBgDisable;
        page.LabTip.color = Color_BtntipDisable;
    }

    public void SetTPageBtnTip(int index,string text)
    {
        // index must be within TPage.
        TPage[index].LabTip.text = text;
    }
}
