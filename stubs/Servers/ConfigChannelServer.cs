// Stand-in for the Omniata engager's config channel: answers the channel request with the {"content":[{"Config":{…}},{"Settings":{…}}]} message built from the game's bundled Config tables and Settings.
using System;
using System.IO;
using System.Linq;
using UnityEngine;

public static class ConfigChannelServer
{
	/// <summary>Where the channel answers; Omniata.engagerUrl points here.</summary>
	public const string Url = "http://engager.omniata.test/channel";

	/// <summary>While true every request gets 503, so the game keeps the configs it has (a test's setting).</summary>
	public static bool Failing;

	public static void Register()
	{
		Engine.RegisterServer(Url, request => Failing ? new WWWResponse { status = 503, text = "" } : new WWWResponse { status = 200, text = Message() });
	}

	// Config holds every file under Resources/Config, keyed by its path there without extension
	// ("Ads/networks"); Settings is the bundled Settings.json.
	static string Message()
	{
		var resources = Path.Combine(AppContext.BaseDirectory, "Resources");
		var config = Path.Combine(resources, "Config");
		var tables = Directory.GetFiles(config, "*", SearchOption.AllDirectories)
			.OrderBy(f => f, StringComparer.Ordinal)
			.Select(f => Quote(Path.ChangeExtension(Path.GetRelativePath(config, f), null).Replace('\\', '/')) + ":" + Quote(File.ReadAllText(f)));
		return "{\"content\":[{\"Config\":{" + string.Join(",", tables) + "}},{\"Settings\":" + File.ReadAllText(Path.Combine(resources, "Settings.json")) + "}]}";
	}

	// ConfigLoader turns \t and \n back into tabs and line ends; carriage returns are dropped.
	static string Quote(string s) => "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r", "").Replace("\t", "\\t").Replace("\n", "\\n") + "\"";
}
