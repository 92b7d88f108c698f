/// <summary>
/// Novice-guide steps; the name is the guide's key
/// </summary>
public enum GuideStep
{
	step0,
	step1,
	step1_lbs,
	HomeMimi,
	AR
}
