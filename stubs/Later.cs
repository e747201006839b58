// Shared by the ad and billing stand-ins: an SDK's answer comes once some unscaled time has passed, as it does while the game has set Time.timeScale to 0.
using System;
using UnityEngine;

static class Later
{
	/// <summary>Runs the action once at least that much unscaled time has passed (0: the next frame).</summary>
	internal static void After(float seconds, Action action)
	{
		float end = Time.unscaledTime + seconds;
		Action once = null;
		once = () => { if (Time.unscaledTime < end) return; Engine.Tick -= once; action(); };
		Engine.Tick += once;
	}
}
