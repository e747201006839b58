// Shared by the analytics and attribution stand-ins (Omniata, Flurry, Tune, Crashlytics): every call they accept is written to the log and kept in memory.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class AnalyticsLog
{
	/// <summary>Every accepted call, oldest first, as "Sdk.Method arguments" (for tests to read).</summary>
	public static readonly List<string> Events = new List<string>();

	internal static void Add(string call, params object[] args)
	{
		var line = call + " " + string.Join(" ", args.Select(Show));
		Events.Add(line);
		Debug.Log(line);
	}

	static string Show(object arg)
	{
		var d = arg as IDictionary<string, string>;
		return d == null ? arg + "" : "{" + string.Join(", ", d.Select(kv => kv.Key + "=" + kv.Value)) + "}";
	}
}
