namespace P2CModel.NativeWrappers
{
	/// <summary>
	/// The engine has no plugin or feature for the request.
	/// </summary>
	public class NotSupportedNativeException : BaseNativeException
	{
		internal NotSupportedNativeException(string message)
			: base(message)
		{
		}
	}
}
