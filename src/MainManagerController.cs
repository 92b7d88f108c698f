/*
 * Runs page navigation for the UI. OnEnable finds the UI camera and loads the Common prefab. It
 * then creates a Pager container and reads a JSON page table into dataDict, which maps each page
 * name to its title and main-page flag, before publishing itself as the static Page. Each NewPage
 * overload first prepares the stack and then calls LoadPage, which pushes a new entry. LoadPage
 * attaches either a cached page Transform or a freshly loaded one, so each page object is created
 * once and afterwards only shown or hidden. RemovePageFromStack walks back down the stack. The
 * argument accessors always act on the top entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 管理整个游戏页面切换
/// 
/// 页面切换根据数据表动态生成
/// </summary>
public class MainManagerController : MonoBehaviour, IPageInterface
{
    /// <summary>
    /// Static, so GetUICamera shares the camera found by the last enabled instance.
    /// </summary>
    private static Camera _camera;


    GameObject Parent;


    /// <summary>
    /// Page name to its loaded Transform; entries are only added, so a revisited page reuses its
    /// earlier object and state.
    /// </summary>
    Dictionary<string, Transform> cacheDict = new Dictionary<string, Transform>();

    /// <summary>
    /// Filled from the JSON page table and keyed by PageName; titles are rewritten here at runtime
    /// by SetOriginalTitle.
    /// </summary>
    Dictionary<string, PageInfo> dataDict = new Dictionary<string, PageInfo>();

    // 页面栈
    Stack<BasePage> PageStack = new Stack<BasePage>();

    #region 获得相机
    void OnEnable()
    {
        GetCamera();
        Initialize();
        // Assigned after Initialize, so the static accessor exposes a controller whose page data
        // is already loaded.
        Page = this;
    }


    public static Camera GetUICamera
    {
        get
        {
            return _camera;
        }
        set { _camera = value; }
    }
    #endregion


    #region 初始化操作
    void GetCamera()
    {
        _camera = NGUITools.FindCameraForLayer(this.gameObject.layer);
    }

    void Initialize()
    {
        LoadCommonMenu();
        LoadPageData();
    }

    #region 加载公共页面
    void LoadCommonMenu()
    {
        Units.LoadPreb("Common", base.transform).name = "Common";
    }
    #endregion

    #region 创建子物体
    void CreatePageForParent()
    {
        GameObject go = new GameObject("Pager");
        // Layer 5 is Unity's built-in UI layer.
        go.layer = 5;

        go.transform.parent = this.transform;

        go.transform.localPosition = Vector3.zero;
        go.transform.localRotation = Quaternion.identity;
        go.transform.localScale = Vector3.one;

        Parent = go;
    }
    #endregion



    #region 加载页面数据
    void LoadPageData()
    {

        CreatePageForParent();


        String json = Units.ReadJosnFile().Trim();



        if (string.IsNullOrEmpty(json))
        {
            Debug.LogError("Json路径错误");
        }


        // Expects an array of objects with PageName, Title and isMain. isMain must be a JSON true
        // or false, because the (bool) cast cannot unbox a quoted string.
        List<object> list = MiniJSON.Json.Deserialize(json) as List<object>;


        for (int i = 0; i < list.Count; i++)
        {
            Dictionary<string, object> dict = list[i] as Dictionary<string, object>;

            PageInfo info = new PageInfo();

            info.PageName = dict["PageName"].ToString();

            info.Title = dict["Title"].ToString();

            info.isMain = (bool)dict["isMain"];

            // A duplicate PageName makes Dictionary.Add throw, which stops the rest of the table
            // from loading.
            dataDict.Add(info.PageName, info);
        }
    }
    #endregion
    #endregion

    #region 全局接口

    public static IPageInterface Page { get; private set; }

    #region 修改标题
    /// <summary>
    /// The indexer throws for an unknown key, so every title-taking NewPage overload needs a key
    /// that exists in the page table. The entry is written back under the same key.
    /// </summary>
    public void SetOriginalTitle(string key, string value)
    {

        PageInfo info = dataDict[key];
        info.Title = value;

        dataDict.Remove(key);
        dataDict.Add(key, info);
    }
    #endregion

    #endregion


    #region 新建页面
    /// <summary>
    /// Preparation for a plain NewPage. If the requested page is already on top, it stays visible.
    /// Otherwise the top page is hidden, and opening a main page empties the stack, so Back cannot
    /// return past it. For example, with the stack Home, Detail, opening Discovery hides Detail and
    /// clears both entries before Discovery is pushed.
    /// </summary>
    void PrePage(string key)
    {
        // 如果是空字符串，直接返回
        if (string.IsNullOrEmpty(key))
        {
            return;
        }


        // 把栈顶的页面隐藏
        if (PageStack.Count > 0)
        {
            Transform topPage = PageStack.Peek().Page;
            if (topPage.name == key)
            {
                return;
            }
            topPage.gameObject.SetActive(false);
        }


        if (!dataDict.ContainsKey(key))
        {
            return;
        }

        if (dataDict[key].isMain)
        {
            PageStack.Clear();
        }
    }
    #endregion

    #region 带参数的新建页面
    /// <summary>
    /// Unlike PrePage, a main page here hides every stacked page before clearing the stack. A page
    /// reopened on top of itself stays on the stack and is hidden.
    /// </summary>
    void PrePageWithArg(string key)
    {
        // 如果是空字符串，直接返回
        if (string.IsNullOrEmpty(key))
        {
            return;
        }


        if (!dataDict.ContainsKey(key))
        {
            return;
        }

        if (dataDict[key].isMain)
        {

            foreach (BasePage page in PageStack)
            {
                page.Page.gameObject.SetActive(false);
            }

            PageStack.Clear();
        }

        // 把栈顶的页面隐藏
        if (PageStack.Count > 0)
        {
            BasePage topPage = PageStack.Peek();


            if (topPage.Page.name.Equals(key))
            {
                // Saves the current header text into the entry being covered, so
                // RemovePageFromStack can restore that title when this entry is on top again.
                topPage.Title = BasicPager.masterPage._Title.text;
            }



            topPage.Page.gameObject.SetActive(false);
        }
    }

    #endregion

    #region 加载页面
    /// <summary>
    /// The entry is pushed before its Transform is attached. The object comes from the cache when
    /// present; otherwise the prefab is loaded under the Pager container and then cached by key.
    /// </summary>
    void LoadPage(string key, StackPage sp)
    {
        // 压入栈中
        PageStack.Push(sp);


        string path = Parent.name + "/" + key;

        // 如果缓存中有，直接取出
        if (cacheDict.ContainsKey(key))
        {
            //显示到UI层上
            sp.Page = cacheDict[key];
            // Re-activating fires the page's OnEnable, which reruns BasicPager's title and
            // position setup.
            cacheDict[key].gameObject.SetActive(true);

        }
        else
        {
            if (dataDict.ContainsKey(key))
            {
                GameObject go = Units.LoadPreb(path, key, Parent.transform);

                //显示到UI层上
                PageStack.Peek().Page = go.transform;

                //放入缓存
                if (!cacheDict.ContainsKey(key))
                {
                    cacheDict.Add(key, go.transform);
                }
            }
        }
    }
    #endregion


    #region 查看栈顶以下页面
    /// <summary>
    /// Returns the entry just below the top by popping, peeking and pushing the top back. With the
    /// stack Home, List, Detail it returns List. A single entry returns itself, and an empty stack
    /// returns null.
    /// </summary>
    BasePage GetLastPage(Stack<BasePage> stack)
    {
        if (stack.Count == 0)
        {
            return null;
        }
        if (stack.Count == 1)
        {
            return stack.Peek();
        }



        BasePage page = null;
        lock (stack)
        {
            BasePage instance = stack.Pop();

            //访问对象
            page = stack.Peek();


            stack.Push(instance);
        }

        return page;
    }
    #endregion

    public BasePage GetLastPage()
    {
        return GetLastPage(this.PageStack);
    }




    public void NewPage(string key)
    {
        //做些准备工作
        PrePage(key);


        //加载新页面
        LoadPage(key, new StackPage());
    }

    /// <summary>
    /// The title is stored in the page data before the page is shown, so BasicPager's setup reads
    /// the new title through GetPageTitle.
    /// </summary>
    public void NewPage(string key, string title)
    {
        //执行元素数据更改

        SetOriginalTitle(key, title);


        //做些准备工作
        PrePage(key);

        //加载新页面
        LoadPage(key, new StackPage(title));
    }


    #region 带参数的连接，有时需要传递累成， 当成主页面进行传参
    public void NewPage(string key, string title, KeyValuePair<string, string> arg)
    {
        //执行元素数据更改

        SetOriginalTitle(key, title);



        // The single pair is wrapped in a fresh dictionary that becomes the new entry's argument
        // store.
        Dictionary<string, string> args = new Dictionary<string, string>();
        args.Add(arg.Key, arg.Value);

        //做些准备工作
        PrePageWithArg(key);

        //加载新页面
        LoadPage(key, new StackPage(args));
    }
    #endregion


    #region 带复数参数的连接
    public void NewPage(string key, string title, Dictionary<string,string> args)
    {
        //执行元素数据更改

        SetOriginalTitle(key, title);



        //做些准备工作
        PrePageWithArg(key);

        // The caller's dictionary is stored as-is, so the caller's later changes are visible
        // through GetArg.
        LoadPage(key,new StackPage(args));
    }
    #endregion


    #region 获得页面标题
    public string GetPageTitle(string key)
    {
        if (dataDict.ContainsKey(key))
        {
            return dataDict[key].Title;
        }
        // Unknown keys give an empty title rather than throwing.
        return string.Empty;
    }
    #endregion


    #region 退出操作
    /// <summary>
    /// 出栈
    /// </summary>
    public void RemovePageFromStack()
    {

        // The bottom entry is never popped, so Back on the last page does nothing.
        if (PageStack.Count > 1)
        {
            //从栈中移除一个页面
            PageStack.Pop().Page.gameObject.SetActive(false);


            BasePage page = PageStack.Peek();

            if (dataDict.ContainsKey(page.Page.name))
            {
                if (dataDict[page.Page.name].isMain)
                {
                    page.Page.transform.localPosition = Vector3.zero;
                }
            }
            if (!string.IsNullOrEmpty(page.Title))
            {

                // The saved title is restored before the page is re-activated, so the OnEnable
                // setup shows it in the header.
                SetOriginalTitle(page.Page.name, page.Title);
            }


            // 把栈顶下一个页面显示
            PageStack.Peek().Page.gameObject.SetActive(true);

        }
    }
    #endregion


    #region 页面管理接口
    public Transform GetPageParent
    {
        get
        {
            return Parent.transform;
        }
    }

    public bool? IsMainPageForKey(string key)
    {
        if (dataDict.ContainsKey(key))
        {
            return dataDict[key].isMain;
        }
        // Null tells the caller that the key is absent; BasicPager treats this as a main page.
        return null;
    }



    #region 获得栈顶对象
    public T GetStackTopElement<T>() where T : BasePage
    {
        // Throws when the stack is empty; returns null when the top entry is not a T.
        return PageStack.Peek() as T;
    }

    public Transform GetStackTransformPage
    {
        get
        {
            return GetStackTopElement<BasePage>().Page;
        }
    }
    #endregion
    #region 页面参数管理接口
    
    #region 获得参数字典
    public Dictionary<string, string> GetArgs
    {
        get
        {
            return PageStack.Peek().getArgs;
        }
    } 
    #endregion


    #region 获得参数
    public string GetArg(string key)
    {
        Dictionary<string, string> argDict = PageStack.Peek().getArgs;

        if (argDict.ContainsKey(key))
        {
            return PageStack.Peek().getArgs[key];
        }
        // A missing argument yields an empty string, so callers cannot tell it apart from a stored
        // empty value.
        return string.Empty;
    }
    #endregion


    #region 添加页面参数
    public void AddArg(string key, string value)
    {
        Dictionary<string, string> argDict = PageStack.Peek().getArgs;

        if (argDict.ContainsKey(key))
        {
            // An existing key is overwritten, so AddArg also serves as an update.
            argDict[key] = value;
        }
        else
        {
            argDict.Add(key, value);
        }
    } 
    #endregion
    #endregion

    #region 获得当前元素数量
    /// <summary>
    /// 查看栈大小
    /// </summary>
    public int GetPageCount
    {
        get
        {
            return PageStack.Count;
        }
    } 
    #endregion
    #endregion
}
