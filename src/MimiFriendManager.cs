/*
 * Connects the new-friends button to MasterPage push tips: its Reminder child is registered for
 * NewFriend tips, and clicking it clears both friend tips. ToAddNewFriend opens the AddNewFriend
 * page and initialises its AddFriendsManager.
 */
using BestHTTP;
using MiniJSON;
using UnityEngine;

public class MimiFriendManager : MonoBehaviour
{

    public UIButton NewFriendsBtn;





    void Awake()
    {
        MasterPage.Add(PushMsgTips.NewFriend, NewFriendsBtn.transform.Find("Reminder"));
    }



    
    void Start()
    {
        EventDelegate.Add(NewFriendsBtn.onClick, () =>
        {
            MasterPage.RemovePushTips(PushMsgTips.OwnFriend);
            MasterPage.RemovePushTips(PushMsgTips.NewFriend);
        });
    }



    public void ToAddNewFriend()
    {
        MainManagerController.Page.NewPage(PageTable.AddNewFriend.ToString());


        // Works because NewPage pushes and attaches the page before returning, so the top
        // Transform is the page just opened.
        MainManagerController.Page.GetStackTransformPage.GetComponent<AddFriendsManager>().Init(true);
    }


}
