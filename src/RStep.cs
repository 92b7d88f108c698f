/// <summary>
/// 发布向导的步骤；名称同时也是新手引导的键
/// </summary>
public enum RStep
{
	step0,
	step1,
	step1_1,
	step1_2,
	step2,
	step2_1,
	step2_2,
	step2_3,
	step2_4,
	step2_5,
	/// <summary>
	/// RStep2_5 moves on to step3, and step3's remind button leads to step3_1.
	/// </summary>
	step3,
	step3_1
}
