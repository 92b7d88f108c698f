/*
 * Drives the capture step: a short tap on the capture button takes a still picture, and holding it
 * past half a second records a video. An optional voice clip from the shared audio control is
 * attached to whichever result moves on. Press schedules ToRecord after 0.5 s. Release either
 * stops a running recording or cancels the scheduled call and takes a photo. Each outcome caches
 * its data in RStepAssistant and calls the private OnFinished overload, which sets NextStep before
 * the base transition. Audio events are added in Refresh and removed in OnDisable, so each Refresh
 * should be paired with a disable to keep one handler each.
 */
using System;
using UnityEngine;

/// <summary>
/// 拍视频
/// </summary>
public class RStep2 : RStepSupervise
{
    public RecorderController _Recorder;
    /// <summary>
    /// 切换摄像头 
    /// </summary>
    public UIButton _Btn_SwapCam;
    /// <summary>
    /// 选择model
    /// </summary>
    public UIButton _Btn_Model;
    /// <summary>
    /// 摄像冲
    /// </summary>
    public UIEventTrigger _Btn_Capture;

    private byte[] _audioByte = null;
    /// <summary>
    /// Compared with Time.time on release to tell a tap (0.5 s or less) from a hold.
    /// </summary>
    private float btnRecordPressTime;//记录按下RecordButton的时间
    /// <summary>
    /// False in mimi_Camera mode. EnableOtherBtn ANDs it in, so the audio and model buttons stay
    /// hidden there even when the other buttons are re-enabled.
    /// </summary>
    private bool ShowOtherBtn = true;

    protected void Start()
    {
        base.Start();
    }

    //类似Awake()供外部调用
    public override void Init()
    {
        base.Init();
        EventDelegate.Set(_Btn_SwapCam.onClick, On_BtnSwitchCamera_Clicked);
        EventDelegate.Set(_Btn_Capture.onPress, On_BtnRecordVideo_Press);
        EventDelegate.Set(_Btn_Capture.onRelease, On_BtnRecordVideo_Release);

        if (RStepAssistant._RType == RSuperviseType.mimi_Camera)
        {
            ShowOtherBtn = false;
            _Btn_Model.gameObject.SetActive(false);
        }
        else
        {
            EventDelegate.Set(_Btn_Model.onClick, On_BtnModel_Clicked);
            _Btn_Model.gameObject.SetActive(MMUtils._MApp._IsEnableModel);

            NoviceGuide._NG.ShowGuide(_RStepData.STEP.ToString());
        }
    }


    protected void OnEnable()
    {
        base.OnEnable();
    }

    public override void Refresh()
    {
        base.Refresh();
        _audioByte = null;
        // Assigned with = so repeated Refresh calls replace this callback instead of stacking it,
        // unlike the += audio events below.
        _Recorder.RecordFinshed = OnRecordFinshed;
        RStepAssistant._Instance._AudioTran.RecordFinsihed += OnRecordAudioEnd;
        RStepAssistant._Instance._AudioTran.RecordDelete += OnRecordAudioDelete;
    }

    private void OnDisable()
    {
        RStepAssistant._Instance._AudioTran.RecordFinsihed -= OnRecordAudioEnd;
        RStepAssistant._Instance._AudioTran.RecordDelete -= OnRecordAudioDelete;
    }

    public override void OnFinished()
    {
        // With no recorded clip the default finish does nothing. With one, the clip is cached
        // under step2 and the flow goes to step2_5.
        if (_audioByte == null) { return; }
        RStepAssistant._Instance.Add_CacheData(RStep.step2, "Audio", _audioByte);
        OnFinished(RStep.step2_5);
    }

    private void OnFinished(RStep tostep)
    {
        _RStepData.NextStep = tostep;
        base.OnFinished();
    }

    public override void MoveTo()
    {
        // Cleared on entry and on return. In this class only EnableGo(true) in OnRecordAudioEnd
        // turns it back on, once a clip exists.
        _IsAllowGo = false;
        base.MoveTo();
    }

    public override void BackTo()
    {
        _IsAllowGo = false;
        base.BackTo();
    }

