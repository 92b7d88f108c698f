/*
 * Runs a two-step account registration screen built from NGUI widgets. OnInitRegister resets the
 * state and calls GoToStep, which shows only the matching step UI from _StepData and runs that
 * step's init; the init finds the child widgets by path and rewires their events. Step 1 checks
 * the username, password, phone and code inputs, requests an SMS code with a 60-second resend
 * countdown, and posts to /register. On success it stores the returned id and token, optionally
 * binds a third-party account, and opens step 2. Step 2 collects profile fields and an optional
 * avatar, uploads the avatar first if it changed, posts to /updateUser2, and then logs in with the
 * step-1 credentials. The step-2 handlers read MimiInput and PasswordInput, so step 1 must have
 * been initialised first.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System;
using BestHTTP;
using MiniJSON;

/// <summary>
/// 注册
/// </summary>
public class Register : MonoBehaviour
{
    /// <summary>
    /// Root of this screen; while the photo capture UI is open it is scaled to zero and then
    /// restored to one.
    /// </summary>
    public GameObject _UIObj;
    public UILabel _Title;
    /// <summary>
    /// 头像
    /// </summary>
    public UITexture _HeadUITex;
    /// <summary>
    /// Avatar texture captured in Awake; OnStep2Init puts it back, and OnSubmitInfo compares
    /// references against it to decide whether a new avatar was picked.
    /// </summary>
    Texture _HeadInitTex;

    public GameObject AreaUIObj;
    GameObject _TipObj;
    /// <summary>
    /// Set in Awake, so it holds whichever instance awoke last.
    /// </summary>
    public static Register _Register;
    /// <summary>
    /// 步骤数据列表
    /// </summary>
    public List<StepData> _StepData = new List<StepData>();
    /// <summary>
    /// Entry found by GoToStep or ReturnToStep; its IsCorrect flag gates both submit buttons. If no
    /// entry has the requested STEP, Find returns null and reading Title throws.
    /// </summary>
    StepData _CurrentStep;
    /// <summary>
    /// 注册返回的Id
    /// </summary>
    string _RegisterID = string.Empty;
    /// <summary>
    /// 第三方授权参数
    /// </summary>
    AuthorizeParm AuthParm = new AuthorizeParm();

    #region 步骤1
    /// <summary>
    /// Step-1 widgets are looked up again by child name on every OnStep1Init call and stay null
    /// before the first one.
    /// </summary>
    UIInput MimiInput;
    UIInput PasswordInput;
    UIInput PhoneInput;
    UIInput CodeInput;

    UITexture MimiCorrectTex;
    UITexture PasswordCorrectTex;
    UITexture PhoneCorrectTex;
    UITexture CodeCorrectTex;

    UILabel MimiErrorTip;
    UILabel AreaTipLab;
    UILabel PhonePrefixLab;
    UILabel CodeTimeLab;

    UIButton Step1SubmitBtn;
    UIButton UserAgreementBtn;
    UIButton CodeBtn;
    UIButton AreaBtn;
    UIButton BindAccountBtn;
    UIToggle UserAgreeToggle;

    /// <summary>
    /// Each flag is set by its own onChange handler; IsStep1Correct ANDs all five into
    /// _CurrentStep.IsCorrect.
    /// </summary>
    bool UserAgreeCorrect = false;

    bool MimiCorrect = false;
    bool PasswordCorrect = false;
    bool PhoneCorrect = false;
    bool CodeCorrect = false;
    #endregion

    #region 步骤2（资料资料）
    UIInput EmailInput;
    UIInput NickNameInput;
    UIInput AgeInput;
    UIInput InfoInput;

    UITexture NicknameCorrectTex;
    UITexture AgeCorrectTex;
    UITexture EmailCorrectTex;

    UIButton Step4SubmitBtn;
    UIButton SkipBtn;

    UIButton SexSelectBtn;
    bool NicknameCorrect = false;

    UILabel NicknameErrorTip;
    UILabel AgeErrorTip;
    UILabel EmailErrorTip;
    UILabel SexSelectedTip;

    /// <summary>
    /// These start true so that untouched age and email fields do not block the step-2 submit;
    /// OnStep2Init resets them to true.
    /// </summary>
    bool AgeCorrect = true;
    bool EmailCorrect = true;
    /// <summary>
    /// Either "1" or "2", sent unchanged as the sex field; "1" is also the value OnStep2Init
    /// restores.
    /// </summary>
    string sex = "1";
    List<Menu> SexMoreMenu = new List<Menu>();
    #endregion

    #region 验证码验证时间
    /// <summary>
    /// DateTime(1,1,1) is the reset value. With it, the elapsed time measured in
    /// OnStep1SubmitBtnClicked is billions of seconds, far past 600, so submission is refused until
    /// a code has been requested.
    /// </summary>
    DateTime getCodeTime = new DateTime(1, 1, 1);                   //获取验证码的时间（用于验证是否超时）

    /// <summary>
    /// Seconds after a code request before the code button comes back; OnCodeTimeDown compares
    /// against this.
    /// </summary>
    double CodeOverdueTime = 60d;                                   //验证码倒计时时间（验证码多久之后才能再点击获取）
    /// <summary>
    /// Seconds after a code request during which step-1 submission is still accepted.
    /// </summary>
    double CodePeriodTime = 600d;                                   //验证码有效期时间
    #endregion

    /// <summary>
    /// Must run before OnStep2Init, because that method restores _HeadInitTex captured here.
    /// </summary>
    private void Awake()
    {
        _Register = this;
        _HeadInitTex = _HeadUITex.mainTexture;
    }

    private void OnEnable()
    {

    }

    /// <summary>
    /// 初始化
    /// </summary>
    public void OnInitRegister()
    {
        // Replaces any third-party parameters left by the other overload, so the bind button and
        // the bind-after-register path depend only on the new object's Token.
        AuthParm = new AuthorizeParm();
        _RegisterID = string.Empty;
        // Set before GoToStep, because GoToStep copies the step's Title into _Title.
        _StepData[0].Title = "注册";
        GoToStep(Step.Step1);
    }

    /// <summary>
    /// 第三方绑定注册的初始化
    /// </summary>
    /// <param name="authParm"></param>
    public void OnInitRegister(AuthorizeParm authParm)
    {
        // Keeps the caller's parameters. A non-empty Token shows the bind button in step 1 and
        // makes a successful registration call BindAccount before step 2 opens.
        AuthParm = authParm;
        _StepData[0].Title = "注册绑定";
        _RegisterID = string.Empty;
        GoToStep(Step.Step1);
    }

    #region 注册步骤分类管理
    /// <summary>
    /// 步骤跳转
    /// </summary>
    void GoToStep(Step step)
    {
        // Every forward jump re-runs the step's init, which clears that step's inputs and flags;
        // ReturnToStep does the same switch without the init.
        _CurrentStep = _StepData.Find((o) => o.STEP == step);
        foreach (var item in _StepData)
            item.UI.SetActive(item.STEP == step);
        _Title.text = _CurrentStep.Title;

        switch (_CurrentStep.STEP)
        {
            case Step.Step1:
                OnStep1Init();
                break;
            case Step.Step2:
                OnStep2Init();
                break;
        }
    }

    public void OnReturnBtnClicked()
    {
        // On step 1 the whole screen is hidden. On step 2 it goes back to step 1 without
        // re-initialising it, so the typed username and password remain.
        switch (_CurrentStep.STEP)
        {
            case Step.Step1:
                gameObject.SetActive(false);
                break;
            case Step.Step2:
                ReturnToStep(Step.Step1);
                break;
        }
    }
    /// <summary>
    /// 返回上一步
    /// </summary>
    private void ReturnToStep(Step step)
    {
        // Only swaps the visible step and the title; no input, flag or handler is reset.
        _CurrentStep = _StepData.Find((o) => o.STEP == step);
        foreach (var item in _StepData)
            item.UI.SetActive(item.STEP == step);
        _Title.text = _CurrentStep.Title;
    }
    #endregion

    bool IsMatchValue(Regex regex, string value)
    {
        return regex.IsMatch(value);
    }

    #region 注册步骤1
    /// <summary>
    /// 步骤1初始化
    /// </summary>
    void OnStep1Init()
    {
        // Starts invalid so that a submit click lists the errors until every input handler has
        // reported valid input.
        _CurrentStep.IsCorrect = false;
        // The child paths below are fixed. If a name is missing, FindChild returns null and the
        // chained GetComponent throws, so the step UI hierarchy must keep these names.
        Transform tran = _CurrentStep.UI.transform.FindChild("CenterAnchor/InputPanel");

        MimiErrorTip = tran.FindChild("error").GetComponent<UILabel>();
        MimiErrorTip.text = string.Empty;
        MimiInput = tran.FindChild("MimiInput").GetComponent<UIInput>();
        MimiInput.value = string.Empty;
        MimiCorrectTex = MimiInput.transform.FindChild("correct").GetComponent<UITexture>();
        MimiCorrectTex.enabled = false;
        MimiCorrect = false;
        // EventDelegate.Set replaces the existing delegates rather than adding, so repeated inits
        // do not stack handlers.
        EventDelegate.Set(MimiInput.onChange, OnInputMimi);

        PasswordInput = tran.FindChild("PwdInput").GetComponent<UIInput>();
        PasswordInput.value = string.Empty;
        PasswordCorrectTex = PasswordInput.transform.FindChild("correct").GetComponent<UITexture>();
        PasswordCorrectTex.enabled = false;
        PasswordCorrect = false;
        EventDelegate.Set(PasswordInput.onChange, OnInputPassword);

        AreaBtn = tran.FindChild("btn_GetArea").GetComponent<UIButton>();
        AreaTipLab = AreaBtn.transform.FindChild("Label").GetComponent<UILabel>();
        // The area label and the "86" prefix are defaults; the prefix text is what gets sent as
        // the country field.
        AreaTipLab.text = "中国";
        EventDelegate.Set(AreaBtn.onClick, OnAreaBtnClicked);

        PhoneInput = tran.FindChild("PhoneInput").GetComponent<UIInput>();
        PhoneInput.value = string.Empty;
        PhonePrefixLab = PhoneInput.transform.FindChild("Prefix").GetComponent<UILabel>();
        PhonePrefixLab.text = "86";
        PhoneCorrectTex = PhoneInput.transform.FindChild("correct").GetComponent<UITexture>();
        PhoneCorrectTex.enabled = false;
        PhoneCorrect = false;
        EventDelegate.Set(PhoneInput.onChange, OnInputPhone);

        CodeInput = tran.FindChild("CodeInput").GetComponent<UIInput>();
        CodeInput.value = string.Empty;
        CodeBtn = tran.FindChild("btn_GetCode").GetComponent<UIButton>();
        // The same four sprite names are restored wherever the countdown stops, so the code button
        // always reappears in its normal look.
        CodeBtn.normalSprite = "btn_yanzma_normal";
        CodeBtn.hoverSprite = "btn_yanzma_pressed";
        CodeBtn.pressedSprite = "btn_yanzma_pressed";
        CodeBtn.disabledSprite = "btn_yanzma_normal";
        CodeBtn.gameObject.SetActive(true);

        CodeTimeLab = tran.FindChild("CodeTimeTip").GetComponent<UILabel>();
        CodeTimeLab.text = string.Empty;
        CodeCorrectTex = CodeInput.transform.FindChild("correct").GetComponent<UITexture>();
        CodeCorrectTex.enabled = false;
        CodeCorrect = false;
        // Clears the request time and stops any countdown left from an earlier session, which
        // would otherwise keep changing the button and label.
        getCodeTime = new DateTime(1, 1, 1);
        CancelInvoke("OnCodeTimeDown");
        EventDelegate.Set(CodeInput.onChange, OnInputCode);
        EventDelegate.Set(CodeBtn.onClick, OnCodeBtnClicked);

        tran = _CurrentStep.UI.transform.FindChild("CenterAnchor/CommonPanel");

        UserAgreeToggle = tran.FindChild("UserToggle").GetComponent<UIToggle>();
        UserAgreeToggle.value = false;
        EventDelegate.Set(UserAgreeToggle.onChange, OnUserAgreementSelected);

        UserAgreementBtn = tran.FindChild("UserAgreement").GetComponent<UIButton>();
        EventDelegate.Set(UserAgreementBtn.onClick, LoginController._LoginController.OnGoToUserAgreement);
        UserAgreeCorrect = false;

        Step1SubmitBtn = tran.FindChild("btn_submit").GetComponent<UIButton>();
        Step1SubmitBtn.enabled = true;
        EventDelegate.Set(Step1SubmitBtn.onClick, OnStep1SubmitBtnClicked);

        BindAccountBtn = _CurrentStep.UI.transform.FindChild("TopRightAnchor/Panel/btn_BindAccount").GetComponent<UIButton>();
        // The bind button appears only for the third-party flow. The lambda reads the AuthParm
        // field when clicked, not when registered.
        if (string.IsNullOrEmpty(AuthParm.Token))
        {
            BindAccountBtn.gameObject.SetActive(false);
        }
        else
        {
            BindAccountBtn.gameObject.SetActive(true);
            EventDelegate.Set(BindAccountBtn.onClick, () =>
            {
                LoginController._LoginController.On_BindAccount(AuthParm);
            });
        }
    }

    /// <summary>
    /// 步骤1输入检查
    /// </summary>
    public void IsStep1Correct()
    {
        // Every input change clears the error text built by the last failed submit, then
        // recomputes the step's validity.
        MimiErrorTip.text = string.Empty;
        _CurrentStep.IsCorrect = UserAgreeCorrect && MimiCorrect && PasswordCorrect && PhoneCorrect && CodeCorrect;
    }
    /// <summary>
    /// 淘密号输入监听
    /// </summary>
    public void OnInputMimi()
    {
        // Input is trimmed before matching. The "correct" texture is enabled while the value does
        // not match, and hidden once it does.
        MimiCorrect = IsMatchValue(MMUtils._MRegex.mimi, MimiInput.value.Trim());
        MimiCorrectTex.enabled = !MimiCorrect;
        IsStep1Correct();
    }
    /// <summary>
    /// 密码输入监听
    /// </summary>
    public void OnInputPassword()
    {
        PasswordCorrect = IsMatchValue(MMUtils._MRegex.pwd, PasswordInput.value.Trim());
        PasswordCorrectTex.enabled = !PasswordCorrect;
        IsStep1Correct();
    }

    /// <summary>
    /// 用户协议监听
    /// </summary>
    public void OnUserAgreementSelected()
    {
        MimiErrorTip.text = string.Empty;
        UserAgreeCorrect = UserAgreeToggle.value;
        IsStep1Correct();
    }

    /// <summary>
    /// 提交注册
    /// </summary>
    public void OnStep1SubmitBtnClicked()
    {
        // Validity alone is not enough: the code must also have been requested less than
        // CodePeriodTime seconds ago. For example, 600 or more seconds after the request shows tip
        // 17 and sends nothing.
        if (_CurrentStep.IsCorrect)
        {
            if ((DateTime.Now - getCodeTime).TotalSeconds >= CodePeriodTime)
            {
                ShowSupervise._Instance.ShowTip(17);
                return;
            }
            // Disabled to prevent duplicate posts; OnRegisterFinised enables it again whatever the
            // outcome.
            Step1SubmitBtn.enabled = false;
            HTTPRequest request = new HTTPRequest(new Uri(MMUtils._MPath.UserInfoPath + "/register"), HTTPMethods.Post, OnRegisterFinised);
            // Username and password pass through Globe.strEncode. Phone, prefix and code are sent
            // as plain trimmed text.
            request.AddField("username", Globe.strEncode(MimiInput.value.Trim()));
            request.AddField("phone", PhoneInput.value.Trim());
            request.AddField("country", PhonePrefixLab.text);
            request.AddField("password", Globe.strEncode(PasswordInput.value));
            request.AddField("code", CodeInput.value.Trim());
            request.Send();
        }
        else
        {
            // The first message assigns and the rest append, so one label lists every failing
            // field on its own line.
            if (!MimiCorrect)
                MimiErrorTip.text = "淘密号必须是4-20位英文或数字\n";
            if (!PasswordCorrect)
                MimiErrorTip.text += "密码必须是6-20位英文或数字\n";
            if (!PhoneCorrect)
                MimiErrorTip.text += "请输入正确手机号码\n";
            if (!CodeCorrect)
                MimiErrorTip.text += "验证码错误\n";
            if (!UserAgreeCorrect)
                MimiErrorTip.text += "请同意《用户协议》\n";
        }

        // Runs after every submit click, valid or not: it stops the countdown and brings back the
        // code button so a new code can be requested at once.
        CodeBtn.gameObject.SetActive(true);
        CodeBtn.normalSprite = "btn_yanzma_normal";
        CodeBtn.hoverSprite = "btn_yanzma_pressed";
        CodeBtn.pressedSprite = "btn_yanzma_pressed";
        CodeBtn.disabledSprite = "btn_yanzma_normal";
        CodeTimeLab.text = string.Empty;
        CancelInvoke("OnCodeTimeDown");
    }

    /// <summary>
    /// IsSuccess tracks only HTTP-level success. A server reply with result "1" still counts as
    /// success here, so tip 4 appears only for transport or HTTP failures.
    /// </summary>
    void OnRegisterFinised(HTTPRequest req, HTTPResponse rep)
    {
        bool IsSuccess = false;
        Step1SubmitBtn.enabled = true;
        switch (req.State)
        {
            case HTTPRequestStates.Finished:
                if (rep.IsSuccess)
                {
                    IsSuccess = true;
                    Dictionary<string, object> dic = Json.Deserialize(rep.DataAsText) as Dictionary<string, object>;
                    // Result "1" appends every value of the error object to the label; "0" is the
                    // success path; any other value does nothing.
                    switch (dic["result"].ToString())
                    {
                        case "1":
                            Dictionary<string, object> moreerrorDic = dic["error"] as Dictionary<string, object>;
                            foreach (var item in moreerrorDic)
                                MimiErrorTip.text += item.Value + "\n";
                            break;
                        case "0":
                            // This id is used later as userId, as tokenId and as the local avatar
                            // file name.
                            _RegisterID = dic["id"].ToString();
                            User._User.Token = dic["token"].ToString();
                            //绑定账号
                            if (!string.IsNullOrEmpty(AuthParm.Token))
                            {
                                // Binds the third-party account with the just-created credentials;
                                // step 2 opens only from BindAccount's completion callback.
                                MMUtils._TPSup.BindAccount(AuthParm, MimiInput.value.Trim(), PasswordInput.value.Trim(), () =>
                                {
                                    GoToStep(Step.Step2);
                                });
                            }
                            else
                                GoToStep(Step.Step2);
                            break;
                    }
                }
                break;
            case HTTPRequestStates.Error:
            case HTTPRequestStates.Aborted:
            case HTTPRequestStates.ConnectionTimedOut:
            case HTTPRequestStates.TimedOut:
                break;
        }

        if (!IsSuccess)
        {
            ShowSupervise._Instance.ShowTip(4);
        }
    }

    /// <summary>
    /// 打开区域选择
    /// </summary>
    void OnAreaBtnClicked()
    {
        // The area panel calls OnAreaSelected back with the chosen area and its dialing prefix.
        LoginController._LoginController.OnOpenAreaPanel(OnAreaSelected);
    }
    /// <summary>
    /// 地区选择完后方法
    /// </summary>
    void OnAreaSelected(PhonePrefixData ppdata)
    {
        AreaTipLab.text = ppdata._Area;
        PhonePrefixLab.text = ppdata._Prefix;
    }

    /// <summary>
    /// 手机号码输入监听
    /// </summary>
    public void OnInputPhone()
    {
        PhoneCorrect = IsMatchValue(MMUtils._MRegex.phoneNum, PhoneInput.value.Trim());
        PhoneCorrectTex.enabled = !PhoneCorrect;
        IsStep1Correct();
    }
    /// <summary>
    /// 验证码输入监听
    /// </summary>
    public void OnInputCode()
    {
        // Only non-empty is checked here; the code itself is judged by the server at registration.
        CodeCorrect = !string.IsNullOrEmpty(CodeInput.value.Trim());
        CodeCorrectTex.enabled = !CodeCorrect;
        IsStep1Correct();
    }
    /// <summary>
    /// 点击发送验证码
    /// </summary>
    public void OnCodeBtnClicked()
    {
        // Stamped on every click, including when the phone is invalid. This value drives both the
        // resend countdown and the submit window.
        getCodeTime = System.DateTime.Now;
        if (PhoneCorrect)
        {
            HTTPRequest request = new HTTPRequest(new Uri(MMUtils._MPath.UserInfoPath + "/getRegCodeAdd"), HTTPMethods.Post, OnGetCodeFinised);
            request.AddField("phone", PhoneInput.value.Trim());
            request.AddField("country", PhonePrefixLab.text);
            request.Send();

            //验证码按钮倒计时
            CodeBtn.gameObject.SetActive(false);
            // Ticks every 0.5 s from now on, until OnCodeTimeDown, a submit click, a re-init or a
            // failed code request cancels it.
            InvokeRepeating("OnCodeTimeDown", 0.0f, 0.5f);
        }
        else
            MimiErrorTip.text = "请输入正确手机号码";
    }

    void OnCodeTimeDown()
    {
        // Example: after 23.4 s the label shows (int)(60 - 23.4) = 36 followed by a quote mark.
        // From 60 s on, the button returns and the repeat is cancelled.
        if ((DateTime.Now - getCodeTime).TotalSeconds >= CodeOverdueTime)
        {
            CodeBtn.gameObject.SetActive(true);
            CodeBtn.normalSprite = "btn_yanzma_normal";
            CodeBtn.hoverSprite = "btn_yanzma_pressed";
            CodeBtn.pressedSprite = "btn_yanzma_pressed";
            CodeBtn.disabledSprite = "btn_yanzma_normal";
            CodeTimeLab.text = string.Empty;
            CancelInvoke("OnCodeTimeDown");
        }
        else
            CodeTimeLab.text = ((int)(CodeOverdueTime - (DateTime.Now - getCodeTime).TotalSeconds)).ToString() + "\"";
    }

    /// <summary>
    /// Like OnRegisterFinised, IsSuccess reflects only HTTP success. Within it, result "0" shows
    /// tip 16 and restores the button at once, while "1" only logs and leaves the countdown
    /// running.
    /// </summary>
    void OnGetCodeFinised(HTTPRequest req, HTTPResponse rep)
    {
        bool IsSuccess = false;
        switch (req.State)
        {
            case HTTPRequestStates.Finished:
                if (rep.IsSuccess)
                {
                    IsSuccess = true;
                    Dictionary<string, object> dic = Json.Deserialize(rep.DataAsText) as Dictionary<string, object>;
                    switch (dic["result"].ToString())
                    {
                        case "0":
                            ShowSupervise._Instance.ShowTip(16);
                            CodeBtn.gameObject.SetActive(true);
                            CodeBtn.normalSprite = "btn_yanzma_normal";
                            CodeBtn.hoverSprite = "btn_yanzma_pressed";
                            CodeBtn.pressedSprite = "btn_yanzma_pressed";
                            CodeBtn.disabledSprite = "btn_yanzma_normal";
                            CodeTimeLab.text = string.Empty;
                            CancelInvoke("OnCodeTimeDown");
                            break;
                        case "1":
                            Debug.Log("获取成功");
                            break;
                    }
                }
                else
                {
                }
                break;
            case HTTPRequestStates.Error:
            case HTTPRequestStates.Aborted:
            case HTTPRequestStates.ConnectionTimedOut:
            case HTTPRequestStates.TimedOut:
                break;
        }

        // On any transport or HTTP failure the countdown is stopped so the user can retry right
        // away.
        if (!IsSuccess)
        {
            ShowSupervise._Instance.ShowTip(4);
            CodeBtn.gameObject.SetActive(true);
            CodeBtn.normalSprite = "btn_yanzma_normal";
            CodeBtn.hoverSprite = "btn_yanzma_pressed";
            CodeBtn.pressedSprite = "btn_yanzma_pressed";
            CodeBtn.disabledSprite = "btn_yanzma_normal";
            CodeTimeLab.text = string.Empty;
            CancelInvoke("OnCodeTimeDown");
        }
    }
    #endregion

    #region 注册步骤2（资料资料）
    void OnStep2Init()
    {
        // IsCorrect starts true, yet the submit button starts disabled; the first change to the
        // nickname, email or age input recomputes both.
        _CurrentStep.IsCorrect = true;
        // Resets the avatar to the startup texture, so OnSubmitInfo sees no avatar change unless a
        // new one is picked.
        _HeadUITex.mainTexture = _HeadInitTex;
        Transform tran = _CurrentStep.UI.transform.FindChild("CenterAnchor/InputPanel");

        NickNameInput = tran.FindChild("NickNameInput").GetComponent<UIInput>();
        NickNameInput.value = string.Empty;
        NicknameCorrect = true;
        NicknameCorrectTex = NickNameInput.transform.FindChild("correct").GetComponent<UITexture>();
        NicknameCorrectTex.enabled = false;
        NicknameErrorTip = NickNameInput.transform.FindChild("error").GetComponent<UILabel>();
        NicknameErrorTip.text = string.Empty;
        EventDelegate.Set(NickNameInput.onChange, OnNickNameInput);

        EmailCorrect = true;
        EmailInput = tran.FindChild("EmailInput").GetComponent<UIInput>();
        EmailInput.value = string.Empty;
        EmailCorrectTex = EmailInput.transform.FindChild("correct").GetComponent<UITexture>();
        EmailCorrectTex.enabled = false;
        EmailErrorTip = EmailInput.transform.FindChild("error").GetComponent<UILabel>();
        EmailErrorTip.text = string.Empty;
        EventDelegate.Set(EmailInput.onChange, OnInputEmail);

        AgeCorrect = true;
        AgeInput = tran.FindChild("AgeInput").GetComponent<UIInput>();
        AgeInput.value = string.Empty;
        AgeCorrectTex = AgeInput.transform.FindChild("correct").GetComponent<UITexture>();
        AgeCorrectTex.enabled = false;
        AgeErrorTip = AgeInput.transform.FindChild("error").GetComponent<UILabel>();
        AgeErrorTip.text = string.Empty;
        EventDelegate.Set(AgeInput.onChange, OnAgeInput);

        InfoInput = tran.FindChild("InfoInput").GetComponent<UIInput>();
        InfoInput.value = string.Empty;

        SexSelectBtn = tran.FindChild("SexInput").GetComponent<UIButton>();
        SexSelectedTip = SexSelectBtn.transform.FindChild("Sex").GetComponent<UILabel>();
        EventDelegate.Set(SexSelectBtn.onClick, OnSexBtnClicked);
        SexSelectedTip.text = "男";
        SexSelectedTip.color = Globe.AppColor;
        sex = "1";
        // Cleared first, since this init runs on every GoToStep(Step2) and would otherwise keep
        // adding duplicate menu entries.
        SexMoreMenu.Clear();
        SexMoreMenu.Add(new Menu("男", () =>
        {
            OnSexSelected("1");
        }));
        SexMoreMenu.Add(new Menu("女", () =>
        {
            OnSexSelected("2");
        }));

        Step4SubmitBtn = tran.FindChild("btn_submit").GetComponent<UIButton>();
        Step4SubmitBtn.enabled = false;
        Step4SubmitBtn.defaultColor = Globe.AppTipColor;
        EventDelegate.Set(Step4SubmitBtn.onClick, OnStep4SubmitBtnClicked);

        // The avatar texture doubles as a button; the skip button bypasses the profile submit
        // entirely.
        EventDelegate.Set(_HeadUITex.GetComponent<UIButton>().onClick, OnHeadPortraitClicked);
        EventDelegate.Set(_CurrentStep.UI.transform.FindChild("TopRightAnchor/Panel/btn_skip").GetComponent<UIButton>().onClick, OnSkipInfoBtnClicked);
    }

    /// <summary>
    /// 昵称输入正确检查
    /// </summary>
    public void OnNickNameInput()
    {
        // All three step-2 handlers recompute the same AND of the nickname, email and age flags
        // and mirror it into the submit button's enabled state and color.
        NicknameCorrect = IsMatchValue(MMUtils._MRegex.nickName, NickNameInput.value.Trim());
        NicknameCorrectTex.enabled = !NicknameCorrect;
        NicknameErrorTip.text = string.Empty;
        _CurrentStep.IsCorrect = NicknameCorrect && EmailCorrect && AgeCorrect;
        Step4SubmitBtn.enabled = _CurrentStep.IsCorrect;
        Step4SubmitBtn.defaultColor = _CurrentStep.IsCorrect ? Color.white : Globe.AppTipColor;
    }

    /// <summary>
    /// 邮箱输入正确检查
    /// </summary>
    public void OnInputEmail()
    {
        // An empty email counts as valid, so the field is optional; any non-empty value must match
        // the email regex.
        EmailCorrect = IsMatchValue(MMUtils._MRegex.email, EmailInput.value.Trim()) || string.IsNullOrEmpty(EmailInput.value.Trim());
        EmailCorrectTex.enabled = !EmailCorrect;
        EmailErrorTip.text = string.Empty;
        _CurrentStep.IsCorrect = NicknameCorrect && EmailCorrect && AgeCorrect;
        Step4SubmitBtn.enabled = _CurrentStep.IsCorrect;
        Step4SubmitBtn.defaultColor = _CurrentStep.IsCorrect ? Globe.AppNGrayColor : Globe.AppTipColor;
    }

    /// <summary>
    /// AGE输入正确检查
    /// </summary>
    public void OnAgeInput()
    {
        AgeCorrect = IsMatchValue(MMUtils._MRegex.age, AgeInput.value.Trim());
        AgeCorrectTex.enabled = !AgeCorrect;
        AgeErrorTip.text = string.Empty;
        _CurrentStep.IsCorrect = NicknameCorrect && EmailCorrect && AgeCorrect;
        Step4SubmitBtn.enabled = _CurrentStep.IsCorrect;
        Step4SubmitBtn.defaultColor = _CurrentStep.IsCorrect ? Globe.AppNGrayColor : Globe.AppTipColor;
    }
    /// <summary>
    /// 按钮提交输入
    /// </summary>
    public void OnStep4SubmitBtnClicked()
    {
        // The button stays disabled until OnSubmitInfoFinised or one of the failure paths in
        // OnSubmitInfo enables it again.
        if (_CurrentStep.IsCorrect)
        {
            Step4SubmitBtn.enabled = false;
            OnSubmitInfo();
        }
    }
    /// <summary>
    /// 提交修改资料
    /// </summary>
    void OnSubmitInfo()
    {
        // Only one tip is shown, checked in order: nickname, then age, then email.
        if (!_CurrentStep.IsCorrect)
        {
            if (!NicknameCorrect)
                NicknameErrorTip.text = "昵称长度必须为0-20位";
            else if (!AgeCorrect)
                AgeErrorTip.text = "请输入正确年龄";
            else
                EmailErrorTip.text = "请输入正确邮箱";
            return;
        }
        // The loading indicator is closed by OnSubmitInfoFinised, by the upload failure handler,
        // or by the catch below.
        ShowSupervise._Instance.ShowCircleLoding(-1, new Vector3(0, -150f, 0));
        try
        {
            // Reference comparison: any texture other than the startup one counts as a chosen
            // avatar. If it is not a Texture2D, the cast yields null and EncodeToPNG throws into
            // the catch below.
            if (_HeadUITex.mainTexture != _HeadInitTex)
            {
                var bytes = (_HeadUITex.mainTexture as Texture2D).EncodeToPNG();
                Directory.CreateDirectory(MMUtils._MPath.LocalUserPath);
                // The PNG is written under LocalUserPath as the registration id plus ".mimi", and
                // that file is what gets uploaded.
                File.WriteAllBytes(MMUtils._MPath.LocalUserPath + _RegisterID + ".mimi", bytes);

                QiniuInterface qiniuInterface = new QiniuInterface();
                qiniuInterface.PutFileToQiniu(MMUtils._MPath.LocalUserPath + _RegisterID + ".mimi", MimiContentType.head.ToString(), string.Empty);
                qiniuInterface.UpFinished += (object sender, OnUpFinished e) =>
                {
                    HTTPRequest request = new HTTPRequest(new Uri(MMUtils._MPath.UserInfoPath + "/updateUser2"), HTTPMethods.Post, OnSubmitInfoFinised);
                    // The avatar URL is the storage base URL for head content plus the key
                    // returned by the upload.
                    string avatarURL = MMUtils._MPath.Get_StorageUrl(MimiContentType.head) + e.key;
                    request.AddField("head", avatarURL);
                    request.AddField("userId", _RegisterID);
                    // Both userId and tokenId carry the id returned by /register; the token is the
                    // one stored in OnRegisterFinised.
                    request.AddField("tokenId", _RegisterID);
                    request.AddField("token", User._User.Token);
                    request.AddField("nickname", Globe.strEncode(NickNameInput.value));
                    request.AddField("email", Globe.strEncode(EmailInput.value.Trim()));
                    request.AddField("sex", sex);
                    request.AddField("age", AgeInput.value);
                    request.AddField("profiles", Globe.strEncode(InfoInput.value));
                    request.Send();
                };
                qiniuInterface.UpFailure += (object sender, OnFailure e) =>
                {
                    ShowSupervise._Instance.ShowTip(20);
                    ShowSupervise._Instance.CloseCircleLoding();
                    Step4SubmitBtn.enabled = true;
                };
            }
            else
            {
                HTTPRequest request = new HTTPRequest(new Uri(MMUtils._MPath.UserInfoPath + "/updateUser2"), HTTPMethods.Post, OnSubmitInfoFinised);
                // "0" is sent as head when no new avatar was chosen; the other fields match the
                // upload branch.
                request.AddField("head", "0");
                request.AddField("userId", _RegisterID);
                request.AddField("tokenId", _RegisterID);
                request.AddField("token", User._User.Token);
                request.AddField("nickname", Globe.strEncode(NickNameInput.value));
                request.AddField("email", Globe.strEncode(EmailInput.value.Trim()));
                request.AddField("sex", sex);
                request.AddField("age", AgeInput.value);
                request.AddField("profiles", Globe.strEncode(InfoInput.value));
                request.Send();
            }
        }
        catch (Exception e)
        {
            // Handles exceptions raised while preparing or starting the submit: it shows tip 20,
            // closes the loader and re-enables the button.
            Debug.Log("提交出错：" + e.Message);
            ShowSupervise._Instance.ShowTip(20);
            ShowSupervise._Instance.CloseCircleLoding();
            Step4SubmitBtn.enabled = true;
        }
    }
    /// <summary>
    /// 提交修改资料回调
    /// </summary>
    /// <param name="req"></param>
    /// <param name="resp"></param>
    void OnSubmitInfoFinised(HTTPRequest req, HTTPResponse resp)
    {
        // Only the HTTP outcome is checked; the response body is not read. On success it logs in
        // with the step-1 username and password.
        ShowSupervise._Instance.CloseCircleLoding();
        bool IsSuccess = false;
        switch (req.State)
        {
            case HTTPRequestStates.Finished:
                if (resp.IsSuccess)
                {
                    IsSuccess = true;
                }
                else
                {
                }
                break;
            case HTTPRequestStates.Error:
            case HTTPRequestStates.Aborted:
            case HTTPRequestStates.ConnectionTimedOut:
            case HTTPRequestStates.TimedOut:
                break;
        }
        Step4SubmitBtn.enabled = true;
        if (!IsSuccess)
            ShowSupervise._Instance.ShowTip(20);
        else
            Login._Login.ToLogin(MimiInput.value.Trim(), PasswordInput.value.Trim());
    }
    /// <summary>
    /// 性别选择完后方法
    /// </summary>
    void OnSexSelected(string selectedSex)
    {
        sex = selectedSex;
        // Any value other than "1" shows the second label.
        SexSelectedTip.text = sex.Equals("1") ? "男" : "女";
        SexSelectedTip.color = Globe.AppColor;
    }

    /// <summary>
    /// 打开性别选择
    /// </summary>
    void OnSexBtnClicked()
    {
        ShowSupervise._Instance.ShowPullUpMenu(SexMoreMenu);
    }

    public void OnHeadPortraitClicked()
    {
        // Passes the avatar texture and the callbacks. The capture callback hides this screen, and
        // the same restore callback is passed for both return paths.
        PhotoController.Instance.ShowUploadPicMenu(_HeadUITex, true, OnToCaptureBtnClicked, null, OnCaptureReturnBtnClicked, OnCaptureReturnBtnClicked);
    }

    public void OnToCaptureBtnClicked()
    {
        // Scale zero hides the screen while its GameObject stays active, so this component and its
        // state stay alive during capture.
        _UIObj.transform.localScale = Vector3.zero;
    }

    public void OnCaptureReturnBtnClicked()
    {
        _UIObj.transform.localScale = Vector3.one;
    }

    public void OnSkipInfoBtnClicked()
    {
        // Logs in straight away with the step-1 credentials; no profile data is sent.
        Login._Login.ToLogin(MimiInput.value.Trim(), PasswordInput.value.Trim());
    }
    #endregion

}
