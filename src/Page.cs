/*
 * Base for pages that, in Start, rebind the master page's shared return button to their own
 * BtnReturn, so the most recently started page handles it.
 */
using UnityEngine;

public class Page : BasicPager
{

    protected void OnEnable()
    {
        base.OnEnable();

	}
	
	
	protected void Start() 
	{
        base.Start();
        EventDelegate.Set(BasicPager.masterPage.BtnReturn.GetComponent<UIButton>().onClick, BtnReturn);
	}

    /// <summary>
    /// 返回按钮
    /// </summary>
    public override void BtnReturn()
    {
        base.BtnReturn();
    }

    protected void OnDisable()
    {
        base.OnDisable();
    }
}
