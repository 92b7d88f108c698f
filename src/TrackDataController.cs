using UnityEngine;
using thelab.mvc;
using System;
using mimi;
using Cartoonishly;
using MovieTexture = MMT.MobileMovieTexture;
/// <summary>
/// Drives one piece of tracked AR content (audio, model, video, picture or carved image) in
/// response to tracking events. One of the two InitTrackData overloads binds either an image-marker
/// or a location-based trackable and subscribes OnTracking. It then calls Init, which configures
/// gesture control by content type, starts the initial playback state and records the starting
/// local pose for reset. OnTracking shows, resumes or plays content when the target is found, and
/// hides or pauses it when the target is lost. It skips work outside an activity's time window,
/// before the track data is ready, or while the AR view is in the Full state. Videos can be lifted
/// to the camera for full view and returned to the trackable.
/// </summary>
public class TrackDataController : MonoBehaviour {

    [HideInInspector]
    public GameObject _DataObj;
    /// <summary>
    /// Only one of these two trackables is set per instance; _IsLBSMimi selects which one the other
    /// methods use.
    /// </summary>
    TrackableScript _TrackScript;
    LBSTrackableScript _LBSTrackScript;
    AudioSource _AS;
    MediaPlayerCtrl _MPC;
    MovieTexture _MMT;

    Vector3 _initPos;
    Vector3 _initSca;
    Quaternion _initQua;
    /// <summary>
    /// A value of -1 means either not initialised or disabled after an activity time check failed;
    /// OnTracking ignores all events while it is -1.
    /// </summary>
    int _TrackIndex = -1;
    public MimiContentType _Type = MimiContentType.Audio;
    string CurrentTrackName = string.Empty;

    SequenceFrame PlayRecordTipSprite;
    GameObject _PlayBtn;

    bool _IsLBSMimi = false;
    bool _IsActivityMimi = false;
    bool _IsMMCamera = false;
    ARMParameter _ARParm;

    MiPackageContent _MiPack;

    /// <summary>
    /// Set by PlayAudio from Time.time and compared against the clip length by
    /// OnSoundPlayingRecord.
    /// </summary>
    float StartPlayRecordTime;

    GameObject ARAudioObj;
    SequenceFrame ARPlayRecordTipSprite;
    /// <summary>
    /// Unsubscribes from whichever trackable was bound, so its tracking event no longer calls into
    /// this destroyed component.
    /// </summary>
    void OnDestroy()
    {
        if (_TrackScript)
            _TrackScript._OnTrack -= OnTracking;
        if (_LBSTrackScript)
            _LBSTrackScript._OnTrack -= OnTracking;
        if (_MPC)
            _MPC.UnLoad();
        if (_AS)
            _AS.clip = null;
    }

    /// <summary>
    /// Overload for location-based targets. _IsLBSMimi is set before Init because Init reads it to
    /// pick the trackable and branch behaviour.
    /// </summary>
    public void InitTrackData(int trackIndex,LBSTrackableScript trackScript,MimiContentType type)
    {
        _Type = type;
        _TrackIndex = trackIndex;
        _LBSTrackScript = trackScript;
        _LBSTrackScript._OnTrack += OnTracking;
        _IsLBSMimi = true;
        Init();
    }

    /// <summary>
    /// Overload for image-marker targets; _IsLBSMimi keeps its default false.
    /// </summary>
    public void InitTrackData(int trackIndex,TrackableScript trackScript,MimiContentType type)
    {
        _Type = type;
        _TrackIndex = trackIndex;
        _TrackScript = trackScript;
        _TrackScript._OnTrack += OnTracking;
        Init();
    }

