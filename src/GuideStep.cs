/// <summary>
/// 新手引导步骤；名称即引导的键
/// </summary>
public enum GuideStep
{
	step0,
	step1,
	step1_lbs,
	HomeMimi,
	AR
}
