/*
 * Fills one comment or notification row in an NGUI list and handles clicks on it. Each FillData
 * overload builds a CUserParameter and passes it to User._User.CreateUserInfoItem. FinishedCall
 * then places the sex icon and time label to the right of the name, whose width is known only by
 * then, and writes the relative time. FillData also records UId and DynamicId. Item_Detail reads
 * both when the row's UIButton is clicked: it opens the Details page and asks the server whether
 * that dynamic still exists. The third overload also sizes the background to the wrapped content
 * and returns the row height.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;

public class ReviewItem : MonoBehaviour
{

    public ReviewType _Type;
    public UITexture _Icon;
    public UILabel _Name;
    public UILabel _Content;
    public UILabel _Time;
    public UISprite _Sex;
    public UITexture _Marker;
    public ReviewData redata;
    private string path;
    public UITexture _Bg;
    /// <summary>
    /// Background height for a one-line comment; the third FillData adds the content height above
    /// one line of _FontLineHeight.
    /// </summary>
    public int _InitBgHeight = 175;
    public int _FontLineHeight = 40;
    /// <summary>
    /// Written only by the third FillData, as the resized background height, and returned so the
    /// caller can stack rows.
    /// </summary>
    [HideInInspector]
    public int _ItemHeight = 175;
    public string DynamicId { get; private set; }
    public string UId { get; private set; }
    public int Id { get; private set; }
    #region 填充数据
    /// <summary>
    /// The user info comes from the supplied dictionary rather than from an id lookup.
    /// </summary>
    public void FillData(ReviewData redata, Dictionary<string, object> userdict, bool tranTimePos = true)
    {
        this.redata = redata;
        path = MMUtils._MPath.LocalUserPath + redata.UserID + ".mimi";
        CUserParameter _cu;
        _cu = new CUserParameter();
        _cu.containertype = UserContainerType.Review;
        _cu.type = UserType.Review;
        _cu.userDict = userdict;
        _cu.itemObj = gameObject;
        _cu.UserHeadPortrait = _Icon;
        _cu.UserSex = _Sex;
        _cu.UserNameLab = _Name;
        _cu.FromDBData = redata.FromDBData;
        // Example: a name at x 100 with width 120 gives 235. A visible sex icon is placed there,
        // and the time label moves to 290. With tranTimePos false the time label keeps its
        // position, but its text is still set.
        _cu.FinishedCall = delegate
        {
            float xTran = 0;
            xTran += _Name.transform.localPosition.x + _Name.width;
            xTran += 15;
            if (_Sex.gameObject.activeSelf)
            {
                _Sex.transform.localPosition = new Vector3(xTran, _Sex.transform.localPosition.y, 0);
                xTran += 55;
            }
            if (tranTimePos)
            {
                _Time.transform.localPosition = new Vector3(xTran, _Time.transform.localPosition.y, 0);
            }
            // ReviewTime is read as a stamp for data loaded from the database and as a date string
            // otherwise, so the FromDBData flag must match how ReviewTime was filled.
            if (redata.FromDBData)
            {
                _Time.text = MMUtils._MTime.Get_TimeInterval(System.DateTime.Now, MMUtils._MTime.Convert_StampToDate(redata.ReviewTime));
            }
            else
            {
                _Time.text = MMUtils._MTime.Get_TimeInterval(System.DateTime.Now, System.DateTime.Parse(redata.ReviewTime));
            }
        };
        User._User.CreateUserInfoItem(_cu);
        if (_Marker)
        {
            // DiscernImg is split on commas into an array for GetMimiMarker, with _Marker as its
            // single target texture.
            Mimi._Mimi.GetMimiMarker(redata.DynamicID, "-1", redata.DiscernImg.Split(new char[] { ',' }), new UITexture[] { _Marker });
        }
        switch (_Type)
        {
            case ReviewType.Review:
                _Content.text = redata.Content;
                break;
            default:
                break;
        }
        this.UId = redata.UserID;
        this.DynamicId = redata.DynamicID;
        // A click on the row then opens the Details page through Item_Detail, which reads the UId
        // and DynamicId set just above.
        EventDelegate.Add(GetComponent<UIButton>().onClick, Item_Detail);
    }
    /// <summary>
    /// 消息通知
    /// </summary>
    /// <param name="data"></param>
    /// <param name="tranTimePos"></param>
    public void FillData(ItemData data, bool tranTimePos = true)
    {
        // Notification variant: the user is looked up by data.ForId, and data.Remark serves as the
        // dynamic id for both the marker and Item_Detail.
        Id = data.ID;
        float xTran = 0;
        CUserParameter _cu;
        _cu = new CUserParameter();
        _cu.containertype = UserContainerType.Review;
        _cu.type = UserType.Review;
        _cu.userId = data.ForId.ToString();
        _cu.itemObj = gameObject;
        _cu.UserHeadPortrait = _Icon;
        _cu.UserSex = _Sex;
        _cu.UserNameLab = _Name;
        _cu.FinishedCall = delegate
        {
            // This overload uses a 30 gap after the name and a 50 step past the sex icon, instead
            // of 15 and 55. Example: name at 100 with width 120 puts the icon at 250 and the time
            // at 300.
            xTran += _Name.transform.localPosition.x + _Name.width;
            xTran += 30;
            if (_Sex.gameObject.activeSelf)
            {
                _Sex.transform.localPosition = new Vector3(xTran, _Sex.transform.localPosition.y, 0);
                xTran += 50;
            }
            if (tranTimePos)
            {
                _Time.transform.localPosition = new Vector3(xTran, _Time.transform.localPosition.y, 0);
            }
            _Time.text = MMUtils._MTime.Get_TimeInterval(System.DateTime.Now, data.Time);
        };
        User._User.CreateUserInfoItem(_cu);
        _Content.text = data.Content;
        DynamicId = data.Remark;
        UId = data.ForId.ToString();
        if (_Marker)
        {
            Mimi._Mimi.GetMimiMarker(DynamicId, _Marker);
        }
        EventDelegate.Add(GetComponent<UIButton>().onClick, Item_Detail);
    }
    /// <summary>
    /// 评论试图，用在dynamicdetail编辑状态的时候调用
    /// </summary>
    /// <param name="redata"></param>
    /// <param name="id"></param>
    public int FillData(ReviewData redata, string id, bool tranTimePos = true, EventDelegate.Callback itemClickAct = null)
    {
        // Unlike the first overload, this one looks up the user by the given id, builds coloured
        // content text with mentions, resizes the background and returns the new height.
        this.redata = redata;
        path = MMUtils._MPath.LocalUserPath + redata.UserID + ".mimi";
        float xTran = 0;
        CUserParameter _cu;
        _cu = new CUserParameter();
        _cu.containertype = UserContainerType.Review;
        _cu.type = UserType.Review;
        _cu.userId = id;
        _cu.itemObj = gameObject;
        _cu.UserHeadPortrait = _Icon;
        _cu.UserSex = _Sex;
        _cu.UserNameLab = _Name;
        _cu.FromDBData = redata.FromDBData;
        _cu.FinishedCall = delegate
        {
            // Resetting here makes each run of the callback start from zero instead of adding to
            // an earlier total.
            xTran = 0;
            xTran += _Name.transform.localPosition.x + _Name.width;
            xTran += 30;
            if (_Sex.gameObject.activeSelf)
            {
                _Sex.transform.localPosition = new Vector3(xTran, _Sex.transform.localPosition.y, 0);
                xTran += 50;
            }
            if (tranTimePos)
            {
                _Time.transform.localPosition = new Vector3(xTran, _Time.transform.localPosition.y, 0);
            }
            if (redata.FromDBData)
            {
                _Time.text = MMUtils._MTime.Get_TimeInterval(System.DateTime.Now, MMUtils._MTime.Convert_StampToDate(redata.ReviewTime));
            }
            else
            {
                _Time.text = MMUtils._MTime.Get_TimeInterval(System.DateTime.Now, System.DateTime.Parse(redata.ReviewTime));
            }
        };
        User._User.CreateUserInfoItem(_cu);
        if (_Marker)
        {
            Mimi._Mimi.GetMimiMarker(redata.DynamicID, "-1", redata.DiscernImg.Split(new char[] { ',' }), new UITexture[] { _Marker });
        }
        StringBuilder sb;
        switch (_Type)
        {
            case ReviewType.Review:
                // The content is wrapped in an NGUI colour tag closed by [-]. The mention text
                // appended after it keeps the label's own colour.
                sb = new StringBuilder("[333333]");
                sb.Append(redata.Content);
                sb.Append("[-]");
                sb.Append(Globe.GetTextFromUserData(redata.RemindUser));
                _Content.text = sb.ToString();
                // The content's height beyond one line is added to the base height. Example: a
                // three-line label 120 high gives 175 + (120 − 40) = 255.
                _Bg.height = _InitBgHeight + (_Content.height - _FontLineHeight);
                _ItemHeight = _Bg.height;
                break;
            default:
                break;
        }
        this.UId = redata.UserID;
        this.DynamicId = redata.DynamicID;
        // EventDelegate.Set replaces the existing onClick handlers with the given callback, so
        // here the row does not open Item_Detail. Without a callback, the button keeps the
        // handlers it already had.
        if (itemClickAct != null)
        {
            EventDelegate.Set(GetComponent<UIButton>().onClick, itemClickAct);
        }
        return _ItemHeight;
    }
    /// <summary>
    /// Coroutine: downloads path and assigns the texture to _Icon only when the request reports no
    /// error. A failed download leaves the icon as it was.
    /// </summary>
    private IEnumerator GetTexture(string path)
    {
        WWW www = new WWW(path);
        yield return www;
        if (string.IsNullOrEmpty(www.error))
        {
            _Icon.mainTexture = www.texture;
        }
    }
    #endregion
    /// <summary>
    /// Finds the link under the last touch point on the clicked label. The link text is split on
    /// '@': the first part is used as the user id and the second as the page title. Example:
    /// "42@Tom" opens user 42 with the title Tom.
    /// </summary>
    public void ContentClicked()
    {
        UILabel currentlabel = UIButton.current.GetComponent<UILabel>();
        if (currentlabel != null)
        {
            string url = currentlabel.GetMimiUrlAtPosition(UICamera.lastWorldPosition);
            if (!string.IsNullOrEmpty(url))
            {
                string[] parts = url.Split(new char[] { '@' });
                OnShowUserInfo(parts[1], parts[0]);
            }
        }
    }
    #region 详细信息
    private void OnShowUserInfo()
    {
        Dictionary<string, string> userdic = new Dictionary<string, string>();
        userdic.Add("id", redata.UserID);
        MainManagerController.Page.NewPage(PageTable.OtherPeople.ToString(), _Name.text, userdic);
    }
    private void OnShowUserInfo(string nickname, string id)
    {
        Dictionary<string, string> userdic = new Dictionary<string, string>();
        userdic.Add("id", id);
        MainManagerController.Page.NewPage(PageTable.OtherPeople.ToString(), nickname, userdic);
    }
    #endregion
    #region 动态条目界面
    private void Item_Detail()
    {
        // Read before NewPage, so lastPage names the page that was current when the row was
        // clicked.
        string lastpagename = MainManagerController.Page.GetStackTransformPage.name;
        Dictionary<string, string> _params = new Dictionary<string, string>();
        _params.Add("id", this.DynamicId);
        _params.Add("userId", this.UId);
        _params.Add("lastPage", lastpagename);
        // Cleared so the details are filled by the success callback below. The failure callback
        // pops the page that was just opened.
        DetailsManager.NeedToSetDetails = false;
        MainManagerController.Page.NewPage(PageTable.Details.ToString(), GetComponent<UserInfoItem>()._ThisData.NickName, _params);
        // DynamicId must be numeric text, because int.Parse throws otherwise.
        OnRefreshMimiFromSever(int.Parse(DynamicId), new RequestInfo.MimiRefreashAction(OnRefreshMimiFinished), () =>
        {
            MainManagerController.Page.GetStackTransformPage.GetComponent<DetailsManager>().OnSetDetails(ReviewType.Review);
        },
        () =>
        {
            MainManagerController.Page.RemovePageFromStack();
        });
    }
    /// <summary>
    /// 强制刷新读取数据,flaglab沟通消息可能是删除了动态
    /// </summary>
    /// <param name="ID"></param>
    public void OnRefreshMimiFromSever(int ID, RequestInfo.MimiRefreashAction OnRefreshMimiFinished, System.Action finishedAction, System.Action failAction)
    {
        // One request carries the dynamic id in FromIndex. The reply goes to RefreshedMimiAction,
        // whose signature also takes the finished and fail actions.
        SeverRequest sr = new SeverRequest();
        RequestInfo ri = new RequestInfo();
        ri.ReqPath = new System.Uri(MMUtils._MPath.ServerRoot + "queryDynamicById");
        ri.ReqType = RequestType.CheckDynamicByID;
        ri.FromIndex = ID;
        ri.FinshedAction = finishedAction;
        ri.FailAction = failAction;
        ri.RefreshedMimiAction = OnRefreshMimiFinished;
        sr.Add(ri);
        sr.Request();
    }
    private void OnRefreshMimiFinished(int id, int status, string praise, string review, string forward, System.Action finished, System.Action fail)
    {
        // Status −1 and 0 show tips 4 and 3 and then run fail. Status 1 runs finished, which fills
        // the Details page. Any other status does nothing.
        switch (status)
        {
            case -1:
                ShowSupervise._Instance.ShowTip(4);
                if (fail != null)
                {
                    fail();
                }
                break;
            case 0:
                ShowSupervise._Instance.ShowTip(3);
                if (fail != null)
                {
                    fail();
                }
                break;
            case 1:
                finished();
                break;
        }
    }
    #endregion
}
