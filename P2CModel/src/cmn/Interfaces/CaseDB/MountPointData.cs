using P2CModel.Nodes.Storage;

namespace cmn.Interfaces.CaseDB
{
	/// <summary>
	/// An evidence source that the case mounts, and the agent it was mounted through.
	/// </summary>
	public class MountPointData
	{
		public string Source;
		public MountSourceType SourceType;
		public string PluginId;
		public string IpAddress;
		public int Port;
	}
}
