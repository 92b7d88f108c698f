/// <summary>
/// Signs the user in and out of the analytics
/// </summary>
public static class MimiAnalytics
{
	public static void ProfileSignIn (string userId)
	{
		Umeng.GA.ProfileSignIn(userId);
	}

	public static void ProfileSignOff ()
	{
		Umeng.GA.ProfileSignOff();
	}
}
