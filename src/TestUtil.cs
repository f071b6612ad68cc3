public static class TestUtil
{
	/// <summary>
	/// When set, flow waits end on their first update.
	/// </summary>
	public static bool fastTesting = false;
}
