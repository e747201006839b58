// Stand-in for the Flurry analytics plug-in (Analytics.Flurry): calls are accepted and logged (AnalyticsLog).
using System.Collections.Generic;

namespace Analytics
{
	public class Flurry
	{
		public static readonly Flurry Instance = new Flurry();

		public void LogUserID(string userId) => AnalyticsLog.Add("Flurry.LogUserID", userId);

		public void LogAppVersion(string version) => AnalyticsLog.Add("Flurry.LogAppVersion", version);

		public void StartSession(string iosApiKey, string androidApiKey) => AnalyticsLog.Add("Flurry.StartSession", iosApiKey, androidApiKey);

		public void LogEvent(string eventName, Dictionary<string, string> parameters) => AnalyticsLog.Add("Flurry.LogEvent", eventName, parameters);
	}
}
