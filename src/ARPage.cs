/*
 * Runs the page that hosts an AR session. Enabling it shows a centred loading indicator, and the
 * AR success or failure callbacks close it again. Disabling it stops the session through
 * ARSupervise, destroys any AR object held and closes the indicator.
 */
using UnityEngine;

public class ARPage : Page
{

    /// <summary>
    /// Assigned in Awake, so it refers to the most recently awakened instance.
    /// </summary>
    public static ARPage _AR;
    GameObject _ARObj;
    ARMParameter _ARMParameter;
    int Markeridex;
    int Dataindex;

    /// <summary>
    /// Acts as a one-shot request: when set before the page is re-enabled, OnEnable clears it and
    /// asks ARSupervise to return.
    /// </summary>
    public bool initLast = false;

    void Start()
    {
        base.Start();
    }


    void Awake()
    {
        _AR = this;
    }



    void OnEnable()
    {
        base.OnEnable();
        ShowSupervise._Instance.ShowCenterLoading(MainManagerController.GetUICamera.transform);
        if (initLast)
        {
            initLast = false;
            ARSupervise._Instance.Return();
        }
    }

    void OnDisable()
    {
        base.OnDisable();
        ARSupervise._Instance.Stop();
        if (_ARObj)
            Destroy(_ARObj);
        ShowSupervise._Instance.CloseCenterLoading();
    }

    //AR初始化完成
    public void OnARInitFinished()
    {
        // Captures the session parameters from ARSupervise once initialisation has finished.
        _ARMParameter = ARSupervise._Instance._ARMParameter;
        ShowSupervise._Instance.CloseCenterLoading();
        NoviceGuide._NG.ShowGuide(GuideStep.AR.ToString());
    }

    //AR初始化失败
    public void OnARFail(int ErrorID)
    {
        // Shows the tip for the given error code, then tears down like OnDisable but leaves the
        // session itself running.
        ShowSupervise._Instance.ShowTip(ErrorID);
        if (_ARObj)
            Destroy(_ARObj);
        ShowSupervise._Instance.CloseCenterLoading();
    }

    //AR返回到主界面
    public void OnARRetrunToMain()
    {
        if (_ARObj)
            Destroy(_ARObj);
    }
}
