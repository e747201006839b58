// Stand-in for the Unity Ads SDK (UnityEngine.Advertisements): ads are ready once initialised, and a shown ad plays for a moment of unscaled time, then reports its ShowResult.
using System;

namespace UnityEngine.Advertisements
{
	public enum ShowResult { Failed, Skipped, Finished }

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback { get; set; }
	}

	public static class Advertisement
	{
		/// <summary>How the next ad ends (a test's setting): reported as Finished, Skipped or Failed.</summary>
		public static AdOutcome NextShow;
		static bool initialized;

		public static void Initialize(string gameId)
		{
			initialized = true;
			Debug.Log("Advertisement.Initialize " + gameId);
		}

		public static bool IsReady(string placementId) => initialized;

		public static void Show(string placementId, ShowOptions options)
		{
			var outcome = AdPlayback.Take(ref NextShow);
			var result = outcome == AdOutcome.Watched ? ShowResult.Finished : outcome == AdOutcome.Skipped ? ShowResult.Skipped : ShowResult.Failed;
			Debug.Log("Advertisement: showing " + placementId);
			AdPlayback.After(() => { if (options.resultCallback != null) options.resultCallback(result); });
		}
	}
}
