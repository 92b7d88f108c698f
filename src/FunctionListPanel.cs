/*
 * Opens the add-friend page from a menu entry, calls Init(true) on the AddFriendsManager of the
 * page just pushed, then hides this panel.
 */
using UnityEngine;

/// <summary>
/// 右上角下拉列表控制脚本
/// </summary>
public class FunctionListPanel : MonoBehaviour
{
    public void OnAddFriendsBtnClicked()
    {
        MainManagerController.Page.NewPage(PageTable.AddNewFriend.ToString());
        MainManagerController.Page.GetStackTransformPage.GetComponent<AddFriendsManager>().Init(true);
        Close();
    }
    public void Close()
    {
        gameObject.SetActive(false);
    }
}
