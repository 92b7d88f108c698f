/*
 * Tab page with four sub-pages. Each sub-page is set up lazily the first time its tab is chosen,
 * and Init resets all four. The first tab shows either the show page or the sign-up form,
 * depending on the sign-up flag in MissAsiaSupervise.
 */
using UnityEngine;
using BestHTTP;
using MiniJSON;



/*
 * 星程校花征集页面
 * 
 * */
public class MissAsiaPage : BasicPager
{
    public ToggleSupervise _ToggleS;

    //报名Parnet
    public GameObject _Obj_SignUp;
    //我的秀场Parent
    public GameObject _Obj_Show;

    //报名页面
    public SignUpPage _SignUpPage;
    //我的秀场
    public MyShowPage _MyShowPage;
    //最新动态
    public DynamicPage _DynamicPage;
    //全员投票
    public VotePage _VotePage;

    //活动规则配置
    private SpecialEventsInfo SEInfo;

   

    protected void OnEnable()
    {
        // Passes the user's own ID as the page argument before the base enable logic runs.
        MainManagerController.Page.AddArg("id", MissAsiaSupervise.GetInstance()._MyMissAsiaInfo.UserID);
       
        base.OnEnable();

    }
    protected  void Start()
    {
        base.Start();
        Component btnRetrun = BasicPager.masterPage.BtnReturn;

         // Points the shared return button at this page's BtnReturn.
         EventDelegate.Set( btnRetrun.GetComponent<UIButton>().onClick, BtnReturn);
    }
    public override void BtnReturn()
    {
        base.BtnReturn();
    }
    protected void OnDisable()
    {
        base.OnDisable();
    }
    void Awake()
    {
        // Attached in Awake so the handler is in place before Init or any tab selection.
        _ToggleS.OnSelected = On_TPanel_Selected;
    }

    /// <summary>
    /// Keeps the event configuration for the sign-up form, hides both containers of the first tab
    /// and clears every sub-page's Inited flag, so each tab loads again when next chosen.
    /// </summary>
    public void Init(SpecialEventsInfo seinfo)
    {
        SEInfo = seinfo;
        _Obj_SignUp.SetActive(false);
        _Obj_Show.SetActive(false);
        _SignUpPage.Reset();
        _DynamicPage.Reset();
        _VotePage.Reset();
        _MyShowPage.Reset();

        _ToggleS.Init();
    }

    /// <summary>
    /// Receives the chosen tab's name. Names not listed below do nothing.
    /// </summary>
    private void On_TPanel_Selected(string name)
    {
        switch (name)
        {
            case "SignUp":
                //已报名  我的秀场界面
                if (MissAsiaSupervise.GetInstance()._IsSignUp)
                {
                    // Returns early once the show page has been set up, so choosing the tab again
                    // does not reload it.
                    if (_MyShowPage.Inited)
                        return;
                    _ToggleS.SetTPageBtnTip(0, "我的秀场");
                    _Obj_SignUp.SetActive(false);
                    _Obj_Show.SetActive(true);
                    _MyShowPage.Init();

                }//未报名 报名界面
                else
                {
                    if (_SignUpPage.Inited)
                        return;
                    _ToggleS.SetTPageBtnTip(0, "我要报名");
                    _Obj_SignUp.SetActive(true);
                    _Obj_Show.SetActive(false);
                    _SignUpPage.Init(SEInfo);
                }
                break;
            case "Dynamic":
                if (_DynamicPage.Inited)
                    return;
                _DynamicPage.Init();
                break;
            case "Vote":
                if (_VotePage.Inited)
                    return;
                _VotePage.Init();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Called by the sign-up form after enrollment succeeds. It switches the first tab to the show
    /// page and reloads it without checking Inited.
    /// </summary>
    public void On_SignUp_Finished()
    {
        MainManagerController.Page.AddArg("id", MissAsiaSupervise.GetInstance()._MyMissAsiaInfo.UserID);
        _ToggleS.SetTPageBtnTip(0, "我的秀场");
        _Obj_SignUp.SetActive(false);
        _Obj_Show.SetActive(true);
        _MyShowPage.Init();
    }
}
