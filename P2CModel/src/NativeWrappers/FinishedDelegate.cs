namespace P2CModel.NativeWrappers
{
	/// <summary>
	/// Fired once when a native operation ends.
	/// </summary>
	public delegate void FinishedDelegate(NativeStatus status);
}
