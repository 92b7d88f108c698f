/// <summary>
/// Steps of the registration page
/// </summary>
public enum Step
{
	Step1,
	Step2
}