    /// <summary>
    /// 选择模型
    /// </summary>
    private void On_BtnModel_Clicked()
    {
        // A recorded clip is carried forward to the model-selection step if one exists.
        if (_audioByte != null)
        {
            RStepAssistant._Instance.Add_CacheData(RStep.step2_3, "Audio", _audioByte);
        }
        OnFinished(RStep.step2_3);
    }

    /// <summary>
    /// 切换摄像头
    /// </summary>
    private void On_BtnSwitchCamera_Clicked()
    {
        MimiCamera.mimiCamera.ThisCamera.GetComponentInChildren<RecorderHelper>().switchCamera();
    }

    /// <summary>
    /// 开始录制
    /// </summary>
    private void On_BtnRecordVideo_Press()
    {
        btnRecordPressTime = Time.time;
        // Because of the delay, a press released within 0.5 s never starts recording; the release
        // path cancels this pending call.
        Invoke("ToRecord", 0.5f);
    }

    private void ToRecord()
    {
        // In mimi_Camera mode, the current full-screen camera frame is also cached under step2 as
        // a capture-type marker before recording starts.
        if (RStepAssistant._RType == RSuperviseType.mimi_Camera)
        {
            Texture2D mk = PhotoController.CaptureCamera(MimiCamera.mimiCamera.ThisCamera, new Rect(0, 0, Screen.width, Screen.height));
            RMarker marker;
            marker = new RMarker()
            {
                MK = mk,
                Type = MarkerSource.Caputre
            };
            RStepAssistant._Instance.Add_CacheData(RStep.step2, "Marker", marker);
        }

        _Recorder.StartToRecord();

        //隐藏按钮
        EnableOtherBtn(false);
    }

    /// <summary>
    /// 结束录制
    /// </summary>
    private void On_BtnRecordVideo_Release()
    {
        // Example: pressed at t=3.0 and released at 3.8 gives 0.8 > 0.5, so recording stops and
        // OnRecordFinshed later moves to step2_2. Released at 3.3, the tap branch runs.
        if (Time.time - btnRecordPressTime > 0.5f)
        {
            //显示按钮
            EnableOtherBtn(true);
            _Recorder.StopRecord();
        }
        else
        {
            CancelInvoke("ToRecord");
            // In mimi_Camera mode a tap only cancels the pending recording. No photo is taken, and
            // the buttons were never hidden because ToRecord did not run.
            if (RStepAssistant._RType == RSuperviseType.mimi_Camera) { return; }
            //显示按钮
            EnableOtherBtn(true);
            Texture2D pic = PhotoController.CaptureCamera(MimiCamera.mimiCamera.ThisCamera, new Rect(0, 0, Screen.width, Screen.height));
            // The photo and any clip are cached under step2_1 for the photo-editing step to read
            // on entry.
            RStepAssistant._Instance.Add_CacheData(RStep.step2_1, "Picture", pic);
            if (_audioByte != null)
            {
                RStepAssistant._Instance.Add_CacheData(RStep.step2_1, "Audio", _audioByte);
            }
            OnFinished(RStep.step2_1);
        }
    }

    /// <summary>
    /// 录制视频Callback
    /// </summary>
    /// <param name="filename"></param>
    /// <param name="orien"></param>
    private void OnRecordFinshed(string filename, int orien)
    {
        //显示按钮
        EnableOtherBtn(true);
        // The recorder's file name is cached under step2_2, where the playback step loads it.
        RStepAssistant._Instance.Add_CacheData(RStep.step2_2, "Video", filename);
        OnFinished(RStep.step2_2);
    }

    private void EnableOtherBtn(bool enable)
    {
        // The camera-swap button follows enable alone. The audio and model buttons also need
        // ShowOtherBtn, and the model button needs the app's model flag as well.
        RStepAssistant._Instance._AudioTran.ShowAudioBtn(enable && ShowOtherBtn);
        _Btn_SwapCam.gameObject.SetActive(enable);
        _Btn_Model.gameObject.SetActive(enable && ShowOtherBtn && MMUtils._MApp._IsEnableModel);
    }

    private void OnRecordAudioEnd()
    {
        // Clip data is read from the microphone singleton when recording ends, and it unlocks
        // going forward.
        _audioByte = MicroPhoneInput.getInstance().GetClipData();
        EnableGo(true);
    }

    private void OnRecordAudioDelete()
    {
        _audioByte = null;
        EnableGo(false);
    }
}
