/*
 * Step that lets the user pick followed users to remind and hands the choice back to step3.
 */
using System.Collections.Generic;

/// <summary>
/// 选择要@的好友（我的关注）
/// </summary>
public class RStep3_1 : RStepSupervise
{
    /// <summary>
    /// 关注列表
    /// </summary>
    public Remind _Remind;

    public override void MoveTo()
    {
        base.MoveTo();
        // Remind's callback is static, so it is rebound however this step is entered.
        Remind._SelectedFinished = On_Remind_Selected;
    }

    public override void BackTo()
    {
        base.BackTo();
        Remind._SelectedFinished = On_Remind_Selected;
    }

    private void On_Remind_Selected(List<UserData> reminds)
    {
        // A copy is cached so later changes to Remind's list don't alter it.
        RStepAssistant._Instance.Add_CacheData(RStep.step3, "Remind", new List<UserData>(reminds));
        OnFinished();
    }
}
