/// <summary>
/// Panels of the login scene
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
