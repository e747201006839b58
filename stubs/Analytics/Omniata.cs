// Stand-in for the Omniata SDK (OmniataSDK.Omniata): calls are accepted and logged (AnalyticsLog); engagerUrl points at the config channel stand-in (stubs/Servers/ConfigChannelServer.cs).
using System.Collections.Generic;

namespace OmniataSDK
{
	public class Omniata
	{
		public enum LogLevel { VERBOSE, ERROR }

		/// <summary>Ends where "api_key=" can follow.</summary>
		public static string engagerUrl = ConfigChannelServer.Url + "?";
		/// <summary>Null until appDidLaunch.</summary>
		public static string analyzerUrl;
		public static readonly Omniata Instance = new Omniata();

		public void appDidLaunch(string apiKey, string userId, string org, LogLevel logLevel)
		{
			analyzerUrl = "http://analyzer.omniata.test/event?";
			AnalyticsLog.Add("Omniata.appDidLaunch", apiKey, userId, org, logLevel);
		}

		public void TrackOm(string eventType, Dictionary<string, string> parameters) => AnalyticsLog.Add("Omniata.TrackOm", eventType, parameters);

		public void TrackOmRevenue(double total, string currencyCode, Dictionary<string, string> parameters) => AnalyticsLog.Add("Omniata.TrackOmRevenue", total, currencyCode, parameters);
	}
}
