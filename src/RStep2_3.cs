/*
 * Lets the user pick a model or image on the Model_Sup board and, on finishing, caches the choice
 * for the placement step. Model_Sup reports each selection through _UnitModel_SelectedFinished,
 * which is added in Refresh and removed in OnDisable, and only the latest type and object are
 * kept. OnFinished does nothing until something has been picked. It then stores the type under
 * step2_3 and the object under step2 as either Model or CarveImage.
 */
using UnityEngine;

/// <summary>
/// 展板上勾选出符合自己理想寒假的模型或图片
/// </summary>
public class RStep2_3 : RStepSupervise
{
    public Model_Sup _Model_Sup;
    public UIButton _Btn_Reset;

    private MType Cache_MType;
    /// <summary>
    /// Null until a selection is reported, which blocks OnFinished.
    /// </summary>
    private object Cache_Object;

    protected void Start()
    {
        base.Start();
    }

    //类似Awake()供外部调用
    public override void Init()
    {
        base.Init();

        NoviceGuide._NG.ShowGuide(_RStepData.STEP.ToString());

        EventDelegate.Set(_Btn_Reset.onClick, On_BtnReset_Clicked);
    }

    protected void OnEnable()
    {
        base.OnEnable();
    }

    public override void Refresh()
    {
        base.Refresh();

        _Model_Sup._UnitModel_SelectedFinished += On_SelectModel_Finsihed;
    }

    public override void BackTo()
    {
        base.BackTo();
        _Model_Sup.On_ModelReset();
    }

    private void OnDisable()
    {
        _Model_Sup._UnitModel_SelectedFinished -= On_SelectModel_Finsihed;
    }

    public override void Return()
    {
        // The placed model is deleted before the base return runs.
        _Model_Sup.On_DeleteUModel_Event();
        base.Return();
    }

    public override void OnFinished()
    {
        if (Cache_Object == null) { return; }
        RStepAssistant._Instance.Add_CacheData(RStep.step2_3, "MType", Cache_MType);
        // Every type other than model is stored as a carve image.
        if (Cache_MType == MType.model)
        {
            RStepAssistant._Instance.Add_CacheData(RStep.step2, "Model", Cache_Object);
        }
        else
        {
            RStepAssistant._Instance.Add_CacheData(RStep.step2, "CarveImage", Cache_Object);
        }
        base.OnFinished();
    }

    private void On_SelectModel_Finsihed(MType mtype, object itemobj)
    {
        Cache_MType = mtype;
        Cache_Object = itemobj;
    }

    private void On_BtnReset_Clicked()
    {
        _Model_Sup.On_ModelReset();
    }
}
