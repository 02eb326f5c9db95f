namespace P2CModel.NativeWrappers
{
	/// <summary>
	/// The operation was cancelled before it ended.
	/// </summary>
	public class InterruptedException : BaseNativeException
	{
		internal InterruptedException(string message)
			: base(message)
		{
		}
	}
}
