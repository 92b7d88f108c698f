/*
 * Plays back the video recorded in RStep2 and, on finishing, passes its file name to step2's
 * cache. MoveTo loads the file named in the step2_2 cache entry and starts a repeating PlayVideo
 * poll. The poll starts playback once a file name exists and then cancels itself. Refresh and
 * BackTo restart the same poll, and OnDisable stops it.
 */
using UnityEngine;

/// <summary>
/// 录制购物小票视频
/// </summary>
public class RStep2_2 : RStepSupervise
{
    public MediaPlayerCtrl _MediaCtrl;

    private string _videoFileName;

    protected void Start()
    {
        base.Start();
    }

    //类似Awake()供外部调用
    public override void Init()
    {
        base.Init();

        if (RStepAssistant._RType == RSuperviseType.mimi_Camera)
        {
            return;
        } else
        {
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
        InvokeRepeating("PlayVideo", 0.5f, 0.3f);
    }

    public override void MoveTo()
    {
        base.MoveTo();
        // The entry must exist, because ToString on a null entry throws.
        _videoFileName = RStepAssistant._Instance.Get_CacheData(RStep.step2_2, "Video").ToString();
        _MediaCtrl.Load("file:///" + _videoFileName);
        InvokeRepeating("PlayVideo", 0.5f, 0.3f);
    }

    public override void BackTo()
    {
        base.BackTo();
        InvokeRepeating("PlayVideo", 0.5f, 0.3f);
    }

    private void OnDisable()
    {
        CancelInvoke("PlayVideo");
    }

    /// <summary>
    /// Runs every 0.3 s after a 0.5 s delay, and keeps polling while no file name is set.
    /// </summary>
    private void PlayVideo()
    {
        if (!string.IsNullOrEmpty(_videoFileName))
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                // On iPhone the player is rotated 90 degrees before it starts.
                _MediaCtrl.isRotate_R = 90;
            }
            _MediaCtrl.Play();
            _MediaCtrl.Resize();
            // Cancelled after the first start, so each scheduling plays once.
            CancelInvoke("PlayVideo");
        }
    }

    public override void OnFinished()
    {
        RStepAssistant._Instance.Add_CacheData(RStep.step2, "Video", _videoFileName);
        base.OnFinished();
    }
}
