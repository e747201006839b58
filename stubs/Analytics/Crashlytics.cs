// Stand-in for Fabric's Crashlytics plug-in (Fabric.Crashlytics): calls are accepted and logged (AnalyticsLog).
namespace Fabric.Crashlytics
{
	public static class Crashlytics
	{
		public static void SetUserIdentifier(string identifier) => AnalyticsLog.Add("Crashlytics.SetUserIdentifier", identifier);
	}
}