    /// <summary>
    /// Requires the AR parameter to be ready. _TrackIndex must be a valid index into both
    /// MPack.Content and _ARTrackObjData.
    /// </summary>
    void Init()
    {
        _ARParm = ARSupervise._Instance._ARMParameter;
        _IsActivityMimi = MMTypeSupervise.IsActivity(_ARParm.MMType);
        _IsMMCamera = MMTypeSupervise.IsMMCamera(_ARParm.MMType);

        _MiPack = _ARParm.MPack.Content[_TrackIndex];
        var tranCtrl = gameObject.AddComponent<TranObjCtrl>();
        tranCtrl._Type = _Type;
        // Tracking state is sampled once here and used by the per-type setup below.
        bool istracking = _IsLBSMimi ? _LBSTrackScript._ThisTracking : _TrackScript._ThisTracking;
        switch (_Type)
        {
            case MimiContentType.Audio:
            case MimiContentType.Mp3Audio:
                tranCtrl._Drag = false;
                tranCtrl._Rotate = false;
                tranCtrl._Zoom = false;

                _AS = gameObject.GetComponent<AudioSource>();
                PlayRecordTipSprite = _AS.GetComponentInChildren<SequenceFrame>();
                // The label shows the clip length rounded up to whole seconds; for example, a 4.2
                // s clip shows 5 followed by a quote mark. An AudioSource with a clip is required.
                PlayRecordTipSprite.GetComponentInChildren<UILabel>().text = Mathf.Ceil(_AS.clip.length) + "\"";
                // Audio starts at initialisation whether or not the target is currently tracked.
                PlayAudio();
                break;
            case MimiContentType.Model:
                
                // For location-based models, gestures are disabled unless it is an activity. For
                // image-marker models, the reset button is shown only if the target is already
                // tracked.
                if (_IsLBSMimi)
                {
                    if (!_IsActivityMimi)
                    {
                        tranCtrl._Drag = false;
                        tranCtrl._Rotate = false;
                        tranCtrl._Zoom = false;
                    }
                }
                else
                {
                    if(istracking)
                        ARUI_Sup._ARUISup.SetResetBtn(true, OnResetBtnClicked);
                }
                // Init assigns _DataObj only for models. In the other branches it is toggled only
                // if it was already assigned from outside, since the field is public.
                _DataObj = ARSupervise._Instance._ARTrackObjData[_TrackIndex].DataObj["model"];
                _DataObj.GetComponent<Model_Controller>().ShowGUI = false;
                tranCtrl.SetTrigger(true, null);
                break;
            case MimiContentType.Video:
            case MimiContentType.ARVideo:
                tranCtrl._Zoom = false;
                tranCtrl._Drag = false;
                tranCtrl._Rotate = false;
                tranCtrl.SetTrigger(true, null);
                _MPC = GetComponentInChildren<MediaPlayerCtrl>();
                _PlayBtn = transform.FindChild("playbtn").gameObject;
                _PlayBtn.SetActive(false);
                if (_DataObj)
                    _DataObj.SetActive(_IsLBSMimi?_LBSTrackScript._ThisTracking:_TrackScript._ThisTracking);
                break;
            case MimiContentType.ARPicture:
            case MimiContentType.Picture:
                tranCtrl._Drag = false;
                tranCtrl._Rotate = false;
                // Pictures get no gestures and no trigger at all.
                tranCtrl._Trigger = false;
                tranCtrl._Zoom = false;
                break;
            case MimiContentType.CarveImage:
                tranCtrl._Zoom = false;
                tranCtrl._Drag = false;
                tranCtrl._Rotate = false;
                tranCtrl.SetTrigger(true, null);

                _MMT = GetComponentInChildren<MovieTexture>();
                _AS = GetComponentInChildren<AudioSource>();
                // A carved image starts playing only if tracked; otherwise both the movie texture
                // and its audio are paused.
                if (istracking)
                {
                    _AS.Play();
                }
                else
                {
                    _MMT.Pause = true;
                    _AS.Pause();
                }
                _PlayBtn = transform.FindChild("playbtn").gameObject;
                _PlayBtn.SetActive(false);
                
                if (_DataObj)
                    _DataObj.SetActive(istracking);
                break;
            default:
                break;
        }
        if (_IsLBSMimi)
        {
            // For tracked location-based content, the reset button restores this object's initial
            // pose and also resets the trackable's position.
            if(_LBSTrackScript._ThisTracking)
                ARUI_Sup._ARUISup.SetResetBtn(true, () =>
                {
                    OnResetBtnClicked();
                    _LBSTrackScript.OnResetPos();
                });
        }
        // Captured after the type setup; OnResetBtnClicked returns the object to this pose.
        _initPos = transform.localPosition;
        _initQua = transform.localRotation;
        _initSca = transform.localScale;
    }

