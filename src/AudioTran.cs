/*
 * Drives the voice-clip panel: opening and closing the slide-in panel, recording from
 * MicroPhoneInput, playing back, and resetting. A record press starts the microphone and
 * subscribes OnSoundRecordEnd to MicroPhoneInput.RecordEnd. Both release paths unsubscribe it
 * again: the too-short branch directly, the normal branch through OnSoundRecordEnd. Playback
 * starts the clip and a 0.03-second repeating check that stops it once the elapsed time passes
 * RealTime. RecordFinsihed and RecordDelete let the owner react when a clip is made or discarded.
 */
using UnityEngine;

public class AudioTran : MonoBehaviour 
{
	public GameObject _TranObj;	//动画物体

	public GameObject _TipRecordObj;	//物体（背景提示音波）

	public GameObject _PlayObj;		//播放音效组件物体

	public GameObject _RecorderObj;   //录制交互组件物体

	public GameObject _AudioBtnTran;	//音效按钮

	private GameObject _TipObj;

	void Start(){
		// Places the audio button 100 units in from the left edge. With a view width of 1080, x =
		// (1080 - 200) / -2 = -440.
		float x = (MMUtils._MApp._ViewSize.x - 200) / -2;
        _AudioBtnTran.transform.localPosition = new Vector3(x, 100);

		_PlayObj.SetActive (false);

		_RecorderObj.SetActive (true);

		// Start leaves the panel closed, with the recorder shown and the player hidden.
		CloseTran ();
	}

    /// <summary>
    /// 弹出音效界
    /// </summary>
	public void OpenTran(){
		_TranObj.SetActive (true);

		// Restarts every child position tween from its start, so the slide-in plays each time the
		// panel opens.
		TweenPosition[] tps = _TranObj.GetComponentsInChildren<TweenPosition> ();

		foreach (TweenPosition tp in tps) {
			tp.ResetToBeginning();
			tp.PlayForward();
		}
	}
	
    ///关闭音效
	public void CloseTran(){
		_TranObj.SetActive (false);

		PlayRecordTipSprite.Stop ();

        // Closing also stops any playback and cancels the playback check started by
        // OnSoundPlayRecordBtnClicked.
        MicroPhoneInput.getInstance().GetComponent<AudioSource>().Stop();

		CancelInvoke ("OnSoundPlayingRecord");

	}
    
    //显示
	public void ShowAudioBtn(bool active){
		_AudioBtnTran.SetActive (active);

	}
    
    /// <summary>
    /// 重置声音按钮
    /// </summary>
    /// <param name="haveAudio"></param>
	public void SetAudioBtn(bool haveAudio){
		// All four button states get the same sprite, so the button looks the same whether or not
		// it is pressed. The "pressed" sprite marks that a clip exists.
		_AudioBtnTran.GetComponent<UIButton> ().normalSprite = _AudioBtnTran.GetComponent<UIButton> ().hoverSprite = _AudioBtnTran.GetComponent<UIButton> ().pressedSprite = _AudioBtnTran.GetComponent<UIButton> ().disabledSprite =  haveAudio ? "btn_nyinpin_pressed" : "btn_nyinpin_normal";
	}

    /// <summary>
    /// 重置前/置空创建专辑
    /// </summary>
    public void ResetTran()
    {
        // Unlike ResetAndCloseTran, this keeps the panel open and hides the sound-wave tip.
        _PlayObj.SetActive(false);

        _RecorderObj.SetActive(true);

        SetAudioBtn(false);

        _TipRecordObj.SetActive(false);
    }

    /// <summary>
    /// 重置创建
    /// </summary>
    public void ResetAndCloseTran()
    {
        _PlayObj.SetActive(false);

        _RecorderObj.SetActive(true);

        SetAudioBtn(false);

        CloseTran();
    }

    /// <summary>
    /// 重置创建
    /// </summary>
    public void ResetTranAndDontClearAudio()
    {
        // Leaves the audio button sprite unchanged, so it still shows a clip as present.
        _PlayObj.SetActive(false);

        _RecorderObj.SetActive(true);

        CloseTran();
    }

