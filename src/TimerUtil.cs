/// <summary>
/// Returns the current Unix time in milliseconds, read from cxCloud's clock.
/// </summary>
public static class TimerUtil
{
	public static long GetCurrentUnixTimestampMillis()
	{
		return LORDAVIO.Cloud.API.cxCloud.GetCurrentUnixTimestampMillis();
	}
}
