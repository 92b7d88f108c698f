/*
 * Sign-up form. Name and phone are checked against regex patterns as they change, and the
 * remaining fields are checked when submitting. Submit validates first. If the head picture
 * changed or album pictures exist, it writes them as PNG files and uploads them through
 * UploadQueueSupervise, then sends the enroll request with the returned URLs; otherwise it sends
 * the request at once. On success it marks the user signed up, stores the returned entry, pops
 * this page and tells the MissAsiaPage below to show the show page. The album area holds up to
 * three pictures in a row, with a delete mode that hides marked pictures until confirm or cancel.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using BestHTTP;
using System.Text;
using System.IO;
using MiniJSON; 


/*
 * 校花征集 ---报名页面
 * 
 * */


public class MySignUpPage : MonoBehaviour
{
    public UIButton _Btn_Submit;
    //头像
    public UITexture _Tex_Head;
    //姓名
    public UIInput _Input_Name;
    //手机
    public UIInput _Input_Phone;
    //胸围
    public UIInput _Input_Bust;
    //腰围
    public UIInput _Input_Waist;
    //臀围
    public UIInput _Input_Hip;
    //签言
    public UIInput _Input_Declaration;
    //地区
    public UIInput _Input_Area;
    //出生日期
    public UIInput _Input_DateOfBirth;
    //正确标记
    private UITexture NameCorrectTex;
    private UITexture PhoneCorrectTex;
    //正确标记 name
    private bool NameCorrect;
    //正确标记 phone
    private bool PhoneCorrect;
    //错误提示
    public UILabel _Lab_ErrorTip;
    //出生日期选择菜单
    public UIButton _Btn_DateBirth;
    //地区选择菜单
    public UIButton _Btn_Area;
    //封面专辑
    public Transform _Tran_CoverAlbum;    

    /// <summary>
    /// Found by child name in Info_Init, not assigned in the inspector.
    /// </summary>
    private Transform _Tran_AlbumParent;
    private UIButton _Btn_AddAlbum;
    private UIButton _Btn_DeleteAlbum;
    private UIButton _Btn_ConfirmDelete;
    private UIButton _Btn_CancelDelete;

    //是否有改变头像 若有改变则先上传
    private bool _Is_ChangeHead;

    //上传成功的内容
    private Queue<UploadAssetInfo> SuccessAsset = new Queue<UploadAssetInfo>();
    //删除的专辑
    private List<GameObject> DeleteAlbumList = new List<GameObject>();

    /// <summary>
    /// Horizontal gap between album pictures, added to each picture's width.
    /// </summary>
    private float spacing = 20;

    void Start()
    {
        EventDelegate.Set(_Btn_Submit.onClick, On_BtnSignUp_Clikced);

        Info_Init();
    }

    void OnDisable()
    {
        // Leaving the page ends delete mode and shows any hidden pictures again.
        On_CancelDeleteAlbum_Clicked();
    }

