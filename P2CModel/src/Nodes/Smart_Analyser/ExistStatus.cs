namespace P2CModel.Nodes.Smart_Analyser
{
	/// <summary>
	/// Whether what a detector names is on the analysed system.
	/// </summary>
	public enum ExistStatus
	{
		Unknown,
		Exist,
		NotExist,
		NotAvailable
	}
}