    /// <summary>
    /// The guards run in this order: the uninitialised or disabled index, then the activity time
    /// window (only on found), then track-data readiness.
    /// </summary>
    public void OnTracking(bool isTracked,string trackName)
    {
        if (_TrackIndex == -1)
            return;
        //判断时间
        if (isTracked && _IsActivityMimi)//是否是活动
        {//是否在活动时间内
            // A result of 1 from IsExpired counts as outside the activity window. Setting
            // _TrackIndex to -1 then ignores every later event for this object.
            bool isInRange = MMUtils._MTime.IsExpired(System.DateTime.Now, _MiPack.StartTime, _MiPack.EndTime) != 1;
            if (!isInRange)
            {
                _TrackIndex = -1;
                return;
            }
        }
        // Events are ignored until the shared track data for this index reports state 1.
        if (ARSupervise._Instance._ARTrackObjData[_TrackIndex].InitTrackDataState != 1)
            return;

        if (isTracked)
        {
            switch (_Type)
            {
                case MimiContentType.Audio:
                case MimiContentType.Mp3Audio:
                    // In the Full tracking state, found events are ignored for audio, models,
                    // pictures and carved images; videos instead leave full view (see
                    // OnVideoFull(false) below).
                    if (ARSupervise._Instance.TrackState == TrackingState.Full)
                        return;
                    // Audio restarts only when its object was hidden, so repeated found events do
                    // not restart playback.
                    if (!_DataObj.activeSelf)
                    {
                        _DataObj.SetActive(true);
                        PlayAudio();
                    }
                    break;
                case MimiContentType.Model:
                    if (ARSupervise._Instance.TrackState == TrackingState.Full)
                        return;

                    if (_DataObj)
                    {
                        // A found model re-enables all children. A lost model hides every child
                        // except one named "Model", so the model itself stays visible.
                        for (int i = 0; i < _DataObj.transform.childCount; i++)
                        {
                            _DataObj.transform.GetChild(i).gameObject.SetActive(true);
                        }
                    }

                    if(!_IsLBSMimi)
                        ARUI_Sup._ARUISup.SetResetBtn(true, OnResetBtnClicked);
                    gameObject.GetComponent<Model_Controller>().ShowGUI = false;
                    gameObject.GetComponent<Model_Controller>().Play();
                    break;
                case MimiContentType.Video:
                case MimiContentType.ARVideo:
                    _PlayBtn.SetActive(false);
                    if (!_DataObj.activeSelf)
                        _DataObj.SetActive(true);
                    if (_MPC.GetCurrentState() != MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING)
                        _MPC.Play();
                    if (ARSupervise._Instance.TrackState == TrackingState.Full)
                        OnVideoFull(false);
                    break;
                case MimiContentType.ARPicture:
                case MimiContentType.Picture:
                    if (ARSupervise._Instance.TrackState == TrackingState.Full)
                        return;
                    
                    if (!_DataObj.activeSelf)
                        _DataObj.SetActive(true);
                    break;
                case MimiContentType.CarveImage:
                    if (ARSupervise._Instance.TrackState == TrackingState.Full)
                        return;

                    _PlayBtn.SetActive(false);
                    _MMT.Pause = false;
                    _AS.Play();
                    
                    break;
                default:
                    break;
            }
            // For location-based targets, the reset button is shown with the trackable's reset on
            // found and hidden on loss.
            if (_IsLBSMimi)
                ARUI_Sup._ARUISup.SetResetBtn(true, _LBSTrackScript.OnResetPos);
        }
        else
        {
            switch (_Type)
            {
                case MimiContentType.Audio:
                case MimiContentType.Mp3Audio:
                    _AS.Stop();
                    if (_DataObj)
                        _DataObj.SetActive(false);
                    break;
                case MimiContentType.Video:
                case MimiContentType.ARVideo:
                    // Losing a video while in the Full state moves it to full view on the camera
                    // instead of pausing, so playback continues.
                    if (ARSupervise._Instance.TrackState == TrackingState.Full)
                    {
                        OnVideoFull(true);
                    }
                    else
                    {
                        if (_MPC.GetCurrentState() == MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING)
                            _MPC.Pause();
                        if (_DataObj)
                            _DataObj.SetActive(false);
                    }
                    break;
                case MimiContentType.Model:
                    if (!_IsLBSMimi)
                        ARUI_Sup._ARUISup.SetResetBtn(false, OnResetBtnClicked);
                    gameObject.GetComponent<Model_Controller>().Pause();
                    if (_DataObj)
                    {
                        for (int i = 0; i < _DataObj.transform.childCount; i++)
                        {
                            if (_DataObj.transform.GetChild(i).gameObject.name != "Model")
                                _DataObj.transform.GetChild(i).gameObject.SetActive(false);
                        }
                    }
                    break;
                case MimiContentType.CarveImage:
                    _MMT.Pause = true;
                    _AS.Pause();
                    break;
                default:
                    if (_DataObj)
                        _DataObj.SetActive(false);
                    break;
            }
            if (_IsLBSMimi)
                ARUI_Sup._ARUISup.SetResetBtn(false, _LBSTrackScript.OnResetPos);
        }
    }

