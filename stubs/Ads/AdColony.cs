// Stand-in for the AdColony SDK (its old global AdColony class): a video is available once configured, and a shown video plays for a moment of unscaled time, then reports whether it finished.
using System;
using UnityEngine;

public class AdColony
{
	/// <summary>How the next video ends (a test's setting); Skipped and Failed report not finished.</summary>
	public static AdOutcome NextShow;
	/// <summary>One handler at a time: true when the video was watched to the end.</summary>
	public static Action<bool> OnVideoFinished;
	static bool configured;

	public static void Configure(string appVersion, string appId, string[] zoneIds)
	{
		configured = true;
		Debug.Log("AdColony.Configure " + appVersion + " " + appId + " zones " + string.Join(",", zoneIds));
	}

	public static bool IsVideoAvailable(string zoneId) => AdPlayback.Available(ref NextShow, configured);

	public static void ShowVideoAd(string zoneId)
	{
		bool finished = AdPlayback.Take(ref NextShow) == AdOutcome.Watched;
		Debug.Log("AdColony: showing a video in zone " + zoneId);
		AdPlayback.After(() => { if (OnVideoFinished != null) OnVideoFinished(finished); });
	}
}
