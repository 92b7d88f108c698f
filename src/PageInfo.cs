/*
 * Describes a page's configuration as a serializable struct of index, name, title and main-page
 * flag. Three of its properties carry PageAlias attributes with display aliases, and any property
 * can be read or written by name through reflection.
 */
using System;
using System.Reflection;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// 页面信息描述器
/// 用来描述页面的配置信息
/// </summary>
[Serializable]
public struct PageInfo
{
    [SerializeField]
    private int _Index; /**< 索引 */
    [SerializeField]
    private string _PageName; /**< 页名 */
    [SerializeField]
    private string _Title;/**< 标题 */
    [SerializeField]
    private bool _isMain;/**< 是否主页面 */

    public PageInfo(int index, string pageName, string title, bool isMain)
    {
        this._Index = index;
        this._PageName = pageName;
        this._Title = title;
        this._isMain = isMain;
    }


    /// <summary>
    /// 索引
    /// </summary>
    public int Index
    {
        get { return _Index; }
        set { _Index = value; }
    }

    /// <summary>
    /// 页名
    /// </summary>
    [PageAliasAttribute("页名")]
    public string PageName
    {
        get { return _PageName; }
        set { _PageName = value; }
    }

    /// <summary>
    /// 标题
    /// </summary>
    [PageAliasAttribute("标题")]
    public string Title
    {
        get { return _Title; }
        set { _Title = value; }
    }

    /// <summary>
    /// 是否主页面
    /// </summary>
    [PageAliasAttribute("是否主页")]
    public bool isMain
    {
        get { return _isMain; }
        set { _isMain = value; }
    }

    /// <summary>
    /// 通过反射获取属性的值
    /// </summary>
    /// <param name="propertyName"></param>
    /// <returns></returns>
    public object GetValue(string propertyName)
    {
        // Throws when no public property has the given name; the value comes back boxed.
        return this.GetType().GetProperty(propertyName).GetValue(this, null);
    }

    public void SetValue(string propertyName, object value)
    {
        // 结构体：在装箱的副本上设置，再拷回
        object boxed = this;
        // Because this is assignable inside a struct method, copying the boxed result back makes
        // the change reach the caller's variable. The value must fit the property type, or
        // SetValue throws.
        this.GetType().GetProperty(propertyName).SetValue(boxed, value, null);
        this = (PageInfo)boxed;
    }
}



// 页面别名属性,用来定义页面属性的别名

[AttributeUsage(AttributeTargets.Property, Inherited = false)]
public class PageAliasAttribute : System.Attribute
{
    /// <summary>
    /// Holds the alias passed to the constructor; Inherited = false keeps it off overriding
    /// properties.
    /// </summary>
    public string chname;
    public PageAliasAttribute(string name)
    {
        this.chname = name;
    }
}
