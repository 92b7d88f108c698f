/*
 * Drives the login screens: which panel is showing and what the back key closes. Each opening
 * method pushes a state onto a stack and activates its UI object. OnReturn pops the top state,
 * hides the matching panel, and reports that the app may exit once only the base state is left.
 * The login and third-party buttons forward to Login, which can call back into this controller to
 * open registration bound to a third-party account. The static instance is set in Start, so other
 * scripts must not reach it before then.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Login controller.
/// </summary>
public class LoginController : MonoBehaviour {

    //登录界面控制状态(返回键)
    private LoginControllerState _State;
    //登录
    public GameObject _LoginUIObj; 
    //注册 
	public GameObject _LRUIObj;
    //图标
    public GameObject _LogoObj;
    //忘记密码
    public GameObject _ForgetPwdUIObj;

    //注册界面
    public GameObject _RegisterUIObj;

    //地区界面
    public GameObject _AreaUIObj;
    //用户许可协议
    public GameObject _UserAgreementUIObj;
    //绑定账户 界面
    public GameObject _BindAccountUIObj;
	//第三方登录
	public GameObject _ThirdPartyLoginObj;
	/// <summary>
	/// Login button, register button and third-party row; Start rearranges them for the official
	/// and investor app types.
	/// </summary>
	public GameObject _BtnObj_Login;
	public GameObject _BtnObj_Register;
	public GameObject _ThirdPartyObj;
    //输入用户名
    public UIInput _UserInput;
    //密码
    public UIInput _PasswordInput;
	
	public static LoginController _LoginController;

	private float _LoginTime;

    //状态栈
    private Stack _StateStack = new Stack();

	void Start () 
    {
        // LR is pushed first and is never popped, because OnReturn returns before popping whenever
        // one state remains.
        _LoginController = this;
        //只有登录界面有返回栈
        _StateStack.Push(LoginControllerState.LR);
        // The logo tween's finish opens the login panel, so that panel only appears after
        // OnToLoginBtnClicked plays the tween.
        EventDelegate.Set(_LogoObj.GetComponent<TweenPosition>().onFinished, new EventDelegate.Callback(OnLogoTranFinished));
        //开发版不显示授权登录按钮
		_ThirdPartyLoginObj.SetActive(MMUtils._MApp._IsFormalVersion);

		// For these two app types the login button is centred, and registration and third-party
		// entry are hidden.
		if(MMUtils._MApp._Type == AppType.EMimi_Official || MMUtils._MApp._Type == AppType.EMimi_Investor){
			_BtnObj_Login.transform.localPosition = Vector3.zero;
			_BtnObj_Register.SetActive(false);
			_ThirdPartyObj.SetActive(false);
		}
	}

    /// <summary>
    /// Logo动画完成.
    /// </summary>
    public void OnLogoTranFinished()
    {
        //进入登录界面
        _StateStack.Push(LoginControllerState.Login);
        // The Login state pushed just before lets the back key undo this through
        // OnCloseLoginPanel.
        _LoginUIObj.SetActive(true);
    }

    /// <summary>
    /// 【登录】按钮.
    /// </summary>
    public void OnToLoginBtnClicked()
    {
        // Prefills the saved login name, clears the password, hides the login/register choice and
        // replays the logo tween from its start.
        _UserInput.value = PlayerPrefs.GetString("LoginName");
        _PasswordInput.value = string.Empty;
        _LRUIObj.SetActive(false);
        _LogoObj.GetComponent<TweenPosition>().ResetToBeginning();
        _LogoObj.GetComponent<TweenPosition>().PlayForward();
    }

    /// <summary>
    /// 关闭登录页面.
    /// </summary>
    private void OnCloseLoginPanel()
    {
        _LoginUIObj.SetActive(false);
        _LRUIObj.SetActive(true);
        // The logo is placed directly at y = 200 rather than by reversing the tween.
        _LogoObj.transform.localPosition = new Vector3(0, 200, 0);
    }
    

    /// <summary>
    /// 登录按钮.
    /// </summary>
    public void OnLoginBtnClicked()
    {
        // Both fields are trimmed before the emptiness check and again when passed on, so input of
        // only spaces counts as empty and shows tip 15.
        if (!string.IsNullOrEmpty(_UserInput.value.Trim()) && !string.IsNullOrEmpty(_PasswordInput.value.Trim()))
        {
            Login._Login.ToLogin(_UserInput.value.Trim(), _PasswordInput.value.Trim());
        }
        else
        {
            ShowSupervise._Instance.ShowTip(15); 
        }
    }

    #region   ----------------------------注册--------------------------------------

    /// <summary>
    /// 去注册按钮（本地）.
    /// </summary>
    public void OnToRegisterBtnClicked()
    {
        // Pushed so the back key hands control to Register's own return handling.
        _StateStack.Push(LoginControllerState.Register);
        _RegisterUIObj.SetActive(true);
        Register._Register.OnInitRegister();
    }

    /// <summary>
    /// 去注册按钮（新版登录界面）.
    /// </summary>
    public void OnGoToRegisterBtnClicked()
    {
        OnToRegisterBtnClicked();
    }
    #endregion
    #region   ----------------------------地区--------------------------------------
    /// <summary>
    /// Ons the open area panel.
    /// </summary>
    /// <param name="finished">Finished.</param>
    public void OnOpenAreaPanel(System.Action<PhonePrefixData> finished)
    {
        _StateStack.Push(LoginControllerState.Area);
        // The caller's callback is given to the area picker before it is shown, replacing any
        // earlier one.
        _AreaUIObj.GetComponent<AreaPrefix>().SelectFinished = finished;
        _AreaUIObj.SetActive(true);
    }

    /// <summary>
    /// 关闭地区页面.
    /// </summary>
    private void OnCloseAreaPanel()
    {
        _AreaUIObj.SetActive(false);
    }
    #endregion
    #region   ----------------------------忘记密码--------------------------------------
    /// <summary>
    /// Ons the go to forget pwd button clicked.
    /// </summary>
    public void OnGoToForgetPwdBtnClicked()
    {
        _StateStack.Push(LoginControllerState.ForgetPwd);
        _ForgetPwdUIObj.SetActive(true);
    }

    /// <summary>
    /// 关闭忘记密码页面.
    /// </summary>
    private void OnCloseForgetPwdPanel()
    {
        _ForgetPwdUIObj.SetActive(false);
    }
    #endregion
    #region   ----------------------------用户协议--------------------------------------
    /// <summary>
    /// 查看用户协议.
    /// </summary>
    public void OnGoToUserAgreement()
    {
        _StateStack.Push(LoginControllerState.UserAgreement);
        _UserAgreementUIObj.SetActive(true);
    }

    /// <summary>
    /// 关闭用户协议.
    /// </summary>
    private void OnCloseUserAgreementPanel()
    {
        _UserAgreementUIObj.SetActive(false);
    }
    #endregion
    #region   ----------------------------授权--------------------------------------
    /// <summary>
    /// 第三方登录.
    /// </summary>
    public void ThirdParty()
    {
        // The pressed button's name must exactly match a UMPlatform member, or Enum.Parse throws
        // and no authorization starts.
        UMPlatform platform = (UMPlatform)System.Enum.Parse(typeof(UMPlatform), UIButton.current.name);
        Login._Login.TPAuthorizeLogin(platform);
    }
    #endregion
    #region   ----------------------------绑定--------------------------------------
    /// <summary>
    /// 绑定账户
    /// </summary>
    /// <param name="authParm"></param>
    public void On_BindAccount(AuthorizeParm authParm)
    {
        // BindAccount is initialised with the authorization parameters after its panel is
        // activated.
        _StateStack.Push(LoginControllerState.BindAccount);
        _BindAccountUIObj.SetActive(true);
        BindAccount._BA.Init(authParm);
    }

    /// <summary>
    /// 关闭已绑定账户界面.
    /// </summary>
    private void OnCloseBindAccountPanel()
    {
        _BindAccountUIObj.SetActive(false);
    }

    /// <summary>
    /// 注册并绑定账户(第三方账户第一登录).
    /// </summary>
    /// <param name="authParm"></param>
    public void On_RegisterAndBindAccount(AuthorizeParm authParm)
    {
        // Reached from Login when third-party login returns result "0"; it uses the same Register
        // state, but initialises the panel with the authorization parameters.
        _StateStack.Push(LoginControllerState.Register);
        _RegisterUIObj.SetActive(true);
        Register._Register.OnInitRegister(authParm);
    }
    #endregion
    /// <summary>
    /// 返回键.
    /// </summary>
    /// <returns>true,退出程序;false,不退出程序</returns>
    public bool OnReturn()
    {
        //回退至主界面,退出程序
        if (_StateStack.Count == 1)
        {
            // Only the base state is left, so nothing is popped and the caller is told it may
            // exit.
            return true;
        }
        //根据状态栈中的状态关闭状态
        LoginControllerState tempState = (LoginControllerState)_StateStack.Pop();
        // The popped state decides what closes; a state with no case is simply removed. The
        // closers only hide panels, so whatever lies below shows again.
        switch (tempState)
        {
            case LoginControllerState.Area:
                OnCloseAreaPanel();
                break;
            case LoginControllerState.Login:
                OnCloseLoginPanel();
                break;
            case LoginControllerState.ForgetPwd:
                OnCloseForgetPwdPanel();
                break;
            case LoginControllerState.UserAgreement: //用户协议
                OnCloseUserAgreementPanel();
                break;
            case LoginControllerState.BindAccount: //绑定账户界面
                OnCloseBindAccountPanel();
                break;
            case LoginControllerState.Register: //注册
                // Register takes its own back step instead of a plain hide.
                Register._Register.OnReturnBtnClicked();//注册界面最复杂,由其自身处理
                break;
            default:
                break;
        }
        return false;
    }
}
