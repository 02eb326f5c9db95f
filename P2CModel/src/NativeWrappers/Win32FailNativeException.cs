namespace P2CModel.NativeWrappers
{
	/// <summary>
	/// A system call failed; the message holds its error.
	/// </summary>
	public class Win32FailNativeException : BaseNativeException
	{
		internal Win32FailNativeException(string message)
			: base(message)
		{
		}
	}
}
