// Shared by the ad SDK stand-ins (AdColony, AppLovin, Chartboost, Unity Ads): how the next shown ad ends, and the moment an ad plays for.
using System;

/// <summary>
/// How a stand-in SDK's next ad ends. Each SDK has a static NextShow (default Watched) that a test
/// sets; the show puts it back to Watched. Failed: Unity Ads reports ShowResult.Failed; in the
/// other three the ad is gone when the game asks for it, so the SDK's next availability check
/// answers false (set it just before the show).
/// </summary>
public enum AdOutcome { Watched, Skipped, Failed }

static class AdPlayback
{
	/// <summary>An ad plays for 1 s of unscaled time (the game sets Time.timeScale = 0 meanwhile).</summary>
	public static void After(Action done) => Later.After(1, done);

	/// <summary>Reads a NextShow setting and puts it back to Watched.</summary>
	public static AdOutcome Take(ref AdOutcome next)
	{
		var outcome = next;
		next = AdOutcome.Watched;
		return outcome;
	}

	/// <summary>An availability check: false once when the next show is set to fail.</summary>
	public static bool Available(ref AdOutcome next, bool loaded)
	{
		if (next != AdOutcome.Failed) return loaded;
		next = AdOutcome.Watched;
		return false;
	}
}
