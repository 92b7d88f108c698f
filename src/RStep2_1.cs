/*
 * Edits the photo taken in the capture step. The user can add a frame through _Rahmen_Sup or
 * expressions through _Expression_Sup, save the result to the gallery, or finish, which passes the
 * picture and any voice clip to step2's cache. MoveTo reads the picture and audio cached under
 * step2_1 and clears both selectors. Finishing and saving build the output the same way: with a
 * frame chosen, the preview camera is captured over the frame's rect; with only expressions, over
 * the photo's rect; otherwise the untouched photo is used. The selectors' show and close events
 * toggle the bottom buttons and audio button.
 */
using UnityEngine;

/// <summary>
/// 照片编辑界面
/// </summary>
public class RStep2_1 : RStepSupervise
{
    /// <summary>
    /// 捕捉Camera
    /// </summary>
    public Camera _PreviewCamera;
    /// <summary>
    /// 照片
    /// </summary>
    public UITexture _PicturePreview;
    /// <summary>
    /// 选择相框ModelSup
    /// </summary>
    public ModelSupervise _Rahmen_Sup;
    /// <summary>
    /// 选择表情
    /// </summary>
    public ModelSupervise _Expression_Sup;
    /// <summary>
    /// Cached in Init from the two selectors.
    /// </summary>
    private GameObject _Rahmen_SupObj;
    private GameObject _Expression_SupObj;
    /// <summary>
    /// 编辑按钮
    /// </summary>
    public UIButton _Btn_Edit;
    /// <summary>
    /// 保存按钮
    /// </summary>
    public UIButton _Btn_Save;
    /// <summary>
    /// 重设按钮
    /// </summary>
    public UIButton _Btn_Reset;
    /// <summary>
    /// Hidden while a selector panel is shown and shown again when one closes.
    /// </summary>
    public GameObject _BottomBtnTranObj;

    // 保存相片
    private bool _IsSaveed;
    /// <summary>
    /// Loaded from the cache in MoveTo, then replaced or cleared by the audio control's events.
    /// </summary>
    private byte[] _audioByte = null;

    protected void Start()
    {
        base.Start();
    }

    //类似Awake()供外部调用
    public override void Init()
    {
        base.Init();
        // The edit button opens the expression selector; the frame selector is reached only
        // through On_BtnPhotoFrame_Clicked.
        EventDelegate.Set(_Btn_Edit.onClick, On_BtnExpression_Clicked);
        EventDelegate.Set(_Btn_Save.onClick, On_BtnSavePicture_Clicked);
        EventDelegate.Set(_Btn_Reset.onClick, On_BtnReset_Clicked);
        _Rahmen_SupObj = _Rahmen_Sup.gameObject;
        _Expression_SupObj = _Expression_Sup.gameObject;

        NoviceGuide._NG.ShowGuide(_RStepData.STEP.ToString());
    }

    protected void OnEnable()
    {
        base.OnEnable();
    }

    public override void Refresh()
    {
        base.Refresh();

        _audioByte = null;
        // Added here and removed in OnDisable, so each Refresh should be paired with a disable.
        _Rahmen_Sup._CloseAct += On_ModelSup_Close;
        _Expression_Sup._CloseAct += On_ModelSup_Close;
        _Rahmen_Sup._ShowAct += On_ModelSup_Show;
        _Expression_Sup._ShowAct += On_ModelSup_Show;
        RStepAssistant._Instance._AudioTran.RecordFinsihed += OnRecordAudioEnd;
        RStepAssistant._Instance._AudioTran.RecordDelete += OnRecordAudioDelete;
    }

    public override void MoveTo()
    {
        base.MoveTo();
        _IsSaveed = false;
        _PicturePreview.mainTexture = RStepAssistant._Instance.Get_CacheData(RStep.step2_1, "Picture") as Texture2D;
        // The as cast yields null when the cached entry is null or not a byte array, so a photo
        // taken without audio leaves _audioByte null.
        _audioByte = RStepAssistant._Instance.Get_CacheData(RStep.step2_1, "Audio") as byte[];
        Globe.SetUITexureStretch(_PicturePreview, MMUtils._MApp._ViewSize);
        _Rahmen_Sup.Clear();
        _Expression_Sup.Clear();
    }

    public override void BackTo()
    {
        base.BackTo();
    }

