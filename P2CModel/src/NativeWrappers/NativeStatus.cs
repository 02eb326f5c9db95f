namespace P2CModel.NativeWrappers
{
	/// <summary>
	/// How a native operation ended, as its observer's Finished reports it.
	/// </summary>
	public enum NativeStatus
	{
		Ok = 0,
		Cancelled = 1,
		Failed = 2
	}
}
