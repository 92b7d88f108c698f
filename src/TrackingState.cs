/// <summary>
/// 追踪到的AR内容的显示方式
/// </summary>
public enum TrackingState
{
	/// <summary>
	/// Common is 0, the default of an unset TrackingState.
	/// </summary>
	Common,
	Full
}
