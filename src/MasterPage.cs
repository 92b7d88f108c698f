/*
 * Holds the shared top bar and tail that surround the pages, and registers itself as
 * BasicPager.masterPage. Setting switches the friend, add-friend, return and tail elements between
 * main and sub-page layouts, and a double click on the top bar refreshes the home page. The static
 * part tracks notification tips: PushTips lists the pending tips and MessageTips maps tips to
 * reminder markers. Adding or removing a tip also updates its parent group, the tip's value
 * rounded down to a multiple of ten.
 */
using UnityEngine;
using System.Collections.Generic;
using BestHTTP;
using System;


/// <summary>
/// 主页面
/// 这里也有一些数据和方法是方便跳转页面后使用的用来表示这个主页上面发生了什么事情
/// </summary>
public class MasterPage : MonoBehaviour
{
    public UILabel _Title;
    public Transform _Tail;
    public UIEventTrigger TriggerTopBar;
    public UIButton BtnReturn;
    public UIButton BtnFriend;
    public UIButton BtnAddFriend;
    public GameObject FunctionListPanel;

    void Awake()
    {
        AddMessageTips();
        _Title.text = string.Empty;
        // Set in Awake so that pages can reach this object and its return button from their own
        // Start.
        BasicPager.masterPage = this;
    }
    private void Start()
    {
        EventDelegate.Add(BtnFriend.onClick, OnFriend);
        EventDelegate.Add(BtnAddFriend.onClick, OnAddFriend);
        EventDelegate.Add(TriggerTopBar.onDoubleClick, OnTopBarDClick);
    }

    // 通过这个方法设置界面是否应该显示主页的状态
    public void Setting(bool isMain)
    {
        BtnFriend.gameObject.SetActive(isMain);
        BtnAddFriend.gameObject.SetActive(isMain);
        BtnReturn.gameObject.SetActive(!isMain);
        _Tail.gameObject.SetActive(isMain);
    }

    public void OnFriend()
    {
        MainManagerController.Page.NewPage(PageTable.Friend.ToString());
    }

    public void OnAddFriend()
    {
        FunctionListPanel.SetActive(!FunctionListPanel.activeSelf);
    }

    public void OnTopBarDClick()
    {
        // Reacts only while the page at the top of the stack is named Home.
        if (MainManagerController.Page.GetStackTransformPage.name == "Home")
            HomeMimiController._HomeMimiController.OnGoToGetMimiAndRefreash();
    }

    #region 提示部分
    //用来接收通知标记用
    private static Dictionary<PushMsgTips, Transform> MessageTips = new Dictionary<PushMsgTips, Transform>();
    private static List<PushMsgTips> PushTips = new List<PushMsgTips>();

    //添加标记
    public static void Add(PushMsgTips tip, Transform trans)
    {
        // Dictionary.Add throws if the same tip is registered twice; OnDestroy clears the map so
        // that a new instance can register again.
        MessageTips.Add(tip, trans);
        if (PushTips.Contains(tip))
            trans.gameObject.SetActive(true);
        else
            trans.gameObject.SetActive(false);
    }
    //添加关键的几个标记
    private void AddMessageTips()
    {
        Add(PushMsgTips.Message, _Tail.Find("ButtonPanel/Main/Message/Reminder"));
        Add(PushMsgTips.OwnFriend, BtnFriend.transform.Find("Reminder"));
    }
    //添加通知
    public static void AddPushTips(PushMsgTips tip)
    {
        if (!PushTips.Contains(tip))
            PushTips.Add(tip);
        // Integer division groups tips by tens: tip 23 gets parent 20, and a multiple of ten is
        // its own parent.
        PushMsgTips parenttip = (PushMsgTips)((int)tip / 10 * 10);
        if (!PushTips.Contains(parenttip))
            PushTips.Add(parenttip);

        if (MessageTips == null || MessageTips.Count == 0)
            return;

        // Re-shows the marker of every pending tip, not only the new one.
        for (int i = 0; i < PushTips.Count; i++)
        {
            if (MessageTips.ContainsKey(PushTips[i]))
                MessageTips[PushTips[i]].gameObject.SetActive(true);
        }
    }
    //移除通知
    public static void RemovePushTips(PushMsgTips tip)
    {
        if (PushTips.Contains(tip))
            PushTips.Remove(tip);
        if (MessageTips.ContainsKey(tip) && MessageTips[tip])
            MessageTips[tip].gameObject.SetActive(false);

        // Example: removing 23 returns early if any tip from 21 to 29 is still pending, which
        // leaves parent 20 in place. Otherwise parent 20 is removed and its marker hidden; that
        // recursive call stops at its own parent check.
        PushMsgTips parenttip = (PushMsgTips)((int)tip / 10 * 10);
        if (parenttip == tip)
            return;

        bool isHavePushTip = false;
        int pushValue = (int)parenttip;
        for (int i = 0; i < PushTips.Count; i++)
        {
            if ((int)PushTips[i] <= pushValue + 9 && (int)PushTips[i] > pushValue)
            {
                isHavePushTip = false;
                return;
            }
            isHavePushTip = true;
        }

        if (isHavePushTip)
            RemovePushTips(parenttip);

        if (MessageTips.ContainsKey(parenttip) && MessageTips[parenttip])
            MessageTips[parenttip].gameObject.SetActive(false);
    }

    public static bool IsHavePushTip(PushMsgTips tip)
    {
        return PushTips.Contains(tip);
    }

    void OnDestroy()
    {
        // Clears only the marker map; the pending tips in PushTips survive.
        MessageTips.Clear();
    }
    #endregion
}
