/// <summary>
/// 统计中用户的登录与登出
/// </summary>
public static class MimiAnalytics
{
	/// <summary>
	/// Each method passes straight through to Umeng.GA with no checks.
	/// </summary>
	public static void ProfileSignIn (string userId)
	{
		Umeng.GA.ProfileSignIn(userId);
	}

	public static void ProfileSignOff ()
	{
		Umeng.GA.ProfileSignOff();
	}
}
