/// <summary>
/// State of a task fetch
/// </summary>
public enum MGState
{
	Ready,
	Geting,
	Finished
}
