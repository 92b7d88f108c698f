/*
 * Runs a step-by-step capture flow whose history is a stack of RStep values. Each step's
 * RStepSupervise in _RStepSup is found by its _RStepData.STEP. NextStep closes the step on top of
 * the stack, then pushes and opens that step's NextStep. LastStep pops the current step and
 * reopens the one below it, or leaves to the main screen when nothing is left. Supervisors report
 * completion through On_Supervise_Finished, which copies values from per-step caches into the
 * shared _RData through the properties at the end, then moves forward or back. The static _RType
 * must be set before Start, because it changes the first step, the cameras and the progress bar.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

/// <summary>
/// 捕获步 类型
/// </summary>
public enum RSuperviseType {
    /// <summary>
    /// 普通流程
    /// </summary>
    normal,

    /// <summary>
    /// 传音城市
    /// 跳过记录进入界面
    /// </summary>
    mimi_LBS,

    /// <summary>
    /// 传音绘旅
    /// </summary>
    mimi_Camera
}

/// <summary>
/// 捕获步 辅助器
/// </summary>
public class RStepAssistant : MonoBehaviour {
    /// <summary>
    /// 单例
    /// </summary>
    public static RStepAssistant _Instance = null;

    /// <summary>
    /// 捕获步 类型
    /// </summary>
    public static RSuperviseType _RType = RSuperviseType.normal;

    /// <summary>
    /// 亮的颜色 保存编辑的颜色
    /// </summary>
    private Color _stepSColor = new Color(140 / 255f, 30 / 255f, 221 / 255f);

    /// <summary>
    /// 暗的颜色 重置颜色
    /// </summary>
    private Color _stepHColor = Globe.AppNGrayColor;

    /// <summary>
    /// 捕获流程 数据存储
    /// </summary>
    private RData _RData = new RData();

    /// <summary>
    /// 返回键
    /// </summary>
    public UIButton _Btn_Last;

    /// <summary>
    /// 下一步按键
    /// </summary>
    public UIButton _Btn_Next;

    /// <summary>
    /// 捕获步 提示层文本控件
    /// </summary>
    public UILabel _StepTip;

    /// <summary>
    /// 步骤进度条
    /// </summary>
    public Transform _StepNumTran;

    /// <summary>
    /// UI捕获摄像机
    /// </summary>
    public Camera _UICamera;

    /// <summary>
    /// 语音控制器
    /// </summary>
    public AudioTran _AudioTran;

    /// <summary>
    /// 当前步骤
    /// </summary>
    private RStepSupervise _currentSup;

    /// <summary>
    /// 捕获步 监管者
    /// </summary>
    public List<RStepSupervise> _RStepSup;

    /// <summary>
    /// 捕获步 栈
    /// </summary>
    private Stack _RStack = new Stack();

    /// <summary>
    /// 将要显示下一步骤按钮的步骤
    /// </summary>
    private List<RStep> _ShowNextBtnStep = new List<RStep>() {
        RStep.step1_1,
        RStep.step1_2,
        RStep.step2,
        RStep.step2_1,
        RStep.step2_2,
        RStep.step2_3,
        RStep.step2_5,
    };

    /// <summary>
    /// 将要显示语音按钮的步骤
    /// </summary>
    private List<RStep> _ShowAudioBtnStep = new List<RStep>() {
        RStep.step2,
        RStep.step2_1,
        RStep.step2_4,
        RStep.step2_5,
    };

    /// <summary>
    /// Set in Awake because each supervisor's Init reads _Instance to hook up
    /// On_Supervise_Finished.
    /// </summary>
    void Awake() {
        _Instance = this;
    }

    // Use this for initialization
    void Start() {
        // Init pushes and opens the first step, so _currentSup is set before either button handler
        // can run.
        Init();
        MMUtils._MApp.CheckEnableModel();
    }

    void OnDestroy() {
        Recovery();
    }

    /// <summary>
    /// 初始化
    /// </summary>
    private void Init() {
        // For the city and camera variants, step1 opens no camera and step2_5 opens the record
        // camera. Both steps must exist in _RStepSup, or Find returns null and this line throws.
        if (_RType != RSuperviseType.normal) {
            _RStepSup.Find(o => { return o._RStepData.STEP == RStep.step1; })._RStepData.Cam = MimiCamera.CameraType.None;

            _RStepSup.Find(o => { return o._RStepData.STEP == RStep.step2_5; })._RStepData.Cam = MimiCamera.CameraType.RECORD;
        }

        // The camera variant clears the audio list, so the audio button never shows. It also hides
        // the first progress marker and renumbers the rest.
        if (_RType == RSuperviseType.mimi_Camera) {
            _ShowAudioBtnStep.Clear();

            //屏蔽照片
            for (int i = 0; i < _StepNumTran.childCount; i++) {
                if (i == 0) {
                    _StepNumTran.GetChild(i).gameObject.SetActive(false);
                } else {
                    _StepNumTran.GetChild(i).GetComponentInChildren<UILabel>().text = i.ToString();
                    // Markers are laid out 50 units apart starting at x = -25. For example, child
                    // 1 goes to -25, child 2 to 25 and child 3 to 75.
                    _StepNumTran.GetChild(i).localPosition = new Vector3(-25 + 50 * (i - 1), 0.0f);
                }
            }
        }

        // The stack is empty here, so NextStep only pushes and opens the starting step.
        NextStep();

        EventDelegate.Set(_Btn_Last.onClick, On_ReturnBtn_Clicked);
        EventDelegate.Set(_Btn_Next.onClick, On_NextBtn_Clicked);
    }

    /// <summary>
    /// 执行捕获步骤
    /// </summary>
    /// <param name="step">目标步骤</param>
    /// <param name="isActive">是否激活</param>
    /// <param name="isFront">是否正向</param>
    private void ExecuteStep(RStep step, bool isActive, bool isFront) {
        RStepSupervise rss = _RStepSup.Find(o => { return o._RStepData.STEP == step; });

        // Set runs before Open and Close, so UI state is refreshed even for the step being hidden.
        Set(rss._RStepData, isActive);
        if (isActive) {
            rss.Open(isFront);
            _currentSup = rss;

            // The AudioTran close call depends on whether _Audio already holds recorded bytes.
            if (_Audio == null) _AudioTran.ResetAndCloseTran();
            else _AudioTran.CloseTran();
        } else {
            rss.Close();
        }
    }

    /// <summary>
    /// 上一步
    /// </summary>
    public void LastStep() {
        // Pop throws InvalidOperationException if the stack is empty. The popped step is hidden
        // and its own cache is wiped.
        RStep lastStep = (RStep)_RStack.Pop();
        ExecuteStep(lastStep, false, false);
        Clear_CacheData(lastStep);

        if (_RStack.Count > 0) {
            RStep curStep = (RStep)_RStack.Peek();
            // The step being returned to first loses the shared data it produced. It is then
            // reopened with isFront false, which goes through BackTo instead of MoveTo.
            Clear_CommonCache(curStep);
            ExecuteStep(curStep, true, false);
        } else {
            AppController.App.ToMain();
        }
    }

    /// <summary>
    /// 下一步
    /// </summary>
    private void NextStep() {
        // _currentSup is still the step just closed, because Close does not change it, so its
        // NextStep is what gets pushed. For example, with step1 on top and NextStep step1_1, step1
        // closes and step1_1 is pushed and opened.
        if (_RStack.Count > 0) {
            //当前步骤
            RStep curStep = (RStep)_RStack.Peek();
            ExecuteStep(curStep, false, true);

            //下一步骤
            _RStack.Push(_currentSup._RStepData.NextStep);
            ExecuteStep(_currentSup._RStepData.NextStep, true, true);
        } else if (_RType == RSuperviseType.mimi_Camera) {
            _RStack.Push(RStep.step2);
            ExecuteStep(RStep.step2, true, true);
        } else {
            _RStack.Push(RStep.step1);
            ExecuteStep(RStep.step1, true, true);
        }
    }

    /// <summary>
    /// 刷新UI
    /// </summary>
    /// <param name="stepData">步骤数据</param>
    /// <param name="isActive">是否激活</param>
    private void Set(RStepData stepData, bool isActive) {
        if (isActive) {
            // The coroutine's camera switch runs right away, before the tip text changes.
            StartCoroutine(SetCamera(stepData));
            _StepTip.text = stepData.Tip;

            //显示下一步
            _Btn_Next.gameObject.SetActive(_ShowNextBtnStep.Contains(stepData.STEP));
        }

        // In the city variant, step1 hides both the progress bar and the tip text.
        if (stepData.STEP == RStep.step1 && _RType == RSuperviseType.mimi_LBS) {
            _StepNumTran.gameObject.SetActive(false);
            _StepTip.gameObject.SetActive(false);
        } else {
            _StepNumTran.gameObject.SetActive(true);
            _StepTip.gameObject.SetActive(true);
            // The marker name is the first five characters of the enum name, so step2_3 colours
            // "step2", and all substeps share their parent's marker. Because NextStep closes
            // before it opens, going from step2 to step2_1 first greys "step2" and then lights it
            // again.
            _StepNumTran.FindChild(stepData.STEP.ToString().Substring(0, 5)).GetComponent<UITexture>().color = isActive ? _stepSColor : _stepHColor;
        }

        //显示语音
        _AudioTran.ShowAudioBtn(_ShowAudioBtnStep.Contains(stepData.STEP));
    }

    /// <summary>
    /// 监管者的回调
    /// 暂无其他适合当前项目的方式
    /// </summary>
    public void On_Supervise_Finished(RStepData stepData) {
        // Each case copies the finished step's cached results into _RData before moving on. The
        // cases that go back instead return early.
        switch (stepData.STEP) {
            case RStep.step1:
                _Marker = (RMarker)Get_CacheData(stepData.STEP, "Marker");
                if (_RType == RSuperviseType.mimi_LBS) {
                    // Only the city variant collects an address at step1.
                    _Address = (AddressData)Get_CacheData(stepData.STEP, "Address");
                }
                break;
            case RStep.step1_1:
                //定位地址
                _Marker = ((RMarker)Get_CacheData(RStep.step1, "Marker"));
                break;
            case RStep.step2:
                // The audio source follows the chosen branch: step2_5 uses step2's cache, step2_1
                // uses step2_1's, and step2_3 uses step2_3's. Any other NextStep leaves _Audio
                // unchanged.
                if (stepData.NextStep == RStep.step2_5) {
                    _Audio = Get_CacheData(stepData.STEP, "Audio") as byte[];
                } else if (stepData.NextStep == RStep.step2_1) {
                    _Audio = Get_CacheData(RStep.step2_1, "Audio") as byte[];
                } else if (stepData.NextStep == RStep.step2_3) {
                    _Audio = Get_CacheData(RStep.step2_3, "Audio") as byte[];
                }

                if (_RType == RSuperviseType.mimi_Camera) {
                    _Marker = (RMarker)Get_CacheData(stepData.STEP, "Marker");
                }
                break;
            case RStep.step2_1:
                _Picture = ((Texture2D)Get_CacheData(RStep.step2, "Picture"));
                // Audio is replaced only when step2 cached some, so a missing entry never wipes
                // existing audio.
                if (Get_CacheData(RStep.step2, "Audio") != null) _Audio = Get_CacheData(RStep.step2, "Audio") as byte[];
                break;
            case RStep.step2_2:
                _Video = (string)Get_CacheData(RStep.step2, "Video");
                break;
            case RStep.step2_3:
                // Unboxing a missing entry throws, so step2_3 must cache "MType" before finishing.
                MType mtype = (MType)Get_CacheData(RStep.step2_3, "MType");
                if (mtype == MType.model) {
                    _Model = (GameObject)Get_CacheData(RStep.step2, "Model");
                } else {
                    _CarveImage = ((MCarveImage)Get_CacheData(RStep.step2, "CarveImage"));
                }

                // If step2_4 sits below step2_3 on the stack, the flow goes back to step2_4
                // instead of forward.
                if (Get_LastStep() == RStep.step2_4) {
                    LastStep();
                    return;
                }
                break;
            case RStep.step2_4:
                if (Get_CacheData(stepData.STEP, "Audio") != null) _Audio = Get_CacheData(stepData.STEP, "Audio") as byte[];
                break;
            case RStep.step3_1:
                // step3_1 stores the remind list from step3's cache and always returns to the
                // previous step.
                _Remind = ((List<UserData>)Get_CacheData(RStep.step3, "Remind"));
                LastStep();
                return;
        }

        NextStep();
    }

    /// <summary>
    /// 监管器恢复
    /// </summary>
    private void Recovery() {    }

    /// <summary>
    /// 摄像头的开启关闭切换
    /// </summary>
    /// <param name="stepData">目标状态</param>
    private IEnumerator SetCamera(RStepData stepData) {
        // Every camera and clear-flag change happens synchronously when StartCoroutine is called;
        // the yield only ends the coroutine after one frame. AR steps leave the camera untouched.
        switch (stepData.Cam) {
            case MimiCamera.CameraType.RECORD:
                MimiCamera.mimiCamera.openRecordCamera(On_CameraInit_Finished);

                _UICamera.clearFlags = CameraClearFlags.Depth;
                break;

            case MimiCamera.CameraType.QUALIFY:
                MimiCamera.mimiCamera.openQualifyCamera(On_CameraInit_Finished);

                // Only the normal type untags the UI camera and clears depth only for QUALIFY. The
                // other types keep a solid-colour clear.
                if (_RType == RSuperviseType.normal) {
                    _UICamera.tag = "Untagged";
                    _UICamera.clearFlags = CameraClearFlags.Depth;
                } else {
                    _UICamera.clearFlags = CameraClearFlags.SolidColor;
                }
                break;

            case MimiCamera.CameraType.AR:
                break;

            default:
                // Any other camera type, including None, closes the device camera and makes the UI
                // camera "MainCamera" again. step2_1 is the only such step that still clears depth
                // only.
                _UICamera.tag = "MainCamera";
                MimiCamera.mimiCamera.closeCamera();
                if (stepData.STEP != RStep.step2_1) {
                    _UICamera.clearFlags = CameraClearFlags.SolidColor;
                } else {
                    _UICamera.clearFlags = CameraClearFlags.Depth;
                }
                break;
        }

        yield return new WaitForEndOfFrame();
    }

    #region 增加相机后回调事件
    /// <summary>
    /// 相机初始化
    /// </summary>
    private void On_CameraInit_Finished(int result) {
        // A result of 0 shows text ID 52 from ShowSupervise's tip table. Any other result does
        // nothing.
        if (result == 0) {
            ShowSupervise._Instance.ShowTip(52);
        }
    }
    #endregion

    #region 增加下一步按钮回调事件
    /// <summary>
    /// 下一步按键回调
    /// </summary>
    private void On_NextBtn_Clicked() {
        // The base OnFinished invokes the delegate that Init set to On_Supervise_Finished.
        _currentSup.OnFinished();
    }
    #endregion

    #region 增加上一步按钮回调事件
    /// <summary>
    /// 返回键回调
    /// </summary>
    public void On_ReturnBtn_Clicked() {
        // The base Return calls LastStep.
        _currentSup.Return();
    }
    #endregion

    /// <summary>
    /// 获取上一步骤
    /// </summary>
    public RStep Get_LastStep() {
        // The stack is left as it was: the top is popped, the one below is read, and the top is
        // pushed back. At least two entries are needed, or Peek throws after the pop.
        RStep curStep = (RStep)_RStack.Pop();
        RStep lastStep = (RStep)_RStack.Peek();

        _RStack.Push(curStep);

        return lastStep;
    }

    /// <summary>
    /// 是否允许进行下一步
    /// </summary>
    public void Enable_NextStep_Btn(bool enable) {
        // Only the default colour changes; the button's click handler stays hooked up.
        _Btn_Next.defaultColor = enable ? Globe.AppGreenColor : Globe.AppNGrayColor;
    }

    public void Add_CacheData(RStep step, string key, object value) {
        // Values live in the dictionary of that step's RStepData. An existing key is overwritten.
        _RStepSup.Find(o => { return o._RStepData.STEP == step; })._RStepData.Add_CacheData(key, value);

    }

    public object Get_CacheData(RStep step, string key) {
        // Returns null when the step has cached nothing or lacks the key.
        return _RStepSup.Find(o => { return o._RStepData.STEP == step; })._RStepData.Get_CacheData(key);
    }

    /// <summary>
    /// 清理数据缓存
    /// </summary>
    private void Clear_CacheData(RStep step) {
        _RStepSup.Find(o => { return o._RStepData.STEP == step; })._RStepData.Clear_CacheData();
    }

    /// <summary>
    /// 清理公用缓存
    /// </summary>
    public void Clear_CommonCache(RStep step) {
        // Each case resets only the shared data the given step produces. step2 destroys the model
        // and carve-image objects before dropping them, while step2_3 only drops the references.
        // step2_5 clears the address only in the normal type.
        switch (step) {
            case RStep.step1:
                _Marker = RMarker.Empty;
                _Address = AddressData.Empty;
                break;
            case RStep.step2:
                _Picture = null;
                _Video = null;
                if (_Model) Destroy(_Model);
                _Model = null;
                _Remind = null;
                _Audio = null;
                if (_CarveImage.HasValue) {
                    Destroy(_CarveImage.Value.Obj);
                }
                _CarveImage = null;
                break;
            case RStep.step2_3:
                _Model = null;
                _CarveImage = null;
                break;
            case RStep.step2_5:
                if (_RType == RSuperviseType.normal) {
                    _Address = AddressData.Empty;
                }
                break;
        }
    }

    /// <summary>
    /// These properties read and write a single RData instance, so every step shares the same
    /// results.
    /// </summary>
    public RMarker _Marker {
        get { return _RData.Marker; }
        set {
            _RData.Marker = value;
        }
    }

    public byte[] _Audio {
        get { return _RData.Audio; }
        set {
            _RData.Audio = value;
        }
    }

    public Texture2D _Picture {
        get { return _RData.Picture; }
        set {
            _RData.Picture = value;
        }
    }

    public String _Video {
        get { return _RData.Video; }
        set {
            _RData.Video = value;
        }
    }

    public GameObject _Model {
        get { return _RData.Model; }
        set {
            _RData.Model = value;
        }
    }

    public AddressData _Address {
        get { return _RData.Address; }
        set {
            _RData.Address = value;
        }
    }

    public MCarveImage? _CarveImage {
        get { return _RData.CarveImage; }
        set {
            _RData.CarveImage = value;
        }
    }

    public List<UserData> _Remind {
        get { return _RData.Remind; }
        set {
            _RData.Remind = value;
        }
    }
}