    private void OnDisable()
    {
        _Rahmen_Sup._CloseAct -= On_ModelSup_Close;
        _Expression_Sup._CloseAct -= On_ModelSup_Close;
        _Rahmen_Sup._ShowAct -= On_ModelSup_Show;
        _Expression_Sup._ShowAct -= On_ModelSup_Show;
        RStepAssistant._Instance._AudioTran.RecordFinsihed -= OnRecordAudioEnd;
        RStepAssistant._Instance._AudioTran.RecordDelete -= OnRecordAudioDelete;
    }

    /// <summary>
    /// 跳转
    /// </summary>
    public override void OnFinished()
    {
        //保存处理后的图片
        _Expression_Sup.On_Event_Close();
        _Rahmen_Sup.Close();
        Texture2D pic;
        // A chosen frame takes precedence. With a frame and two expressions, the capture is
        // cropped to the first frame object's rect.
        if (_Rahmen_Sup._UnitModelObjList.Count > 0)
        {
            pic = PhotoController.CaptureCamera(_PreviewCamera, Globe.NGUIObjectToRect(_Rahmen_Sup._UnitModelObjList[0].gameObject));
        }
        else if (_Expression_Sup._UnitModelObjList.Count > 0)
        {
            // Expressions only: the camera captures the photo widget's area, so the overlaid
            // expressions are part of the new image.
            pic = PhotoController.CaptureCamera(_PreviewCamera, Globe.NGUIObjectToRect(_PicturePreview.gameObject));
        }
        else
        {
            // No edits: the original texture is passed through without a new capture.
            pic = _PicturePreview.mainTexture as Texture2D;
        }
        // Stored under step2's key, the same key RStep2 uses for its cached results.
        RStepAssistant._Instance.Add_CacheData(RStep.step2, "Picture", pic);
        if (_audioByte != null)
        {
            RStepAssistant._Instance.Add_CacheData(RStep.step2, "Audio", _audioByte);
        }
        base.OnFinished();
    }

    /// <summary>
    /// 保存图片按钮
    /// </summary>
    private void On_BtnSavePicture_Clicked()
    {
        // The output is built with the same three-way choice as OnFinished, but the panels are not
        // closed first.
        if (!_IsSaveed)
        {
            //保存处理后的图片
            Texture2D pic;
            if (_Rahmen_Sup._UnitModelObjList.Count > 0)
            {
                pic = PhotoController.CaptureCamera(_PreviewCamera, Globe.NGUIObjectToRect(_Rahmen_Sup._UnitModelObjList[0].gameObject));
            }
            else if (_Expression_Sup._UnitModelObjList.Count > 0)
            {
                pic = PhotoController.CaptureCamera(_PreviewCamera, Globe.NGUIObjectToRect(_PicturePreview.gameObject));
            }
            else
            {
                pic = _PicturePreview.mainTexture as Texture2D;
            }
            var task = new Task(PhotoController.Instance.SavePictureFileToGallery(pic, delegate
            {
                ShowSupervise._Instance.ShowTip(8);
                _IsSaveed = true;
            }));
        }
        else
        {
            ShowSupervise._Instance.ShowTip(9);
        }
    }

    /// <summary>
    /// 重设所有选择的框及表情
    /// </summary>
    private void On_BtnReset_Clicked()
    {
        // Both selectors are reset together, clearing frames and expressions in one press.
        _Rahmen_Sup.Reset();
        _Expression_Sup.Reset();
    }

    /// <summary>
    /// 相册按钮
    /// </summary>
    public void On_BtnPhotoFrame_Clicked()
    {
        _Expression_Sup.On_Event_Close();
        _Rahmen_Sup.Show();
    }

    /// <summary>
    /// Expression按钮
    /// </summary>
    public void On_BtnExpression_Clicked()
    {
        _Rahmen_Sup.Close();
        _Expression_Sup.Show();
    }

    private void On_ModelSup_Close()
    {
        ShowBottomFunctionTran(true);
    }

    private void On_ModelSup_Show()
    {
        ShowBottomFunctionTran(false);
    }

    /// <summary>
    /// Show and hide the button.
    /// </summary>
    /// <param name="isShow">If set to <c>true</c> is show.</param>
    public void ShowBottomFunctionTran(bool isShow)
    {
        // Keeps the bottom bar and the shared audio button in step with whether a selector panel
        // is open.
        _BottomBtnTranObj.SetActive(isShow);
        RStepAssistant._Instance._AudioTran.ShowAudioBtn(isShow);
    }

    private void OnRecordAudioEnd()
    {
        // Unlike in RStep2, a finished clip here only stores data and does not change whether the
        // step can go forward.
        _audioByte = MicroPhoneInput.getInstance().GetClipData();
    }

    private void OnRecordAudioDelete()
    {
        _audioByte = null;
    }
}
