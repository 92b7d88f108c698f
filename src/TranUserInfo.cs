/*
 * Edit page for one profile field chosen by UInfoType. Init binds the widgets for that type: the
 * head shows the current and then the original image, sex uses two toggles whose names are the sex
 * codes, and text fields load the value, keep it for comparison and pick a validation regex.
 * Saving writes the value into UItem's data, and TranNewInfoToSever posts every field. On success
 * the response handler copies the changed field into User._User.Me, stores it in the database,
 * refreshes the item and closes the page if it is still shown. A head change is written as a PNG
 * file, uploaded, and posted once the upload returns its key.
 */
using System;
using System.IO;
using UnityEngine;


public class TranUserInfo : MonoBehaviour
{
    /// <summary>
    /// 类型
    /// </summary>
    public UInfoType Type;

    /// <summary>
    /// 头像Texture
    /// </summary>
    UITexture UTex;
    /// <summary>
    /// 输入框内容
    /// </summary>
    UIInput UContent;
    /// <summary>
    /// 保存按钮
    /// </summary>
    public UIButton USaveBtn;
    /// <summary>
    /// 总组件
    /// </summary>
    public Transform UTransform;

    /// <summary>
    /// 初始化
    /// </summary>
    string OContent = string.Empty;
    /// <summary>
    /// 正则表达式
    /// </summary>
    System.Text.RegularExpressions.Regex URegex = MMUtils._MRegex.nickName;
    /// <summary>
    /// 转换成功的回调
    /// </summary>
    Action Callback;
    /// <summary>
    /// 在运行时加载的用户资料
    /// </summary>
    UserInfoItem UItem;
    /// <summary>
    /// 输入框提示文字
    /// </summary>
    UILabel inputErrorTip;
    /// <summary>
    /// 是否输入合法文字
    /// </summary>
    bool inputCorrect;

    /// <summary>
    /// 男性选择确认按键
    /// </summary>
    UIToggle nanToggle;
    /// <summary>
    /// 女性选择确认按键
    /// </summary>
    UIToggle nvToggle;

    /// <summary>
    /// 是否当前界面
    /// </summary>
    bool isInCurrentPage = false;

    /// <summary>
    /// Set once a head upload starts, so that OnDisable can stop it if the page is left midway.
    /// </summary>
    bool UploadingFile = false;
    /// <summary>
    /// Replaced by a new instance for each head upload.
    /// </summary>
    QiniuInterface QiniuUploadFile = new QiniuInterface();


    /// <summary>
    /// 初始化转换
    /// </summary>
    /// <param name="uitem">数据</param>
    /// <param name="callback">回调</param>
    /// <param name="type">类型</param>
    public void Init(UserInfoItem uitem, Action callback, UInfoType type = UInfoType.Head)
    {
        // All state is reset on each Init, because the same page object is reused for every field.
        Type = type;
        Callback = callback;
        UItem = uitem;
        UploadingFile = false;
        isInCurrentPage = true;

        switch (type)
        {
            // Head and sex return early, so the input, regex and save wiring below is left unset
            // for them.
            case UInfoType.Head:
                UTex = UTransform.FindChild("preview").GetComponent<UITexture>();
                UTex.mainTexture = uitem.UserHeadPortrait.mainTexture;
                Globe.SetUITexureStretch(UTex, MMUtils._MApp._ViewSize);

                ShowSupervise._Instance.ShowCenterLoading(MainManagerController.GetUICamera.transform);
                User._User.GetUserOriginalHead(uitem._ThisData.ID, UTex, (result) =>
                {
                    ShowSupervise._Instance.CloseCenterLoading();
                });
                return;
            case UInfoType.Sex:
                // The toggle names "1" and "2" double as sex codes that OnSexSelected reads back.
                // The toggles are disabled so the button click, not the toggle, decides the
                // choice.
                nanToggle = UTransform.FindChild("1").GetComponent<UIToggle>();
                nvToggle = UTransform.FindChild("2").GetComponent<UIToggle>();
                nanToggle.Set(uitem._ThisData.Sex == "1");
                nvToggle.Set(uitem._ThisData.Sex == "2");
                nanToggle.enabled = false;
                nvToggle.enabled = false;
                EventDelegate.Set(nanToggle.GetComponent<UIButton>().onClick, OnSexSelected);
                EventDelegate.Set(nvToggle.GetComponent<UIButton>().onClick, OnSexSelected);
                return;
            case UInfoType.NickName:
                UContent = UTransform.FindChild("Input").GetComponent<UIInput>();
                UContent.value = uitem._ThisData.NickName;
                // The original value is kept so the save button stays disabled until the text
                // changes.
                OContent = uitem._ThisData.NickName;
                URegex = MMUtils._MRegex.nickName;
                break;
            case UInfoType.Age:
                UContent = UTransform.FindChild("Input").GetComponent<UIInput>();
                UContent.value = uitem._ThisData.Age;
                OContent = uitem._ThisData.Age;
                URegex = MMUtils._MRegex.age;
                break;
            case UInfoType.Email:
                UContent = UTransform.FindChild("Input").GetComponent<UIInput>();
                UContent.value = uitem._ThisData.Email;
                OContent = uitem._ThisData.Email;
                URegex = MMUtils._MRegex.email;
                break;
            case UInfoType.Signature:
                UContent = UTransform.FindChild("Input").GetComponent<UIInput>();
                UContent.value = uitem._ThisData.Signature;
                OContent = uitem._ThisData.Signature;
                // No regex, so any signature is accepted and inputCorrect stays true.
                URegex = null;
                break;
        }

        // Starts true because the preloaded value is the stored one.
        inputCorrect = true;

        inputErrorTip = UContent.transform.FindChild("error").GetComponent<UILabel>();
        inputErrorTip.text = string.Empty;
        UContent.isSelected = true;

        EventDelegate.Set(USaveBtn.onClick, OnSaveBtnClicked);          //保存按钮监听点击
        EventDelegate.Set(UContent.onChange, OnContentInput);           //输入框检测输入
        // The value equals OContent at this point, so the save button starts grey and disabled.
        OnTranSaveBtn();                                                //保存按钮的变换
    }

