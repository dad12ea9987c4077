// Stand-in for wyDay.TurboActivate.TurboActivate, a native licence library that asks its vendor's
// licence server; neither can be had here. It stands for a server that always refuses: nothing is
// genuine or activated, no trial is granted, and every key is invalid.
namespace wyDay.TurboActivate
{
	public static class TurboActivate
	{
		public enum TA_Flags : uint
		{
			TA_USER = 1
		}

		public static string VersionGUID { get; set; }

		public static void PDetsFromPath (string filename)
		{
		}

		public static IsGenuineResult IsGenuine (uint daysBetweenChecks, uint graceDaysOnInetErr, bool skipOffline, bool offlineShowInetErr)
		{
			return IsGenuineResult.NotGenuine;
		}

		public static void UseTrial (TA_Flags flags)
		{
		}

		public static uint TrialDaysRemaining ()
		{
			return 0;
		}

		public static void ExtendTrial (string extensionCode)
		{
			throw new InvalidProductKeyException ();
		}

		public static bool CheckAndSavePKey (string productKey, TA_Flags flags)
		{
			throw new InvalidProductKeyException ();
		}

		public static void Activate ()
		{
			throw new InvalidProductKeyException ();
		}

		public static bool IsActivated ()
		{
			return false;
		}
	}
}
