/*
 * Shows the phone-contacts page. OnListFinished receives the server's matches for the posted
 * numbers. Each match becomes a user row, and its number is removed from
 * AddFriendsManager.ContactList. The contacts still left become invite rows whose button texts a
 * share message. Rows stack at 180-unit steps from y -135 in friendsList order. During a drag,
 * only rows near the scroll index stay active. SearchMobileContacts shows only rows whose name or
 * number equals the search text, stacked again.
 */
using UnityEngine;
using System.Collections.Generic;
using BestHTTP;
using MiniJSON;
using System;
using Framework;
using static MMUtils;

public class MobileContactsManager : MonoBehaviour
{
    public Transform _Parent;
    public UIInput FindFriendsInput;
    public UIScrollView UISV;
    private int currentIndex = 0;
    private List<MobileContactItem> friendsList = new List<MobileContactItem>();
    public int itemHeight = 180;
	private int itemCount=10;
    private readonly string shareText = "http://www.app.example";

    private string GetShareText
    {
        get { return "我的淘密号:" + User._User.Me.MiMi + "，我在这等你" + shareText; }
    }
    void OnEnable()
    {
		// Each enable springs the view back to y 927 and re-stacks and reactivates every row; with
		// no rows yet a loading indicator waits for OnListFinished.
		UISV.GetComponent<SpringPanel> ().target = new Vector3 (0, 927, 0);
		UISV.GetComponent<SpringPanel> ().enabled = true;
        UISV.onDragStarted += OnScrollDragStarted;
        if (FindFriendsInput)
            FindFriendsInput.value = string.Empty;
        int Count = friendsList.Count;
        for (int i = 0; i < Count; i++)
        {
            friendsList[i].gameObject.SetActive(true);
			friendsList [i].gameObject.transform.localPosition = new Vector3(0f, -135 - i * 180);
        }
        if (Count == 0)
            ShowSupervise._Instance.ShowCenterLoading(transform);
    }
    void OnDisable()
    {
        CancelInvoke("OnScroollUpDraging");
        UISV.onDragStarted -= OnScrollDragStarted;
        ShowSupervise._Instance.CloseCenterLoading();
    }
    void OnScrollDragStarted()
    {
        InvokeRepeating("OnScroollUpDraging", 0, 0.03f);
    }
    void OnScroollUpDraging()
    {
        // The cast applies before integer division, e.g. y 540.4 becomes 540, and 540 / 180 gives
        // index 3.
        ReSetScollList((int)UISV.transform.localPosition.y / itemHeight);
    }
    void ReSetScollList(int index)
    {
		// No culling while there are at most itemCount rows or while search text is present, so
		// culling never overrides the rows the search chose to show.
		if ((Mathf.Abs(index - currentIndex) < itemCount * 0.3f)|| (friendsList.Count<=itemCount) || (FindFriendsInput && !string.IsNullOrEmpty(FindFriendsInput.value.Trim())))
            return;
        currentIndex = index;
        int Count = friendsList.Count;
        for (int i = 0; i < Count; i++)
        {
			// Rows strictly within 8 of the index stay active, e.g. index 20 keeps rows 13 through
			// 27.
			friendsList[i].gameObject.SetActive((i < index + itemCount * 0.8f) && (i > index - itemCount * 0.8f));
        }
    }
    #region OnListFinished
    public void OnListFinished(HTTPRequest request, HTTPResponse response)
    {
        ShowSupervise._Instance.CloseCenterLoading();
        if (request.State == HTTPRequestStates.Finished)
        {
            Dictionary<string, object> dict;
            // A null body returns without building rows and without showing a tip.
            if (response.DataAsText == null)
                return;
            List<object> mContactList = Json.Deserialize(response.DataAsText) as List<object>;
            int mContactCount = mContactList.Count;
            for (int i = 0; i < mContactCount; i++)
            {
                dict = mContactList[i] as Dictionary<string, object>;

                // Matched numbers leave the shared list, so the second loop makes invite rows only
                // for contacts the server did not return.
                AddFriendsManager.ContactList.Remove(AddFriendsManager.ContactList.Find(o => o.phone == dict["phone"].ToString()));
                CreateMobileContactItem(dict);
            }
            mContactCount = AddFriendsManager.ContactList.Count;
            for (int i = 0; i < mContactCount; i++)
                CreateMobileContactItem(AddFriendsManager.ContactList[i].name, AddFriendsManager.ContactList[i].phone);
        }
        else
        {
            ShowSupervise._Instance.ShowTip(4);
        }
    }
    #endregion

    void CreateMobileContactItem(Dictionary<string, object> friendsObj)
    {
        GameObject MCItem = Instantiate(Resources.Load("Prefabs/MobileItem")) as GameObject;
        MCItem.transform.parent = _Parent;
        MCItem.name = friendsObj["id"].ToString();
        // The position comes from the current count: the first row sits at y -135, the second at
        // -315.
        MCItem.transform.localPosition = new Vector3(0f, -135 - friendsList.Count * 180);
        MCItem.transform.localRotation = Quaternion.identity;
        MCItem.transform.localScale = Vector3.one;
        MCItem.GetComponent<MobileContactItem>().SetBtnFunc(friendsObj);
        friendsList.Add(MCItem.GetComponent<MobileContactItem>());
    }

    void CreateMobileContactItem(string name, string phone)
    {
        GameObject MCItem = Instantiate(Resources.Load("Prefabs/MobileItem")) as GameObject;
        MCItem.transform.parent = _Parent;
        MCItem.name = phone;
        MCItem.transform.localPosition = new Vector3(0f, -135 - friendsList.Count * 180);
        MCItem.transform.localRotation = Quaternion.identity;
        MCItem.transform.localScale = Vector3.one;
        MCItem.GetComponent<MobileContactItem>().SetInfo(name, phone);
        // The closure captures this row's phone, so each invite button texts its own number.
        EventDelegate.Add(MCItem.GetComponent<MobileContactItem>()._BtnFuc.onClick, () =>
        {
            ContactSDK.SendSNS(phone, GetShareText);    //调用短信发送

        });
        friendsList.Add(MCItem.GetComponent<MobileContactItem>());
    }


    public void SearchMobileContacts()
    {
        int shownCount = 0;
        if (string.IsNullOrEmpty(FindFriendsInput.value.Trim()))
        {
            // With an empty search, every row is shown again and stacked in list order.
            foreach (MobileContactItem mitem in friendsList)
            {
                mitem.gameObject.SetActive(true);
                mitem.gameObject.transform.localPosition = new Vector3(0f, -135 - shownCount * 180);
                shownCount++;
            }
            return;
        }
        foreach (MobileContactItem mitem in friendsList)
        {
            // Only exact matches count, e.g. "Ann" does not match "Anna", and the text is not
            // trimmed here.
            if (FindFriendsInput.value == mitem._number.text || FindFriendsInput.value == mitem._name.text)
            {
                mitem.gameObject.SetActive(true);
                mitem.gameObject.transform.localPosition = new Vector3(0f, -135 - shownCount * 180);
                shownCount++;
            }
            else
                mitem.gameObject.SetActive(false);
        }
    }
}
