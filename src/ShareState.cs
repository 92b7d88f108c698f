/// <summary>
/// State of a share
/// </summary>
public enum ShareState
{
	None,
	Shareing,
	Finished,
	Failed
}
