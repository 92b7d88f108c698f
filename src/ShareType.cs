/// <summary>
/// Kind of shared content; the name is also the Qiniu type
/// </summary>
public enum ShareType
{
	Mimi,
	Activity,
	Picture,
	Video,
	AR
}
