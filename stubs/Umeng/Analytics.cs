// Stand-in for Umeng Analytics (Unity SDK): nothing is reported
namespace Umeng
{
	public class Analytics
	{
		public static void StartWithAppKeyAndChannelId (string appKey, string channelId)
		{
		}
	}

	public class GA : Analytics
	{
		public static void ProfileSignIn (string userId)
		{
		}

		public static void ProfileSignOff ()
		{
		}
	}
}
