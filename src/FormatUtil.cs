using System.Globalization;

public static class FormatUtil
{
	/// <summary>
	/// Thousands grouped the same on every device: 1234567 gives "1,234,567".
	/// </summary>
	public static string FormatNumber(int number)
	{
		return number.ToString("N0", CultureInfo.InvariantCulture);
	}
}