    void OnDisable()
    {
        // Cleared so a server response that arrives after leaving does not pop another page.
        isInCurrentPage = false;
        if (Type == UInfoType.Head)
        {
            ShowSupervise._Instance.CloseCenterLoading();
            ShowSupervise._Instance.CloseCircleLoding();
            if (UploadingFile)
            {
                QiniuUploadFile.Stop();
            }
        }
    }

    /// <summary>
    /// 保存按钮点击
    /// </summary>
    void OnSaveBtnClicked()
    {
        if (!inputCorrect)
        {
            // Invalid input shows a message for its type and sends nothing; a signature never
            // reaches this branch.
            switch (Type)
            {
                case UInfoType.NickName:
                    inputErrorTip.text = "昵称长度必须为0-12位";
                    break;
                case UInfoType.Age:
                    inputErrorTip.text = "请输入正确年龄";
                    break;
                case UInfoType.Email:
                    inputErrorTip.text = "请输入正确邮箱";
                    break;
            }
            return;
        }
        ShowSupervise._Instance.ShowCircleLoding(-1, Vector3.zero);
        switch (Type)
        {
            case UInfoType.NickName:
                // The edit goes into UItem._ThisData before the server answers, and it stays there
                // if the request fails; User._User.Me changes only on success.
                UItem._ThisData.NickName = UContent.value;
                break;
            case UInfoType.Age:
                UItem._ThisData.Age = UContent.value;
                break;
            case UInfoType.Email:
                UItem._ThisData.Email = UContent.value;
                break;
            case UInfoType.Signature:
                UItem._ThisData.Signature = UContent.value;
                break;
        }
        TranNewInfoToSever();
    }

    /// <summary>
    /// 在文本框输入字符面板
    /// </summary>
    /// <param name="regex">正则规则</param>
    /// <param name="value">输入值</param>
    /// <returns>true表示匹配，false表示不匹配</returns>
    bool IsMatchValue(System.Text.RegularExpressions.Regex regex, string value)
    {
        // Throws if regex is null; OnContentInput checks for null before calling.
        return regex.IsMatch(value);
    }

    /// <summary>
    /// 保存按钮变色变灰操作
    /// </summary>
    void OnTranSaveBtn()
    {
        // With original "Tom", typing "Tom" leaves the button grey and disabled, while "Tom2"
        // makes it green and enabled.
        USaveBtn.defaultColor = UContent.value == OContent ? Globe.AppNGrayColor : Globe.AppGreenColor;
        USaveBtn.enabled = UContent.value != OContent;
    }


    #region 确认头像修改
    /// <summary>
    /// 编辑按钮点击
    /// </summary>
    public void OnMoreBtnClicked()
    {
        // OnTranHeadFinished runs once the chosen picture has been placed in UTex.
        PhotoController.Instance.ShowUploadPicMenu(UTex, true, null, null, OnTranHeadFinished);
    }

    /// <summary>
    ///头像转换完成
    /// </summary>
    void OnTranHeadFinished()
    {
        try
        {
            ShowSupervise._Instance.ShowCircleLoding(-1, Vector3.zero);
            string name = UItem._ThisData.ID;
            // A texture that is not a Texture2D or cannot be encoded throws, and the catch below
            // closes the spinner and shows the tip.
            Texture2D tex = (Texture2D)UTex.mainTexture;
            byte[] bytes = tex.EncodeToPNG();
            // The file is named by user ID plus ".mimi" and is overwritten on every upload.
            File.WriteAllBytes(MMUtils._MPath.LocalUserPath + name + ".mimi", bytes);
            //上传这个文件
            QiniuUploadFile = new QiniuInterface();
            QiniuUploadFile.PutFileToQiniu(MMUtils._MPath.LocalUserPath + name + ".mimi", MimiContentType.head.ToString(), string.Empty);
            QiniuUploadFile.UpFinished += (sender, e) =>
            {
                // The stored URL is the head storage base plus the key returned by the upload.
                string url = MMUtils._MPath.Get_StorageUrl(MimiContentType.head) + e.key;
                UItem._ThisData.HeadUrl = url;
                TranNewInfoToSever();
            };
            QiniuUploadFile.UpFailure += (sender, e) =>
            {
                ShowSupervise._Instance.CloseCircleLoding();
                ShowSupervise._Instance.ShowTip(20);
            };
            UploadingFile = true;
        }
        catch (Exception e)
        {
            Debug.Log("提交出错：" + e.Message);
            ShowSupervise._Instance.CloseCircleLoding();
            ShowSupervise._Instance.ShowTip(20);
        }
    }
    #endregion

