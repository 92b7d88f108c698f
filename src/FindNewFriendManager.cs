/*
 * Runs the find-friend page. The button posts the input text to the findUser endpoint. The reply,
 * a JSON list of user objects, replaces the displayed FriendsItem rows. Each row is a prefab
 * stacked under Parent and filled in FindNewFriends mode. Disabling the page clears the input,
 * destroys every row and closes any loading indicator still shown.
 */
using UnityEngine;
using System.Collections.Generic;
using BestHTTP;
using MiniJSON;
using System;
using Framework;

public class FindNewFriendManager : MonoBehaviour
{
    public Transform Parent;
    public UIButton FindFriendsBtn;
    public UIInput FindValueInput;
    private List<FriendsItem> friendsList = new List<FriendsItem>();

    void Start()
    {
        FindValueInput.isSelected = true;
        EventDelegate.Add(FindFriendsBtn.onClick, OnFindNewFriends);
    }
    void OnEnable()
    {

    }
    void OnDisable()
    {
        FindValueInput.value = string.Empty;
        int Count = friendsList.Count;
        for (int i = 0; i < Count; i++)
            Destroy(friendsList[i].gameObject);
        friendsList.Clear();
        ShowSupervise._Instance.CloseCenterLoading();
    }

    #region OnFindNewFriends
    void OnFindNewFriends()
    {
        // Blank or whitespace-only input sends nothing; otherwise the untrimmed text is what gets
        // posted.
        if (string.IsNullOrEmpty(FindValueInput.value.Trim()))
            return;
        ShowSupervise._Instance.ShowCenterLoading(transform);
        HTTPRequest req = new HTTPRequest(new Uri(MMUtils._MPath.UserInfoPath + "findUser"), HTTPMethods.Post, OnFindNewFriendsFinshed);
        req.AddField("parameter", FindValueInput.value);
        req.AddField("userId", User._User.Me.ID);
        req.AddField("token", User._User.Token);
        req.AddField("tokenId", User._User.Me.ID);

        req.Send();
    }


    void OnFindNewFriendsFinshed(HTTPRequest req, HTTPResponse resp)
    {
        bool IsSuccess = false;
        // Only a Finished request with a successful response counts; the listed failure states and
        // any other state lead to tip 4.
        switch (req.State)
        {
            case HTTPRequestStates.Finished:
                if (resp.IsSuccess)
                    IsSuccess = true;
                break;
            case HTTPRequestStates.Error:
            case HTTPRequestStates.Aborted:
            case HTTPRequestStates.ConnectionTimedOut:
            case HTTPRequestStates.TimedOut:
                break;
        }

        ShowSupervise._Instance.CloseCenterLoading();
        if (!IsSuccess)
        {
            ShowSupervise._Instance.ShowTip(4);
        }
        else
        {
            try
            {
                List<object> list = Json.Deserialize(resp.DataAsText) as List<object>;
                Dictionary<string, object> friendsObj;
                // Old rows are removed only after a successful reply, so a failed request leaves
                // the previous results on screen.
                foreach (FriendsItem fitem in friendsList)
                    Destroy(fitem.gameObject);
                friendsList.Clear();
                for (int i = 0; i < list.Count; i++)
                {
                    friendsObj = list[i] as Dictionary<string, object>;
                    CreateFriendsItem(friendsObj);
                }
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.Log("加载失败：" + ex.Message);
                ShowSupervise._Instance.ShowTip(4);
            }
        }
    }
    #endregion

    void CreateFriendsItem(Dictionary<string, object> friendsObj)
    {
        GameObject FItem = Instantiate(Resources.Load("Prefabs/FriendsItem")) as GameObject;
        FItem.transform.parent = Parent;
        FItem.name = friendsObj["id"].ToString();
        // The position comes from the current count: the first row sits at y -120, the second at
        // -300, the third at -480.
        FItem.transform.localPosition = new Vector3(0f, -120 - friendsList.Count * 180);
        FItem.transform.localRotation = Quaternion.Euler(Vector3.zero);
        FItem.transform.localScale = Vector3.one;
        // An isFriends of 0 means FillData never reads a followId from these objects.
        FItem.GetComponent<FriendsItem>().FillData(friendsObj, UserContainerType.FindNewFriends, 0);
        friendsList.Add(FItem.GetComponent<FriendsItem>());
    }
}
