/// <summary>
/// 注册页面的步骤
/// </summary>
public enum Step
{
	/// <summary>
	/// Step1 is 0, the default value of an unset Step.
	/// </summary>
	Step1,
	Step2
}
