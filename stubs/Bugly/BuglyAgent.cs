// Stand-in for Tencent Bugly (crash reporting): nothing is reported
public static class BuglyAgent
{
	/// <summary>
	/// Empty, unlike Bugly, which starts its crash reporting here.
	/// </summary>
	public static void InitWithAppId (string appId)
	{
	}

	public static void EnableExceptionHandler ()
	{
	}

	public static void SetUserId (string userId)
	{
	}
}
