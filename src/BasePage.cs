/*
 * Holds one page stack entry: its Transform, a title and a string argument dictionary, which
 * MainManagerController reads and edits through getArgs for the top entry.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class BasePage
{

    protected Dictionary<string, string> _args;

    protected BasePage()
    {
        this._args = new Dictionary<string,string>();
    }

    protected BasePage(string title)
    {
        this.Title = title;
        this._args = new Dictionary<string,string>();
    }

    protected BasePage(Transform page)
    {
        this.Page = page;
        this._args = new Dictionary<string,string>();
    }

    protected BasePage(Dictionary<string,string> args)
    {
        // Stores the caller's dictionary reference rather than a new one, so later edits on either
        // side show up in both.
        this._args = args;
    }

    public Transform Page
    {
        get;
        set;
    }

    public string Title
    {
        get;
        set;
    }

    public Dictionary<string, string> getArgs
    {
        get
        {
            return _args;
        }
    }
}