    private void On_BtnSignUp_Clikced()
    {
        // Ending delete mode first brings back pictures marked but not confirmed, so they are
        // uploaded with the rest.
        On_CancelDeleteAlbum_Clicked();

        bool isCorrect = CheckCorrect();
        if (!isCorrect)
        {
            return;
        }
         
        ShowSupervise._Instance.ShowCircleLoding();

        if (_Is_ChangeHead || _Tran_AlbumParent.childCount > 0)
        {
            UploadQueueSupervise uqs = new UploadQueueSupervise(On_Upload_Failed, On_Upload_Finished);
            if (_Is_ChangeHead)
            {
                // The head texture must be a Texture2D. It is written under the local user path,
                // named by the user ID, and then queued.
                byte[] picbytes = (_Tex_Head.mainTexture as Texture2D).EncodeToPNG();
                string headPath = MMUtils._MPath.LocalUserPath + User._User.Me.ID + ".mimi";
                File.WriteAllBytes(headPath, picbytes);
                UploadAssetInfo uai = new UploadAssetInfo(headPath, MimiContentType.head);
                uqs.Add(uai);
            }
            if (_Tran_AlbumParent.childCount > 0)
            {
                StringBuilder albumPath = new StringBuilder(MMUtils._MPath.LocalMissAsia);
                albumPath.Append("/Albums/");
                // CreateDirectory does nothing when the folder already exists.
                Directory.CreateDirectory(albumPath.ToString());
                for (int i = 0; i < _Tran_AlbumParent.childCount; i++)
                {
                    byte[] picbytes = (_Tran_AlbumParent.GetChild(i).GetComponent<UITexture>().mainTexture as Texture2D).EncodeToPNG();
                    // Files are named by child index, upload0, upload1 and so on, overwriting any
                    // left from an earlier submit.
                    string albumNewPath = albumPath.ToString() + "upload" + i + ".mimi";
                    File.WriteAllBytes(albumNewPath, picbytes);

                    UploadAssetInfo uai = new UploadAssetInfo(albumNewPath, MimiContentType.Album);
                    uqs.Add(uai);
                }
            }
            // The queue reports either On_Upload_Failed or On_Upload_Finished, and only the latter
            // goes on to the enroll request.
            uqs.Run();

        }
        else
        {
            On_SendToServer();
        }

    }
    private void On_Upload_Failed() 
    {
        ShowSupervise._Instance.CloseCircleLoding();
        ShowSupervise._Instance.ShowTip(20);
    }
    private void On_Upload_Finished(Queue<UploadAssetInfo> fqueue) 
    {
        // Keeps the uploaded items so On_SendToServer can read their URLs.
        SuccessAsset = fqueue;
        On_SendToServer();
    }
    private void On_SendToServer() 
    {
        string albumUrl = string.Empty;
        string headUrl = string.Empty;
        int count = 0;
        // A head upload sets headUrl. Every other upload is joined with commas, so two albums give
        // "a,b" and none gives an empty string.
        foreach (UploadAssetInfo uai in SuccessAsset)
        {
            if (uai.Type == MimiContentType.head)
            {
                headUrl = uai.Url;
                User._User.ResetUserHead(User._User.Me.ID, headUrl, (Texture2D)_Tex_Head.mainTexture);
            }
            else 
            {
                albumUrl += (count == 0 ? string.Empty : ",") + uai.Url;
                count++;
            }
        }


        HTTPRequest req = new HTTPRequest(new Uri(MMUtils._MPath.SpecialEvents + "doEnroll"),
            HTTPMethods.Post, On_SignUp_Finished);
        req.AddField("mimilId", User._User.Me.ID);
        req.AddField("tokenId", User._User.Me.ID);
        req.AddField("token", User._User.Token);
        req.AddField("region", _Input_Area.value);   
        req.AddField("birthday", _Input_DateOfBirth.value.Trim());        
        req.AddField("declaration", _Input_Declaration.value);      
        req.AddField("bust", _Input_Bust.value);
        req.AddField("waist", _Input_Waist.value);
        req.AddField("hips", _Input_Hip.value);
        req.AddField("phone", _Input_Phone.value.Trim());
        req.AddField("name", _Input_Name.value.Trim());
        // Head and albumList are sent only when uploads produced them.
        if (!string.IsNullOrEmpty(headUrl))
        {
            req.AddField("head", headUrl);
        }
        if (!string.IsNullOrEmpty(albumUrl))
        {
            req.AddField("albumList", albumUrl);
        }
        req.Send();
    }
    private void On_SignUp_Finished(HTTPRequest req, HTTPResponse resp) 
    {
        bool success = false;
        // The spinner closes whatever the outcome, before the body is parsed.
        if (req.State == HTTPRequestStates.Finished && resp.IsSuccess)
        {
            success = true;

        }
        ShowSupervise._Instance.CloseCircleLoding();
        if (success)
        {
            Dictionary<string, object> jsonDict = Json.Deserialize(resp.DataAsText) as Dictionary<string, object>;
            // Only resultCode "0" counts as enrolled. Any other code shows tip 4.
            if (jsonDict["resultCode"].ToString().Equals("0"))
            {
                ShowSupervise._Instance.ShowTip(31);
                //已报名
                MissAsiaSupervise.GetInstance()._IsSignUp = true;
                //保存个人资料
                Dictionary<string, object> rDict = (jsonDict["resultObj"] as List<object>)[0] as Dictionary<string, object>;
                MissAsiaSupervise.GetInstance().On_SetMyMissAsiaInfo(rDict);

                // After the pop, the page on top must carry MissAsiaPage, which then switches its
                // first tab to the show page.
                MainManagerController.Page.RemovePageFromStack();
                MainManagerController.Page.GetStackTransformPage.GetComponent<MissAsiaPage>().On_SignUp_Finished();
            }
            else
            {
                ShowSupervise._Instance.ShowTip(4);
            }

        }
        else
        {
            ShowSupervise._Instance.ShowTip(4);
        }
    }
    /// <summary>
    /// Runs once from Start. It loads the current head picture, finds the marker and album children
    /// by name and attaches a handler to each input and button.
    /// </summary>
    private void Info_Init()
    {
        //头像
        User._User.GetUserHead(User._User.Me.ID, _Tex_Head);
        EventDelegate.Set(_Tex_Head.GetComponent<UIButton>().onClick, OnHeadPortraitClicked);

        //姓名
        NameCorrectTex = _Input_Name.transform.FindChild("correct").GetComponent<UITexture>();
        // Markers start hidden. They show while the value fails its pattern.
        NameCorrectTex.enabled = false;
        EventDelegate.Set(_Input_Name.onChange, OnNameInput);

        //错误提示
        _Lab_ErrorTip.text = string.Empty;

        //出生日期
        EventDelegate.Set(_Btn_DateBirth.onClick, On_BtnDateBirth_Clicked);
        EventDelegate.Set(_Input_DateOfBirth.onChange, OnDateBirthInput);

        //地区
        EventDelegate.Set(_Btn_Area.onClick, On_BtnArea_Clicked);
        EventDelegate.Set(_Input_Area.onChange, OnAreaInput);

        //手机
        PhoneCorrectTex = _Input_Phone.transform.FindChild("correct").GetComponent<UITexture>();
        PhoneCorrectTex.enabled = false;
        PhoneCorrect = false;
        EventDelegate.Set(_Input_Phone.onChange, OnPhoneInput);

        //胸围
        EventDelegate.Set(_Input_Bust.onChange, OnBustInput);

        //腰围
        EventDelegate.Set(_Input_Waist.onChange, OnWaistInput);

        //臀围
        EventDelegate.Set(_Input_Hip.onChange, OnHipInput);

        //封面专辑
        _Tran_AlbumParent = _Tran_CoverAlbum.FindChild("Album");
        _Btn_AddAlbum = _Tran_CoverAlbum.FindChild("Btn_Add").GetComponent<UIButton>();
        _Btn_DeleteAlbum = _Tran_CoverAlbum.FindChild("Btn_Delete").GetComponent<UIButton>();

        EventDelegate.Set(_Btn_AddAlbum.onClick, On_BtnAddAlbum_Clicked);
        EventDelegate.Set(_Btn_DeleteAlbum.onClick, On_BtnDeleteAlbum_Clicked);

        EventDelegate.Set(_Input_Hip.onChange, OnHipInput);

        _Btn_ConfirmDelete = _Tran_CoverAlbum.FindChild("btn_Confirm").GetComponent<UIButton>();
        _Btn_CancelDelete = _Tran_CoverAlbum.FindChild("btn_Cancel").GetComponent<UIButton>();

        EventDelegate.Set(_Btn_CancelDelete.onClick, On_CancelDeleteAlbum_Clicked);
        EventDelegate.Set(_Btn_ConfirmDelete.onClick, On_ConfirmDeleteAlbum_Clicked);
    }
    #region 头像操作
    private void OnHeadPortraitClicked()
    {
        // The callback sets _Is_ChangeHead, so only a picked head triggers an upload.
        PhotoController.Instance.ShowUploadPicMenu(_Tex_Head, true, null, null ,  () =>
        {
            _Is_ChangeHead = true;
        } ,null ,null);
    }
    #endregion

