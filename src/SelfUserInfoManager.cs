/*
 * Shows a user's personal details in editable or read-only form. SetInfo asks
 * User._User.CreateUserInfoItem to fill a UserInfoItem on this GameObject, and its FinishedCall
 * and RefreashCall copy the loaded data into the labels through TranUserInfo. Every BoxCollider
 * under inputTran except HeadPortrait is enabled only when editing is allowed, which keeps the
 * field handlers unreachable in read-only mode. Each click handler waits until infoItem is set,
 * then pushes its field's edit page and initialises that page's TranUserInfo component.
 */
using UnityEngine;

public class SelfUserInfoManager : MonoBehaviour
{
    void Awake()
    {
        // Keeps the texture the head widget starts with.
        initHeadTex = head.mainTexture;
    }

    /// <summary>
    /// 信息面板
    /// </summary>
    public Transform inputTran;

    /// <summary>
    /// 头像
    /// </summary>
    public UITexture head;
    /// <summary>
    /// 昵称
    /// </summary>
    public UILabel nickname;
    /// <summary>
    /// 米米号
    /// </summary>
    public UILabel mimi;
    /// <summary>
    /// 年龄
    /// </summary>
    public UILabel age;
    /// <summary>
    /// 邮箱
    /// </summary>
    public UILabel email;
    /// <summary>
    /// 个人简介
    /// </summary>
    public UILabel info;
    /// <summary>
    /// 性别
    /// </summary>
    public UILabel sex;

    /// <summary>
    /// texture中头像样式
    /// </summary>
    private Texture initHeadTex;

    /// <summary>
    /// 用户数据
    /// </summary>
    private UserInfoItem infoItem;

    /// <summary>
    /// 是否可以编辑
    /// </summary>
    private bool CanEdit = false;

    #region UserInfo
    /// <summary>
    /// 转换用户信息
    /// </summary>
    private void TranUserInfo()
    {
        // infoItem is assigned only here, so every click handler does nothing until the data has
        // loaded.
        infoItem = GetComponent<UserInfoItem>();

        nickname.text = infoItem._ThisData.NickName;
        mimi.text = infoItem._ThisData.MiMi;
        age.text = infoItem._ThisData.Age;
        email.text = infoItem._ThisData.Email;
        // Sex code "1" shows 男 and "2" shows 女; any other value leaves the label empty.
        switch (infoItem._ThisData.Sex)
        {
            case "1":
                sex.text = "男";
                break;
            case "2":
                sex.text = "女";
                break;
            default:
                sex.text = string.Empty;
                break;
        }
        // A profile label under 50 units tall is pivoted right; a taller one is pivoted left.
        info.pivot = info.height < 50 ? UIWidget.Pivot.Right : UIWidget.Pivot.Left;
    }

    /// <summary>
    /// 设置细节
    /// </summary>
    /// <param name="userid"></param>
    public void SetInfo(string userid, bool canEdit)
    {
        // Stored for OnHeadClicked, which picks between editing and preview.
        CanEdit = canEdit;

        #region 参数配置
        CUserParameter param;
        param = new CUserParameter();
        param.containertype = UserContainerType.Self;
        param.type = UserType.Personal;
        param.userId = userid;
        param.itemObj = gameObject;
        param.UserHeadPortrait = this.head;
        param.UserNameLab = this.nickname;
        param.SignatureLab = this.info;
        param.FinishedCall = delegate
        {
            TranUserInfo();

            // Only the first load passes the item to ResetUser; refreshes just recopy the labels.
            User._User.ResetUser(gameObject.GetComponent<UserInfoItem>());
        };

        param.RefreashCall = delegate
        {
            TranUserInfo();
        };

        User._User.CreateUserInfoItem(param);
        #endregion

        foreach (BoxCollider item in inputTran.GetComponentsInChildren<BoxCollider>())
        {
            // HeadPortrait keeps its collider so read-only viewers can still open the picture
            // preview.
            if (item.gameObject.name == "HeadPortrait") continue;

            item.enabled = canEdit;
        }
    }


    /// <summary>
    /// 头像点击
    /// </summary>
    public void OnHeadClicked()
    {
        if (!infoItem)
            return;
        if (CanEdit)
        {
            MainManagerController.Page.NewPage(PageTable.HeadPortrait.ToString());
            TranUserInfo tran = MainManagerController.Page.GetStackTransformPage.GetComponentInChildren<TranUserInfo>();
            tran.Init(infoItem, null, UInfoType.Head);
        }
        else
        {
            // The preview starts at the head's world position with the current texture, then the
            // original head loads into the preview texture, and the overlay closes in the callback
            // whatever the result.
            Vector3 startpos = head.transform.position;
            Texture headTex = head.mainTexture;
            ShowSupervise._Instance.ShowPicturePreview(headTex, startpos);
            ShowSupervise._Instance.ShowCenterLoading(transform);
            User._User.GetUserOriginalHead(infoItem._ThisData.ID, ShowSupervise._Instance._picPreviewCtrl.uitex, (result) =>
            {
                ShowSupervise._Instance.CloseCenterLoading();
            });
        }
    }

    /// <summary>
    /// 昵称点击
    /// </summary>
    public void OnNickNameClicked()
    {
        if (!infoItem)
            return;

        // There is no CanEdit check here; the colliders disabled in SetInfo are what block this in
        // read-only mode.
        MainManagerController.Page.NewPage(PageTable.NickName.ToString());
        TranUserInfo tran = MainManagerController.Page.GetStackTransformPage.GetComponentInChildren<TranUserInfo>();
        tran.Init(infoItem, null, UInfoType.NickName);
    }

    /// <summary>
    /// 性别点击
    /// </summary>
    public void OnSexClicked()
    {
        if (!infoItem)
            return;

        MainManagerController.Page.NewPage(PageTable.Sex.ToString());
        TranUserInfo tran = MainManagerController.Page.GetStackTransformPage.GetComponentInChildren<TranUserInfo>();
        tran.Init(infoItem, null, UInfoType.Sex);
    }

    /// <summary>
    /// 年龄点击
    /// </summary>
    public void OnAgeClicked()
    {
        if (!infoItem)
            return;

        MainManagerController.Page.NewPage(PageTable.Age.ToString());
        TranUserInfo tran = MainManagerController.Page.GetStackTransformPage.GetComponentInChildren<TranUserInfo>();
        tran.Init(infoItem, null, UInfoType.Age);
    }

    /// <summary>
    /// 邮箱点击
    /// </summary>
    public void OnEmailClicked()
    {
        if (!infoItem)
            return;

        MainManagerController.Page.NewPage(PageTable.Email.ToString());
        TranUserInfo tran = MainManagerController.Page.GetStackTransformPage.GetComponentInChildren<TranUserInfo>();
        tran.Init(infoItem, null, UInfoType.Email);
    }

    /// <summary>
    /// 签名点击
    /// </summary>
    public void OnSignatureClicked()
    {
        if (!infoItem)
            return;

        MainManagerController.Page.NewPage(PageTable.Signature.ToString());
        TranUserInfo tran = MainManagerController.Page.GetStackTransformPage.GetComponentInChildren<TranUserInfo>();
        tran.Init(infoItem, null, UInfoType.Signature);
    }
    #endregion
}
