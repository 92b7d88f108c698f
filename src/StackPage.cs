/*
 * Defines an entry of the page stack. Its constructors forward to BasePage, then also set Title,
 * Page or the argument dictionary on this instance.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 页面栈实体对象
/// </summary>
public sealed class StackPage:BasePage
{
    #region Constructor
    public StackPage() { }
    public StackPage(string title) : base(title) { this.Title = title; }

    public StackPage(Transform page)
        : base(page)
    {
        this.Page = page;
    }

    public StackPage(Transform page, Dictionary<string, string> param)
        : base(page)
    {
        this.Page = page;
        this._args = param;
    }

    public StackPage(Dictionary<string, string> param)
        : base(param)
    {
        this._args = param;
    }

    #endregion


}