    #region 名称操作
    /// <summary>
    /// Clears the error tip only while the name was invalid before this change, then checks the
    /// trimmed value again and shows the marker when it fails.
    /// </summary>
    private void OnNameInput()
    {
        if (!NameCorrect)
        {
            _Lab_ErrorTip.text = string.Empty;
        }
        NameCorrect = IsMatchValue(MMUtils._MRegex.name, _Input_Name.value.Trim());
        NameCorrectTex.enabled = !NameCorrect;
    }
    #endregion

    #region 出生日期
    private void On_BtnDateBirth_Clicked()
    {
        ShowSupervise._Instance.ShowDateChoice(true, On_DateSeleted_Finished);
    }
    private void On_DateSeleted_Finished(string datetext)
    {
        _Input_DateOfBirth.value = datetext;

    }
    private void OnDateBirthInput()
    {
        // Clearing the field also clears the error tip. The same rule holds for area, bust, waist
        // and hip.
        if (string.IsNullOrEmpty(_Input_DateOfBirth.value)) _Lab_ErrorTip.text = string.Empty;
    }
    #endregion

    #region 地区
    private void On_BtnArea_Clicked()
    {
        // The first argument is true while no area has been chosen yet.
        ShowSupervise._Instance.ShowRegionalChoice(string.IsNullOrEmpty(_Input_Area.value), On_AreaSeleted_Finished,true);
    }
    private void On_AreaSeleted_Finished(string areatext)
    {
        _Input_Area.value = areatext;
    }
    private void OnAreaInput()
    {
        if (string.IsNullOrEmpty(_Input_Area.value)) _Lab_ErrorTip.text = string.Empty;
    }
    #endregion

