namespace P2CModel.NativeWrappers
{
	/// <summary>
	/// Progress of a native operation: Int32 stage, Int64 current, Int64 total. Setting continue_
	/// to false stops it.
	/// </summary>
	public delegate void ProgressExtendedDelegate(byte[] buffer, ref bool continue_);
}
