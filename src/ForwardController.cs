/*
 * Forwards an existing item to the server with the user's own text and optional @-mentions.
 * SetForwardContent must run first, because submitting reads the stored _ForwardData. The remind
 * button opens a selection page whose callback, OnSubmitRemindFriends, stores the chosen users and
 * lays out their head portraits. Submitting posts a JSON payload to addDynamic and disables the
 * button until OnForwardFinished runs, which on success pops this page, refreshes the home list
 * and bumps the forward count. OnDisable discards the selection and its portraits.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using BestHTTP;
using MiniJSON;

public class ForwardController : MonoBehaviour
{
    public UIInput _ContentInput;
    public UIButton _SubmitBtn;//提交按钮
    MimiData _ForwardData;
    List<UserData> _RemindData = null;
    public string _NickName = string.Empty;
    public Transform _RemindUserParent;//提醒用户父物体
    List<GameObject> headObjList = new List<GameObject>();//提醒用户列表


    void Start()
    {
        EventDelegate.Add(_SubmitBtn.onClick, OnSubmitBtnClicked);
    }

    void OnDisable()
    {
        _RemindData = null;
        OnClearHeadObjList();
    }
    public void SetForwardContent(MimiData forwardData, string nickName)
    {
        _ForwardData = forwardData;
        _NickName = nickName;
        _ContentInput.value = string.Empty;
    }
    /// <summary>
    /// The callback is stored in a static field on Remind before the page opens, so the selection
    /// comes back to OnSubmitRemindFriends.
    /// </summary>
    public void OnRemindBtnClicked()
    {
        //进入选择@页面

        Remind._SelectedFinished = OnSubmitRemindFriends;
        MainManagerController.Page.NewPage( PageTable.Remind.ToString());
    }
    public void OnSubmitRemindFriends(List<UserData> reminds)
    {
        OnClearHeadObjList();
        // Portraits start 100 units in from the left edge and step 150 to the right; with a view
        // width of 720 they sit at x = -260, -110, 40 and so on.
        float offset = -MMUtils._MApp._ViewSize.x / 2 + 100;//初始坐标偏移X
        _RemindData =reminds;
        int allCount = _RemindData.Count;//总数
        for (int i = 0; i < allCount; i++)
        {
            GameObject _Item = (GameObject)Instantiate(Resources.Load("Prefabs/HeadPortrait"));
            _Item.transform.parent = _RemindUserParent;
            _Item.transform.localPosition = new Vector3(offset + 150 * i, 0, 0);
            _Item.transform.localRotation = Quaternion.Euler(Vector3.zero);
            _Item.transform.localScale = Vector3.one;

            _Item.GetComponent<UITexture>().mainTexture = _RemindData[i].HeadTex;
            headObjList.Add(_Item);

        }
        // Pops the page stack, which returns from the selection page opened in OnRemindBtnClicked.
        MainManagerController.Page.RemovePageFromStack();
    }
    /// <summary>
    /// 清理前一次的提醒用户
    /// </summary>
    void OnClearHeadObjList()
    {
        foreach (GameObject _Item in headObjList)
        {
            Destroy(_Item);
        }
        headObjList.Clear();
    }
    /// <summary>
    /// 点击提交按钮
    /// </summary>
    void OnSubmitBtnClicked()
    {
        ShowSupervise._Instance.ShowCircleLoding(-1, Vector3.zero);
        string friends = string.Empty;

        string authorid = _ForwardData.UserID;
        if (_ForwardData.OriginalUser != null)
        {
            // For a forward of a forward the author is the original poster, who also joins the
            // remind list unless that is the current user.
            authorid = _ForwardData.OriginalUser.ID;
            friends += (_ForwardData.OriginalUser.ID == User._User.Me.ID) ? string.Empty : _ForwardData.OriginalUser.ID + ",";
        }
        string _ContentTitle = MMTypeSupervise.IsForward(_ForwardData.Type) ? _ForwardData.ForwardTitle : _ForwardData.Title;
        string _ContentRemind = string.Empty;
        if (_RemindData != null)
        {
            int index = 0;
            foreach (UserData user in _RemindData)
            {
                index++;
                // index counts every entry, including a skipped current user, so only the first
                // five entries of the list are considered; the separator is dropped after the
                // fifth or the last. With users A, B, C and an original author X the result is
                // "X,A,B,C".
                if (index > 5)
                {
                    break;
                }
                if (user.ID == User._User.Me.ID)
                { continue; }
                friends += user.ID + ((index == _RemindData.Count || index == 5) ? string.Empty : ",");
                _ContentRemind += "[url=" + user.ID + "][" + Globe.AppColorVaule + "][b]" + "@" + user.NickName+ "[/b][-][/url]";
            }
        }

        string discernStr = string.Empty;
        foreach (string url in _ForwardData.MarkerUrl)
        {
            discernStr += url + ",";
        }
        discernStr = discernStr.TrimEnd(',');
        // A forward of a forward keeps its type; any other type T is sent as Forward_T.
        string _MimiType=MMTypeSupervise.IsForward(_ForwardData.Type)?_ForwardData.Type:"Forward_"+_ForwardData.Type;
        Dictionary<string, object> DicMessage = new Dictionary<string, object>();
        DicMessage.Add("userId", User._User.Me.ID);
        DicMessage.Add("tokenId", User._User.Me.ID);
        DicMessage.Add("token", User._User.Token);

        DicMessage.Add("authorId", authorid);
        DicMessage.Add("forwardId", _ForwardData.ID);
        DicMessage.Add("sourceId", _ForwardData.OriginalID);
        DicMessage.Add("type",_MimiType);
        // title carries the user's new text with emoji removed, while forwordTitle carries the
        // forwarded item's title.
        DicMessage.Add("title", MMUtils._MRegex.RemoveEmoji(_ContentInput.value));
        DicMessage.Add("forwordTitle", _ContentTitle);
        DicMessage.Add("remind", friends);
        DicMessage.Add("discernImg", discernStr);
        DicMessage.Add("content", _ForwardData.Content);
        DicMessage.Add("address", _ForwardData.Address.Details);
        DicMessage.Add("longitude", _ForwardData.Address.Longitude);
        DicMessage.Add("latitude", _ForwardData.Address.Latitude);
        if (MMTypeSupervise.IsLBS(_ForwardData.Type))
        {
            DicMessage.Add("geotable_id", "148735");
            DicMessage.Add("coord_type", "3");
            DicMessage.Add("icon_url", User._User.GetUserHead(_ForwardData.UserID));
        }

        string JsonStr = Json.Serialize(DicMessage);
        HTTPRequest Request = new HTTPRequest(new Uri(MMUtils._MPath.ServerRoot + "addDynamic"), HTTPMethods.Post, OnForwardFinished);
        // The whole payload is URL-encoded and sent as one form field named json.
        Request.AddField("json", Globe.StringToUrlCode(JsonStr));
        Request.Send();
        // The button stays disabled until OnForwardFinished re-enables it, so a second tap cannot
        // send a duplicate while waiting.
        _SubmitBtn.enabled = false;

    }
    /// <summary>
    /// Button and input are reset whatever the outcome; any state other than Finished with a
    /// successful response leaves isSuccess false and shows tip 22.
    /// </summary>
    void OnForwardFinished(HTTPRequest req, HTTPResponse resp)
    {
        _SubmitBtn.enabled = true;
        _ContentInput.value = string.Empty;
        bool isSuccess = false;
        switch (req.State)
        {
            // The request finished without any problem.
            case HTTPRequestStates.Finished:
                if (resp.IsSuccess)
                {
                    isSuccess = true;
                    MainManagerController.Page.RemovePageFromStack();
                    HomeMimiController._HomeMimiController.OnGoToGetMimiAndRefreash();
                    // The count is stored as a string, so it is parsed, incremented and turned
                    // back into text: "4" becomes "5".
                    _ForwardData.FowardCount = int.Parse(_ForwardData.FowardCount) + 1 + "";
                    Mimi._Mimi.OnRefreshMimi(_ForwardData);
                }
                else
                {
                }
                break;

            // The request finished with an unexpected error. The request's Exception property may contain more info about the error.
            case HTTPRequestStates.Error:
               
                break;

            // The request aborted, initiated by the user.
            case HTTPRequestStates.Aborted:

                break;

            // Connecting to the server is timed out
            case HTTPRequestStates.ConnectionTimedOut:

                break;

            // The request didn't finished in the given time.
            case HTTPRequestStates.TimedOut:
                break;

        }
        ShowSupervise._Instance.CloseCircleLoding();
        if (isSuccess)
            ShowSupervise._Instance.ShowTip(21);
        else
            ShowSupervise._Instance.ShowTip(22);
    }
}