    /// <summary>
    /// Toggles playback: a press while playing pauses, rewinds to 0 and stops the tip animations
    /// and the polling.
    /// </summary>
    public void OnPlayAudioBtnClicked()
    {
        if (!_AS.isPlaying)
        {
            PlayAudio();
        }
        else
        {
            _AS.Pause();
            _AS.time = 0;
            CancelInvoke("OnSoundPlayingRecord");
            PlayRecordTipSprite.Stop();
            if (ARAudioObj)
                ARPlayRecordTipSprite.Stop();
        }
    }

    /// <summary>
    /// Records the start time and polls every 0.03 s. Any earlier repeat is cancelled first so only
    /// one poll runs.
    /// </summary>
    private void PlayAudio()
    {
        StartPlayRecordTime = Time.time;
        _AS.Play();
        PlayRecordTipSprite.Play();
        if (ARAudioObj)
            ARPlayRecordTipSprite.Play();
        CancelInvoke("OnSoundPlayingRecord");
        InvokeRepeating("OnSoundPlayingRecord", 0, .03f);
    }

    void OnSoundPlayingRecord()
    {
        // Uses elapsed time since PlayAudio, not the AudioSource position. For example, if play
        // started at 10 s with a 3 s clip, the animations stop on the first poll after 13 s.
        if (Time.time - StartPlayRecordTime > _AS.clip.length)
        {
            PlayRecordTipSprite.Stop();
            if (ARAudioObj)
                ARPlayRecordTipSprite.Stop();
            CancelInvoke("OnSoundPlayingRecord");
            return;
        }
    }

    /// <summary>
    /// Requires _AS to hold a clip, so it must come after Init for audio content. Triggering the
    /// extra AR object toggles playback like the button.
    /// </summary>
    public void Set_ARAudio(GameObject arAudioObj)
    {
        ARAudioObj = arAudioObj;
        ARPlayRecordTipSprite = ARAudioObj.GetComponentInChildren<SequenceFrame>();
        ARPlayRecordTipSprite.GetComponentInChildren<UILabel>().text = Mathf.Ceil(_AS.clip.length) + "\"";
        ARAudioObj.GetComponent<TranObjCtrl>().SetTrigger(true, obj =>
            {
                OnPlayAudioBtnClicked();
            });
    }

