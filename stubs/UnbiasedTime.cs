// Stand-in for the UnbiasedTime plug-in: the offset, in seconds, of the device clock from the true time.
using System;
using UnityEngine;

/// <summary>
/// The true time here is the engine's virtual clock: it starts at the real time and runs with
/// Time.unscaledTime, plus every second the player has moved the clock forward ("time away").
/// TimeService takes it as DateTime.UtcNow less timeOffset.
/// </summary>
public class UnbiasedTime
{
	public static readonly UnbiasedTime Instance = new UnbiasedTime();

	static readonly DateTime started = DateTime.UtcNow;

	/// <summary>Seconds the player has moved the clock forward.</summary>
	public double secondsMovedForward;

	public double timeOffset
	{
		get { return (DateTime.UtcNow - started).TotalSeconds - Time.unscaledTime - secondsMovedForward; }
	}
}
