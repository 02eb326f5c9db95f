namespace UtilsLib
{
	/// <summary>
	/// A sorting value that keeps the raw value it was made from.
	/// </summary>
	public interface IValueKeeper
	{
		object Value { get; }
	}
}
