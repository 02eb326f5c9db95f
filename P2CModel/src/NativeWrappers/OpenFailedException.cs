namespace P2CModel.NativeWrappers
{
	/// <summary>
	/// A storage, stream or source could not be opened.
	/// </summary>
	public class OpenFailedException : BaseNativeException
	{
		internal OpenFailedException(string message)
			: base(message)
		{
		}
	}
}