    #region 手机
    private void OnPhoneInput()
    {
        if (!PhoneCorrect)
        {
            _Lab_ErrorTip.text = string.Empty;
        }
        // Same flow as the name check, using the phone pattern.
        PhoneCorrect = IsMatchValue(MMUtils._MRegex.phoneNum, _Input_Phone.value.Trim());
        PhoneCorrectTex.enabled = !PhoneCorrect;
    }
    #endregion

    #region 胸围
    private void OnBustInput()
    {
        if (string.IsNullOrEmpty(_Input_Bust.value)) _Lab_ErrorTip.text = string.Empty;
    }
    #endregion

    #region 腰围
    private void OnWaistInput()
    {
        if (string.IsNullOrEmpty(_Input_Waist.value)) _Lab_ErrorTip.text = string.Empty;
    }
    #endregion

    #region 臀围
    private void OnHipInput()
    {
        if (string.IsNullOrEmpty(_Input_Hip.value)) _Lab_ErrorTip.text = string.Empty;
    }
    #endregion

    #region 专辑
    //添加专辑
    private void On_BtnAddAlbum_Clicked()
    {
        // At most three album pictures. A fourth attempt shows tip 71 instead of the menu.
        if (_Tran_AlbumParent.childCount >= 3)
        {
            ShowSupervise._Instance.ShowTip(71);
            return;
        }
        PhotoController.Instance.ShowUploadPicMenuMM(true, null, null, (Texture2D tex) =>
        {
            // Runs only after a picture is picked. The new item's index is the child count at that
            // moment.
            Transform tran = DPictureTran_Handle(_Tran_AlbumParent.childCount);

            UITexture utex = tran.GetComponent<UITexture>();
            utex.mainTexture = tex;
            Globe.SetUITexureStretch(utex);
            utex.ResizeCollider();
            // Child 0 of each item is its delete button, hidden until delete mode.
            EventDelegate.Set(utex.transform.GetChild(0).GetComponent<UIButton>().onClick, On_AlbumItem_Delete);
        }, null, null);
    }
    private void On_BtnDeleteAlbum_Clicked()
    {
        // With no pictures, delete mode is not entered.
        if (_Tran_AlbumParent.childCount == 0) { return; }
        for (int i = 0; i < _Tran_AlbumParent.childCount; i++)
        {
            // Shows every picture's delete button and swaps add and delete for confirm and cancel.
            _Tran_AlbumParent.GetChild(i).GetChild(0).gameObject.SetActive(true);
        }
        _Btn_ConfirmDelete.gameObject.SetActive(true);
        _Btn_CancelDelete.gameObject.SetActive(true);
        _Btn_AddAlbum.gameObject.SetActive(false);
        _Btn_DeleteAlbum.gameObject.SetActive(false);
    }
    //取消删除专辑
    private void On_CancelDeleteAlbum_Clicked()
    {

        // Lays the pictures out again from x = 0. Widths 200 and 300 give positions 0 and 220.
        float offsetX = 0;
        for (int i = 0; i < _Tran_AlbumParent.childCount; i++)
        {
            Transform item = _Tran_AlbumParent.GetChild(i);
            item.localPosition = new Vector3(offsetX, 0, 0);
            offsetX += item.GetComponent<UITexture>().width + spacing;
            item.gameObject.SetActive(true);
            item.GetChild(0).gameObject.SetActive(false);
        }
        _Btn_ConfirmDelete.gameObject.SetActive(false);
        _Btn_CancelDelete.gameObject.SetActive(false);
        _Btn_AddAlbum.gameObject.SetActive(true);
        _Btn_DeleteAlbum.gameObject.SetActive(true);

        DeleteAlbumList.Clear();
    }
    //确认删除专辑
    private void On_ConfirmDeleteAlbum_Clicked()
    {
        // Confirming with nothing marked behaves like cancel.
        if (DeleteAlbumList.Count == 0)
        {
            On_CancelDeleteAlbum_Clicked();
            return;
        }
        foreach (GameObject item in DeleteAlbumList)
        {
            // Unity destroys objects at the end of the frame, so the loop below still counts these
            // children. The remaining pictures keep the shifts applied when others were marked.
            Destroy(item);
        }

        _Btn_ConfirmDelete.gameObject.SetActive(false);
        _Btn_CancelDelete.gameObject.SetActive(false);
        _Btn_AddAlbum.gameObject.SetActive(true);
        _Btn_DeleteAlbum.gameObject.SetActive(true);
        DeleteAlbumList.Clear();
        for (int i = 0; i < _Tran_AlbumParent.childCount; i++)
        {
            Transform item = _Tran_AlbumParent.GetChild(i);
            item.gameObject.SetActive(true);
            item.GetChild(0).gameObject.SetActive(false);
        }
    }
    //对单个相片处理
    private void On_AlbumItem_Delete()
    {
        // The clicked delete button's parent is the album item.
        GameObject albumItem = UIButton.current.transform.parent.gameObject;
        albumItem.SetActive(false);
        //删除过的相片名字不再是位置，按实际位置找
        int index = 0;
        while (_Tran_AlbumParent.GetChild(index) != albumItem.transform) index++;
        // Each later visible picture moves left by this amount; a 200-wide picture shifts them by
        // 220.
        float width = albumItem.GetComponent<UITexture>().width + spacing;

        for (int i = index + 1; i < _Tran_AlbumParent.childCount; i++)
        {
            if (_Tran_AlbumParent.GetChild(i).gameObject.activeSelf)
                _Tran_AlbumParent.GetChild(i).localPosition -= new Vector3(width, 0, 0);
        }
        DeleteAlbumList.Add(albumItem);

    }
    /// <summary>
    /// Creates an album item to the right of the previous child. A previous item at x = 220 with
    /// width 300 puts the new one at x = 540. The first item sits at the origin.
    /// </summary>
    private Transform DPictureTran_Handle(int index)
    {
        Transform tran = (Instantiate(Resources.Load("Prefabs/CoverAlbumItem")) as GameObject).transform;
        tran.name = index.ToString();
        tran.parent = _Tran_AlbumParent;
        tran.localPosition = index == 0 ? Vector3.zero : _Tran_AlbumParent.GetChild(index - 1).localPosition + new Vector3(spacing + _Tran_AlbumParent.GetChild(index - 1).GetComponent<UITexture>().width, 0, 0);
        tran.localRotation = Quaternion.Euler(Vector3.zero);
        tran.localScale = Vector3.one;
        EventDelegate.Set(tran.GetComponent<UIButton>().onClick, On_DPicture_Clicked);
        return tran;
    }

