namespace UtilsLib.Utills
{
	/// <summary>
	/// A number with its digits grouped by the current culture's separator (12345 as "12,345").
	/// </summary>
	public static class NumberWithSeparator
	{
		public static string Convert(long number)
		{
			return number.ToString("N0");
		}
	}
}
