/*
 * Each press opens the add-new-friend page and has its AddFriendsManager reload the recommended
 * users.
 */
using UnityEngine;
using BestHTTP;
using MiniJSON;
using Framework;


public class NewFriendsManager : MonoBehaviour
{
    public UIButton FindNewFriendBtn;

    void Awake()
    {
        //关注他人页面
		EventDelegate.Add(FindNewFriendBtn.onClick,()=>{
			MainManagerController.Page.NewPage(PageTable.AddNewFriend.ToString());
			MainManagerController.Page.GetStackTransformPage.GetComponent<AddFriendsManager>().Init(true);
		});
    }
}
