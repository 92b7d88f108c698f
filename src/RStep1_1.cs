/*
 * Lets the user frame an album picture inside the cutting box and confirm it as the marker. MoveTo
 * shows the cached marker's full picture (MP), stretched to the view size, and clears the saved
 * flag. OnFinished captures the UI camera's pixels inside the view box, writes them to
 * AlbumMarker.png, and asks ARScript to rate that file. Only a non-zero rating caches a new Album
 * marker under step1 and finishes the step; a zero rating shows a prompt instead. Delete clears
 * the preview and returns, and save copies the box to the gallery.
 */
using UnityEngine;

/***********识别图设置/编辑***********/

public class RStep1_1 : RStepSupervise 
{
	public UITexture _MarkerPreview;
    public UIButton _Btn_Delete;
    public UIButton _Btn_Save;
    private bool _IsSaveed;
    public GameObject _CuttingBox;
    private CuttingBox _CuttingBoxComp;
    public ARScript arScript = new ARScript();

    protected void Start () 
    {
        base.Start();
    }

    public override void Init()
    {
        base.Init();
        _CuttingBoxComp = _CuttingBox.GetComponent<CuttingBox>();
        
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
        // Resets the flag so each visit may save to the gallery again.
        _IsSaveed = false;
        _MarkerPreview.mainTexture = RStepAssistant._Instance._Marker.MP;
        Globe.SetUITexureStretch(_MarkerPreview, MMUtils._MApp._ViewSize);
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
        Texture2D tex = PhotoController.CaptureCamera(RStepAssistant._Instance._UICamera, _CuttingBoxComp._ViewBoxRect);
        // The crop is written to disk first because qualifyImageFile takes a file path. The file
        // is overwritten on every confirm.
        System.IO.File.WriteAllBytes(Application.persistentDataPath + "/AlbumMarker.png", tex.EncodeToPNG());//将重绘后的识别图保存至本地
        if (arScript.qualifyImageFile(Application.persistentDataPath + "/AlbumMarker.png") == 0)
        {
            ShowSupervise._Instance.ShowPromptBox(38, 39, null);
        }
        else
        {
            // This replaces the step1 "Marker" entry cached by RStep1 and keeps that entry's full
            // picture as MP.
            RMarker marker = new RMarker()
            {
                MK = tex,
                MP = RStepAssistant._Instance._Marker.MP,
                MPScale = _CuttingBoxComp._Bg.localScale,//图像的拖拽缩放比例
                MVRect = _CuttingBoxComp._ViewBoxRect,//视野的像素区域
                MHeight = _CuttingBoxComp.Height,
                Type = MarkerSource.Album
            };
            RStepAssistant._Instance.Add_CacheData(RStep.step1, "Marker", marker);
            base.OnFinished();
        }
    }

    public override void Recovery()
    {
        base.Recovery();
        _MarkerPreview.mainTexture = null;
    }

    void On_BtnClearMarker_Clicked()
    {
        _MarkerPreview.mainTexture = null;
        Return();
    }
    void On_BtnSaveMarkerToGallery_Clicked()
    {
        // _IsSaveed only becomes true in the completion callback, after tip 8 is shown. Once it is
        // set, further taps show tip 9 instead.
        if (!_IsSaveed)
        {
            //确认前尚无裁剪后的识别图，保存裁剪框内的图像
            Task task = new Task(PhotoController.Instance.SavePictureFileToGallery(PhotoController.CaptureCamera(RStepAssistant._Instance._UICamera, _CuttingBoxComp._ViewBoxRect), () => { ShowSupervise._Instance.ShowTip(8); _IsSaveed = true; }), true);
        }
        else
        {
            ShowSupervise._Instance.ShowTip(9);
        }
    }
}
