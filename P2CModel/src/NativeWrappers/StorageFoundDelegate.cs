namespace P2CModel.NativeWrappers
{
	/// <summary>
	/// Fired for each child storage; the receiver owns (disposes) the storage. Setting continue_ to
	/// false stops the enumeration.
	/// </summary>
	public delegate void StorageFoundDelegate(StorageWrapper storage, ref bool continue_);
}
