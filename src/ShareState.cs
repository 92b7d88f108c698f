/// <summary>
/// 分享状态
/// </summary>
public enum ShareState
{
	/// <summary>
	/// None is 0, the default of an unset ShareState.
	/// </summary>
	None,
	Shareing,
	Finished,
	Failed
}
