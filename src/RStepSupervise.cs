using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// 捕获步对应的数据
/// </summary>
[Serializable]
public class RStepData {
    /// <summary>
    /// 当前步骤
    /// </summary>
    public RStep STEP;

    /// <summary>
    /// 下一个步骤
    /// </summary>
    public RStep NextStep;

    /// <summary>
    /// 相关的界面物体
    /// </summary>
    public GameObject UI;

    /// <summary>
    /// 提示文本
    /// </summary>
    public string Tip;

    /// <summary>
    /// 摄像机类型
    /// </summary>
    public MimiCamera.CameraType Cam;

    /// <summary>
    /// 是否分类判定显示
    /// </summary>
    public bool IsClassification;

    /// <summary>
    /// 数据回调
    /// </summary>
    public System.Action<RStepData> OnFinished;

    /// <summary>
    /// 每步骤缓冲数据，执行完毕清理缓存
    /// </summary>
    private Dictionary<string, object> CacheData;

    public void Add_CacheData(string key, object value) {
        // The dictionary is created on first write. An existing key has its value replaced.
        if (CacheData == null) CacheData = new Dictionary<string, object>();
        if (CacheData.ContainsKey(key)) {
            CacheData[key] = value;
        } else {
            CacheData.Add(key, value);
        }
    }

    public object Get_CacheData(string key) {
        // Returns null both when nothing is cached and when the key is missing. Callers casting to
        // a value type must expect that.
        if (CacheData == null) return null;
        if (!CacheData.ContainsKey(key)) return null;
        return CacheData[key];
    }

    public void Clear_CacheData() {
        // The dictionary is kept and only emptied.
        if (CacheData != null) CacheData.Clear();
    }
}

/// <summary>
/// 捕获步监管者
/// </summary>
public class RStepSupervise : MonoBehaviour {
    public RStepData _RStepData;

    public bool _IsAllowGo = true;

    // Use this for initialization
    protected void Start() {
        Init();
    }

    protected void OnEnable() {
        // This runs on every enable, including the first one before Start.
        Refresh();
    }

    /// <summary>
    /// 监管器初始化
    /// </summary>
    public virtual void Init() {
        // This depends on RStepAssistant._Instance, which is set in Awake before any Start runs.
        _RStepData.OnFinished = RStepAssistant._Instance.On_Supervise_Finished;

        //初始化分类
        if (_RStepData.IsClassification) {
            // The child that is shown is the one named after the flow type, e.g. "mimi_LBS".
            _RStepData.UI.transform.FindChild(RStepAssistant._RType.ToString()).gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// 打开监管器
    /// </summary>
    /// <param name="isFront">是否正向打开</param>
    public virtual void Open(bool isFront) {
        if (isFront) {
            MoveTo();
        } else {
            BackTo();
        }

        _RStepData.UI.SetActive(true);
    }

    /// <summary>
    /// 关闭监管器
    /// </summary>
    public virtual void Close() {
        _RStepData.UI.SetActive(false);
    }

    /// <summary>
    /// 正向打开的附加执行方法
    /// </summary>
    public virtual void MoveTo() {
        EnableGo(_IsAllowGo);
    }

    /// <summary>
    /// 反向打开的附加执行方法
    /// </summary>
    public virtual void BackTo() {
        EnableGo(_IsAllowGo);
    }

    /// <summary>
    /// 刷新
    /// 清理缓存 常用
    /// </summary>
    public virtual void Refresh() {

    }

    /// <summary>
    /// 调用  下一个步骤的执行方法
    /// 都是在这里执行方法
    /// </summary>
    public virtual void OnFinished() {
        if (_RStepData.OnFinished != null) _RStepData.OnFinished(_RStepData);
    }

    /// <summary>
    /// 调用上一步骤的执行方法
    /// </summary>
    public virtual void Return() {
        // LastStep pops and closes this step before Recovery runs.
        RStepAssistant._Instance.LastStep();
        Recovery();
    }

    /// <summary>
    /// 恢复方法
    /// </summary>
    public virtual void Recovery() {    }

    /// <summary>
    /// 是否允许进行下一步，并修改按键颜色
    /// </summary>
    public virtual void EnableGo(bool isEnable) {
        // The flag is stored so MoveTo and BackTo apply it again when the step reopens.
        _IsAllowGo = isEnable;
        RStepAssistant._Instance.Enable_NextStep_Btn(_IsAllowGo);
    }
}
