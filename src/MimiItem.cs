/*
 * Displays one entry from the shared Mimi._MimiData list as a reusable pooled cell. SetContent
 * picks the data, lays out title, forward block, marker area and address top to bottom, and sizes
 * the cell; SetData then loads the user info, builds the marker textures and wires the buttons and
 * the "more" menu. The marker download callback MarkerDownLoadEnd later shrinks the layout to the
 * real marker height and reports the change through ReFreshPosHandle. Praise taps change local
 * state at once, and SendLike sends them after a five-second pause or on disable, by comparing
 * _thisData.IsPraise with the isPraise snapshot.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using UnityEngine;

public class MimiItem : MonoBehaviour
{
    public GameObject _CommonObj;
    public GameObject _RecommendObj;
    public Transform _ContentLabTran;
    public Transform _MarkerTexTran;
    public GameObject _InitMarker;
    public UILabel _TimeLab;
    /// <summary>
    /// One texture per marker URL, allocated in SetData. Slot 0 is the first child of
    /// _MarkerTexTran and the rest are clones of _InitMarker; GetMimiMarker fills them and
    /// MarkerDownLoadEnd arranges them.
    /// </summary>
    private UITexture[] _Marker;
    /// <summary>
    /// Vertical space reserved for the marker row before images arrive. SetContent subtracts it
    /// from the running height, and MarkerDownLoadEnd gives back whatever the tallest loaded marker
    /// does not use. It is set to 0 when the forwarded original no longer exists.
    /// </summary>
    public int _InitMarkerHeight = 650;
    public UITexture _UserHeadPortrait;
    public UILabel _UserNameLab;
    public UISprite _UserSex;
    [HideInInspector]
    public string _MimiID;
    public MimiData _thisData;
    /// <summary>
    /// Entries for the pull-up menu opened by MimiItem_GetMore; TranMoreMenu clears and rebuilds
    /// them for each data set.
    /// </summary>
    List<Menu> MoreMenu = new List<Menu>();
    [HideInInspector]
    public int _MimiDataIndex;
    [HideInInspector]
    public MimiType _mimiType;
    [HideInInspector]
    public string _UserID;

    public GameObject _ForwardItem;
    public GameObject _AddressItem;
    public Transform _BottomActionTran;

    public UILabel _lblForwrad;
    public UILabel _lblReview;
    public UILabel _lblPraise;

    private UIButton _btnForward;
    private UIButton _btnReview;
    private UIButton _btnPraise;

    public UIButton _btnGetMore;

    /// <summary>
    /// When false, the next OnDisable skips the pending praise send and sets this back to true.
    /// DestroyMimi and MimiItem_Review clear it.
    /// </summary>
    bool isNeedToSendParise = true;
    /// <summary>
    /// Praise state the server is assumed to have. SendLike sends only when _thisData.IsPraise
    /// differs from it, then copies the new value in.
    /// </summary>
    private bool isPraise;
    [HideInInspector]
    public bool isCollectioned;
    [HideInInspector]
    public bool isReport;

    [HideInInspector]
    public int MimiMarkerClickedIndex = -1;
    [HideInInspector]
    public Transform MMTransform;
    [HideInInspector]
    public UITexture MMUT;
    /// <summary>
    /// Texture behind the forwarded-original block. It is assigned only in SetContent for
    /// forward-type entries, and RemoveForwardContent and MarkerDownLoadEnd resize it.
    /// </summary>
    UITexture MMForwardUT;

    /// <summary>
    /// Raised with (entry ID, UID) after a delete, and with (ID, "-1") after removing a collection.
    /// </summary>
    public event Action<string, string> DeleteHandle;
    public event Action<MimiItem> ReviewHandle;
    public event Action<string> PraiseHandle;
    public event Action<MimiItem> FowardHandle;
    /// <summary>
    /// Raised with (entry ID, list type, pixels removed) whenever the cell gets shorter after
    /// layout, so the owning list can move the cells below it.
    /// </summary>
    public event Action<string, MimiType, int> ReFreshPosHandle;

    void Awake()
    {
        MMTransform = transform;
        MMUT = GetComponent<UITexture>();
        // Each button is looked up as the parent of its count label, so every label must be a
        // direct child of its button object.
        _btnPraise = _lblPraise.transform.parent.GetComponent<UIButton>();
        _btnReview = _lblReview.transform.parent.GetComponent<UIButton>();
        _btnForward = _lblForwrad.transform.parent.GetComponent<UIButton>();
    }

    void OnDestroy()
    {
        DestroyEvent();
    }

    /// <summary>
    /// Refreshes the relative time text each time the pooled cell becomes visible again.
    /// </summary>
    void OnEnable()
    {
        OnRefreshContent();
    }

    void OnDisable()
    {
        // Cancels the debounced praise send so it cannot fire on an inactive object; the send
        // happens right here instead, unless the flag was cleared.
        CancelInvoke("SendPariseToSever");

        if (isNeedToSendParise)
            SendPariseToSever();
        else
            isNeedToSendParise = true;

        DestroyEvent();
    }


    void DestroyEvent()
    {

    }

    /// <summary>
    /// Returns this cell to the object pool. Clearing the flag first makes the next OnDisable skip
    /// the praise send and set the flag back.
    /// </summary>
    public void DestroyMimi()
    {

        isNeedToSendParise = false;
        ObjectPoolExtensions.Recycle(gameObject);
    }

    /// <summary>
    /// Replaces the forwarded content with a notice that the original was deleted, hides the
    /// markers and collapses the freed space. Example: forward texture 800 high, notice label 60 →
    /// new height 65 and reduceHeight 735. The bottom bar moves up 735 (y grows toward 0), the cell
    /// shrinks by 735, and listeners are told. MMForwardUT must already be set by SetContent.
    /// </summary>
    void RemoveForwardContent()
    {
        int tempHeight = MMForwardUT.height;
        UILabel forwardLabel = _ForwardItem.transform.GetChild(0).GetComponent<UILabel>();
        forwardLabel.text = "\n[333333]抱歉，该动态已被删除！[-]\n";
        _MarkerTexTran.gameObject.SetActive(false);
        MMForwardUT.height = forwardLabel.height + 5;
        // Reserved marker height becomes 0, so a later MarkerDownLoadEnd finds nothing to shrink.
        _InitMarkerHeight = 0;
        int reduceHeight = tempHeight - MMForwardUT.height;
        _BottomActionTran.localPosition += new Vector3(0, reduceHeight);

        MMUT.height -= reduceHeight;

        if (ReFreshPosHandle != null)
            ReFreshPosHandle(_MimiID, _mimiType, reduceHeight);
    }

    void OnRefreshContent()
    {
        if (_thisData == null)
            return;

        // Reads the entry from the shared list at _MimiDataIndex rather than _thisData, so the
        // index must still be valid for this cell.
        _TimeLab.text = MMUtils._MTime.Get_TimeInterval(DateTime.Now, Mimi._MimiData[_MimiDataIndex].CreateTime);
    }

    /// <summary>
    /// Download callback for the marker textures. A result of 1 makes each marker clickable, and
    /// any other value lays them out without click handlers. Any exception stops the layout where
    /// it is, and nothing is passed to the caller.
    /// </summary>
    public void MarkerDownLoadEnd(int result)
    {
        try
        {
            int tHeight = 0;
            int tWidth = 0;
            for (int i = 0; i < _Marker.Length; i++)
            {
            
                // Markers are placed left to right with a 5-pixel gap. Example: widths 300 and 200
                // give x = 0 and x = 305, and tHeight ends as the tallest height.
                _Marker[i].transform.localPosition = new Vector2(tWidth, 0);
                // The name holds the array index; OnMimiItemClicked parses it back to find the
                // tapped marker.
                _Marker[i].gameObject.name = "" + i;
                _Marker[i].GetComponent<UIButton>().enabled = true;
                if (result == 1)
                    EventDelegate.Set(_Marker[i].GetComponent<UIButton>().onClick, OnMimiItemClicked);
                tHeight = _Marker[i].height > tHeight ? _Marker[i].height : tHeight;
                tWidth += _Marker[i].width + 5;
            }

            if (_Marker.Length > 1)
            {
                for (int i = 0; i < _Marker.Length; i++)
                {
                    // With several markers, each one is centred vertically on the tallest.
                    // Example: heights 400 and 300 move the second down by 50.
                    _Marker[i].transform.localPosition -= new Vector3(0, (tHeight - _Marker[i].height) * 0.5f);
                }
            }

            // The layout only ever shrinks. Example: reserved 650 and tallest 400 move the bottom
            // bar and address up 250, and the cell, plus the forward block if it is shown, lose
            // 250 in height.
            if (tHeight < _InitMarkerHeight)
            {
                int reduceHeight = _InitMarkerHeight - tHeight;
                if (ReFreshPosHandle != null)
                    ReFreshPosHandle(_MimiID, _mimiType, reduceHeight);
                _BottomActionTran.localPosition += new Vector3(0, reduceHeight);
                _AddressItem.transform.localPosition += new Vector3(0, reduceHeight);
                MMUT.height -= reduceHeight;
                if (_ForwardItem.activeSelf)
                    MMForwardUT.height -= reduceHeight;
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Sets up a cell for an entry that already has server results. It enables and whitens the
    /// action buttons, shows the counters, adds collect and report entries to the menu, wires the
    /// buttons to open pages and requests the markers without a layout callback.
    /// </summary>
    public void SetSuccessData(MimiData _ThisData)
    {

        _thisData = _ThisData;

        _MimiID = _ThisData.ID;

        _btnForward.enabled = _btnPraise.enabled = _btnReview.enabled = true;
        _btnForward.defaultColor = _btnPraise.defaultColor = _btnReview.defaultColor = Color.white;
        _lblReview.text = _ThisData.ReViewCount;
        _lblPraise.text = _ThisData.PraiseCount;
        _lblForwrad.text = _ThisData.FowardCount;

        MoreMenu.Add(new Menu("收藏", () => MimiItem_Collection(_thisData.ID)));
        // The report entry is only offered for other users' entries.
        if (_thisData.UserID != User._User.Me.ID)
            MoreMenu.Add(new Menu("举报", () => MimiItem_Report(_thisData.ID)));


        EventDelegate.Set(_btnPraise.onClick, () => MimiItem_Praise());
        EventDelegate.Set(_btnForward.onClick, () => MimiItem_Forward());
        EventDelegate.Set(_btnReview.onClick, () =>
        {
            MimiItem_ReviewMain();
            if (ReviewHandle != null)
                ReviewHandle(this);
        });

        Mimi._Mimi.GetMimiMarker(_thisData.OriginalID, _thisData.UID, _thisData.MarkerUrl, _Marker, null, MarkerType.Preview, _thisData.Type);
    }

    /// <summary>
    /// Applies fresh data to a cell that is already laid out. It updates the counters and flags and
    /// the praise sprite, resets the isPraise baseline to the server's value, and collapses the
    /// forward block if the original has gone away.
    /// </summary>
    public void RefreshData(MimiData _ThisData)
    {
        isCollectioned = _ThisData.IsCollection;
        isReport = _ThisData.IsReport;
        _lblReview.text = _ThisData.ReViewCount;
        _lblPraise.text = _ThisData.PraiseCount;
        _lblForwrad.text = _ThisData.FowardCount;
    
        if (_ThisData.IsPraise)
        {
            _btnPraise.normalSprite = _btnPraise.hoverSprite = "btn_dzan_pressed";
            _btnPraise.pressedSprite = _btnPraise.disabledSprite = "btn_dzan_pressed";
        }
        else
        {
            _btnPraise.normalSprite = _btnPraise.hoverSprite = "btn_dzan_normal";
            _btnPraise.pressedSprite = _btnPraise.disabledSprite = "btn_dzan_normal";
        }

        isPraise = _ThisData.IsPraise;

        if (!_ThisData.OriginalIsExist)
            RemoveForwardContent();

        _thisData = _ThisData;
    }

    /// <summary>
    /// Builds the main label text: the title wrapped in a colour tag, then the mentioned-user text.
    /// Appending "[333333][-]" and inserting at index 8 puts the title just after the 8-character
    /// opening tag; for example "Hi" becomes "[333333]Hi[-]". The caller uses the builder's Length
    /// to decide whether the label takes up space.
    /// </summary>
    StringBuilder TranMiContent(string desStr, List<RemindUserData> remindUser)
    {
        StringBuilder contentStr = new StringBuilder();
        if (!string.IsNullOrEmpty(desStr))
        {
            contentStr.Append("[333333]" + "[-]");
            contentStr.Insert(8, desStr);
        }

        contentStr.Append(Globe.GetTextFromUserData(remindUser));
        return contentStr;
    }

    string TranForwardMiContent(RemindUserData ouser, string desStr, List<RemindUserData> remindUser)
    {
        StringBuilder contentStr = new StringBuilder();

        if (ouser != null)
        {
            contentStr.Append("[url=" + ouser.ID + "]");
            contentStr.Append("[" + Globe.AppColorVaule + "]" + "[b]" + "@" + ouser.NickName + "[/b]" + ":" + "[-]");
            contentStr.Append("[/url]");
        }

        if (!string.IsNullOrEmpty(desStr))
        {
            contentStr.Append("[333333]");
            contentStr.Append(desStr);
            contentStr.Append("[-]");
        }

        contentStr.Append(Globe.GetTextFromUserData(remindUser));
        return contentStr.ToString();
    }

    /// <summary>
    /// Sets up the bottom action bar. It clears all three tab checkmarks, then in the details view
    /// checks the tab DetailsManager reports, or the review tab if there is no DetailsManager.
    /// </summary>
    void TranBottomActionTran()
    {
        _btnPraise.transform.FindChild("Checkmark").gameObject.SetActive(false);
        _btnReview.transform.FindChild("Checkmark").gameObject.SetActive(false);
        _btnForward.transform.FindChild("Checkmark").gameObject.SetActive(false);

        if (_mimiType == MimiType.Details)
        {
            if (DetailsManager._Instance)
            {
                switch (DetailsManager._Instance.Type)
                {
                    case ReviewType.Review:
                        _btnReview.transform.FindChild("Checkmark").gameObject.SetActive(true);
                        break;
                    case ReviewType.Forward:
                        _btnForward.transform.FindChild("Checkmark").gameObject.SetActive(true);
                        break;
                    case ReviewType.Praise:
                        _btnPraise.transform.FindChild("Checkmark").gameObject.SetActive(true);
                        break;
                }
            }
            else
                _btnReview.transform.FindChild("Checkmark").gameObject.SetActive(true);
        }

        // Entries whose UID is not "-1" are shown with their buttons disabled and drawn in black,
        // and keep whatever click handlers they had.
        if (_thisData.UID != "-1")
        {
            _btnForward.enabled = _btnPraise.enabled = _btnReview.enabled = false;
            _btnForward.defaultColor = _btnPraise.defaultColor = _btnReview.defaultColor = Color.black;
        }
        else
        {
            _lblReview.text = _thisData.ReViewCount;
            _lblPraise.text = _thisData.PraiseCount;
            _lblForwrad.text = _thisData.FowardCount;

            // Resets the praise baseline to the data, so SendLike only sends changes made after
            // this point.
            isPraise = _thisData.IsPraise;
            if (_thisData.IsPraise)
            {
                _btnPraise.normalSprite = _btnPraise.hoverSprite = "btn_dzan_pressed";
                _btnPraise.pressedSprite = _btnPraise.disabledSprite = "btn_dzan_pressed";
            }
            // In the details view the three buttons act as tabs: each one moves the checkmark and
            // raises its event for the page to switch lists, and none of them opens a new page
            // here.
            if (_mimiType == MimiType.Details)
            {
                EventDelegate.Set(_btnPraise.onClick, () =>
                {
                    _btnPraise.transform.FindChild("Checkmark").gameObject.SetActive(true);
                    _btnReview.transform.FindChild("Checkmark").gameObject.SetActive(false);
                    _btnForward.transform.FindChild("Checkmark").gameObject.SetActive(false);
                    if (PraiseHandle != null)
                        PraiseHandle(_thisData.ID);
                });

                EventDelegate.Set(_btnReview.onClick, () =>
                {
                    _btnPraise.transform.FindChild("Checkmark").gameObject.SetActive(false);
                    _btnReview.transform.FindChild("Checkmark").gameObject.SetActive(true);
                    _btnForward.transform.FindChild("Checkmark").gameObject.SetActive(false);
                    if (ReviewHandle != null)
                        ReviewHandle(this);
                });

                EventDelegate.Set(_btnForward.onClick, () =>
                {
                    _btnPraise.transform.FindChild("Checkmark").gameObject.SetActive(false);
                    _btnReview.transform.FindChild("Checkmark").gameObject.SetActive(false);
                    _btnForward.transform.FindChild("Checkmark").gameObject.SetActive(true);
                    if (FowardHandle != null)
                        FowardHandle(this);
                });
            }
            else
            {
                // Outside the details view the buttons act directly: praise toggles locally, while
                // review and forward open their pages and then raise their events.
                EventDelegate.Set(_btnPraise.onClick, () => MimiItem_Praise());
                EventDelegate.Set(_btnReview.onClick, () =>
                {
                    MimiItem_ReviewMain();
                    if (ReviewHandle != null)
                        ReviewHandle(this);
                });
                EventDelegate.Set(_btnForward.onClick, () =>
                {
                    MimiItem_Forward();
                    if (FowardHandle != null)
                        FowardHandle(this);
                });
            }

        }
    }

    /// <summary>
    /// Rebuilds the "more" menu from the entry state and list type. Example: an uploaded entry by
    /// another user in the main feed gets collect and report. The same entry by the current user
    /// gets collect and delete. In the collection list the only entry is "remove from collection",
    /// and on someone else's page the menu has collect and report only.
    /// </summary>
    void TranMoreMenu()
    {
        MoreMenu.Clear();
        if (_thisData.UID == "-1" && _mimiType != MimiType.MyCollection)//如果是未上传的话就不用配置
        {
            MoreMenu.Add(new Menu("收藏", () => MimiItem_Collection(_thisData.ID)));
            if (_thisData.UserID != User._User.Me.ID)
                MoreMenu.Add(new Menu("举报", () => MimiItem_Report(_thisData.ID)));
        }

        switch (_mimiType)
        {
            case MimiType.SomeOne:
                break;
            case MimiType.MyCollection:
                MoreMenu.Add(new Menu("删除收藏", () => MimiItem_DeleteCollection(_thisData.ID)));
                break;
            default:
                if (_thisData.UserID == User._User.Me.ID)
                    MoreMenu.Add(new Menu("删除", () => MimiItem_Delete()));
                break;
        }
    }

    /// <summary>
    /// Maps the list type to the user container the user-info loader should use; any list type not
    /// named here maps to the general MiMi container.
    /// </summary>
    UserContainerType TranUserContainerType()
    {
        switch (_mimiType)
        {
            case MimiType.SomeOne:
                return UserContainerType.Other;
            case MimiType.MyCollection:
                return UserContainerType.Collection;
            case MimiType.MyMiMi:
                return UserContainerType.MyMimi;
            case MimiType.MissAsia:
                return UserContainerType.MissAsia;
            case MimiType.MyMissAsia:
                return UserContainerType.MyMissAsia;
            default:
                return UserContainerType.MiMi;
        }
    }

    /// <summary>
    /// Called when the user info has loaded. It places the gender icon next to the name, and on
    /// another user's page it turns off the avatar button.
    /// </summary>
    void TranGetUserCallBack()
    {
        TranUserInfoPos();

        switch (_mimiType)
        {
            case MimiType.SomeOne:
                _UserHeadPortrait.GetComponent<UIButton>().enabled = false;
                break;
        }
    }

    void TranUserInfoPos()
    {
        if (!_UserSex)
            return;
        // Puts the gender icon 10 pixels right of the end of the name label. Example: name at x
        // −200 and width 120 give x = −70; it is skipped when there is no gender sprite.
        _UserSex.transform.localPosition = new Vector3(_UserNameLab.transform.localPosition.x + _UserNameLab.width + 10, _UserSex.transform.localPosition.y);
    }

    /// <summary>
    /// Lays out the cell for one data entry and returns the height the list should give it. Y runs
    /// downward as negative values from −160. Example, no forward and no address: a title 40 high
    /// gives −215 for the markers, −865 after 650, −915 for the bottom bar and −965. That sets the
    /// cell height to 965 and returns 985. It must run before SetData, which relies on the
    /// _thisData and _mimiType set here.
    /// </summary>
    public int SetContent(int mmDataIdx, MimiType mmType)
    {
        int tempHeight = -160;

        // Passing −1 looks the entry up by the _MimiID already held; if that ID is no longer in
        // the list, FindIndex returns −1 and the indexing below throws.
        if (mmDataIdx == -1)
            mmDataIdx = Mimi._MimiData.FindIndex(o => o.ID == _MimiID);

        _MimiDataIndex = mmDataIdx;
        _mimiType = mmType;


        // Anything shown in the collection list is marked as collected in the shared data.
        if (_mimiType == MimiType.MyCollection)
            Mimi._MimiData[_MimiDataIndex].IsCollection = true;
        _thisData = Mimi._MimiData[_MimiDataIndex];
        _MimiID = _thisData.ID;

        _UserID = _thisData.UserID;
        isCollectioned = Mimi._MimiData[_MimiDataIndex].IsCollection;

        _ContentLabTran.localPosition = new Vector3(-330, tempHeight);
        StringBuilder midesStr = TranMiContent(_thisData.Title, _thisData.RemindUser);
        _ContentLabTran.GetComponent<UILabel>().text = midesStr.ToString();
        // An empty content string takes no height, so the markers move straight up under the
        // header.
        int desHeight = midesStr.Length > 0 ? _ContentLabTran.GetComponent<UILabel>().height : 0;
        tempHeight -= desHeight + 15;

        if (MMTypeSupervise.IsForward(_thisData.Type))//转发类 MiMi
        {
            _ForwardItem.SetActive(true);
            MMForwardUT = _ForwardItem.GetComponent<UITexture>();
            tempHeight -= 5;
            _ForwardItem.transform.localPosition = new Vector3(0, tempHeight);
            UILabel ForwardLabel = _ForwardItem.transform.GetChild(0).GetComponent<UILabel>();
            if (_thisData.OriginalIsExist)
            {
                ForwardLabel.text = TranForwardMiContent(_thisData.OriginalUser, _thisData.ForwardTitle, _thisData.ORemindUser);
                // The forward texture spans the label, the reserved marker height and 30 pixels of
                // padding; the markers start 25 pixels below the label.
                MMForwardUT.height = ForwardLabel.height + _InitMarkerHeight + 30;
                tempHeight -= ForwardLabel.height + 25;
                _MarkerTexTran.localPosition = new Vector3(-330, tempHeight);
                tempHeight -= _InitMarkerHeight;

                // The address row is shown only for a non-empty value other than the literal text
                // "null".
                if (!string.IsNullOrEmpty(_thisData.Address.Details))
                {
                    if (_thisData.Address.Details != "null")
                    {
                        _AddressItem.SetActive(true);
                        _AddressItem.GetComponentInChildren<UILabel>().text = _thisData.Address.Details;
                        tempHeight -= 10;
                        _AddressItem.transform.localPosition = new Vector3(-303, tempHeight);
                        tempHeight -= _AddressItem.GetComponentInChildren<UILabel>().height + 25;
                        // With an address, the forward texture is stretched from its own top down
                        // to the current running height, so it covers the address too.
                        MMForwardUT.height = Mathf.Abs((int)(tempHeight - _ForwardItem.transform.localPosition.y));
                    }
                }

            }
            else
            {
                // The original is gone: a notice replaces the forwarded content, markers are
                // hidden and no marker height is reserved.
                ForwardLabel.text = "\n[333333]抱歉，该动态已被删除！[-]\n";
                _MarkerTexTran.gameObject.SetActive(false);
                MMForwardUT.height = ForwardLabel.height + 5;
                _InitMarkerHeight = 0;
                tempHeight -= ForwardLabel.height - 5;
            }
        }
        else
        {
            _MarkerTexTran.localPosition = new Vector3(-330, tempHeight);
            tempHeight -= _InitMarkerHeight;

            if (!string.IsNullOrEmpty(_thisData.Address.Details))
            {
                if (_thisData.Address.Details != "null")
                {
                    _AddressItem.SetActive(true);
                    _AddressItem.GetComponentInChildren<UILabel>().text = _thisData.Address.Details;
                    tempHeight -= 10;
                    _AddressItem.transform.localPosition = new Vector3(-303, tempHeight);
                    tempHeight -= _AddressItem.GetComponentInChildren<UILabel>().height + 10;
                }
            }
        }


        // The bottom action bar sits 50 pixels below the content and takes up another 50 itself.
        tempHeight -= 50;
        _BottomActionTran.localPosition = new Vector3(0, tempHeight);
        tempHeight -= 50;

        // A reused cell may still carry the 70-pixel downward shift from a previous recommended
        // entry, so that shift is undone before the flag is set for the new data.
        if (_RecommendObj.activeSelf)//复用时先撤回上次推荐类的下移
            _CommonObj.transform.localPosition += new Vector3(0, 70);
        _RecommendObj.SetActive(MMTypeSupervise.IsBusiness(_thisData.Type));
        // Recommended (business) entries show a 70-pixel header that pushes the common block down
        // and adds to the height.
        if (MMTypeSupervise.IsBusiness(_thisData.Type))//是推荐类 
        {
            _CommonObj.transform.localPosition -= new Vector3(0, 70);
            tempHeight -= 70;
        }

        _btnGetMore.gameObject.SetActive(_mimiType != MimiType.Details);

        // The running value is negative by now, so this turns it into a positive height.
        tempHeight = tempHeight > 0 ? tempHeight : -tempHeight;

        MMUT.height = tempHeight;

        return tempHeight + 20;
    }

    /// <summary>
    /// Fills in the time, user info, marker textures and menus for the data chosen by SetContent.
    /// The details view shows an absolute date, while lists show a relative time. User info loads
    /// asynchronously and calls TranGetUserCallBack when done.
    /// </summary>
    public void SetData()
    {

        _TimeLab.text = _mimiType == MimiType.Details ? _thisData.CreateTime.ToString("yyyy年MM月dd日hh时") : MMUtils._MTime.Get_TimeInterval(DateTime.Now, _thisData.CreateTime);

        CUserParameter userParam = new CUserParameter();
        userParam.containertype = TranUserContainerType();
        userParam.type = MMTypeSupervise.IsBusiness(_thisData.Type) ? UserType.Commercial : UserType.Common;
        userParam.userId = _thisData.UserID;
        userParam.itemObj = gameObject;
        userParam.UserHeadPortrait = _UserHeadPortrait;
        userParam.UserSex = _UserSex;
        userParam.UserNameLab = _UserNameLab;
        userParam.FinishedCall = TranGetUserCallBack;
        userParam.RefreashCall = TranUserInfoPos;

        User._User.CreateUserInfoItem(userParam);

        // Markers are built and requested only when the original content still exists.
        if (_thisData.OriginalIsExist)
        {
            _Marker = new UITexture[_thisData.MarkerUrl.Length];
            _Marker[0] = _MarkerTexTran.GetChild(0).GetComponent<UITexture>();
            // Removes marker clones left over from earlier use, from the last child down to index
            // 1, and keeps child 0. Destroy takes effect at the end of the frame.
            for (int i = _MarkerTexTran.childCount - 1; i > 0; i--)//复用时去掉上次多出的识别图
                Destroy(_MarkerTexTran.GetChild(i).gameObject);
            if (_thisData.MarkerUrl.Length > 1)
            {
                // Several markers turn the container into a horizontal scroll row, shifted to x
                // −540. Clone i+1 is placed at x = _InitMarkerHeight × (i+1), and
                // MarkerDownLoadEnd sets the final positions.
                _MarkerTexTran.localPosition = new Vector2(-540, _MarkerTexTran.localPosition.y);
                for (int i = 0; i < _thisData.MarkerUrl.Length - 1; i++)
                {
                    GameObject markerObj = Instantiate(_InitMarker) as GameObject;
                    markerObj.transform.parent = _MarkerTexTran;
                    markerObj.transform.localPosition = new Vector2(_InitMarkerHeight * (i + 1), 0);
                    markerObj.transform.localScale = Vector3.one;
                    markerObj.transform.localRotation = Quaternion.Euler(Vector3.zero);
                    _Marker[i + 1] = markerObj.GetComponent<UITexture>();
                }
            }
            else
            {
                // A single marker does not scroll, so the scroll view and panel components are
                // removed.
                Destroy(_MarkerTexTran.GetComponent<UIScrollView>());
                Destroy(_MarkerTexTran.GetComponent<UIPanel>());
            }
            // MarkerDownLoadEnd runs after the download to fix the spacing and shrink the cell.
            Mimi._Mimi.GetMimiMarker(_thisData.OriginalID, _thisData.UID, _thisData.MarkerUrl, _Marker, MarkerDownLoadEnd, MarkerType.Preview, _thisData.Type);
        }

        TranBottomActionTran();

        TranMoreMenu();
    }

    public void MimiItem_Delete()
    {

        // After confirmation, an uploaded entry (UID "-1") is deleted through a server push and
        // from the local database. A pending upload is removed from the UploadingMimi table, with
        // single quotes doubled for the SQL literal, and from the failed-upload list if it is
        // open. The cell is then removed from every container, DeleteHandle is raised, and a
        // details page closes itself.
        ShowSupervise._Instance.ShowDialogBox(TipTable.DialogBox_DeleteMimi, delegate
            {
                if (_thisData.UID == "-1")
                {
                    AppController.App.SendDelPush(_MimiID);
                    DBHelper.Instance.DeleteMimi(_MimiID);
                }
                else
                {
                    string uploadId = _thisData.UID == null ? string.Empty : _thisData.UID.Replace("'", "''");
                    DBHelper.Instance.ExcuteSQL("DELETE FROM UploadingMimi WHERE ID ='" + uploadId + "'");
                    if (FailMimiManager._FailMimiManager)
                        FailMimiManager._FailMimiManager.OnDeleteItemFromList(_thisData.UID);
                }

                Mimi._Mimi.DeleteItemFromAllContainer(this);

                if (DeleteHandle != null)
                    DeleteHandle(_thisData.ID, _thisData.UID);
                if (_mimiType == MimiType.Details)
                    MainManagerController.Page.RemovePageFromStack();

            }, null);
    }

    /// <summary>
    /// Removes the entry from the local database only; the AR session calls this through
    /// MimiDeleteHandle.
    /// </summary>
    public void MimiItem_ARDelete()
    {
        DBHelper.Instance.DeleteMimi(_MimiID);
    }




    void MimiItem_Forward()
    {
        MainManagerController.Page.NewPage(PageTable.Forward.ToString());
        // NewPage puts the forward page on top of the stack, so GetStackTransformPage returns it
        // here.
        MainManagerController.Page.GetStackTransformPage.GetComponent<ForwardController>().SetForwardContent(_thisData, _UserNameLab.text);
    }


    /// <summary>
    /// Toggles praise on the tapped button (UIButton.current) and changes the count by one.
    /// PraiseCount must be a decimal integer string or int.Parse throws. Each tap restarts a
    /// 5-second timer, so rapid taps lead to one SendLike call. Example: baseline false and two
    /// taps leave IsPraise false, which equals isPraise, so nothing is sent.
    /// </summary>
    void MimiItem_Praise()
    {
        _thisData.IsPraise = !_thisData.IsPraise;
        UIButton currentButton = UIButton.current;
        if (_thisData.IsPraise)
        {
            currentButton.normalSprite = currentButton.hoverSprite = "btn_dzan_pressed";
            currentButton.pressedSprite = currentButton.disabledSprite = "btn_dzan_pressed";
            _thisData.PraiseCount = (int.Parse(_thisData.PraiseCount) + 1).ToString();
        }
        else
        {
            currentButton.normalSprite = currentButton.hoverSprite = "btn_dzan_normal";
            currentButton.pressedSprite = currentButton.disabledSprite = "btn_dzan_normal";
            _thisData.PraiseCount = (int.Parse(_thisData.PraiseCount) - 1).ToString();
        }

        _lblPraise.text = _thisData.PraiseCount;

        CancelInvoke("SendPariseToSever");
        Invoke("SendPariseToSever", 5);
    }

    /// <summary>
    /// 写评论赞 触发事件
    /// </summary>
    public void OnTypeDetailPraiseClicked()
    {
        // Same toggle and debounce as MimiItem_Praise, but the sprites go on the bar's praise
        // button. The tapped button's own caption switches between "取消赞" and "点赞".
        _thisData.IsPraise = !_thisData.IsPraise;
        if (_thisData.IsPraise)
        {
            _btnPraise.normalSprite = _btnPraise.hoverSprite = "btn_dzan_pressed";
            _btnPraise.pressedSprite = _btnPraise.disabledSprite = "btn_dzan_pressed";

            UIButton.current.GetComponentInChildren<UILabel>().text = "取消赞";
            _thisData.PraiseCount = (int.Parse(_thisData.PraiseCount) + 1).ToString();
        }
        else
        {
            _btnPraise.normalSprite = _btnPraise.hoverSprite = "btn_dzan_normal";
            _btnPraise.pressedSprite = _btnPraise.disabledSprite = "btn_dzan_normal";

            UIButton.current.GetComponentInChildren<UILabel>().text = "点赞";
            _thisData.PraiseCount = (int.Parse(_thisData.PraiseCount) - 1).ToString();
        }

        _lblPraise.text = _thisData.PraiseCount;
        CancelInvoke("SendPariseToSever");
        Invoke("SendPariseToSever", 5);
    }


    public void SendPariseToSever()
    {
        SendLike();
    }

    /// <summary>
    /// Sends praise or unpraise only when the local state differs from the isPraise baseline.
    /// Otherwise it calls finished(1) right away, which lets callers chain on it either way. The
    /// baseline, the shared list entry and the stored count are updated right after the request
    /// starts, before finished runs.
    /// </summary>
    public void SendLike(Action<int> finished = null)
    {
        if (_thisData == null || _thisData.IsPraise == isPraise)
        {
            if (finished != null)
                finished(1);
            return;
        }

        Like like = new Like();

        if (_thisData.IsPraise)
            like.ClickLike(_thisData.UserID, _thisData.ID, finished);
        else
        {
            like.CancelLike(_thisData.UserID, _thisData.ID, finished);
            // Unpraising also removes the current user's praise notification for this entry from
            // the local database.
            DBHelper.Instance.RemoveNews("Praise", User._User.Me.ID, _thisData.ID);
        }

        isPraise = _thisData.IsPraise;

        Mimi._Mimi.OnRefreshMimi(_thisData, _MimiDataIndex);

        DBHelper.Instance.UpdatePraise(_thisData.PraiseCount, _thisData.ID);
    }

    public void MimiItem_ReviewMain()
    {
        MainManagerController.Page.NewPage(PageTable.WriteComment.ToString());
        MainManagerController.Page.GetStackTransformPage.GetComponent<WriteCommentController>().SetWriteComment(_thisData.UserID, _MimiID, _MimiDataIndex);
    }


    /// <summary>
    /// Opens the details page for an uploaded entry, and does nothing in the details view or for
    /// pending uploads. When coming from another page, NeedToSetDetails is cleared so the page
    /// waits. The counters are refreshed from the server, and the details are filled in on both
    /// success and failure.
    /// </summary>
    public void MimiItem_Review()
    {
        if (_mimiType == MimiType.Details || _thisData.UID != "-1")
            return;

        // The praise send is left to OnRefreshMimiFromSever, which starts with SendLike, so the
        // next OnDisable skips its own send.
        isNeedToSendParise = false;

        // The page name is read before NewPage changes the top of the stack, and the details page
        // receives it as "lastPage".
        string lastPage = MainManagerController.Page.GetStackTransformPage.name;
        Dictionary<string, string> sendDict = new Dictionary<string, string>();
        sendDict.Add("id", _thisData.ID);
        sendDict.Add("userId", _thisData.UserID);
        sendDict.Add("lastPage", lastPage);

        if (lastPage != PageTable.Details.ToString())
            DetailsManager.NeedToSetDetails = false;

        // The nickname comes from the UserInfoItem on the same object, which must be present.
        MainManagerController.Page.NewPage(PageTable.Details.ToString(), GetComponent<UserInfoItem>()._ThisData.NickName, sendDict);

        if (lastPage != PageTable.Details.ToString())
            OnRefreshMimiFromSever(int.Parse(_MimiID), OnRefreshMimiFinished,
                                () => MainManagerController.Page.GetStackTransformPage.GetComponent<DetailsManager>().OnSetDetails(ReviewType.Review),
                                () => MainManagerController.Page.GetStackTransformPage.GetComponent<DetailsManager>().OnSetDetails(ReviewType.Review));
    }

    public void MimiItem_ForwardReview()
    {
        // Opens the details page for the forwarded original, using its ID and its author's ID. It
        // works only for uploaded entries whose original still exists, and it does the same server
        // refresh as MimiItem_Review.
        if (_thisData.UID != "-1" || !_thisData.OriginalIsExist)
            return;

        string lastPage = MainManagerController.Page.GetStackTransformPage.name;
        Dictionary<string, string> sendDict = new Dictionary<string, string>();
        sendDict.Add("id", _thisData.OriginalID);
        sendDict.Add("userId", _thisData.OriginalUser.ID);
        sendDict.Add("lastPage", lastPage);

        if (lastPage != PageTable.Details.ToString())
            DetailsManager.NeedToSetDetails = false;

        MainManagerController.Page.NewPage(PageTable.Details.ToString(), GetComponent<UserInfoItem>()._ThisData.NickName, sendDict);

        if (lastPage != PageTable.Details.ToString())
            OnRefreshMimiFromSever(int.Parse(_MimiID), OnRefreshMimiFinished,
                                () => MainManagerController.Page.GetStackTransformPage.GetComponent<DetailsManager>().OnSetDetails(ReviewType.Review),
                                () => MainManagerController.Page.GetStackTransformPage.GetComponent<DetailsManager>().OnSetDetails(ReviewType.Review));
    }

    public void MimiItem_GetMore()
    {
        ShowSupervise._Instance.ShowPullUpMenu(MoreMenu, null);
    }

    void MimiItem_Collection(string collectionDynamicId)
    {
        // Collecting is one-way and repeat calls do nothing: the flag, a server push, a tip and
        // the shared-list refresh all happen only once.
        if (isCollectioned)
            return;

        isCollectioned = true;
        _thisData.IsCollection = true;
        AppController.App.SendCollectionPush(collectionDynamicId);
        ShowSupervise._Instance.ShowTip(TipTable.Attention_1);
        Mimi._Mimi.OnRefreshMimi(_thisData, _MimiDataIndex);
    }

    /// <summary>
    /// Collects only uploaded entries; the MmItem_ wrappers below skip that check.
    /// </summary>
    public void MimiItem_Collection()
    {
        if (_thisData.UID == "-1")
            MimiItem_Collection(_thisData.ID);
    }

    public void MmItem_Collection()
    {
        MimiItem_Collection(_thisData.ID);
    }

    public void MmItem_DeleteCollection()
    {
        MimiItem_DeleteCollection(_thisData.ID);
    }

    void MimiItem_DeleteCollection(string collectionDynamicId)
    {
        // DeleteHandle is raised first, with "-1" as UID, so the collection list can drop the
        // cell. Then the flags, server, tip, shared list and local database are updated.
        if (DeleteHandle != null)
            DeleteHandle(collectionDynamicId, "-1");
        isCollectioned = false;
        _thisData.IsCollection = false;
        AppController.App.SendDelCollectionPush(collectionDynamicId);
        ShowSupervise._Instance.ShowTip(TipTable.Attention_1);
        Mimi._Mimi.OnRefreshMimi(_thisData, _MimiDataIndex);
        DBHelper.Instance.DeleteCollection(collectionDynamicId, User._User.Me.ID);
    }

    void MimiItem_Report(string reportDynamicId)
    {
        // Reporting also happens at most once per entry.
        if (isReport)
            return;

        isReport = true;
        _thisData.IsReport = true;
        AppController.App.SendReportPush(reportDynamicId);
        ShowSupervise._Instance.ShowTip(TipTable.Attention_5);
        Mimi._Mimi.OnRefreshMimi(_thisData, _MimiDataIndex);
    }

    public void MimiItem_Report()
    {
        // Reports only uploaded entries by other users; this is the form handed to the AR session.
        if (_thisData.UserID != User._User.Me.ID && _thisData.UID == "-1")
            MimiItem_Report(_thisData.ID);
    }

    public void MmItem_Report()
    {
        MimiItem_Report(_thisData.ID);
    }


    //从Sever 上拉取Mimi		point:发请求 赞 评论 转发 数量
    public void OnRefreshMimiFromSever(int ID, RequestInfo.MimiRefreashAction OnRefreshMimiFinished, Action finishedAction, Action failAction)
    {
        // The server query starts only inside SendLike's completion, so any pending praise is sent
        // before the counters are fetched again. That completion runs whatever result value it
        // gets.
        SendLike((result) =>
         {
             SeverRequest NewRequest = new SeverRequest();
             RequestInfo NewInfo = new RequestInfo();
             NewInfo.ReqPath = new Uri(MMUtils._MPath.ServerRoot + "queryDynamicById");
             NewInfo.ReqType = RequestType.CheckDynamicByID;
             NewInfo.FromIndex = ID;
             NewInfo.FinshedAction = finishedAction;
             NewInfo.FailAction = failAction;
             NewInfo.RefreshedMimiAction = OnRefreshMimiFinished;
             NewRequest.Add(NewInfo);
             NewRequest.Request();
         });
    }

    /// <summary>
    /// Handles the server refresh result. Status −1 shows a load-failure tip and calls fail. Status
    /// 0 shows a tip, removes this cell from its container and also calls fail. Status 1 stores the
    /// new counters in the shared list and calls finished, and any other status is ignored.
    /// </summary>
    void OnRefreshMimiFinished(int id, int status, string praise, string review, string forward, Action finished, Action fail)
    {
        switch (status)
        {
            case -1:
                ShowSupervise._Instance.ShowTip(TipTable.Common_FaildeToGetData);
                if (fail != null)
                    fail();
                break;
            case 0:
                ShowSupervise._Instance.ShowTip(TipTable.Attention_3);
                Mimi._Mimi.DeleteItemFromContainer(this);
                if (fail != null)
                    fail();
                break;
            case 1:		//成功拉取到Mimi
                _thisData.PraiseCount = praise;
                _thisData.ReViewCount = review;
                _thisData.FowardCount = forward;
                Mimi._Mimi.OnRefreshMimi(_thisData, _MimiDataIndex);
                if (finished != null)
                    finished();
                break;
        }
    }

    public void OnARRefreshMimi(Dictionary<string, object> dict)
    {
        // The dictionary must contain "likes", "comments" and "forwardNum", or the lookup throws.
        // The counts go to the local database, the cell data and the shared list.
        DBHelper.Instance.UpdateMimi(_MimiID, dict["likes"].ToString(), dict["comments"].ToString(), dict["forwardNum"].ToString());
        _thisData.PraiseCount = dict["likes"].ToString();
        _thisData.ReViewCount = dict["comments"].ToString();
        _thisData.FowardCount = dict["forwardNum"].ToString();
        Mimi._Mimi.OnRefreshMimi(_thisData, _MimiDataIndex);
    }

    #region Mimi相关事件
    public void OnMimiItemClicked()
    {
        // Marker objects are named with their index in MarkerDownLoadEnd, so the tapped one's name
        // parses back to its position.
        MimiMarkerClickedIndex = int.Parse(UIButton.current.name);
        ToAR();
    }

    /// <summary>
    /// Starts an AR session for this entry. It builds one package item per marker URL and a
    /// dictionary of state and callbacks the session uses to delete, update, report, collect,
    /// follow, share and return.
    /// </summary>
    void ToAR()
    {
        ARMParameter arm = new ARMParameter();
        arm.MMID = _MimiID;
        arm.Title = _thisData.Title;
        arm.MMType = _thisData.Type;
        arm.MeID = User._User.Me.ID;
        arm.Address = _thisData.Address.Details;
        MiPackage mp = new MiPackage();
        mp.Type = arm.MMType;
        mp.Content = new List<MiPackageContent>();
        for (int i = 0; i < _thisData.MarkerUrl.Length; i++)
        {
            var packageContent = new MiPackageContent();
            packageContent.ID = i.ToString();
            packageContent.Marker = _thisData.MarkerUrl[i];
            packageContent.Address = _thisData.Address;
            // Uploaded entries use the downloaded marker cache and name each file
            // "<ID>_<index>.mimi"; for example ID "42" with two markers gives "42_0.mimi" and
            // "42_1.mimi". Pending uploads use "<UID>.png" in the upload folder's Marker
            // directory.
            packageContent.LocalMarkerPath = _thisData.UID == "-1" ? MMUtils._MPath.LocalMarkerPath : MMUtils._MPath.LocalUploadResPath + "Marker/";
            packageContent.LocalMarkerName = _thisData.UID == "-1" ? _MimiID + "_" + i + ".mimi" : _thisData.UID + ".png";

            mp.Content.Add(packageContent);
        }

        arm.MPack = mp;

        Action MimiDeleteHandle = MimiItem_ARDelete;
        Action<Dictionary<string, object>> MimiUpdateHandle = OnARRefreshMimi;
        Action ReturnHandle = OnReturn;
        Action ValidateHandle = () =>
        {
            MainManagerController.Page.NewPage(PageTable.AR.ToString());
        };

        Action ReportHandle = MimiItem_Report;
        Action CollectionHandle = MimiItem_Collection;
        Action<string, string> ShareHandle = OnARShare;
        Action VideoShareHandle = OnARVideoShare;
        Action<Texture2D> PictureShareHandle = OnARPictureShare;
        // The follow state, nickname and user ID come from a UserInfoItem that must be on the same
        // object.
        UserInfoItem uii = GetComponent<UserInfoItem>();
        Action FollowHandle = uii.UserItem_Follow;

        Dictionary<string, object> other = new Dictionary<string, object>();
        other.Add("MimiType", _mimiType);
        other.Add("UID", _thisData.UID);
        other.Add("MimiDeleteHandle", MimiDeleteHandle);
        other.Add("MimiUpdateHandle", MimiUpdateHandle);
        other.Add("ReturnHandle", ReturnHandle);
        other.Add("ValidateHandle", ValidateHandle);
        other.Add("MarkerClickedIndex", MimiMarkerClickedIndex);
        other.Add("ContentURL", _thisData.Content);
        other.Add("IsFollow", uii._ThisData.IsFollow);
        other.Add("IsCollection", _thisData.IsCollection);
        other.Add("IsReport", _thisData.IsReport);
        other.Add("OriginalID", _thisData.OriginalID);
        other.Add("NickName", uii._ThisData.NickName);
        other.Add("ReportHandle", ReportHandle);
        other.Add("CollectionHandle", CollectionHandle);
        other.Add("FollowHandle", FollowHandle);
        other.Add("UserID", uii._ThisData.ID);
        other.Add("ShareHandle", ShareHandle);
        other.Add("VideoShareHandle", VideoShareHandle);
        other.Add("PictureShareHandle", PictureShareHandle);

        arm.OParm = other;
        new ARSupervise(arm, true);
    }
    #endregion

    #region AR事件
    public void OnReturn()
    {
        // Closes the top page; the AR session calls this through ReturnHandle.
        MainManagerController.Page.RemovePageFromStack();
    }
    #endregion

    /// <summary>
    /// A tap on a link in the title opens that user's page, and a tap elsewhere opens the details.
    /// The link text must have the form "id@nickname" for parts[0] and parts[1] to be right.
    /// </summary>
    public void MimiItem_TitleClicked()
    {
        UILabel label = UIButton.current.GetComponent<UILabel>();
        if (label != null)
        {
            string url = label.GetMimiUrlAtPosition(UICamera.lastWorldPosition);
            if (!string.IsNullOrEmpty(url))
            {
                string[] parts = url.Split("@"[0]);
                OnShowUserInfo(parts[1], parts[0]);
            }
            else
                MimiItem_Review();
        }
    }

    /// <summary>
    /// Same as MimiItem_TitleClicked, but a tap outside a link opens the forwarded original's
    /// details.
    /// </summary>
    public void MimiItem_ForwardTitleClicked()
    {
        UILabel label = UIButton.current.GetComponent<UILabel>();
        if (label != null)
        {
            string url = label.GetMimiUrlAtPosition(UICamera.lastWorldPosition);
            if (!string.IsNullOrEmpty(url))
            {
                string[] parts = url.Split("@"[0]);
                OnShowUserInfo(parts[1], parts[0]);
            }
            else
                MimiItem_ForwardReview();
        }
    }

    void OnShowUserInfo(string nickname, string id)
    {
        Dictionary<string, string> sendDict = new Dictionary<string, string>();
        sendDict.Add("id", id);
        MainManagerController.Page.NewPage(PageTable.OtherPeople.ToString(), nickname, sendDict);
    }

    public void MimiItem_AddressClicked()
    {
        // Latitude and longitude are stored as strings and must parse as doubles, or double.Parse
        // throws.
        LBSPlugin.OpenPostion(double.Parse(_thisData.Address.Latitude), double.Parse(_thisData.Address.Longitude));
    }

    public void OnARShare(string title, string platform)
    {
        // Saves the first preview texture of this entry's markers as PNG in persistent storage,
        // then shares that file along with the first marker URL plus an image-processing query.
        // The angle is 180 on iOS and 0 elsewhere.
        File.WriteAllBytes(Application.persistentDataPath + "/MMShare.png", Mimi._Mimi.GetMimiMarker(_thisData.OriginalID, _thisData.UID).PreviewTex[0].EncodeToPNG());
        ShareData sharedata = new ShareData(title, Application.persistentDataPath + "/MMShare.png", _thisData.MarkerUrl[0] + "?imageView2/2/w/376|watermark/1/image/aHR0cDovL21pbWlvdGhlci5hcm1pbWkuY29tL3RlbGxtZVdhdGVyTU0ucG5n/dissolve/100/gravity/Center/dx/0/ws/0.5"
            , _UserNameLab.text, _thisData.UserID, ShareType.Mimi, platform);
        sharedata.Angle = Application.platform == RuntimePlatform.IPhonePlayer ? 180 : 0;
        MMUtils._TPSup.ShareContent(sharedata);
    }

    public void OnARVideoShare()
    {
        // Does nothing if the video page is already on top, so repeated calls do not stack copies
        // of it.
        if (MainManagerController.Page.GetStackTransformPage.name == PageTable.VideoTran.ToString())
            return;

        MainManagerController.Page.NewPage(PageTable.VideoTran.ToString());
        Texture2D tex = Mimi._Mimi.GetMimiMarker(_thisData.OriginalID, _thisData.UID).PreviewTex[0];
        // Shares the video at output.mp4 in persistent storage, using the first marker preview as
        // its thumbnail.
        MainManagerController.Page.GetStackTransformPage.GetComponent<VideoTran>().InitVideoTran(Application.persistentDataPath + "/output.mp4", ShareType.AR.ToString(), _UserNameLab.text, _thisData.UserID, tex, _thisData.Title);
    }

    public void OnARPictureShare(Texture2D tex)
    {
        MainManagerController.Page.NewPage(PageTable.PhotoTran.ToString());
        // The captured picture is passed along with the first marker preview as its thumbnail.
        Texture2D tex2DThum = Mimi._Mimi.GetMimiMarker(_thisData.OriginalID, _thisData.UID).PreviewTex[0];
        MainManagerController.Page.GetStackTransformPage.GetComponent<PhotoTran>().InitPhotoTran(tex, ShareType.AR.ToString(), _UserNameLab.text, _thisData.UserID, tex2DThum, _thisData.Title);
    }
}
