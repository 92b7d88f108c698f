/*
 * Base behaviour for UI pages that sets the shared header and positions the page each time it
 * becomes active. Start runs the setup the first time, and OnEnable reruns it on later
 * activations. Main pages are placed at the origin. Other pages start at x = 1080 and are stepped
 * left by 108 per LeftMove call. The header title comes from MainManagerController's page data,
 * looked up by this object's name. BtnReturn hands back navigation to that controller's stack.
 */
using UnityEngine;


public abstract class BasicPager : MonoBehaviour
{
    private static MasterPage _masterPage;

    private bool started;

    /// <summary>
    /// Master  UI页面
    /// </summary>
    public static MasterPage masterPage
    {
        get { return BasicPager._masterPage; }
        set
        {
            // Only the first non-null assignment is kept; any later assignment is ignored.
            if (BasicPager._masterPage == null)
            {
                BasicPager._masterPage = value;
            }
        }
    }

    public bool IsMainPage
    {
        get
        {
           // A name missing from the page data gives null, and that is treated as a main page, so
           // such a page is placed at the origin and does not slide in.
           bool? result =   MainManagerController.Page.IsMainPageForKey(this.name);
           if (result == null)
           {
               return true;
           }
           return result.Value;
        }
      
    }

    #region 初始化页面
    /// <summary>
    /// 初始化页面
    /// </summary>
    private void Initialize()
    {
        if (masterPage)
        {
            masterPage.Setting(IsMainPage);
            masterPage._Title.text = MainManagerController.Page.GetPageTitle(this.name);
        }
        
        /*
         * 如果是主页面，显示主页面在0,0,0的位置
         * 否则，显示次页面在1080,0,0的位置,并向左移动
         * 
         */
        if (IsMainPage)
        {
            this.transform.localPosition = Vector3.zero;

        }
        else
        {

            this.transform.localPosition = new Vector3(1080, 0, 0);

            // LeftMove subtracts 108 each call, so ten calls bring the page from 1080 to 0.
            vp_Timer.In(0.01f, LeftMove, 10);
        }
    }
    #endregion


    /// <summary>
    /// 返回方法
    /// </summary>
    public virtual void BtnReturn()
    {
        MainManagerController.Page.RemovePageFromStack();
    }

    protected void OnEnable()
    {
        //首次激活时由Start初始化，避免重复左移
        if (started) Initialize();
    }


    void LeftMove()
    {
        float toX = this.transform.localPosition.x - 108;

        this.transform.localPosition = new Vector3(toX, 0, 0);
    }

    void RightMove()
    {
        float toX = this.transform.localPosition.x + 108;

        this.transform.localPosition = new Vector3(toX, 0, 0);
        // Clamps any overshoot back to the off-screen start position of 1080.
        if (toX >= 1080)
        {
            this.transform.localPosition = new Vector3(1080, 0, 0);
        }
    }




    // Use this for initialization
    protected void Start()
    {
        // Set before Initialize so every later re-activation goes through OnEnable and replays the
        // title setup and the slide-in.
        started = true;
        Initialize();
    }



    void Reset()
    {

    }



    protected void OnDisable()
    {
    }
}