	//开始录音
	public void OnSoundRecordBtnPress(){

		MicroPhoneInput.getInstance().StartRecord();

		// The handler is added on every press and removed in both release paths. Removal with a
		// new delegate works because delegates compare equal by target and method.
		MicroPhoneInput.RecordEnd += new MicroPhoneInput.EventHandler(OnSoundRecordEnd);

		_TipRecordObj.SetActive (true);

	}

    /// <summary>
    /// 结束录音
    /// </summary>
	public void OnSoundRecordBtnRelease(){

        // Recordings under 1 second are discarded: a tip is shown, recording is stopped, the panel
        // is reset, and the handler is removed.
        if (MicroPhoneInput.getInstance().RealTime < 1)
        {
            ShowSupervise._Instance.ShowTip(10);

            try
            {
                MicroPhoneInput.getInstance().StopRecord();
            }
            catch { }

            ResetTran();

            MicroPhoneInput.RecordEnd -= new MicroPhoneInput.EventHandler(OnSoundRecordEnd);
        }
        else
        {
            // Finishes normally only if the microphone is still recording, so nothing runs twice
            // if RecordEnd already handled it.
            if (MicroPhoneInput.getInstance().IsRecording)
            {
                OnSoundRecordEnd();
            }
        }
	
	}

	//录音结束
	public void OnSoundRecordEnd()
	{
        try
        {
            MicroPhoneInput.getInstance().StopRecord();
        }
        catch { }

		_TipRecordObj.SetActive (false);

		_PlayObj.SetActive (true);

		_RecorderObj.SetActive (false);

		SetAudioBtn (true);

		// The label shows the length followed by a double quote. A RealTime of 5 shows 5".
		_PlayObj.transform.FindChild ("time").GetComponent<UILabel> ().text = MicroPhoneInput.getInstance ().RealTime + "\"";

        if (RecordFinsihed != null)
            RecordFinsihed();

        MicroPhoneInput.RecordEnd -= new MicroPhoneInput.EventHandler(OnSoundRecordEnd);
	}

	public SequenceFrame PlayRecordTipSprite; 

	public System.Action RecordFinsihed;

    public System.Action RecordDelete;

	float StartPlayRecordTime;

	//播放录音
	public void OnSoundPlayRecordBtnClicked()
	{
		// If a clip exists and is playing, the press stops it. In every other case, including when
		// no clip is present, playback starts and the end check is scheduled.
		if (MicroPhoneInput.getInstance ().GetComponent<AudioSource> ().clip) {
			if (MicroPhoneInput.getInstance ().GetComponent<AudioSource> ().isPlaying) {

				PlayRecordTipSprite.Stop ();

				MicroPhoneInput.getInstance().GetComponent<AudioSource>().Stop();

				CancelInvoke ("OnSoundPlayingRecord");

			} else {

				StartPlayRecordTime=Time.time;

				PlayRecordTipSprite.Play ();

				MicroPhoneInput.getInstance().PlayRecord();

				InvokeRepeating ("OnSoundPlayingRecord", 0, 0.03f);
			}
		} else {
				
			StartPlayRecordTime=Time.time;
			
			PlayRecordTipSprite.Play ();
			
			MicroPhoneInput.getInstance().PlayRecord();
			
			InvokeRepeating ("OnSoundPlayingRecord", 0, 0.03f);
		}
	
	}

	void OnSoundPlayingRecord(){
		
		// Elapsed time is measured from StartPlayRecordTime; once it exceeds the recorded length,
		// playback, the animation and this repeating check stop.
		if (Time.time - StartPlayRecordTime > MicroPhoneInput.getInstance().RealTime) {

			PlayRecordTipSprite.Stop ();
			
			MicroPhoneInput.getInstance().GetComponent<AudioSource>().Stop();

			CancelInvoke ("OnSoundPlayingRecord");
			
			return;
		}
	}

	public void OnResetRecordBtnClicked(){

		PlayRecordTipSprite.Stop ();

        MicroPhoneInput.getInstance().GetComponent<AudioSource>().Stop();

		_PlayObj.SetActive (false);

		_RecorderObj.SetActive (true);

		SetAudioBtn (false);

        // Tells the owner that the recorded clip was discarded.
        if (RecordDelete != null)
            RecordDelete();
	}
	
}
