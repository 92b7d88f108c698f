/*
 * Drives the bottom tab bar. Awake spreads the child buttons evenly, wires every click to one
 * handler and highlights the first child. Clicking a tab swaps the pressed and normal sprites and
 * the label colours between the previously highlighted button, held in Last, and the clicked one.
 * It then opens the page whose key equals the button's name. Two exceptions apply: tapping Home
 * again while Home is on top refreshes it instead, and Mimi opens an overlay prefab without
 * changing the tab. Start opens the Home page.
 */
using System;
using UnityEngine;

public class Main : MonoBehaviour
{

    private UIButton Last;

    public static Main instance;



    void Awake()
    {
        instance = this;

        int count = transform.childCount;
        Transform child;

        for (int i = 0; i < count; i++)
        {
            child = transform.GetChild(i);

            // Buttons are 220 units apart, with index 2 centred. For example, i = 0 gives x = -440
            // and i = 4 gives x = 440.
            child.localPosition = new Vector3((i - 2) * 880 * 0.25f, child.localPosition.y, 0);

            //动态添加点击事件
            EventDelegate.Add(child.GetComponent<UIButton>().onClick, OnBtnClicked);
        }

        child = transform.GetChild(0);
        Last = child.GetComponent<UIButton>();

        // Sprite names come from the lower-cased button name; for example, a button named Home
        // uses btn_home_pressed.
        Last.normalSprite = Last.disabledSprite = string.Format("btn_{0}_pressed", Last.name.ToLower());

        Last.GetComponentInChildren<UILabel>().color = Globe.AppColor;
    }



    private void OnBtnClicked()
    {
        // Re-tapping Home while Home is the top page only refreshes its content, and nothing is
        // pushed.
        if (MainManagerController.Page.GetStackTransformPage.name == UIButton.current.name&&MainManagerController.Page.GetStackTransformPage.name == "Home")
        {
            HomeMimiController._HomeMimiController.OnGoToGetMimiAndRefreash();
            return;
        }

        // Mimi leaves the highlight and the page stack untouched; it only instantiates the MimiBox
        // prefab.
        if (UIButton.current.name == "Mimi")
        {
            Instantiate(Resources.Load("Prefabs/MimiBox"));
            return;
        }
        else
        {
            Last.normalSprite = Last.disabledSprite = string.Format("btn_{0}_normal", Last.name.ToLower());
            Last.GetComponentInChildren<UILabel>().color = Globe.AppNGrayColor;


            UIButton Current = UIButton.current.GetComponent<UIButton>();


            Current.normalSprite = Current.disabledSprite = string.Format("btn_{0}_pressed", UIButton.current.name.ToLower());
            Current.GetComponentInChildren<UILabel>().color = Globe.AppColor;

            // Remembered so the next tab change can restore this button's normal look.
            Last = Current;

        }
        // The button name is used directly as the page key, so it must match a PageName in the
        // page data.
        MainManagerController.Page.NewPage(UIButton.current.name);
    }


    public void ChangeToDiscoveryPage()
    {


        Last.normalSprite = Last.disabledSprite = string.Format("btn_{0}_normal", Last.name.ToLower());
        Last.GetComponentInChildren<UILabel>().color = Globe.AppNGrayColor;


        UIButton Current = transform.FindChild("Discovery").GetComponent<UIButton>();


        Current.normalSprite = Current.disabledSprite = string.Format("btn_{0}_pressed", Current.name.ToLower());
        Current.GetComponentInChildren<UILabel>().color = Globe.AppColor;

        Last = Current;

        // Uses the enum member's name as the page key, the same way button names are used in
        // OnBtnClicked.
        MainManagerController.Page.NewPage(PageTable.Discovery.ToString());
    }



    void Start()
    {
        MainManagerController.Page.NewPage(PageTable.Home.ToString());
    }

    // Update is called once per frame
    void Update()
    {

    }

}
