/// <summary>
/// How tracked AR content is shown
/// </summary>
public enum TrackingState
{
	Common,
	Full
}