    //大相片预览
    private void On_DPicture_Clicked()
    {
        // Opens a large preview of the clicked picture from its world position.
        Transform tran = UIButton.current.transform;
        Vector3 position = tran.position;
        Texture texture = tran.GetComponent<UITexture>().mainTexture;
        ShowSupervise._Instance.ShowPicturePreview(texture, position);
    }
    #endregion

    /*
     * 检测是否合法
     * 
     * */
    private bool CheckCorrect()
    {
        // Checks run in form order and stop at the first failure, whose message goes to the tip
        // label. Name and phone use the flags set by their change handlers, so a field never
        // edited fails.
        if (!NameCorrect)
        {
            _Lab_ErrorTip.text = "名称必须小于20位且不能为空";
            return false;
        }
        if (string.IsNullOrEmpty(_Input_DateOfBirth.value))
        {
            _Lab_ErrorTip.text = "请选择出生日期";
            return false;
        }
        if (string.IsNullOrEmpty(_Input_Area.value))
        {
            _Lab_ErrorTip.text = "请选择地区";
            return false;
        }
        if (!PhoneCorrect)
        {
            _Lab_ErrorTip.text = "请输入正确手机号码";
            return false;
        }
        if (string.IsNullOrEmpty(_Input_Bust.value))
        {
            _Lab_ErrorTip.text = "请填写胸围";
            return false;
        }
        if (string.IsNullOrEmpty(_Input_Waist.value))
        {
            _Lab_ErrorTip.text = "请填写腰围";
            return false;
        }
        if (string.IsNullOrEmpty(_Input_Hip.value))
        {
            _Lab_ErrorTip.text = "请填写臀围";
            return false;
        }
        return true;
    }

    /// <summary>
    /// Matches the untrimmed value. Callers pass trimmed text.
    /// </summary>
    private bool IsMatchValue(Regex regex, string value)
    {
        return regex.IsMatch(value);
    }
    
}
