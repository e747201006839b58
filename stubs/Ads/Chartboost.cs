// Stand-in for the Chartboost SDK (ChartboostSDK): an interstitial is cached a moment after cacheInterstitial (it never caches by itself), and a shown one closes a moment later in unscaled time.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ChartboostSDK
{
	public class CBLocation
	{
		public static readonly CBLocation Default = new CBLocation("Default");
		readonly string name;

		CBLocation(string name) { this.name = name; }

		public override string ToString() => name;
	}

	public static class Chartboost
	{
		/// <summary>How the next interstitial ends (a test's setting); a skipped one is closed all the same.</summary>
		public static AdOutcome NextShow;
		public static event Action<CBLocation> didCacheInterstitial, didCloseInterstitial;
		static readonly HashSet<CBLocation> cached = new HashSet<CBLocation>();

		public static void setAutoCacheAds(bool autoCacheAds) { }

		public static bool hasInterstitial(CBLocation location) => AdPlayback.Available(ref NextShow, cached.Contains(location));

		public static void cacheInterstitial(CBLocation location)
		{
			AdPlayback.After(() =>
			{
				cached.Add(location);
				if (didCacheInterstitial != null) didCacheInterstitial(location);
			});
		}

		public static void showInterstitial(CBLocation location)
		{
			AdPlayback.Take(ref NextShow);
			cached.Remove(location);
			Debug.Log("Chartboost: showing an interstitial at " + location);
			AdPlayback.After(() => { if (didCloseInterstitial != null) didCloseInterstitial(location); });
		}
	}
}
