/*
 * Shows a preview of the marker held by RStepAssistant and lets the user either discard it or save
 * it to the device gallery. MoveTo loads the marker texture and scale into the preview each time
 * the step is entered, and resets the saved flag. The delete button clears the preview and calls
 * Return. The save button starts an asynchronous gallery save whose callback shows tip 8 and sets
 * the flag, so later presses show tip 9 instead.
 */
using UnityEngine;

/// <summary>
/// 设计成绩单
/// </summary>
public class RStep1_2 : RStepSupervise
{
    public UITexture _MarkerPreview;
    public Transform _MarkerbgTran;
    /// <summary>
    /// 删除按钮
    /// </summary>
    public UIButton _Btn_Delete;
    /// <summary>
    /// 保存按钮
    /// </summary>
    public UIButton _Btn_Save;

    // 保存标记
    private bool _IsSaveed;

    public ARScript arScript = new ARScript();

    protected void Start()
    {
        base.Start();
    }

    //类似Awake()供外部调用
    public override void Init()
    {
        base.Init();
        EventDelegate.Set(_Btn_Delete.onClick, On_BtnClearMarker_Clicked);
        EventDelegate.Set(_Btn_Save.onClick, On_BtnSaveMarkerToGallery_Clicked);

        NoviceGuide._NG.ShowGuide(_RStepData.STEP.ToString());
    }

    protected void OnEnable()
    {
        base.OnEnable();
    }

    public override void Refresh()
    {
        base.Refresh();
    }

    public override void MoveTo()
    {
        base.MoveTo();
        _IsSaveed = false;
        _MarkerPreview.mainTexture = RStepAssistant._Instance._Marker.MP;
        Globe.SetUITexureStretch(_MarkerPreview, MMUtils._MApp._ViewSize);
        // The background takes the marker's own scale, so it follows whatever marker is current on
        // entry.
        _MarkerbgTran.localScale = RStepAssistant._Instance._Marker.MPScale;
    }

    public override void BackTo()
    {
        base.BackTo();
    }

    public override void Return()
    {
        base.Return();
    }

    public override void OnFinished()
    {
        base.OnFinished();
    }

    public override void Recovery()
    {
        base.Recovery();
        _MarkerPreview.mainTexture = null;
    }

    private void On_BtnClearMarker_Clicked()
    {
        _MarkerPreview.mainTexture = null;
        // The preview's texture reference is dropped before Return, as Recovery also does.
        Return();
    }

    private void On_BtnSaveMarkerToGallery_Clicked()
    {
        if (!_IsSaveed)
        {
            // The coroutine from SavePictureFileToGallery runs through a Task, and the delegate
            // runs when the save completes.
            var task = new Task(PhotoController.Instance.SavePictureFileToGallery(RStepAssistant._Instance._Marker.MK, delegate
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
}
