// Stand-in for the Tune attribution SDK (TuneSDK): calls are accepted and logged (AnalyticsLog).
using System.Linq;

namespace TuneSDK
{
	public class TuneItem
	{
		public string name;
		public int quantity;
		public double unitPrice, revenue;
	}

	public class TuneEvent
	{
		public string name, currencyCode, receipt, advertiserRefId;
		public TuneItem[] eventItems;
		public double revenue;

		public TuneEvent(string name) { this.name = name; }

		public override string ToString() => name + " revenue " + revenue + " " + currencyCode + " ref " + advertiserRefId
			+ " items [" + string.Join(", ", (eventItems ?? new TuneItem[0]).Select(i => i.quantity + " x " + i.name + " @ " + i.unitPrice)) + "]";
	}

	public static class Tune
	{
		public static void Init(string advertiserId, string conversionKey) => AnalyticsLog.Add("Tune.Init", advertiserId, conversionKey);

		public static void SetExistingUser(bool isExistingUser) => AnalyticsLog.Add("Tune.SetExistingUser", isExistingUser);

		public static void SetUserId(string userId) => AnalyticsLog.Add("Tune.SetUserId", userId);

		public static void SetFacebookUserId(string facebookUserId) => AnalyticsLog.Add("Tune.SetFacebookUserId", facebookUserId);

		public static void MeasureSession() => AnalyticsLog.Add("Tune.MeasureSession");

		/// <summary>
		/// Only records the event in AnalyticsLog; the Tune SDK sends it to its servers for
		/// attribution.
		/// </summary>
		public static void MeasureEvent(TuneEvent tuneEvent) => AnalyticsLog.Add("Tune.MeasureEvent", tuneEvent);
	}
}
