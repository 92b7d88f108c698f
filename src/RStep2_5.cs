/*
 * Preview step that shows the marker and can record a fresh voice clip; on finish it stores that
 * audio and, when no marker exists yet, a screenshot of the camera as the marker.
 */
using UnityEngine;

/// <summary>
/// 预览：识别图和内容，可再录一段语音
/// </summary>
public class RStep2_5 : RStepSupervise
{
    /// <summary>
    /// 识别图预览
    /// </summary>
    public UITexture _MarkerPreview;

    private byte[] _audioByte = null;

    public override void Refresh()
    {
        base.Refresh();
        // Each refresh drops any clip from an earlier visit; the handlers are removed again in
        // OnDisable.
        _audioByte = null;
        RStepAssistant._Instance._AudioTran.RecordFinsihed += OnRecordAudioEnd;
        RStepAssistant._Instance._AudioTran.RecordDelete += OnRecordAudioDelete;
    }

    private void OnDisable()
    {
        RStepAssistant._Instance._AudioTran.RecordFinsihed -= OnRecordAudioEnd;
        RStepAssistant._Instance._AudioTran.RecordDelete -= OnRecordAudioDelete;
    }

    public override void MoveTo()
    {
        base.MoveTo();
        RMarker marker = RStepAssistant._Instance._Marker;
        // Cropped marker first, full photo otherwise.
        _MarkerPreview.mainTexture = marker.MK != null ? marker.MK : marker.MP;
    }

    /// <summary>
    /// 下一步：填写标题、@好友和地址
    /// </summary>
    public override void OnFinished()
    {
        // Only a new recording replaces the assistant's audio; with none, earlier audio is kept.
        if (_audioByte != null)
        {
            RStepAssistant._Instance._Audio = _audioByte;
        }
        //传音城市：识别图是此时摄像头拍到的画面
        RMarker marker = RStepAssistant._Instance._Marker;
        if (marker.MK == null && marker.MP == null)
        {
            marker.MK = PhotoController.CaptureCamera(MimiCamera.mimiCamera.ThisCamera, new Rect(0, 0, Screen.width, Screen.height));
            marker.Type = MarkerSource.Caputre;
            // RMarker is a struct, so the edited copy must be written back.
            RStepAssistant._Instance._Marker = marker;
        }
        _RStepData.NextStep = RStep.step3;
        base.OnFinished();
    }

    private void OnRecordAudioEnd()
    {
        _audioByte = MicroPhoneInput.getInstance().GetClipData();
    }

    private void OnRecordAudioDelete()
    {
        _audioByte = null;
    }
}
