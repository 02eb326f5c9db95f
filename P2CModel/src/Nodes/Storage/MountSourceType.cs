namespace P2CModel.Nodes.Storage
{
	/// <summary>
	/// What a mounted source is; the engine takes it as an int.
	/// </summary>
	public enum MountSourceType
	{
		None = 0,
		Folder = 1,
		File = 2
	}
}
