/// <summary>
/// Gives TicksInOneSec: TimeSpan ticks per second, ten million.
/// </summary>
public static class Utils
{
	public const long TicksInOneSec = System.TimeSpan.TicksPerSecond;
}
