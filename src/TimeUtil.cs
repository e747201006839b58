/// <summary>
/// Lengths of time in seconds.
/// </summary>
public static class TimeUtil
{
	public const float MINUTE = 60f;
	public const float HOUR = 60f * MINUTE;
	public const float DAY = 24f * HOUR;
	public const float MONTH = 30f * DAY;
	public const float YEAR = 365f * DAY;
}