    /// <summary>
    /// Toggles the carved image's movie and audio, or the media player otherwise. The play button
    /// is visible only while paused.
    /// </summary>
    public void OnVideoTrigger()
    {
        if (_Type == MimiContentType.CarveImage)
        {
            if (_MMT.IsPlaying)
            {
                _MMT.Pause = true;
                _AS.Pause();
                _PlayBtn.SetActive(true);
            }
            else
            {
                _MMT.Pause = false;
                _AS.Play();
                _PlayBtn.SetActive(false);
            }
        }
        else
        {
            if (_MPC.GetCurrentState() != MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING)
            {
                _MPC.Play();
                _PlayBtn.SetActive(false);
            }
            else
            {
                _MPC.Pause();
                _PlayBtn.SetActive(true);
            }
        }
    }

    private void OnVideoAngelSwap()
    {
        // Each call turns the object by -90 degrees about its z axis.
        transform.Rotate(new Vector3(0, 0, -90));
    }

    private void OnVideoFull(bool full)
    {
        if (full)
        {
            // Setting transform.parent keeps the world pose, so the localPosition read next is in
            // camera space.
            transform.parent = MimiCamera.mimiCamera.cam.transform;

            Vector3 from = transform.localPosition;
            float zdis = transform.localPosition.z;
            // The field size at the object's camera depth becomes the x and y scale, so the video
            // fills the view at that distance; z stays 1.
            float scale = ARSupervise._Instance.GetCameraFieldSize(zdis);

            TweenPosition tp = gameObject.GetComponent<TweenPosition>();
            if (tp == null)
                tp = gameObject.AddComponent<TweenPosition>();
            tp.ResetToBeginning();
            tp.from = from;
            // Moves to the view centre at the same depth over 1 s, while the scale tween below
            // runs for the same time.
            tp.to = new Vector3(0, 0, zdis);
            tp.duration = 1;
            tp.PlayForward();

            TweenScale ts = gameObject.GetComponent<TweenScale>();
            if (ts == null)
                ts = gameObject.AddComponent<TweenScale>();
            ts.ResetToBeginning();
            ts.from = transform.localScale;
            ts.to = new Vector3(scale, scale, 1f);
            ts.duration = 1;
            ts.PlayForward();

            transform.localRotation = Quaternion.Euler(Vector3.zero);
            var vRenderers = GetComponentsInChildren<Renderer>();
            foreach (var vRenderer in vRenderers)
            {
                vRenderer.enabled = true;
            }
            ARUI_Sup._ARUISup.On_BtnCloseVideo_Show(true);
        }
        else
        {
            // Leaving full view reparents to the bound trackable and restores the identity local
            // pose.
            transform.parent = _IsLBSMimi ? _LBSTrackScript.transform : _TrackScript.transform;

            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.Euler(Vector3.zero);
            transform.localScale = Vector3.one;

            ARUI_Sup._ARUISup.On_BtnCloseVideo_Show(false);
        }        
    }

    /// <summary>
    /// Pauses if playing, snaps back onto the trackable and disables all child renderers;
    /// OnVideoFull(true) turns them back on.
    /// </summary>
    public void OnVideoClose()
    {
        if (_MPC.GetCurrentState() == MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING)
            _MPC.Pause();

        transform.parent = _IsLBSMimi ? _LBSTrackScript.transform : _TrackScript.transform;
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.Euler(Vector3.zero);
        transform.localScale = Vector3.one;

        var vRenderers = GetComponentsInChildren<Renderer>();
        foreach (var vRenderer in vRenderers)
        {
            vRenderer.enabled = false;
        }
    }

    /// <summary>
    /// Restores the pose captured at the end of Init.
    /// </summary>
    public void OnResetBtnClicked()
    {
        transform.localPosition = _initPos;
        transform.localRotation = _initQua;
        transform.localScale = _initSca;
    }
}
