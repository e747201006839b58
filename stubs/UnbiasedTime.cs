// Stand-in for the UnbiasedTime plug-in: the offset, in seconds, of the device clock from the true time.
using System;
using System.Globalization;
using System.IO;
using UnityEngine;

/// <summary>
/// The true time here is the engine's virtual clock: it starts at the real time and runs with
/// Time.unscaledTime, plus every second the player has moved the clock forward ("time away").
/// TimeService takes it as DateTime.UtcNow less timeOffset. The clock's lead over the real time is
/// kept in the save folder when the app pauses, so the next run on that folder goes on from it.
/// </summary>
public class UnbiasedTime
{
	public static readonly UnbiasedTime Instance = new UnbiasedTime();

	static readonly DateTime started = DateTime.UtcNow;

	/// <summary>Seconds the player has moved the clock forward.</summary>
	public double secondsMovedForward;

	string folder;

	UnbiasedTime()
	{
		Engine.ApplicationPause += paused => { if (paused) File.WriteAllText(LeadFile, (-timeOffset).ToString("R", CultureInfo.InvariantCulture)); };
	}

	static string LeadFile { get { return Path.Combine(Application.persistentDataPath, "clock-lead"); } }

	public double timeOffset
	{
		get
		{
			if (folder != Application.persistentDataPath)
			{
				folder = Application.persistentDataPath;
				var lead = File.Exists(LeadFile) ? double.Parse(File.ReadAllText(LeadFile), CultureInfo.InvariantCulture) : 0;
				secondsMovedForward += Math.Max(0, lead + offset());
			}
			return offset();
		}
	}

	double offset() { return (DateTime.UtcNow - started).TotalSeconds - Time.unscaledTime - secondsMovedForward; }
}