    /// <summary>
    /// 检测文本框输入的文字代码
    /// </summary>
    public void OnContentInput()
    {
        // Without a regex, inputCorrect keeps its previous value, which is true from Init.
        if (URegex != null)
        {
            inputCorrect = IsMatchValue(URegex, UContent.value);
        }
        inputErrorTip.text = string.Empty;
        OnTranSaveBtn();
    }

    /// <summary>
    /// 选择男还是女
    /// </summary>
    void OnSexSelected()
    {
        // Picking the sex already stored just closes the page without a request.
        if(UItem._ThisData.Sex == UIButton.current.name)
        {
            MainManagerController.Page.RemovePageFromStack();
            return;
        }
        ShowSupervise._Instance.ShowCircleLoding(-1, Vector3.zero);
        UItem._ThisData.Sex = UIButton.current.name;
        TranNewInfoToSever();
    }

    /// <summary>
    /// 转换新的用户信息到服务器。,头像是单独修改的URL
    /// </summary>
    void TranNewInfoToSever()
    {
        //nickName,sex,age,email,profiles,userId
        BestHTTP.HTTPRequest request =
        new BestHTTP.HTTPRequest(new Uri(MMUtils._MPath.UserInfoPath + "/updateUser2"), BestHTTP.HTTPMethods.Post, OnSubmitInfoFinised);
        // Every field is sent each time, so a single edit reposts the rest from UItem. Each field
        // must be non-null for Trim, and nickname, email and profile are also passed through
        // Globe.strEncode.
        request.AddField("head", UItem._ThisData.HeadUrl.Trim());
        request.AddField("userId", UItem._ThisData.ID);
        request.AddField("tokenId", User._User.Me.ID);
        request.AddField("token", User._User.Token);
        request.AddField("nickname", Globe.strEncode(UItem._ThisData.NickName.Trim()));
        request.AddField("email", Globe.strEncode(UItem._ThisData.Email.Trim()));
        request.AddField("sex", UItem._ThisData.Sex.Trim());
        request.AddField("age", UItem._ThisData.Age.Trim());
        request.AddField("profiles", Globe.strEncode(UItem._ThisData.Signature.Trim()));
        request.Send();
    }

    void OnSubmitInfoFinised(BestHTTP.HTTPRequest req, BestHTTP.HTTPResponse resp)
    {
        bool isLoaded = false;

        // Only Finished with a success response counts as loaded; the error, abort and timeout
        // states leave isLoaded false.
        switch (req.State)
        {
            case BestHTTP.HTTPRequestStates.Finished:
                if (resp.IsSuccess)
                {
                    isLoaded = true;
                }
                break;
            case BestHTTP.HTTPRequestStates.Error:
            case BestHTTP.HTTPRequestStates.Aborted:
            case BestHTTP.HTTPRequestStates.ConnectionTimedOut:
            case BestHTTP.HTTPRequestStates.TimedOut:
                break;
        }

        ShowSupervise._Instance.CloseCircleLoding();

        if (!isLoaded)
        {
            ShowSupervise._Instance.ShowTip(20);
        }
        else
        {
            // Only the field named by Type is copied into User._User.Me.
            switch (Type)
            {
                case UInfoType.Head:
                    User._User.Me.HeadUrl = UItem._ThisData.HeadUrl;
                    // The cached original head is cleared and the edited texture becomes HeadTex.
                    UItem._ThisData.HeadOriginalTex = null;
                    UItem._ThisData.HeadTex = UTex.mainTexture as Texture2D;
                    break;
                case UInfoType.NickName:
                    User._User.Me.NickName = UItem._ThisData.NickName;
                    break;
                case UInfoType.Age:
                    User._User.Me.Age = UItem._ThisData.Age;
                    break;
                case UInfoType.Email:
                    User._User.Me.Email = UItem._ThisData.Email;
                    break;
                case UInfoType.Signature:
                    User._User.Me.Signature = UItem._ThisData.Signature;
                    break;
                case UInfoType.Sex:
                    User._User.Me.Sex = UItem._ThisData.Sex;
                    break;
            }
            // Stores the profile in the database first, then refreshes the item at its data index.
            DBHelper.Instance.UpdateDetailUserToDB(User._User.Me);
            User._User.OnRefreshUserInfo(UItem._ThisData, UItem._UserDataIndex);
            // Closes the page only while it is still shown.
            if (isInCurrentPage)
            {
                MainManagerController.Page.RemovePageFromStack();
            }
        }
    }
}
