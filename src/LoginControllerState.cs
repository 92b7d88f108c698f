/// <summary>
/// 登录场景的各个面板
/// </summary>
public enum LoginControllerState
{
	LR,
	Login,
	Register,
	Area,
	ForgetPwd,
	UserAgreement,
	BindAccount
}
